/*
 * Defines a secondary SMU channel that sweeps current as pulses, held as four pulsed current bias
 * settings: start, stop, step and zero. When the start and stop peaks have opposite signs, the
 * pulse base is forced to 0. Every pulse-base write goes to the step setting first, then is copied
 * to the other three so all four agree. Start and stop raise PulseSet, and the handler re-checks
 * their polarity. Power compliance is stored as a magnitude and clipped against the unit's pulsed
 * power limit, both when set and when the channel is moved to another unit.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuSecondaryIPulseSweepChannelSetting : SmuSecondaryISweepChannelSetting
                                                       , ISmuPulseOutputSetting
                                                       , ISmuPulseBaseSetting
    {
        /// <summary>
        /// Only start and stop have their PulseSet hooked, because their source values alone decide
        /// whether the pulse base must be zero.
        /// </summary>
        private SmuIPulseBiasChannelSetting start;
        private SmuIPulseBiasChannelSetting stop;
        private SmuIPulseBiasChannelSetting step;
        private SmuIPulseBiasChannelSetting zero;
        /// <summary>
        /// Magnitude in the unit's power terms, always within 0 and the pulsed maximum once
        /// clipped; it is re-clipped whenever the unit changes.
        /// </summary>
        private double powerCompliance;

        public SmuSecondaryIPulseSweepChannelSetting(ISetupContext context, Smu smu, IStepSetting stepping)
            : base(context, smu, stepping)
        {
            this.start = new SmuIPulseBiasChannelSetting(context, smu);
            // Subscribing here means any pulse change on the start setting re-runs the
            // opposite-polarity check at once.
            this.start.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.stop = new SmuIPulseBiasChannelSetting(context, smu);
            this.stop.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.step = new SmuIPulseBiasChannelSetting(context, smu);
            // Step and zero are not subscribed; their pulse base is written only through
            // SetPulseBaseInRange.
            this.zero = new SmuIPulseBiasChannelSetting(context, smu);
            this.powerCompliance = 0.0;
        }

        /// <summary>
        /// Wraps the four bias settings of another current sweep in pulsed settings and hooks start
        /// and stop the same way the main constructor does. Power compliance is zeroed before
        /// Adopt(this, x) runs.
        /// </summary>
        public SmuSecondaryIPulseSweepChannelSetting(SmuSecondaryISweepChannelSetting x)
            : base(x.ThrowForNull())
        {
            this.start = new SmuIPulseBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStart(x));
            this.start.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.stop = new SmuIPulseBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStop(x));
            this.stop.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.step = new SmuIPulseBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStep(x));
            this.zero = new SmuIPulseBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIZero(x));
            this.powerCompliance = 0.0;

            Adopt(this, x);
        }

        IQualifiedDouble ISmuPulseBaseSetting.PulseBase
        {
            get { return this.GetPulseBase(); }
            // Null is rejected before SetPulseBase, which may still replace the requested value
            // with 0.
            set { this.SetPulseBase(value.ThrowForNull()); }
        }

        IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases
        {
            // The choices shrink to the single value 0 whenever start and stop differ in sign.
            get { return this.GetPulseBases(); }
        }

        /// <summary>
        /// Subscribers are attached to both start and stop, so a handler runs when either of them
        /// raises PulseSet. Removal detaches in the reverse order.
        /// </summary>
        public event EventHandler PulseSet
        {
            add
            {
                this.start.PulseSet += value;
                this.stop.PulseSet += value;
            }
            remove
            {
                this.stop.PulseSet -= value;
                this.start.PulseSet -= value;
            }
        }

        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing
        {
            // Timing is chosen for the start or stop peak with the larger magnitude, so for a
            // start of 1 mA and a stop of -3 mA the -3 mA end decides.
            get { return this.Traits.GetPulseTimingForIPulsePeak(InstrumentalSetting.AbsMax(this.start.Source.Value, this.stop.Source.Value)).Value; }
        }

        protected override SmuTraits Traits
        {
            // A new PulsedSmuTraits wrapper is built over the base traits on every read, so the
            // pulsed limits below follow whatever unit the base currently reports.
            get { return new PulsedSmuTraits(base.Traits); }
        }

        protected override SmuBiasChannelSetting Start
        {
            get { return this.start; }
        }

        protected override SmuIBiasChannelSetting IStart
        {
            get { return this.start; }
        }

        protected override SmuBiasChannelSetting Stop
        {
            get { return this.stop; }
        }

        protected override SmuIBiasChannelSetting IStop
        {
            get { return this.stop; }
        }

        protected override SmuBiasChannelSetting Step
        {
            get { return this.step; }
        }

        protected override SmuIBiasChannelSetting IStep
        {
            get { return this.step; }
        }

        protected override SmuBiasChannelSetting Zero
        {
            get { return this.zero; }
        }

        protected override SmuIBiasChannelSetting IZero
        {
            get { return this.zero; }
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // Only the step bias setting is collected, through StepOn; start, stop and zero
            // produce no commands here.
            this.StepOn(this.step).Collect(commands);
        }

        protected override void ConformToUnit(Smu unit)
        {
            // All four bias settings move to the new unit before power compliance is clipped, so
            // the clip uses the new unit's traits.
            this.start.Assign(unit);
            this.stop.Assign(unit);
            this.step.Assign(unit);
            this.zero.Assign(unit);
            this.SetPowerComplianceInRange(this.powerCompliance);
        }

        protected override IQualifiedDouble CreateAutoRangingStep()
        {
            // The auto-ranging step starts from a pulsed current value of 0.
            return this.Traits.CreateAutoRangingPulsedIsValue(0.0);
        }
        
        protected override IQualifiedDouble GetPowerCompliance()
        {
            return SetupIntrinsic.CreatePwrCmp(Unit, this.powerCompliance);
        }

        protected override void SetPowerCompliance(IQualifiedDouble value)
        {
            this.SetPowerComplianceInRange(value.Value);
        }

        protected override IQualifiedDouble[] GetPowerCompliances()
        {
            return Traits.GetTypicalPulsedPowerCompliances();
        }

        protected IQualifiedDouble GetPulseBase()
        {
            // The step setting holds the master copy of the pulse base; the other three only
            // receive copies.
            return this.StepPulseBase.PulseBase;
        }

        protected void SetPulseBase(IQualifiedDouble value)
        {
            // For start 2 mA and stop -1 mA the product is negative, so any requested base becomes
            // 0.0.
            this.SetPulseBaseInRange(this.PredicateZeroPulseBaseCondition() ? 0.0 : value.Value);
        }
        
        protected IQualifiedDouble[] GetPulseBases()
        {
            return this.PredicateZeroPulseBaseCondition() == true
                ? new[] { InstrumentalSetting.Qualify(0.0, 0.0) }
                : Traits.GetTypicalIPulseBases();
        }

        protected override double GetStartSetting()
        {
            return this.start.Source.Value;
        }

        protected override double GetStopSetting()
        {
            return this.stop.Source.Value;
        }

        private ISmuPulseBaseSetting StartPulseBase
        {
            get { return this.start; }
        }

        private ISmuPulseBaseSetting StopPulseBase
        {
            get { return this.stop; }
        }

        private ISmuPulseBaseSetting StepPulseBase
        {
            get { return this.step; }
        }

        private ISmuPulseBaseSetting ZeroPulseBase
        {
            get { return this.zero; }
        }

        private void SetPulseBaseInRange(double value)
        {
            // The new base keeps the step setting's existing resolution.
            this.StepPulseBase.PulseBase = InstrumentalSetting.Qualify(value, this.StepPulseBase.PulseBase.Resolution);
            // The step source is conformed before the copies are made, so the copies get whatever
            // base the step holds after that call.
            this.ConformStepSourceToSweepRange();
            this.StopPulseBase.PulseBase = this.StepPulseBase.PulseBase;
            this.StartPulseBase.PulseBase = this.StepPulseBase.PulseBase;
            this.ZeroPulseBase.PulseBase = this.StepPulseBase.PulseBase;
        }

        private void SetPowerComplianceInRange(double value)
        {
            // The sign is dropped before clipping; if MaxPulsedPower were 2.0, a request of -3.0
            // would become 2.0. When compliance does not apply, the range is 0 to 0 and the result
            // is 0.
            this.powerCompliance = InstrumentalSetting.Clip(Math.Abs(value), 0.0, Traits.PowerComplianceApplicable ? Traits.MaxPulsedPower : 0.0);
        }

        private void AdjustPulseBaseToPulsePeakPolarities()
        {
            // Same-sign or zero peaks leave the current base untouched; only opposite signs reset
            // it.
            if (this.PredicateZeroPulseBaseCondition() == true)
            {
                this.SetPulseBaseInRange(0.0);
            }
        }

        /// <summary>
        /// Adapts the EventHandler signature of PulseSet to the parameterless check.
        /// </summary>
        private void AdjustPulseBaseToPulsePeakPolarities(object sender, EventArgs args)
        {
            this.AdjustPulseBaseToPulsePeakPolarities();
        }

        private bool PredicateZeroPulseBaseCondition()
        {
            // A zero at either end gives a product of 0, so the check is false; 1e-3 and -2e-3
            // give -2e-6, so it is true.
            return this.start.Source.Value * this.stop.Source.Value < 0.0;
        }
    }
}
