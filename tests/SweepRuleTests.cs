using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;

namespace IvTracer.Tests
{
    /// <summary>
    /// The rules the sweep jobs rest on: sweep points, interlacing and curve numbering, compliance
    /// and power limits, the stop condition, and the kept curves when the step count shrinks.
    /// </summary>
    public class SweepRuleTests
    {
        [Theory]
        [InlineData("LIN-SGL", 3, new[] { 0.01, 0.505, 1.0 }, 0.495)]
        [InlineData("LOG-SGL", 3, new[] { 0.01, 0.1, 1.0 }, double.NaN)]
        [InlineData("LOG-DBL", 3, new[] { 0.01, 0.1, 1.0, 1.0, 0.1, 0.01 }, double.NaN)]
        [InlineData("LIN-DBL", 1, new[] { 0.01, 0.01 }, 0.0)]
        public void SweepPointsFollowModeAndStepCount(string mode, int steps, double[] volts, double step)
        {
            Host.Online();
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            tracer.PrimarySweep.Common.Mode = new Descriptor(mode);
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(steps);
            var sweep = tracer.PrimarySweep.Channel.Function;
            sweep.Start = Host.Q(0.01);
            sweep.Stop = Host.Q(1.0);
            sweep.Compliance = Host.Q(0.01);
            tracer.PresetFiniteCirculation(1);

            var samples = SweepJobTests.Scan(tracer).Single().Samples;

            // X is worked out by the plug-in, Y measured by the instrument: both must agree.
            Assert.Equal(volts, samples.Select(s => Math.Round(s.X, 9)));
            Assert.Equal(volts.Select(v => v * 1e-3), samples.Select(s => Math.Round(s.Y, 12)));
            Assert.Equal(step, Math.Round(sweep.Step.Value, 9));
        }

        [Fact]
        public void InterlacedDoubleSweepKeepsBothHalvesInOrder()
        {
            Host.Online();
            var tracer = InterlacedDoubleSweepRow();

            var traces = SweepJobTests.Scan(tracer);

            // Three passes of 0.3 V steps, offset by 0.1 V, give 0 to 0.9 V by 0.1 V and back.
            double[] up = Enumerable.Range(0, 10).Select(i => Math.Round(i * 0.1, 9)).ToArray();
            Assert.Equal(new[] { 8, 14, 20 }, traces.Select(t => t.Samples.Length));
            Assert.Equal(up.Concat(up.Reverse()), traces[2].Samples.Select(s => Math.Round(s.X, 9)));
        }

        [Fact]
        public void InterlacedPassesAreLaidWithoutGapsAndMirroredOnTheWayBack()
        {
            Host.Online();
            var tracer = InterlacedDoubleSweepRow();
            tracer.PresetFiniteCirculation(2);
            var passes = new List<RetrievalSetting>();
            for (int block = 0; block < 3; block++)
            {
                SweepJobTests.Next(tracer);
                passes.Add((RetrievalSetting)tracer.RetrievalSetting);
            }

            SweepJobTests.Scan(tracer);

            // The blocks that follow: passes 1, 2 and (second round) 0 of 3. Passes after the
            // first run one step fewer each way; the way back starts at 4 + 2 * 3 = 10, right
            // after the 10 positions out, with its offsets mirrored.
            Assert.Equal(new[] { 6, 6, 8 }, passes.Select(r => r.SampleCount));
            Assert.Equal(new[] { 1, 2, 0 }, passes.Select(r => Interlace.PredicateDirectionalOffset(true, r)));
            Assert.Equal(new[] { 2, 1, 0 }, passes.Select(r => Interlace.PredicateDirectionalOffset(false, r)));
            Assert.All(passes, r => Assert.Equal(10, Interlace.PredicateCompleteAlignment(r)));
        }

