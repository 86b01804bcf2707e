/*
 * Defines the base for secondary channels that sweep voltage: derived classes supply the four
 * voltage bias settings and the start and stop values. The voltage range is worked out from the
 * sign and magnitude of start and stop. The current range comes from the zero bias setting. Static
 * accessors let derived copy constructors read another instance's protected settings.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public abstract class SmuSecondaryVSweepChannelSetting : SmuSecondarySweepChannelSetting
    {
        protected abstract SmuVBiasChannelSetting VStart
        {
            get;
        }

        protected abstract SmuVBiasChannelSetting VStop
        {
            get;
        }

        protected abstract SmuVBiasChannelSetting VStep
        {
            get;
        }

        protected abstract SmuVBiasChannelSetting VZero
        {
            get;
        }

        protected abstract double GetStartSetting();

        protected abstract double GetStopSetting();

        protected SmuSecondaryVSweepChannelSetting(ISetupContext context, Smu smu, IStepSetting stepping)
            : base(context, smu, stepping)
        {}

        protected SmuSecondaryVSweepChannelSetting(SmuSecondaryVSweepChannelSetting x)
            : base(x)
        {}

        public override void PredicateVRange(ref double minimum, ref double maximum)
        {
            double start = this.GetStartSetting();
            double stop = this.GetStopSetting();
            // A zero at either end gives a product of 0 and takes this one-sided branch.
            if (start * stop >= 0.0)
            {
                double largest = InstrumentalSetting.AbsMax(start, stop);
                // Start 1 and stop 3 give a range from 0 to +R, where R is the nominal range found
                // for 3; start -3 and stop -1 give 0 to -R. Both ends at 0 give 0 to 0.
                InstrumentalSetting.Map(0.0, Math.Sign(largest) * SmuVsRangeNominalValueFinder.Find(this.Traits, largest), ref minimum, ref maximum);
            }
            else
            {
                double smallest = InstrumentalSetting.AbsMin(start, stop);
                double largest = InstrumentalSetting.AbsMax(start, stop);
                // Both ends use the nominal range of the larger magnitude, so start -1 and stop 3
                // give -R to +R with R found for 3.
                double symmetricLimit = SmuVsRangeNominalValueFinder.Find(this.Traits, largest);
                InstrumentalSetting.Map(Math.Sign(smallest) * symmetricLimit, Math.Sign(largest) * symmetricLimit, ref minimum, ref maximum);
            }
        }

        public override void PredicateIRange(ref double minimum, ref double maximum)
        {
            // The current range is taken from the zero bias setting alone.
            this.Zero.PredicateIRange(ref minimum, ref maximum);
        }

        /// <summary>
        /// Static so that a derived class can reach these protected members through a base-typed
        /// argument, which C# does not allow through an instance reference.
        /// </summary>
        protected static SmuVBiasChannelSetting GetVStart(SmuSecondaryVSweepChannelSetting x)
        {
            return x.VStart;
        }

        protected static SmuVBiasChannelSetting GetVStop(SmuSecondaryVSweepChannelSetting x)
        {
            return x.VStop;
        }

        protected static SmuVBiasChannelSetting GetVStep(SmuSecondaryVSweepChannelSetting x)
        {
            return x.VStep;
        }

        protected static SmuVBiasChannelSetting GetVZero(SmuSecondaryVSweepChannelSetting x)
        {
            return x.VZero;
        }

        protected static double GetPowerCompliance(SmuSecondaryVSweepChannelSetting x)
        {
            // Unwraps the qualified compliance of another instance into a plain double.
            return x.GetPowerCompliance().Value;
        }
    }
}
