/*
 * Tests the rules behind arithmetic columns, circulation counts, Cancel and the instrument error
 * mask. Each test brings the simulated instrument online, builds a setup and tracer through Host,
 * and usually runs the scan to its end with Host.TraceAll. The list from Host.Completions records
 * what reaches the host when a scan ends: a null entry means a clean end, and an exception means
 * an abort or a failure. Plot and Operation build the settings these tests share, and Close
 * compares measured doubles with a tolerance and treats NaN as equal to NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;

namespace IvTracer.Tests
{
    /// <summary>
    /// The rules under jobs 10, 13 and 19: arithmetic columns, circulation counts, Cancel, and the
    /// instrument error mask.
    /// </summary>
    public class TracingRuleTests
    {
        /// <summary>
        /// These are short names for the enum members, so the InlineData rows below stay readable;
        /// attribute arguments must be constants, and these are.
        /// </summary>
        private const ArithmeticBinomialOperation.Arithmetics Addition = ArithmeticBinomialOperation.Arithmetics.Addition;
        private const ArithmeticBinomialOperation.Arithmetics Subtraction = ArithmeticBinomialOperation.Arithmetics.Subtraction;
        private const ArithmeticBinomialOperation.Arithmetics Multiplication = ArithmeticBinomialOperation.Arithmetics.Multiplication;
        private const ArithmeticBinomialOperation.Arithmetics Division = ArithmeticBinomialOperation.Arithmetics.Division;

        /// <summary>At 0, 0.5 and 1 V into 1 kOhm, I1 is 0, 0.5 and 1 mA.</summary>
        [Theory]
        [InlineData(Addition, "V1", "I1", 0, 0.5005, 1.001)]
        [InlineData(Subtraction, "V1", "I1", 0, 0.4995, 0.999)]
        [InlineData(Multiplication, "V1", "I1", 0, 0.00025, 0.001)]
        [InlineData(Division, "I1", "V1", double.NaN, 0.001, 0.001)]
        [InlineData(Addition, "V1", "V9", double.NaN, double.NaN, double.NaN)]
        public void ArithmeticColumnIsLhsOperatedByRhsAndNaNWithoutAValue(
            ArithmeticBinomialOperation.Arithmetics arithmetic, string lhs, string rhs, double at0, double at05, double at1)
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 1);
            // The operation goes in slot 0, and Plot puts its column on Y against V1.
            tracer.Arithmetics[0] = Operation("P", arithmetic, lhs, rhs, true);
            Plot(tracer, "P");

            Sample<double, double>[] samples = Host.TraceAll(tracer).Single().Samples;

            // Close lets rounding pass and counts NaN as a match. For example, Addition at 0.5 V
            // is 0.5 + 0.0005 = 0.5005, and Division I1 / V1 at 0 V is 0 / 0, which gives NaN. The
            // V9 row gives NaN at every point because no such column has a value.
            Assert.Equal(new[] { at0, at05, at1 }, samples.Select(x => x.Y), new Close());
        }

        [Fact]
        public void DisabledOperationAddsNoColumn()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 1);
            // Q differs from P only in Enabled, so Q's absence below can come only from that flag.
            tracer.Arithmetics[0] = Operation("P", Division, "V1", "I1", true);
            tracer.Arithmetics[1] = Operation("Q", Division, "V1", "I1", false);
            tracer.Common.AcquireAllData = true;
            tracer.PresetFiniteCirculation(1);

            Host.TraceAll(tracer);

            // These are the column names of the last recorded track, taken after the scan has
            // ended.
            List<string> columns = tracer.Recorder.LastTrack.Key.Keys;
            Assert.Contains("P", columns);
            Assert.DoesNotContain("Q", columns);
            Assert.DoesNotContain(new Descriptor("Q"), Names(tracer.ScopeSetting.Data.Y));
        }

        [Fact]
        public void APresetWithoutArithmeticsDropsTheirColumns()
        {
            Host.Online();
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            var common = new SmuCommonSetting(Setup.GlobalContext);
            ((ISmuCommonSetting)common).AcquireAllData = true;
            var arithmetics = new ArithmeticOperationSetting(Setup.GlobalContext);
            ((IArithmeticOperationSetting)arithmetics)[0] = Operation("R", Division, "V1", "I1", true);
            var channels = new List<ISmuChannelUnitSetting> { (ISmuChannelUnitSetting)tracer.PrimarySweep.Channel };
            var datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V1"), new Descriptor("I1"));

            // The same common setting is preset twice. The second call, without arithmetics, must
            // replace the first call's columns and not add to them, leaving exactly V1 and I1 in
            // that order.
            common.PresetDataReaders(datum, channels, arithmetics);
            Assert.Contains("R", Columns(common));
            common.PresetDataReaders(datum, channels);
            Assert.Equal(new[] { "V1", "I1" }, Columns(common));
        }

        [Fact]
        public void ArmingEventCountsAreClippedToTheStepsOfTheInterlacedPass()
        {
            Host.Online();
            var tracer = Host.Sweep(Host.NewSetup(), 1);
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(5);
            tracer.PrimarySweep.Common.InterlacingCount = new IntegralQualifiedDouble(2);
            ((ISweepSetting)tracer.PrimarySweep).Interlacing.IndexNext();
            var arming = new SmuDirectSamplingTriggerOperator((SmuPrimarySweepSetting)tracer.PrimarySweep, (SmuSecondarySweepSetting)tracer.SecondarySweep);

            // Pass 1 runs 4 steps: a count of 5 is clipped to the 4 that the count test accepts.
            Assert.Equal(4, arming.ClipArmingEventCount(5));
            // The clipped value must also pass the count test, so the clip and the test cannot
            // disagree.
            Assert.True(arming.TestArmingEventCount(arming.ClipArmingEventCount(5)));
        }

        [Fact]
        public void OperationMayUseTheResultOfAnEarlierOne()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 1);
            tracer.Arithmetics[0] = Operation("R", Division, "V1", "I1", true);
            // U reads R, which comes from slot 0. At 0.5 V, R = 0.5 / 0.0005 = 1000, so U = 1000 *
            // 0.0005 = 0.5. At 0 V, R is 0 / 0 = NaN, so U is NaN too.
            tracer.Arithmetics[1] = Operation("U", Multiplication, "R", "I1", true);
            Plot(tracer, "U");

            Sample<double, double>[] samples = Host.TraceAll(tracer).Single().Samples;

            Assert.Equal(new[] { double.NaN, 0.5, 1.0 }, samples.Select(x => x.Y), new Close());
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void FiniteCirculationGivesCountTimesStepsTraces(int count)
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 2);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetFiniteCirculation(count);

            List<ITrace<double, double>> traces = Host.TraceAll(tracer);

            // With 2 secondary steps and a count of 3, the trace indices run 0, 1, 0, 1, 0, 1, and
            // the one completion marks a single clean end.
            Assert.Equal(Enumerable.Range(0, count * 2).Select(x => x % 2), traces.Select(x => x.Index));
            Assert.Null(Assert.Single(completions));
        }

        [Fact]
        public void CancelReportsNoExceptionUnlessAborted()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 2);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetFiniteCirculation(1);
            // One Trace starts the scan, so Cancel has a running scan to end.
            tracer.Trace();

            tracer.Cancel();
            // Without an Abort, Cancel adds a null entry, which reports no exception.
            Assert.Null(Assert.Single(completions));

            tracer.Abort();
            tracer.Cancel();
            // After an Abort, the second Cancel adds a second entry, and that entry holds the
            // abort exception.
            Assert.IsType<TracingAbortedException>(completions[1]);

            // Cancel only reports; the aborted scan still ends through Trace().
            Host.TraceAll(tracer);
        }

        /// <summary>IvTracer masks code 227; any other instrument error ends the scan and reaches the host.</summary>
        [Theory]
        [InlineData(227, false)]
        [InlineData(305, true)]
        public void InstrumentErrorEndsTheScanAndOnlyAnUnmaskedOneReachesTheHost(int code, bool reaches)
        {
            var instrument = Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 3);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetFiniteCirculation(1);
            // The first block comes back with samples before any error is raised.
            Assert.NotEmpty(tracer.Trace().Samples);

            instrument.RaiseError(code);

            // The block after the error is empty, so the scan has ended. In both cases exactly one
            // completion is recorded.
            Assert.Empty(tracer.Trace().Samples);
            Exception completion = Assert.Single(completions);
            if (reaches)
            {
                // The unmasked code reaches the host as an ExternalException that carries the
                // instrument's error code.
                Assert.Equal(code, Assert.IsType<ExternalException>(completion).ErrorCode);
            }
            else
            {
                Assert.Null(completion);
            }
        }

        /// <summary>Plots V1 against the named column, one pass.</summary>
        private static void Plot(IIvTracer<double, double> tracer, string y)
        {
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V1"), new Descriptor(y));
            tracer.PresetFiniteCirculation(1);
        }

        private static ArithmeticBinomialOperation Operation(string id, ArithmeticBinomialOperation.Arithmetics arithmetic, string lhs, string rhs, bool enabled)
        {
            // This builds one binomial column from its id, operator, operand names and enabled
            // flag.
            return new ArithmeticBinomialOperation(id) { Arithmetic = arithmetic, Lhs = lhs, Rhs = rhs, Enabled = enabled };
        }

        /// <summary>The column names of a zero-sample read.</summary>
        private static List<string> Columns(SmuCommonSetting common)
        {
            var key = new TraceTrackKey();
            // It reads zero samples with a null finder, so only the column key is filled. The read
            // must report success for the names to count.
            Assert.True(common.Read(0, out List<ExtendedSample<IQualifiedDouble>> samples, new NullExtendedSampleFinder<IQualifiedDouble>(), key));
            return key.Keys;
        }

        private static IEnumerable<IDescriptor> Names(IDescriptorSet data)
        {
            // This walks the set by index, because only Count and the indexer are used.
            for (int i = 0; i < data.Count; i++)
            {
                yield return data[i];
            }
        }

        /// <summary>Equal within 1e-9 of the larger magnitude (or 1e-12), NaN equal to NaN.</summary>
        private sealed class Close : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                // NaN on the left matches only NaN, and NaN on the right never matches a number
                // because its comparison is false. For example, 1.001 and 1.0010000005 differ by
                // 5e-10, which is under 1e-9 * 1.001, so they are equal. The 1e-12 floor lets
                // values near 0 match.
                return double.IsNaN(x) ? double.IsNaN(y) : Math.Abs(x - y) <= Math.Max(1e-12, 1e-9 * Math.Max(Math.Abs(x), Math.Abs(y)));
            }

            public int GetHashCode(double value)
            {
                // Values within the tolerance must hash alike, so the hash is constant and every
                // comparison falls through to Equals.
                return 0;
            }
        }
    }
}