        [Fact]
        public void CurvesAreNumberedByStepThenPolarityLeg()
        {
            Host.Online();
            var tracer = SweepJobTests.SecondarySweepRows(2, 1.0);
            tracer.PrimarySweep.Common.Polarity = new Descriptor("NEGTOPOS");
            tracer.PrimarySweep.Common.InterlacingCount = new IntegralQualifiedDouble(2);
            tracer.PresetFiniteCirculation(1);

            var traces = SweepJobTests.Scan(tracer);

            // Curve = secondary step * 2 + leg, for each interlacing pass; Y is the step's current.
            Assert.Equal(new[] { 0, 1, 2, 3, 0, 1, 2, 3 }, traces.Select(t => t.Index));
            Assert.Equal(new[] { 1, -1, 1, -1 }, traces.Skip(4).Select(t => Math.Sign(t.Samples.Last().X)));
            Assert.Equal(new[] { 0, 0, 1e-3, 1e-3 }, traces.Skip(4).Select(t => Math.Round(t.Samples.Last().Y, 12)));

            // A retrieval taken on leg 1 still holds 2 steps * 2 legs.
            var sweep = (ISweepSetting)tracer.PrimarySweep;
            Assert.Equal(1, sweep.Duplex.IndexNext());
            Assert.Equal(4, new RetrievalSetting(sweep, (IStepSetting)tracer.SecondarySweep, default(Range<double, double>), false).StepCount);
        }

        [Theory]
        [InlineData("SMU1", 1.0, 20.0)]
        [InlineData("SMU2", 0.1, 2.0)]
        public void CompliancesAreClippedToTheModule(string unit, double maxCurrent, double maxPower)
        {
            Host.Online();
            var sweep = Host.Rows(Host.NewSetup(), unit).PrimarySweep.Channel.Function;

            sweep.Compliance = Host.Q(5);
            sweep.PowerCompliance = Host.Q(100);

            // HPSMU: 1 A and 20 W; MPSMU: 100 mA and 2 W.
            Assert.Equal(maxCurrent, sweep.Compliance.Value, 9);
            Assert.Equal(maxPower, sweep.PowerCompliance.Value, 9);
        }

        [Fact]
        public void ComplianceAndSweepEndLimitEachOtherUnlessPowerIsLimited()
        {
            Host.Online();
            var sweep = Host.Rows(Host.NewSetup(), "SMU1").PrimarySweep.Channel.Function;

            // The HPSMU carries 50 mA up to 200 V and 0.5 A up to 40 V.
            sweep.Compliance = Host.Q(0.5);
            sweep.Stop = Host.Q(150);
            Assert.Equal(0.05, sweep.Compliance.Value, 9);
            sweep.Compliance = Host.Q(0.5);
            Assert.Equal(40, sweep.Stop.Value, 9);

            // With a power compliance neither cuts the other.
            sweep.PowerCompliance = Host.Q(10);
            sweep.Stop = Host.Q(150);
            Assert.Equal(0.5, sweep.Compliance.Value, 9);
            sweep.Compliance = Host.Q(0.5);
            Assert.Equal(150, sweep.Stop.Value, 9);
        }

        [Fact]
        public void VoltageSweepComplianceRangeIsAnOfferedOne()
        {
            Host.Online();
            var sweep = Host.Rows(Host.NewSetup(), "SMU1").PrimarySweep.Channel.Function;

            Assert.True(sweep.ComplianceRanges.Contains(sweep.ComplianceRange), sweep.ComplianceRange.Name);
        }

        [Fact]
        public void ZeroWidthStopRangeStopsNothing()
        {
            Host.Online();
            var tracer = SweepJobTests.SecondarySweepRows(3, 2.0);
            var corner = new Sample<double, double>(5, 5);
            tracer.StopCondition.StopRange = new Range<double, double>(corner, corner);
            tracer.PresetFiniteCirculation(1);

            // Every sample lies outside the point (5, 5), but a range whose corners meet is none.
            Assert.True(tracer.StopCondition.IsNull);
            Assert.Equal(new[] { 0, 1, 2 }, SweepJobTests.Scan(tracer).Select(t => t.Index));
        }

        [Fact]
        public void FewerSecondaryStepsMidScanLeaveNoStaleCurve()
        {
            Host.Online();
            var tracer = SweepJobTests.SecondarySweepRows(4, 3.0);
            tracer.PresetFiniteCirculation(2);
            Assert.Equal(new[] { 0, 1, 2, 3 }, Enumerable.Range(0, 4).Select(i => SweepJobTests.Next(tracer).Index));

            // The block already triggered still has 4 steps; the change makes the next one
            // non-traceable, so the kept curves are emptied down to the 2 steps left.
            tracer.SecondarySweep.Common.StepCount = new IntegralQualifiedDouble(2);
            Assert.Equal(0, SweepJobTests.Next(tracer).Index);
            int blocks = 0;
            for (var trace = SweepJobTests.Next(tracer); trace.Samples.Length > 0 && blocks < 20; trace = SweepJobTests.Next(tracer), blocks++)
            {
                Assert.InRange(trace.Index, 0, 1);
                Assert.Equal(2, tracer.Recorder.LastTrack.Value.Length);
            }

            Assert.InRange(blocks, 1, 19);
        }

