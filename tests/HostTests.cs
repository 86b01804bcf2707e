using Xunit;

namespace IvTracer.Tests
{
    public class HostTests
    {
        [Fact]
        public void VoltageSweepGivesOhmicCurrents()
        {
            Host.Online();
            var setup = Host.NewSetup();
            var tracer = Host.Rows(setup, "SMU1");
            tracer.PrimarySweep.Common.StepCount = new Agilent.B1500.DataModels.IntegralQualifiedDouble(11);
            tracer.PrimarySweep.Channel.Function.Stop = Host.Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Host.Q(0.01);
            tracer.PresetFiniteCirculation(1);

            var traces = Host.TraceAll(tracer);

            Assert.Single(traces);
            Assert.Equal(11, traces[0].Samples.Length);
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal(i * 0.1, traces[0].Samples[i].X, 9);
                Assert.Equal(i * 0.1e-3, traces[0].Samples[i].Y, 12);
            }
        }
    }
}
