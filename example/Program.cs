// The host's part: placeholder until the stand-ins can run a trace.
namespace IvTraceExample
{
    internal static class Program
    {
        private static void Main()
        {
            var provider = new Agilent.B1500.Test.Methods.TracerTest.LormeTix.IvTracerTestProvider();
            System.Console.WriteLine(provider);
        }
    }
}
