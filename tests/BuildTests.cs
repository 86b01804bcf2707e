using Xunit;

namespace IvTracer.Tests
{
    public class BuildTests
    {
        [Fact]
        public void PluginAssemblyLoads()
        {
            Assert.NotNull(typeof(Agilent.B1500.Test.Methods.TracerTest.LormeTix.IvTracerTestProvider).Assembly);
        }
    }
}