        [Fact]
        public void PulsedCommonSendsThePulseTiming()
        {
            Host.Online();
            var common = new SmuCommonSetting(Setup.GlobalContext);
            ((ISmuCommonSetting)common).Step.StepTime = Host.Q(0.002);
            ((ISmuCommonSetting)common).Pulse.PulsePeriod = Host.Q(0.01);

            Assert.Equal(0.002, CollectWt(common).StepDelayTimeValue, 9);
            common.Pulsed = true;
            Wt wt = CollectWt(common);
            Assert.Equal(0.01, wt.DelayTimeValue + wt.StepDelayTimeValue, 9);

            var pulse = (SmuPulseCommonSetting)((ISmuCommonSetting)common).Pulse;

            // The primary sweep switches to the pulse sweep and back.
            var primary = new SmuPrimarySweepSetting(Setup.GlobalContext, pulse);
            primary.Pulsed = true;
            Assert.True(primary.Pulsed);
            Assert.IsType<SmuPrimaryPulseSweepCommonSetting>(primary.Common);
            primary.Pulsed = false;
            Assert.IsType<SmuPrimaryStaircaseSweepCommonSetting>(primary.Common);
        }

        [Fact]
        public void PulseApertureAndDelayStayInsideTheFirstPeak()
        {
            Host.Online();
            var pulse = new SmuPulseCommonSetting(Setup.GlobalContext);
            var monitor = (ISmuMonitorCommonSetting)pulse;

            // The offered 10 us aperture takes the smallest 50 us step, not none.
            monitor.ApertureTime = Host.Q(10e-6);
            Assert.Equal(50e-6, monitor.ApertureTime.Value, 9);

            // Clipped to a peak ending at 1.49 ms, the aperture takes the 50 us step below it.
            var peak = new PeakTiming { PeakEnd = Host.Q(1.49e-3) };
            pulse.Associate(enabled => new ISmuPulseChannelTiming[] { peak });
            monitor.ApertureTime = Host.Q(2e-3);
            Assert.Equal(1.45e-3, monitor.ApertureTime.Value, 9);

            // When the peak moves earlier, conforming pulls the delay back so the aperture ends inside it.
            monitor.ApertureTime = Host.Q(0.5e-3);
            monitor.ApertureDelay = Host.Q(0.9e-3);
            peak.PeakEnd = Host.Q(1.0e-3);
            ((ISmuPulseTimingConformable)pulse).ConformToConstraints();
            Assert.Equal(0.5e-3, monitor.ApertureTime.Value, 9);
            Assert.Equal(0.5e-3, monitor.ApertureDelay.Value, 9);
        }

        /// <summary>SMU1 sweeps 0 to 0.9 V and back in 4 steps, interlaced 3 times.</summary>
        private static IIvTracer<double, double> InterlacedDoubleSweepRow()
        {
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            tracer.PrimarySweep.Common.Mode = new Descriptor("LIN-DBL");
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(4);
            tracer.PrimarySweep.Common.InterlacingCount = new IntegralQualifiedDouble(3);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(0.9);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.PresetFiniteCirculation(1);
            return tracer;
        }

        private static Wt CollectWt(SmuCommonSetting common)
        {
            var commands = new List<ICommandCache>();
            common.Collect(commands);
            return commands.Select(c => c.Cache()).OfType<Wt>().Single();
        }

        /// <summary>The pulse timing of one channel, as the pulse common setting's predicate hands it on.</summary>
        private sealed class PeakTiming : ISmuPulseChannelTiming
        {
            public IQualifiedDouble PeakStart { get; set; } = Host.Q(0);
            public IQualifiedDouble PeakEnd { get; set; }
            public IQualifiedDouble MinPeriod { get; set; } = Host.Q(0);
        }
    }
}
