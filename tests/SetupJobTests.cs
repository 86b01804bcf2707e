/*
 * Tests that drive the I/V tracer test method the way its host does: the provider's profile, a new
 * setup, the channel table, the scope, trace tracking, package save, load and clone, and the
 * options. The tests get instruments and setups from Host, add channel rows with Host.Rows and
 * collect traces with Host.TraceAll. The expected currents are worked out by Ohm's law from the
 * loads set on the simulated instrument. The static helpers turn rows, descriptor sets and setups
 * into strings, arrays and package images, and Filled builds one fully changed setup and checks it
 * after a round trip. One test changes the static SmuCommonSetting.Options and clears it in a
 * finally block.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Simulation;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;
using Package = Agilent.B1500.Transport.TracerTestSetup;
using Scope = Agilent.B1500.Test.Methods.TracerTest.LormeTix.ScopeSetting<double, double>;

namespace IvTracer.Tests
{
    /// <summary>
    /// Jobs 1-3 and 12-16: the test method's profile, its setups, the channel table, the scope, tracking,
    /// save/load/clone and the options, each driven as the host drives them.
    /// </summary>
    public class SetupJobTests
    {
        [Fact]
        public void ProfileNamesDescribesAndShowsTheTestMethod()
        {
            // No instrument is brought online here, so the profile must be readable from a bare
            // provider.
            var profile = new IvTracerTestProvider().Profile;

            Assert.Equal("I/V Trace", profile.DisplayName);
            Assert.Equal("I/V Trace Measurement using SMU(s) ( E5260A, E5270B )", profile.Description);
            Assert.Equal(new Size(16, 16), profile.Icon.Size);
        }

        [Fact]
        public void NewSetupHasAnEmptyTracerOnItsContext()
        {
            // SMU1's load on the online instrument is set to 500 Ohm, so the provider's setup
            // should read 1 V / 500 Ohm = 2 mA at the top of its sweep.
            Host.Online().SetResistance(1, 500);
            var setup = Assert.IsType<IvTracerTestSetup>(new IvTracerTestProvider().CreateSetup());
            // A second simulated instrument with 2000 Ohm on channel 1 gets its own SetupContext;
            // a setup built on it must read 1 V / 2000 Ohm = 0.5 mA, which shows each setup
            // measures through the context it was given.
            var other = new SimulatedE5270B();
            other.SetResistance(1, 2000);
            var onOther = new IvTracerTestSetup(new SetupContext(other));

            // The class's Tracer and the interface's Tracer must be one object, so a change made
            // through either view reaches the same channel table.
            Assert.Same(setup.Tracer, ((IIvTracerTestSetup)setup).Tracer);
            // A new setup has no rows, so the primary sweep has a null channel and the bias list
            // is empty.
            Assert.Equal(0, setup.Tracer.ChannelConfiguration.Count);
            Assert.True(((IIvTracerTestSetup)setup).Tracer.PrimarySweep.Channel.IsNull);
            Assert.Equal(0, ((IIvTracerTestSetup)setup).Tracer.Bias.Count);
            Assert.Equal(2e-3, CurrentAtOneVolt(setup), 12);
            Assert.Equal(0.5e-3, CurrentAtOneVolt(onOther), 12);
        }

        [Fact]
        public void ChannelRowsBindSmusAndTheScopeFollowsThem()
        {
            Host.Online();
            IIvTracer<double, double> tracer = ((IIvTracerTestSetup)Host.NewSetup()).Tracer;
            ISmuChannelConfiguration table = tracer.ChannelConfiguration;

            // Only the unit is given when a row is inserted; the first row is expected to default
            // to V1/I1, V mode and PRIMARY_SWEEP, and the second to V2/I2 and BIAS.
            ISmuChannelAssignment first = table.Insert(0, new Descriptor("SMU1"));
            ISmuChannelAssignment second = table.Insert(1, new Descriptor("SMU2"));

            Assert.Equal("SMU1 V1/I1 V PRIMARY_SWEEP", Describe(first));
            Assert.Equal("SMU2 V2/I2 V BIAS", Describe(second));
            // Units lists all four SMUs, while EnumerateAssignableUnits leaves out the two already
            // bound to rows.
            Assert.Equal(new[] { "SMU1", "SMU2", "SMU3", "SMU4" }, Names(first.Units));
            Assert.Equal(new[] { "V", "I" }, Names(first.Modes));
            Assert.Equal(new[] { "PRIMARY_SWEEP", "SECONDARY_SWEEP", "BIAS" }, Names(first.Functions));
            // VNames and INames offer preset signal names for a row; the test checks only that VDS
            // and ID are among them.
            Assert.Contains("VDS", first.VNames);
            Assert.Contains("ID", first.INames);
            Assert.Equal(new[] { "SMU3", "SMU4" }, Names(table.EnumerateAssignableUnits()));
            Assert.Equal("SMU1", tracer.PrimarySweep.Channel.Unit.Name);
            Assert.Equal("SMU2", tracer.Bias[0].Unit.Name);
            Assert.Equal(new[] { "V1", "I1", "V2", "I2" }, Names(tracer.ScopeSetting.Data.X));
            Assert.Equal("V1/I1", Datum(tracer));

            // Changing a row's function moves its channel from the bias list into the secondary
            // sweep.
            second.Function = new Descriptor("SECONDARY_SWEEP");
            Assert.Equal("SMU2", tracer.SecondarySweep.Channel.Unit.Name);
            Assert.Equal(0, tracer.Bias.Count);

            // Move reorders rows without replacing them: the same assignment object is found at
            // index 1 afterwards.
            table.Move(0, 1);
            Assert.Same(first, table[1]);

            // After the move SMU1 sits at index 1, so removing that row clears the primary sweep,
            // and the scope drops V1/I1 and falls back to the remaining row's V2/I2.
            table.RemoveAt(1);
            Assert.True(tracer.PrimarySweep.Channel.IsNull);
            Assert.Equal(new[] { "V2", "I2" }, Names(tracer.ScopeSetting.Data.X));
            Assert.Equal("V2/I2", Datum(tracer));
        }

        [Fact]
        public void ScopeDatumNamesTheAxesAndEachTraceCarriesItsPredictedRange()
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1");
            // Eleven steps from 0 to 1 V with a 10 mA compliance; on the 1 kOhm load the last step
            // reads 1 mA.
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(11);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);

            // With I1 on X and V1 on Y, the scope's Unit follows the datum: current on X, voltage
            // on Y.
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("I1"), new Descriptor("V1"));
            tracer.ScopeSetting.Scale = new Sample<ScopeScale, ScopeScale>(ScopeScale.LogarithmicScale, ScopeScale.LinearScale);
            Assert.Equal(new Sample<PhysicalUnit, PhysicalUnit>(PhysicalUnit.Current, PhysicalUnit.Voltage), tracer.ScopeSetting.Unit);
            tracer.PresetFiniteCirculation(1);
            List<ITrace<double, double>> traces = Host.TraceAll(tracer);

            Assert.Equal(ScopeScale.LogarithmicScale, tracer.ScopeSetting.Scale.X);
            // The trace's Scoping is its predicted range: X, the current, spans -10 mA to +10 mA
            // (the compliance either way), and Y spans 0 to 2.
            Assert.Equal(Range(-0.01, 0, 0.01, 2), traces[0].Scoping);
            // The last sample, index 10, has its axes swapped by the datum: 1 mA on X and 1 V on
            // Y.
            Assert.Equal(1e-3, traces[0].Samples[10].X, 12);
            Assert.Equal(1.0, traces[0].Samples[10].Y, 9);
        }

        [Fact]
        public void TheLastCompleteTracesAreKeptAndRecalled()
        {
            Host.Online();
            IvTracerTestSetup setup = Host.NewSetup();
            IIvTracer<double, double> tracer = Host.Rows(setup, "SMU1");
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(11);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            // Two complete scans run, first to 0.5 V and then to 1 V. The tracker holds one track,
            // and it is the later one, because its last step reads 1 V / 1 kOhm = 1 mA rather than
            // 0.5 mA.
            tracer.PresetFiniteCirculation(1);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(0.5);
            Host.TraceAll(tracer);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            Host.TraceAll(tracer);

            Assert.Equal(1, tracer.Tracker.Count);
            var track = tracer.Tracker.RecallAt(0);
            // Key.Keys names the columns of the track, here V1 and I1.
            Assert.Equal(new[] { "V1", "I1" }, track.Key.Keys);
            Assert.Equal(1e-3, track.Value[0][10].Y.Value, 12);
            Assert.Equal(1e-3, tracer.Recorder.LastTrack.Value[0][10].Y.Value, 12);
            // The track is exposed so that the tracking copied below carries an exposure as well
            // as a tracker entry.
            tracer.Exposure.Expose(track);

            IvTracerTestSetup other = Host.NewSetup();
            // GetTracking and SetTracking carry the tracker and exposure from one setup to
            // another; the constructor that takes tracking and the package round trip must carry
            // the tracker too.
            other.Tracer.SetTracking(setup.Tracer.GetTracking());
            ITracer<double, double> recalled = other.Tracer;
            Assert.Equal(1e-3, recalled.Tracker.RecallAt(0).Value[0][10].Y.Value, 12);
            Assert.Equal(1e-3, recalled.Exposure.RecallAt(0).Value[0][10].Y.Value, 12);
            ITracer<double, double> handed = new IvTracerTestSetup(Setup.GlobalContext, setup.Tracer.GetTracking()).Tracer;
            Assert.Equal(1e-3, handed.Tracker.RecallAt(0).Value[0][10].Y.Value, 12);

            // The setup is saved to a package image and imported again the way the host does it;
            // the track's column names and values must survive.
            ITracer<double, double> loaded = Load(Image(setup)).Tracer;
            Assert.Equal(new[] { "V1", "I1" }, loaded.Tracker.RecallAt(0).Key.Keys);
            Assert.Equal(1e-3, loaded.Tracker.RecallAt(0).Value[0][10].Y.Value, 12);
        }

        [Fact]
        public void SavedLoadedAndClonedSetupsKeepEverySetting()
        {
            Host.Online();
            IvTracerTestSetup setup = Filled.Setup();
            // The image is written once and used both for the load and for the foreign package
            // below.
            byte[] image = Image(setup);

            IvTracerTestSetup loaded = Load(image);
            Filled.AssertRestored(loaded);
            // The loaded setup takes the name Load passes to CreateSetup.
            Assert.Equal("Loaded", loaded.Name);
            Filled.AssertRestored(Assert.IsType<IvTracerTestSetup>(setup.Clone()));
            // A package saved under another test method's display name is refused: CreateSetup
            // returns null.
            Assert.Null(new IvTracerTestProvider().CreateSetup("Other", new Package("C-V Sweep", image)));
        }

        [Fact]
        public void OptionsMakeAcquireAllTheDefault()
        {
            Host.Online();
            try
            {
                var setup = new IvTracerTestSetup(new Options(true));
                IIvTracer<double, double> tracer = Host.Rows(setup, "SMU1", "SMU2");
                tracer.PresetFiniteCirculation(1);
                Host.TraceAll(tracer);

                Assert.Null(tracer.Common.AcquireAllData);
                // The keys are sorted before the compare, so only which columns are present is
                // checked, not their order.
                Assert.Equal(new[] { "I1", "I2", "V1", "V2" }, tracer.Recorder.LastTrack.Key.Keys.OrderBy(name => name));
            }
            finally
            {
                // SmuCommonSetting.Options is static; clearing it in finally keeps the option out
                // of later tests even when an assert fails.
                SmuCommonSetting.Options = null;
            }
        }

        [Fact]
        public void UnitOptionsAllocateUnitsByOrderAndModelOnLoad()
        {
            Host.Online();
            IvTracerTestSetup setup = Host.NewSetup();
            Host.Rows(setup, "SMU1", "SMU2");

            // Row 0 takes an MPSMU second; row 1 would take an HRSMU (none here), else an MPSMU, first.
            IvTracerTestSetup loaded = Load(WithUnitOptions(Image(setup), "1:MPSMU", "0:HRSMU,MPSMU"));

            IIvTracer<double, double> tracer = loaded.Tracer;
            // Rows saved on SMU1 and SMU2 come back on SMU3 and SMU4, and the primary sweep and
            // the bias follow the rows to their new units.
            Assert.Equal("SMU3 V1/I1 V PRIMARY_SWEEP", Describe(tracer.ChannelConfiguration[0]));
            Assert.Equal("SMU4 V2/I2 V BIAS", Describe(tracer.ChannelConfiguration[1]));
            Assert.Equal("SMU3", tracer.PrimarySweep.Channel.Unit.Name);
            Assert.Equal("SMU4", tracer.Bias[0].Unit.Name);

            // The options are saved again with the loaded setup.
            var document = new XmlDocument();
            document.Load(new MemoryStream(Image(loaded)));
            // SelectSingleNode returns the first row's Options set, which must again hold the
            // order 1 and the models MPSMU written by WithUnitOptions.
            XmlNode options = document.SelectSingleNode("//collection[@name='Channel']/set[@name='Assignment']/set[@name='Options']");
            Assert.Equal("1", options.SelectSingleNode("element[@name='Order']/@text").Value);
            Assert.Equal("MPSMU", options.SelectSingleNode("element[@name='Models']/@text").Value);
        }

        internal static string Describe(ISmuChannelAssignment row)
        {
            // Packs the unit, the V/I names, the mode and the function into one string, e.g. "SMU1
            // V1/I1 V PRIMARY_SWEEP", so one assert checks a whole row.
            return string.Format("{0} {1}/{2} {3} {4}", row.Unit.Name, row.VName, row.IName, row.Mode.Name, row.Function.Name);
        }

        internal static string[] Names(IDescriptorSet set)
        {
            // Reads the set through Count and the indexer, from 0 to Count - 1; an empty set gives
            // an empty array.
            return Enumerable.Range(0, set.Count).Select(index => set[index].Name).ToArray();
        }

        internal static Range<double, double> Range(double xMinimum, double yMinimum, double xMaximum, double yMaximum)
        {
            // Takes the arguments in the order minimum X, minimum Y, maximum X, maximum Y, so
            // Range(-0.01, 0, 0.01, 2) spans -0.01 to 0.01 on X and 0 to 2 on Y.
            return new Range<double, double>(new Sample<double, double>(xMinimum, yMinimum), new Sample<double, double>(xMaximum, yMaximum));
        }

        internal static byte[] Image(IvTracerTestSetup setup)
        {
            // The package is written to memory and returned as bytes, so saving, loading and the
            // XML edits need no file.
            using (var stream = new MemoryStream())
            {
                setup.WritePackageImage(stream);
                return stream.ToArray();
            }
        }

        /// <summary>Imports the package image as the host does.</summary>
        internal static IvTracerTestSetup Load(byte[] image)
        {
            var provider = new IvTracerTestProvider();
            // The package carries the provider's own display name, which lets CreateSetup accept
            // it; "Loaded" becomes the setup's name.
            return (IvTracerTestSetup)provider.CreateSetup("Loaded", new Package(provider.Profile.DisplayName, image));
        }

        private static string Datum(IIvTracer<double, double> tracer)
        {
            // Joins the datum's axis names as "X/Y", e.g. "V1/I1".
            return tracer.ScopeSetting.Datum.X.Name + "/" + tracer.ScopeSetting.Datum.Y.Name;
        }

        /// <summary>The current of a 0 .. 1 V primary sweep on SMU1 at its last step.</summary>
        private static double CurrentAtOneVolt(IvTracerTestSetup setup)
        {
            // Adds an SMU1 row to the given setup. Two steps from 0 to 1 V put sample 1 at exactly
            // 1 V. The 10 mA compliance is above the 2 mA a 500 Ohm load draws, so the result is 1
            // V divided by the load.
            IIvTracer<double, double> tracer = Host.Rows(setup, "SMU1");
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(2);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.PresetFiniteCirculation(1);
            return Host.TraceAll(tracer)[0].Samples[1].Y;
        }

        /// <summary>
        /// Adds to each channel row of the image the unit option set a maker's package carries ("order:models").
        /// </summary>
        private static byte[] WithUnitOptions(byte[] image, params string[] options)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream(image));
            // The channel row sets are matched in document order: options[i] is written into
            // rows[i].
            XmlNodeList rows = document.SelectNodes("//collection[@name='Channel']/set[@name='Assignment']");
            for (int index = 0; index < options.Length; index++)
            {
                // Each option is split at ':' into order and models; "0:HRSMU,MPSMU" gives Order
                // "0" and Models "HRSMU,MPSMU".
                string[] parts = options[index].Split(':');
                // The image must already hold an Options set with Order and Models elements for
                // each row; only their text attributes are replaced.
                XmlNode set = rows[index].SelectSingleNode("set[@name='Options']");
                ((XmlElement)set.SelectSingleNode("element[@name='Order']")).SetAttribute("text", parts[0]);
                ((XmlElement)set.SelectSingleNode("element[@name='Models']")).SetAttribute("text", parts[1]);
            }

            using (var stream = new MemoryStream())
            {
                // The edited document is saved as a new image; the input array is left as it was.
                document.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A minimal ITracerTestOptions that carries only the acquire-all flag passed to its
        /// constructor.
        /// </summary>
        private sealed class Options : ITracerTestOptions
        {
            public Options(bool acquireAll)
            {
                this.AcquireAllDataAsDefault = acquireAll;
            }

            public bool AcquireAllDataAsDefault { get; }
        }
    }

    /// <summary>A setup with every kind of setting changed from its default, and the check that all came back.</summary>
    internal static class Filled
    {
        public static IvTracerTestSetup Setup()
        {
            IvTracerTestSetup setup = Host.NewSetup();
            // Three rows: SMU2 becomes the secondary sweep, which leaves SMU3 as the only bias
            // channel, and SMU3's V name is changed to VGS.
            IIvTracer<double, double> tracer = Host.Rows(setup, "SMU1", "SMU2", "SMU3");
            tracer.ChannelConfiguration[1].Function = new Descriptor("SECONDARY_SWEEP");
            tracer.ChannelConfiguration[2].VName = "VGS";
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(11);
            tracer.PrimarySweep.Common.HoldTime = Host.Q(0.1);
            tracer.PrimarySweep.Common.Polarity = new Descriptor("NEGTOPOS");
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.SecondarySweep.Common.StepCount = new IntegralQualifiedDouble(3);
            tracer.SecondarySweep.Channel.Function.Stop = Host.Q(2.0);
            tracer.Bias[0].Function.Source = Host.Q(0.5);
            tracer.Common.AcquireAllData = true;
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V2"), new Descriptor("I1"));
            tracer.ScopeSetting.Scale = new Sample<ScopeScale, ScopeScale>(ScopeScale.LinearScale, ScopeScale.LogarithmicScale);
            ((Scope)tracer.ScopeSetting).AutoRanging = false;
            // An arbitrary byte array that must come back unchanged from
            // RecallDirectSamplingTraits.
            tracer.StoreDirectSamplingTraits(new byte[] { 1, 2, 3 });
            return setup;
        }

        public static void AssertRestored(IvTracerTestSetup setup)
        {
            IIvTracer<double, double> tracer = setup.Tracer;
            Assert.Equal(3, setup.Tracer.ChannelConfiguration.Count);
            Assert.Equal("SMU1 V1/I1 V PRIMARY_SWEEP", SetupJobTests.Describe(tracer.ChannelConfiguration[0]));
            Assert.Equal("SMU2 V2/I2 V SECONDARY_SWEEP", SetupJobTests.Describe(tracer.ChannelConfiguration[1]));
            Assert.Equal("SMU3 VGS/I3 V BIAS", SetupJobTests.Describe(tracer.ChannelConfiguration[2]));
            Assert.Equal(11, tracer.PrimarySweep.Common.StepCount.Value);
            Assert.Equal(0.1, tracer.PrimarySweep.Common.HoldTime.Value);
            Assert.Equal("NEGTOPOS", tracer.PrimarySweep.Common.Polarity.Name);
            Assert.Equal(1.0, tracer.PrimarySweep.Channel.Function.Stop.Value);
            Assert.Equal(0.01, tracer.PrimarySweep.Channel.Function.Compliance.Value);
            Assert.Equal(3, tracer.SecondarySweep.Common.StepCount.Value);
            Assert.Equal(2.0, tracer.SecondarySweep.Channel.Function.Stop.Value);
            Assert.Equal("SMU3", tracer.Bias[0].Unit.Name);
            Assert.Equal(0.5, tracer.Bias[0].Function.Source.Value);
            Assert.True(tracer.Common.AcquireAllData);
            Assert.Equal("V2", tracer.ScopeSetting.Datum.X.Name);
            Assert.Equal("I1", tracer.ScopeSetting.Datum.Y.Name);
            Assert.Equal(ScopeScale.LogarithmicScale, tracer.ScopeSetting.Scale.Y);
            Assert.False(((Scope)tracer.ScopeSetting).AutoRanging);
            Assert.Equal(new byte[] { 1, 2, 3 }, tracer.RecallDirectSamplingTraits());
        }
    }
}
