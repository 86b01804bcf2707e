// The host's part: what the host test program does with the plug-in, in one short console program.
using System;
using System.Globalization;
using System.IO;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Simulation;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace IvTraceExample
{
    /// <summary>
    /// Every step runs in order on one thread; only the completion handler is called back by the
    /// setup.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Always returns 0, so a failure in any step ends the program with an exception rather
        /// than an exit code.
        /// </summary>
        private static int Main()
        {
            // Start-up: the context with the simulated E5270B and its SMUs (SMU1 HPSMU, SMU2-SMU4 MPSMU).
            Setup.GlobalContext = new SetupContext(new SimulatedE5270B());

            var provider = new IvTracerTestProvider();
            Console.WriteLine("Test method: {0} - {1}", provider.Profile.DisplayName, provider.Profile.Description);

            var setup = provider.CreateSetup();
            // A null Exception in the completion arguments is printed as normal completion;
            // otherwise only its message is shown.
            setup.TracingCompleted += (sender, args) =>
                Console.WriteLine("Completed: {0}", args.Exception == null ? "normally" : args.Exception.Message);
            // The cast throws InvalidCastException if the setup from this provider does not
            // implement IIvTracerTestSetup.
            IIvTracer<double, double> tracer = ((IIvTracerTestSetup)setup).Tracer;

            // Channel rows: SMU1 primary sweep (the first row), SMU2 secondary sweep, SMU3 bias; all voltage.
            IDescriptorSet units = tracer.ChannelConfiguration.EnumerateAssignableUnits();
            tracer.ChannelConfiguration.Insert(0, units[0]);
            // Insert returns the inserted row, so its function can be changed in the same
            // statement; the other two rows keep the function they get on insertion.
            tracer.ChannelConfiguration.Insert(1, units[1]).Function = new Descriptor("SECONDARY_SWEEP");
            tracer.ChannelConfiguration.Insert(2, units[2]);

            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(11);
            ISmuPrimarySweepChannelSetting primary = tracer.PrimarySweep.Channel.Function;
            primary.Start = new FullScaleQualifiedDouble(0.0);
            primary.Stop = new FullScaleQualifiedDouble(1.0);
            primary.Compliance = new FullScaleQualifiedDouble(0.01);

            tracer.SecondarySweep.Common.StepCount = new IntegralQualifiedDouble(3);
            tracer.SecondarySweep.Channel.Function.Start = new FullScaleQualifiedDouble(0.0);
            tracer.SecondarySweep.Channel.Function.Stop = new FullScaleQualifiedDouble(2.0);

            tracer.Bias[0].Function.Source = new FullScaleQualifiedDouble(0.5);

            Console.WriteLine("Scope: X = {0}, Y = {1}", tracer.ScopeSetting.Datum.X.Name, tracer.ScopeSetting.Datum.Y.Name);

            tracer.PresetFiniteCirculation(1);
            // Trace is called until it returns one with no samples, which ends the loop; that
            // empty trace is not printed.
            for (ITrace<double, double> trace = tracer.Trace(); trace.Samples.Length > 0; trace = tracer.Trace())
            {
                Console.WriteLine("Step {0}:", trace.Index);
                foreach (Sample<double, double> sample in trace.Samples)
                {
                    // InvariantCulture keeps the decimal point fixed whatever the machine's
                    // locale; G6 prints at most six significant digits.
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  X = {0,8:G6}  Y = {1,12:G6}", sample.X, sample.Y));
                }
            }

            // Save the setup as a package and load it again.
            byte[] image;
            using (var stream = new MemoryStream())
            {
                setup.WritePackageImage(stream);
                // ToArray copies the written bytes out while the stream is still open inside the
                // block.
                image = stream.ToArray();
            }

            var package = new Agilent.B1500.Transport.TracerTestSetup(provider.Profile.DisplayName, image);
            // The printed values can be checked against the ones set above: 0 to 1 V in 11 steps,
            // 3 secondary steps to 2 V, bias 0.5 V.
            var loaded = (IIvTracerTestSetup)provider.CreateSetup("Loaded", package);
            ISmuPrimarySweepChannelSetting restored = loaded.Tracer.PrimarySweep.Channel.Function;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "Loaded package: primary sweep {0} V to {1} V in {2} steps, {3} secondary steps to {4} V, bias {5} V",
                restored.Start.Value, restored.Stop.Value, loaded.Tracer.PrimarySweep.Common.StepCount.Value,
                loaded.Tracer.SecondarySweep.Common.StepCount.Value, loaded.Tracer.SecondarySweep.Channel.Function.Stop.Value,
                loaded.Tracer.Bias[0].Function.Source.Value));
            return 0;
        }
    }
}
