/*
 * Tests that run whole scans on the simulated instrument and check the samples against Ohm's law
 * on its loads. They cover double and current sweeps, the secondary sweep, bias channels, timing
 * and acquire-all, interlacing with polarity, and the stop range. Each test builds its rows
 * through Host, presets a single circulation and collects traces with Scan. Scan calls Trace()
 * through Next until an empty trace ends the scan, and Next aborts any call that hangs for 10 s.
 * Two tests put a RecordingUnit in Setup.GlobalContext; it forwards each written command to a
 * simulated instrument and keeps a list of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Simulation;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;

namespace IvTracer.Tests
{
    /// <summary>
    /// Jobs 4 to 9 and 11: the sweeps, the bias channels, the timing, interlacing and polarity, and
    /// the stop condition, driven as the host drives them and checked against the resistor model.
    /// </summary>
    public class SweepJobTests
    {
        [Fact]
        public void DoubleVoltageSweepGoesOutAndBack()
        {
            Host.Online();
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            tracer.PrimarySweep.Common.Mode = new Descriptor("LIN-DBL");
            // Six steps from 0.2 V to 1.2 V are (1.2 - 0.2) / (6 - 1) = 0.2 V apart, and LIN-DBL
            // sends them out and back, 12 samples in all.
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(6);
            var sweep = tracer.PrimarySweep.Channel.Function;
            sweep.Start = Host.Q(0.2);
            sweep.Stop = Host.Q(1.2);
            sweep.Compliance = Host.Q(1e-3);
            tracer.PresetFiniteCirculation(1);

            var traces = Scan(tracer);

            // 0.2 V to 1.2 V and back; above 1 V the 1 kOhm load is held at the 1 mA compliance.
            double[] volts = { 0.2, 0.4, 0.6, 0.8, 1.0, 1.2, 1.2, 1.0, 0.8, 0.6, 0.4, 0.2 };
            Assert.Single(traces);
            // Rounding to 9 and 12 places removes floating-point error from the step arithmetic
            // before the sequences are compared exactly.
            Assert.Equal(volts, traces[0].Samples.Select(s => Math.Round(s.X, 9)));
            Assert.Equal(volts.Select(v => Math.Min(v, 1.0) * 1e-3), traces[0].Samples.Select(s => Math.Round(s.Y, 12)));
        }

        [Fact]
        public void CurrentSweepGivesOhmicVoltages()
        {
            var instrument = Host.Online();
            // SMU1's load becomes 2 kOhm and its row is put in current mode; the I1/V1 datum puts
            // the forced current on X and the measured voltage, I × 2000, on Y.
            instrument.SetResistance(1, 2000);
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            tracer.ChannelConfiguration[0].Mode = new Descriptor("I");
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("I1"), new Descriptor("V1"));
            // Five steps from 0 to 1 mA are 0.25 mA apart. The 10 V compliance is above the 2 V
            // the top step needs, so no step is clipped.
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(5);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1e-3);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(10);
            tracer.PresetFiniteCirculation(1);

            var samples = Scan(tracer).Single().Samples;

            Assert.Equal(new[] { 0, 0.25e-3, 0.5e-3, 0.75e-3, 1e-3 }, samples.Select(s => Math.Round(s.X, 12)));
            // For example, 0.75 mA × 2000 Ohm = 1.5 V.
            Assert.Equal(new[] { 0, 0.5, 1.0, 1.5, 2.0 }, samples.Select(s => Math.Round(s.Y, 9)));
        }

        [Fact]
        public void SecondarySweepAppliesOneStepPerCurve()
        {
            Host.Online();
            // Three secondary steps up to 2 V give 0, 1 and 2 V on SMU2.
            var tracer = SecondarySweepRows(3, 2.0);
            tracer.PresetFiniteCirculation(1);

            var traces = Scan(tracer);

            // Y is the secondary channel's current: 0 V, 1 V, 2 V on 1 kOhm.
            Assert.Equal(new[] { 0, 1, 2 }, traces.Select(t => t.Index));
            // Each secondary step gives its own trace of the primary sweep's 3 points; SMU2 holds
            // one voltage through the whole curve, so every Y equals step × 1 mA.
            for (int step = 0; step < 3; step++)
            {
                Assert.Equal(3, traces[step].Samples.Length);
                Assert.All(traces[step].Samples, s => Assert.Equal(step * 1e-3, s.Y, 12));
            }
        }

        [Fact]
        public void BiasChannelsHoldTheirSourceAndCompliance()
        {
            Host.Online();
            var tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2", "SMU3");
            tracer.ChannelConfiguration[2].Mode = new Descriptor("I");
            // Bias channels are looked up here by a unit descriptor rather than by index.
            var voltage = tracer.Bias[new Descriptor("SMU2")].Function;
            voltage.Source = Host.Q(0.5);
            voltage.Compliance = Host.Q(0.2e-3);
            var current = tracer.Bias[new Descriptor("SMU3")].Function;
            current.Source = Host.Q(0.3e-3);
            current.Compliance = Host.Q(10);
            // V3 on X against I2 on Y plots the two bias readings; four primary steps give four
            // samples, and because neither bias changes, all four are equal.
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V3"), new Descriptor("I2"));
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(4);
            tracer.PresetFiniteCirculation(1);

            var samples = Scan(tracer).Single().Samples;

            // SMU3 forces 0.3 mA into 1 kOhm; SMU2's 0.5 V would draw 0.5 mA but is held at 0.2 mA.
            Assert.Equal(4, samples.Length);
            // 0.3 mA × 1 kOhm = 0.3 V.
            Assert.All(samples, s => Assert.Equal(0.3, s.X, 9));
            Assert.All(samples, s => Assert.Equal(0.2e-3, s.Y, 12));
        }

        [Fact]
        public void TimingGoesOutAndAcquireAllAddsEveryChannel()
        {
            var unit = new RecordingUnit();
            // The recording unit is installed before the setup is created, so the commands written
            // for this setup appear in unit.Sent.
            Setup.GlobalContext = new SetupContext(unit);
            var tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2");
            tracer.Common.Step.ApertureTime = Host.Q(10);
            tracer.Common.Step.StepTime = Host.Q(0.002);
            tracer.PrimarySweep.Common.HoldTime = Host.Q(0.05);
            tracer.Common.AcquireAllData = true;
            tracer.Bias[0].Function.Source = Host.Q(0.05);
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(3);
            tracer.PresetFiniteCirculation(1);

            Scan(tracer);

            // Last() takes the most recently sent command of each type.
            Assert.Equal(10, unit.Sent.OfType<AitHsManual>().Last().Coeff);
            Assert.Equal(3, unit.Sent.OfType<McwsParams>().Last().NumOfStep);
            Wt wt = unit.Sent.OfType<Wt>().Last();
            Assert.Equal(0.05, wt.HoldTimeValue, 9);
            Assert.Equal(0.002, wt.StepDelayTimeValue, 9);
            // Each sample also carries the bias channel's V and I: 50 mV and 50 uA on 1 kOhm.
            List<string> names = tracer.Recorder.LastTrack.Key.Keys;
            Assert.Equal(new[] { "I1", "I2", "V1", "V2" }, names.OrderBy(name => name));
            // Single() fails unless exactly one curve was recorded; names.IndexOf finds a column's
            // position in each sample's Values.
            Assert.All(tracer.Recorder.LastTrack.Value.Single(), s =>
            {
                Assert.Equal(0.05, s.Values[names.IndexOf("V2")].Value, 9);
                Assert.Equal(0.05e-3, s.Values[names.IndexOf("I2")].Value, 12);
            });

            // A step time too short for any aperture keeps the smallest coefficient, 1.
            tracer.Common.Step.StepTime = Host.Q(0);
            // Only the step time changes and no scan runs; the aperture coefficient is read back
            // from the tracer.
            Assert.Equal(1, tracer.Common.Step.ApertureTime.Value);
        }

        [Fact]
        public void InterlacedPassesMergeIntoOneCurvePerPolarityLeg()
        {
            var unit = new RecordingUnit();
            Setup.GlobalContext = new SetupContext(unit);
            var tracer = Host.Rows(Host.NewSetup(), "SMU1");
            // Five steps from 0 to 1 V are 0.25 V apart. An interlacing count of 2 adds a second
            // pass, and NEGTOPOS adds a negative leg.
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(5);
            tracer.PrimarySweep.Common.InterlacingCount = new IntegralQualifiedDouble(2);
            tracer.PrimarySweep.Common.Polarity = new Descriptor("NEGTOPOS");
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.PresetFiniteCirculation(1);

            var traces = Scan(tracer);

            // Pass 1 lays 4 points between the 5 of pass 0; leg 1 mirrors leg 0 to negative volts.
            double[] volts = Enumerable.Range(0, 9).Select(i => i * 0.125).ToArray();
            // Four traces come back, indexed 0 and 1 for each leg. traces[2] holds the nine points
            // 0.125 V apart from 0 to 1 V, and traces[3] holds the same points negated, each
            // carrying a current of -V × 1 mA.
            Assert.Equal(new[] { 0, 1, 0, 1 }, traces.Select(t => t.Index));
            Assert.Equal(volts, traces[2].Samples.Select(s => Math.Round(s.X, 9)));
            Assert.Equal(volts.Select(v => -v), traces[3].Samples.Select(s => Math.Round(s.X, 9)));
            Assert.Equal(volts.Select(v => -v * 1e-3), traces[3].Samples.Select(s => Math.Round(s.Y, 12)));
            // The sweep parameters go out with 5 steps for pass 0 and one step fewer for pass 1.
            Assert.Equal(new[] { 5, 4 }, unit.Sent.OfType<McwsParams>().Select(c => c.NumOfStep).Distinct());
        }

        [Fact]
        public void StopRangeEndsTheScanAfterTheBlockOutsideIt()
        {
            Host.Online();
            // Four secondary steps up to 3 V put 0, 1, 2 and 3 mA on Y; the stop range admits Y
            // only up to 1.5 mA.
            var tracer = SecondarySweepRows(4, 3.0);
            tracer.StopCondition.StopRange = new Range<double, double>(new Sample<double, double>(-1, -1), new Sample<double, double>(1, 1.5e-3));
            tracer.PresetFiniteCirculation(1);

            // Step 2 (2 mA) is the first block with a sample outside; step 3 is not measured.
            Assert.Equal(new[] { 0, 1, 2 }, Scan(tracer).Select(t => t.Index));

            // With the stop range cleared, the same tracer scans again and delivers all four
            // steps.
            tracer.StopCondition.Nullify();
            Assert.Equal(new[] { 0, 1, 2, 3 }, Scan(tracer).Select(t => t.Index));
        }

        /// <summary>
        /// Calls <see cref="Next"/> until the empty trace (at most 1000 times) and returns the others.
        /// </summary>
        internal static List<ITrace<double, double>> Scan(ITracer<double, double> tracer)
        {
            var traces = new List<ITrace<double, double>>();
            // The cap of 1000 calls makes a scan that never ends throw instead of looping without
            // end.
            for (int i = 0; i < 1000; i++)
            {
                ITrace<double, double> trace = Next(tracer);
                // The empty trace marks the end of the scan and is not added to the list.
                if (trace.Samples.Length == 0)
                {
                    return traces;
                }

                traces.Add(trace);
            }

            throw new InvalidOperationException("The scan did not end.");
        }

        /// <summary>
        /// One Trace() call; a call still running after 10 s (a read the instrument never answers
        /// waits for ever) is aborted and fails the test.
        /// </summary>
        internal static ITrace<double, double> Next(ITracer<double, double> tracer)
        {
            // Trace() runs on a pool task so this thread can time it out. On timeout, Abort() is
            // called and the call is waited for again without a limit before the TimeoutException
            // is thrown. If the call itself fails, Wait and Result rethrow its exception wrapped
            // in an AggregateException.
            Task<ITrace<double, double>> call = Task.Run(() => tracer.Trace());
            if (!call.Wait(TimeSpan.FromSeconds(10)))
            {
                tracer.Abort();
                call.Wait();
                throw new TimeoutException("Trace() did not return.");
            }

            return call.Result;
        }

        /// <summary>
        /// SMU1 sweeps 0 to 1 V in 3 points; SMU2 steps 0 V to <paramref name="stop"/> in
        /// <paramref name="steps"/> steps; the scope's Y is SMU2's current.
        /// </summary>
        internal static IIvTracer<double, double> SecondarySweepRows(int steps, double stop)
        {
            // SMU1 steps 0, 0.5 and 1 V. Both sweeps get a 10 mA compliance, above the 3 mA that
            // the largest secondary stop used here (3 V on 1 kOhm) draws.
            var tracer = Host.Rows(Host.NewSetup(), "SMU1", "SMU2");
            tracer.ChannelConfiguration[1].Function = new Descriptor("SECONDARY_SWEEP");
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V1"), new Descriptor("I2"));
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(3);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.SecondarySweep.Common.StepCount = new IntegralQualifiedDouble(steps);
            tracer.SecondarySweep.Channel.Function.Stop = Host.Q(stop);
            tracer.SecondarySweep.Channel.Function.Compliance = Host.Q(0.01);
            return tracer;
        }

        /// <summary>The simulated E5270B, keeping a list of the commands written to it.</summary>
        private sealed class RecordingUnit : IControlUnitIO, ICommandWriter
        {
            /// <summary>
            /// Every member passes through to this inner instrument; only Write also records what
            /// it is given.
            /// </summary>
            private readonly SimulatedE5270B instrument = new SimulatedE5270B();

            public List<ICommand> Sent { get; } = new List<ICommand>();

            /// <summary>
            /// Handlers are attached to the inner instrument itself; the wrapper raises no events
            /// of its own.
            /// </summary>
            public event EventHandler ErrorOccurred
            {
                add { this.instrument.ErrorOccurred += value; }
                remove { this.instrument.ErrorOccurred -= value; }
            }

            public event EventHandler InterlockOpened
            {
                add { this.instrument.InterlockOpened += value; }
                remove { this.instrument.InterlockOpened -= value; }
            }

            public void Write(ICommand command)
            {
                // The command is recorded before it is passed on, so Sent keeps it even if the
                // instrument's write throws.
                this.Sent.Add(command);
                this.instrument.Write(command);
            }

            /// <summary>
            /// These calls are forwarded without being recorded, so Sent lists only the commands
            /// given to Write.
            /// </summary>
            public void AssertOnline() => this.instrument.AssertOnline();
            public void ClearBuffer() => this.instrument.ClearBuffer();
            public void ClearError() => this.instrument.ClearError();
            public void EnterExtendedCommandMode() => this.instrument.EnterExtendedCommandMode();
            public void ExitExtendedCommandMode() => this.instrument.ExitExtendedCommandMode();
            public void OpenQueue() => this.instrument.OpenQueue();
            public void FlushQueue() => this.instrument.FlushQueue();
            public IDisposable LockContext() => this.instrument.LockContext();
            public void WriteAb() => this.instrument.WriteAb();
            public string ReadItem(int timeout) => this.instrument.ReadItem(timeout);
        }
    }
}
