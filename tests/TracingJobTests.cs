using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;

namespace IvTracer.Tests
{
    /// <summary>
    /// Jobs 10, 13, 17, 18 and 19: arithmetic columns, repeat and abort, offline simulation, direct
    /// sampling, and instrument errors and interlock, driven as the host drives them.
    /// </summary>
    public class TracingJobTests
    {
        [Fact]
        public void ArithmeticColumnPlotsResistanceFromMeasuredData()
        {
            var instrument = Host.Online();
            instrument.SetResistance(1, 2200);
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 1);
            tracer.Arithmetics[0] = new ArithmeticBinomialOperation("R")
            {
                Unit = PhysicalUnit.Parse("Ohm"),
                Arithmetic = ArithmeticBinomialOperation.Arithmetics.Division,
                Lhs = "V1",
                Rhs = "I1",
                Enabled = true,
            };
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V1"), new Descriptor("R"));
            tracer.PresetFiniteCirculation(1);

            Sample<double, double>[] samples = Host.TraceAll(tracer).Single().Samples;

            Assert.Equal(PhysicalUnit.Parse("Ohm"), tracer.ScopeSetting.Unit.Y);
            Assert.Equal(new[] { 0.5, 1.0 }, samples.Skip(1).Select(x => x.X));
            Assert.All(samples.Skip(1), x => Assert.Equal(2200, x.Y, 0.01));
        }

        [Fact]
        public void AbortEndsAnInfiniteCirculationWithTracingAborted()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 2);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetInfiniteCirculation();

            // Two secondary steps a pass: five traces run into the third pass.
            for (int i = 0; i < 5; i++)
            {
                Assert.NotEmpty(tracer.Trace().Samples);
            }

            Assert.Empty(completions);
            tracer.Abort();

            // At most the block already triggered comes, then the end.
            Assert.True(Host.TraceAll(tracer).Count <= 1);
            Assert.IsType<TracingAbortedException>(Assert.Single(completions));
        }

        [Fact]
        public void OfflineTracerDrawsRandomCurvesAcrossTheScope()
        {
            Host.Offline();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 2);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetFiniteCirculation(1);

            List<ITrace<double, double>> traces = Host.TraceAll(tracer);

            // An offline instrument throws on any read, so a clean end means nothing was read.
            Assert.Null(Assert.Single(completions));
            Assert.Equal(new[] { 0, 1 }, traces.Select(x => x.Index));
            foreach (ITrace<double, double> trace in traces)
            {
                Range<double, double> scope = trace.Scoping;
                Sample<double, double>[] samples = trace.Samples;
                Assert.Equal(3, samples.Length);
                Assert.Equal(scope.Minimum.X, samples[0].X);
                Assert.Equal(scope.Maximum.X, samples[2].X);

                // Step k of 2 lies in a band a tenth of the scope high, k / 2 of the scope up.
                double floor = scope.Maximum.Y * trace.Index / 2;
                Assert.All(samples, x => Assert.InRange(x.Y, floor, floor + (scope.Maximum.Y * 0.1)));
                Assert.True(samples.Select(x => x.Y).Distinct().Count() > 1);
            }
        }

        [Fact]
        public void DirectSamplingSwitchesNoUnitThatCannotSampleAndItsTraitsSurviveThePackage()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 1);
            tracer.Arithmetics[0] = new ArithmeticBinomialOperation("R")
            {
                Arithmetic = ArithmeticBinomialOperation.Arithmetics.Division,
                Lhs = "V1",
                Rhs = "I1",
                Enabled = true,
            };
            tracer.ScopeSetting.Datum = new Sample<IDescriptor, IDescriptor>(new Descriptor("V1"), new Descriptor("R"));
            tracer.PresetFiniteCirculation(1);
            ISmuDirectSampling primary = tracer.PrimarySweep.Channel.DirectSampling;

            tracer.EnableDirectSampling();
            Sample<double, double>[] samples = Host.TraceAll(tracer).Single().Samples;
            tracer.DisableDirectSampling();

            // The simulated units cannot sample directly, so R's operands switch no sampler on and
            // R still comes from the staircase readings.
            Assert.False(primary.Supporting);
            Assert.False(primary.Enabled);
            Assert.Equal(1000, samples[2].Y, 0.01);

            tracer.StoreDirectSamplingTraits(new byte[] { 7, 0, 255 });
            Assert.Equal(new byte[] { 7, 0, 255 }, ReloadThroughPackage(setup).Tracer.RecallDirectSamplingTraits());
        }

        [Fact]
        public void InterlockOpenedDuringScanReachesTheHost()
        {
            var instrument = Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Sweep(setup, 3);
            List<Exception> completions = Host.Completions(setup);
            tracer.PresetFiniteCirculation(1);

            // The tracer listens to the instrument from the first Trace() of a scan to its end; the
            // scan ends with the block after the interlock opened, not after all three steps.
            Assert.NotEmpty(tracer.Trace().Samples);
            instrument.OpenInterlock();

            Assert.Empty(Host.TraceAll(tracer));
            Assert.IsType<InterlockOpenException>(Assert.Single(completions));
        }

        private static IIvTracerTestSetup ReloadThroughPackage(IvTracerTestSetup setup)
        {
            using (var stream = new MemoryStream())
            {
                setup.WritePackageImage(stream);
                var provider = new IvTracerTestProvider();
                var package = new Agilent.B1500.Transport.TracerTestSetup(provider.Profile.DisplayName, stream.ToArray());
                return (IIvTracerTestSetup)provider.CreateSetup("Loaded", package);
            }
        }
    }
}
