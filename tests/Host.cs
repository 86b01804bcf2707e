using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Simulation;
using Agilent.B1500.Test.Methods.TracerTest.LormeTix;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Xunit;

// Setup.GlobalContext is one static for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IvTracer.Tests
{
    /// <summary>
    /// Does the host's part for the tests: a context on a fresh simulated E5270B (or offline) as the
    /// global context, a setup from the provider, channel rows, and tracing until the empty trace.
    /// </summary>
    internal static class Host
    {
        public static SimulatedE5270B Online()
        {
            var instrument = new SimulatedE5270B();
            Setup.GlobalContext = new SetupContext(instrument);
            return instrument;
        }

        public static void Offline()
        {
            Setup.GlobalContext = new SetupContext(new OfflineControlUnit());
        }

        public static IvTracerTestSetup NewSetup()
        {
            return (IvTracerTestSetup)new IvTracerTestProvider().CreateSetup();
        }

        /// <summary>
        /// Inserts one row per named unit ("SMU1" ...), in order; the first becomes the primary sweep
        /// and the rest bias channels.
        /// </summary>
        public static IIvTracer<double, double> Rows(IvTracerTestSetup setup, params string[] units)
        {
            IIvTracer<double, double> tracer = ((IIvTracerTestSetup)setup).Tracer;
            for (int i = 0; i < units.Length; i++)
            {
                tracer.ChannelConfiguration.Insert(i, new Descriptor(units[i]));
            }

            return tracer;
        }

        public static IQualifiedDouble Q(double value)
        {
            return new FullScaleQualifiedDouble(value);
        }

        /// <summary>
        /// SMU1 sweeps 0, 0.5, 1 V (10 mA compliance) as the primary sweep; SMU2 is the secondary
        /// sweep, 0 to 1 V in the given number of steps.
        /// </summary>
        public static IIvTracer<double, double> Sweep(IvTracerTestSetup setup, int secondarySteps)
        {
            IIvTracer<double, double> tracer = Rows(setup, "SMU1", "SMU2");
            tracer.ChannelConfiguration[1].Function = new Descriptor("SECONDARY_SWEEP");
            tracer.PrimarySweep.Common.StepCount = new IntegralQualifiedDouble(3);
            tracer.PrimarySweep.Channel.Function.Stop = Q(1.0);
            tracer.PrimarySweep.Channel.Function.Compliance = Q(0.01);
            tracer.SecondarySweep.Common.StepCount = new IntegralQualifiedDouble(secondarySteps);
            tracer.SecondarySweep.Channel.Function.Stop = Q(1.0);
            return tracer;
        }

        /// <summary>The exception (null for none) of every TracingCompleted the setup raises.</summary>
        public static List<Exception> Completions(IvTracerTestSetup setup)
        {
            var completions = new List<Exception>();
            setup.TracingCompleted += (sender, args) => completions.Add(args.Exception);
            return completions;
        }

        /// <summary>
        /// Calls Trace() until it returns the empty trace (at most 1000 times) and returns the others.
        /// </summary>
        public static List<ITrace<double, double>> TraceAll(ITracer<double, double> tracer)
        {
            var traces = new List<ITrace<double, double>>();
            for (int i = 0; i < 1000; i++)
            {
                ITrace<double, double> trace = tracer.Trace();
                if (trace.Samples.Length == 0)
                {
                    return traces;
                }

                traces.Add(trace);
            }

            throw new System.InvalidOperationException("no end of scan");
        }
    }
}
