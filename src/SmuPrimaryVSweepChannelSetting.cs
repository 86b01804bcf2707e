/*
 * Is the abstract base for primary SMU channel settings that force a swept voltage; subclasses
 * supply start, stop, compliance and a range predicate. From these it predicts minimum and maximum
 * voltage and current bounds through the nominal values of the traits' ranges. It also builds
 * channel data decoders: one overload decodes both measured current and voltage, and the other
 * returns a generator for the forced voltage and decodes only current. The generator chosen
 * depends on the stepping sweep's interlaced step count and mode.
 */
using System;

using Agilent.B1500.Analysis;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public abstract class SmuPrimaryVSweepChannelSetting : SmuPrimarySweepChannelSetting
    {
        public class Default
        {
            public const double Start = 0d;
            public const double Stop = 0d;
            public const double Compliance = 100E-6;
            public const double PowerCompliance = 0d;
        }

        protected abstract double GetStartSetting();
        protected abstract double GetStopSetting();
        protected abstract double GetComplianceSetting();
        protected abstract ISmuVsRangePredicate CreateRangePredicate();

        protected SmuPrimaryVSweepChannelSetting(
            ISetupContext context,
            Smu smu,
            ISmuSweepPredicate stepping)
            : base(context, smu, stepping, new SmuIVDirectSamplerFactory())
        {
        }

        protected SmuPrimaryVSweepChannelSetting(SmuPrimaryVSweepChannelSetting x)
            : base(x)
        {
        }

        /// <summary>
        /// Equal endpoints map to one nominal value. A log sweep runs from the smaller-magnitude
        /// endpoint to the signed nominal of the larger one. Same-sign endpoints run from 0.
        /// Endpoints of opposite sign map to a symmetric span; for example, start -1 and stop 3
        /// give -N to +N, where N is the nominal for 3.
        /// </summary>
        public override void PredicateVRange(ref double minimum, ref double maximum)
        {
            double start = this.GetStartSetting();
            double stop = this.GetStopSetting();
            if (start == stop)
            {
                Map(SmuVsRangeNominalValueFinder.Find(Traits, start), ref minimum, ref maximum);
            }
            else if (this.stepping.PredicateSweepSetting().Mode is LogSweepMode)
            {
                double maxAbs = AbsMax(start, stop);
                Map(AbsMin(start, stop), Math.Sign(maxAbs) * SmuVsRangeNominalValueFinder.Find(Traits, maxAbs), ref minimum, ref maximum);
            }
            else if (start * stop >= 0)
            {
                double maxAbs = AbsMax(start, stop);
                Map(0, Math.Sign(maxAbs) * SmuVsRangeNominalValueFinder.Find(Traits, maxAbs), ref minimum, ref maximum);
            }
            else
            {
                double minAbs = AbsMin(start, stop);
                double maxAbs = AbsMax(start, stop);
                double nominal = SmuVsRangeNominalValueFinder.Find(Traits, maxAbs);
                Map(Math.Sign(minAbs) * nominal, Math.Sign(maxAbs) * nominal, ref minimum, ref maximum);
            }
        }

        public override void PredicateIRange(ref double minimum, ref double maximum)
        {
            // The current bounds come from the nominal of the range that holds the compliance.
            Map(SmuIsRangeNominalValueFinder.Find(Traits, this.GetComplianceSetting()), ref minimum, ref maximum);
        }

        protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum)
        {
            // Current decoder first, then voltage; this order is fixed for consumers of the array.
            return new ChannelDataDecoder[] { CreateImDataDecoder(iDatum), CreateVmDataDecoder(vDatum) };
        }

        protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source)
        {
            // The forced voltage is produced by the generator, so only current is left to decode.
            source = this.CreateVsDataGenerator(vDatum);
            return new ChannelDataDecoder[] { CreateImDataDecoder(iDatum) };
        }

        private ChannelDataGenerator CreateVsDataGenerator(DatumDescriptor vDatum)
        {
            double start;
            double stop;
            this.PredicateInterlacedSweepRange(out start, out stop);

            var sweep = this.stepping.PredicateSweepSetting();
            // Fewer than 2 interlaced steps means a constant bias at `start`; otherwise a sweep
            // generator receives the log flag, the double-sweep flag (linear or log double), both
            // endpoints and the step count.
            if (sweep.InterlacedStepCount < 2)
            {
                return new SmuVBiasDataGenerator(vDatum, this.Traits, this.CreateRangePredicate(), start);
            }
            return new SmuVSweepDataGenerator(vDatum, this.Traits, this.CreateRangePredicate(), sweep.Mode is LogSweepMode, sweep.Mode is LinearDoubleSweepMode || sweep.Mode is LogDoubleSweepMode, start, stop, sweep.InterlacedStepCount);
        }
    }
}
