/*
 * Tests the IV tracer's setup rules on a simulated instrument: units and data names moving between
 * channel rows, copied channel settings, sweep roles passing between rows, reading a settings tree
 * with elements cut out, the scope's predicted range, and the settings tree through XML. Each test
 * first calls Host.Online, so it starts with a fresh simulated instrument as the process-wide
 * global context. Rows come from Host.Rows, so row 0 holds the primary sweep. The private helpers
 * at the end turn a tracer into the text XmlSetWriter.Save writes, turn such text into an
 * XmlSetReader, and cut nodes out of it by XPath.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
using Xunit;
using Scope = Agilent.B1500.Test.Methods.TracerTest.LormeTix.ScopeSetting<double, double>;

namespace IvTracer.Tests
{
    /// <summary>
    /// The rules under the setup jobs: uniqueness in the channel table, reading trees that lack elements,
    /// the scope's range prediction, and the settings tree through XML.
    /// </summary>
    public class SettingRuleTests
    {
        [Fact]
        public void AUnitTakenFromAnotherRowGoesToItInExchange()
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2");

            // Row 1 takes the unit row 0 holds; the asserts expect the two rows to trade units
            // while each keeps its data names and function, so the primary sweep now runs on SMU2.
            tracer.ChannelConfiguration[1].Unit = new Descriptor("SMU1");

            Assert.Equal("SMU2 V1/I1 V PRIMARY_SWEEP", SetupJobTests.Describe(tracer.ChannelConfiguration[0]));
            Assert.Equal("SMU1 V2/I2 V BIAS", SetupJobTests.Describe(tracer.ChannelConfiguration[1]));
            Assert.Equal("SMU2", tracer.PrimarySweep.Channel.Unit.Name);
            Assert.Equal("SMU1", tracer.Bias[0].Unit.Name);
        }

        /// <summary>
        /// Each case gives the row, which name to set (V or I), the new name, and the expected
        /// "V/I" names of rows 0 and 1; e.g. row 1 taking V1 leaves row 0 with the released V2.
        /// </summary>
        [Theory]
        [InlineData(1, "V", "V1", "V2/I1", "V1/I2")] // a row's name taken: it gets the released one
        [InlineData(1, "I", "I1", "V1/I2", "V2/I1")]
        [InlineData(0, "V", "I1", "I1/V1", "V2/I2")] // the row's own other name: the two trade places
        [InlineData(0, "I", "V1", "I1/V1", "V2/I2")]
        public void DataNamesStayUniqueAcrossAndWithinRows(int row, string which, string name, string first, string second)
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2");

            if (which == "V")
            {
                tracer.ChannelConfiguration[row].VName = name;
            }
            else
            {
                tracer.ChannelConfiguration[row].IName = name;
            }

            Assert.Equal(first, tracer.ChannelConfiguration[0].VName + "/" + tracer.ChannelConfiguration[0].IName);
            Assert.Equal(second, tracer.ChannelConfiguration[1].VName + "/" + tracer.ChannelConfiguration[1].IName);
            // The scope's X data names must be the same four names as the rows, in any order, so
            // renames reach the scope's list too.
            Assert.Equal((first + "/" + second).Split('/').OrderBy(data => data), SetupJobTests.Names(tracer.ScopeSetting.Data.X).OrderBy(data => data));
        }

        [Fact]
        public void ACopiedChannelSettingGetsItsOwnPolarityLimit()
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2", "SMU3");
            tracer.ChannelConfiguration[1].Function = new Descriptor("SECONDARY_SWEEP");
            // The primary, secondary and bias functions of rows 0, 1 and 2, each copied below into
            // a setting of another kind through its copy constructor.
            object[] originals = { tracer.PrimarySweep.Channel.Function, tracer.SecondarySweep.Channel.Function, tracer.Bias[0].Function };
            object[] copies =
            {
                new SmuPrimaryVPulseSweepChannelSetting((SmuPrimaryVSweepChannelSetting)originals[0]),
                new SmuSecondaryVStaircaseSweepChannelSetting((SmuSecondaryVSweepChannelSetting)originals[1]),
                new SmuVStepBiasChannelSetting((SmuVBiasChannelSetting)originals[2]),
            };

            // Setting the copy to PositiveOnly must leave the original at NoLimit, so a copy
            // shares no polarity limit with its source.
            for (int index = 0; index < copies.Length; index++)
            {
                ((IPolarityFilter)copies[index]).LimitationByPolarity = LimitationByPolarity.PositiveOnly;
                Assert.Equal(LimitationByPolarity.NoLimit, ((IPolarityFilter)originals[index]).LimitationByPolarity);
            }
        }

        /// <summary>
        /// Each case gives the role row 2 takes and the row that held it before.
        /// </summary>
        [Theory]
        [InlineData("PRIMARY_SWEEP", 0)]
        [InlineData("SECONDARY_SWEEP", 1)]
        public void ASecondSweepRowTakesTheRoleAndTheFormerOneBecomesBias(string function, int former)
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2", "SMU3");
            tracer.ChannelConfiguration[1].Function = new Descriptor("SECONDARY_SWEEP");

            tracer.ChannelConfiguration[2].Function = new Descriptor(function);

            // The former holder must turn BIAS, the sweep must move to SMU3, and the single bias
            // left must be on the former holder's unit.
            Assert.Equal("BIAS", tracer.ChannelConfiguration[former].Function.Name);
            IDescriptor sweep = former == 0 ? tracer.PrimarySweep.Channel.Unit : tracer.SecondarySweep.Channel.Unit;
            Assert.Equal("SMU3", sweep.Name);
            Assert.Equal(1, tracer.Bias.Count);
            Assert.Equal(tracer.ChannelConfiguration[former].Unit.Name, tracer.Bias[0].Unit.Name);
        }

        [Fact]
        public void ReadersKeepTheirValuesWhereTheTreeLacksOptionalElements()
        {
            Host.Online();
            // Without removes only the first match of each path, so only the first HoldTime,
            // Polarity and AutoRanging elements in document order are cut out.
            string tree = Without(Tree(Filled.Setup().Tracer),
                "//set[@name='IvTracer']/set[@name='Common']", "//element[@name='AutoRanging']", "//element[@name='HoldTime']",
                "//element[@name='Polarity']", "//element[@name='Sampling']", "//collection[@name='Arithmetics']");
            IvTracerTestSetup setup = Host.NewSetup();
            IIvTracer<double, double> tracer = setup.Tracer;
            // Values that differ from a fresh setup, so the asserts below can tell whether the
            // read kept or replaced them.
            tracer.Common.AcquireAllData = false;
            tracer.PrimarySweep.Common.HoldTime = Host.Q(0.2);
            tracer.PrimarySweep.Common.Polarity = new Descriptor("NEGTOPOS");
            tracer.Arithmetics[0] = new ArithmeticBinomialOperation("R");
            tracer.StoreDirectSamplingTraits(new byte[] { 9 });

            // setup.Tracer is the same object as tracer, so the asserts see what the read changed.
            setup.Tracer.Read(Reader(tree));

            // Row count and step count come from the elements still in the tree, so they show the
            // rest of the tree was read.
            Assert.Equal(3, setup.Tracer.ChannelConfiguration.Count);
            Assert.Equal(11, tracer.PrimarySweep.Common.StepCount.Value);
            Assert.False(tracer.Common.AcquireAllData);
            Assert.True(((Scope)tracer.ScopeSetting).AutoRanging);
            Assert.Equal(0.2, tracer.PrimarySweep.Common.HoldTime.Value);
            Assert.Equal("R", tracer.Arithmetics[0].ID);
            Assert.Equal(new byte[] { 9 }, tracer.RecallDirectSamplingTraits());
            Assert.Equal("NONE", tracer.PrimarySweep.Common.Polarity.Name); // the one optional element read as its default
        }

        [Theory]
        [InlineData(0, 1, 0.01, 0, 2, 0.01)] // one sign: from zero to the voltage range
        [InlineData(0, -1, 0.01, -2, 0, 0.01)]
        [InlineData(-1, 3, 0.05, -5, 5, 0.1)] // both signs: the larger end's range on both sides
        [InlineData(1, 1, 1e-3, -2, 2, 1e-3)] // no sweep: the range of the value on both sides
        public void TraceRangeIsPredictedFromTheSweepAndComplianceRanges(double start, double stop, double compliance, double xMinimum, double xMaximum, double yMaximum)
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU2");
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(compliance);
            tracer.PrimarySweep.Channel.Function.Start = Host.Q(start);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(stop);
            // Only the first trace's Scoping is compared; TraceAll stops at the empty trace.
            tracer.PresetFiniteCirculation(1);

            // Range takes X minimum, Y minimum, X maximum, Y maximum here, and the expected Y
            // range is always symmetric about zero.
            Assert.Equal(SetupJobTests.Range(xMinimum, -yMaximum, xMaximum, yMaximum), Host.TraceAll(tracer)[0].Scoping);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADatumChangeTakesThePredictedRangeOnlyWithAutoRanging(bool autoRanging)
        {
            Host.Online();
            IIvTracer<double, double> tracer = Host.Rows(Host.NewSetup(), "SMU1");
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            ((Scope)tracer.ScopeSetting).AutoRanging = autoRanging;
            // A manual range, set before the datum change, that the change has to keep or replace.
            Range<double, double> manual = SetupJobTests.Range(-1, -1, 3, 3);
            tracer.ScopeSetting.Range = manual;

            // The datum swaps the axes: current on X, voltage on Y.
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("I1"), new Descriptor("V1"));

            Assert.Equal(new Sample<PhysicalUnit, PhysicalUnit>(PhysicalUnit.Current, PhysicalUnit.Voltage), tracer.ScopeSetting.Unit);
            // With auto-ranging X expects plus or minus the 10 mA compliance and Y 0 to 2, as in
            // the one-sign case for a 0 to 1 V sweep; without it the manual range stays.
            Assert.Equal(autoRanging ? SetupJobTests.Range(-0.01, 0, 0.01, 2) : manual, tracer.ScopeSetting.Range);
        }

        [Fact]
        public void SettingsTreeRoundTripsThroughXml()
        {
            Host.Online();
            // The tree is written from a filled setup and read into a fresh one.
            string written = Tree(Filled.Setup().Tracer);
            IvTracerTestSetup copy = Host.NewSetup();

            copy.Tracer.Read(Reader(written));

            Filled.AssertRestored(copy);
            // Writing the copy again must give the same text, so the read has to restore every
            // node in the same order.
            Assert.Equal(written, Tree(copy.Tracer));
        }

        /// <summary>The tracer's settings tree as the XML the plug-in's XmlSetWriter saves.</summary>
        private static string Tree(Agilent.B1500.Test.Methods.TracerTest.LormeTix.IvTracer tracer)
        {
            // A new XmlSetWriter is the root set of an empty tree, which the tracer fills before
            // the save.
            var writer = new XmlSetWriter();
            tracer.Write(writer);
            using (var stream = new MemoryStream())
            {
                // Save leaves the stream open, so ToArray still works on it, and the bytes are
                // decoded as UTF-8.
                writer.Save(stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static ISetReader Reader(string tree)
        {
            // The stream starts at position 0, where XmlSetReader begins to read.
            return new XmlSetReader(new MemoryStream(Encoding.UTF8.GetBytes(tree)));
        }

        private static string Without(string tree, params string[] paths)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream(Encoding.UTF8.GetBytes(tree)));
            foreach (string path in paths)
            {
                // A path that matches nothing gives null here, and the next line then throws, so
                // every path must match.
                XmlNode node = document.SelectSingleNode(path);
                node.ParentNode.RemoveChild(node);
            }

            // OuterXml gives the edited tree as one string, which Reader parses like the saved
            // text.
            return document.OuterXml;
        }
    }
}
