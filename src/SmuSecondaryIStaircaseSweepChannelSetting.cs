/*
 * Defines a secondary SMU channel that sweeps current as a staircase, built from four stepped
 * current bias settings: start, stop, step and zero. The base sweep-channel class reaches these
 * through the overridden properties. Only the step setting contributes commands. Power compliance
 * is kept as a magnitude and clipped against the unit's non-pulsed maximum power. It is re-clipped
 * when the channel is conformed to another unit.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.Library;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuSecondaryIStaircaseSweepChannelSetting : SmuSecondaryISweepChannelSetting
    {
        /// <summary>
        /// Each bias setting is owned by this instance; the copy constructor builds new wrappers
        /// instead of sharing another instance's settings.
        /// </summary>
        private SmuIStepBiasChannelSetting start;
        private SmuIStepBiasChannelSetting stop;
        private SmuIStepBiasChannelSetting step;
        private SmuIStepBiasChannelSetting zero;
        private double powerCompliance;

        public SmuSecondaryIStaircaseSweepChannelSetting(ISetupContext context, Smu smu, IStepSetting stepping)
            : base(context, smu, stepping)
        {
            this.start = new SmuIStepBiasChannelSetting(context, smu);
            this.stop = new SmuIStepBiasChannelSetting(context, smu);
            this.step = new SmuIStepBiasChannelSetting(context, smu);
            this.zero = new SmuIStepBiasChannelSetting(context, smu);
            // Starts at 0, so no compliance is in force until a value is set or conformed.
            this.powerCompliance = 0.0;
        }

        /// <summary>
        /// Copies the four bias settings from another current sweep setting; power compliance
        /// is reset and then taken over by Adopt.
        /// </summary>
        public SmuSecondaryIStaircaseSweepChannelSetting(SmuSecondaryISweepChannelSetting x)
            : base(x.ThrowForNull())
        {
            // GetIStart and the related accessors read protected members of x, which a derived
            // class could not reach directly through a base-typed reference.
            this.start = new SmuIStepBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStart(x));
            this.stop = new SmuIStepBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStop(x));
            this.step = new SmuIStepBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIStep(x));
            this.zero = new SmuIStepBiasChannelSetting(SmuSecondaryISweepChannelSetting.GetIZero(x));
            this.powerCompliance = 0.0;

            Adopt(this, x);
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
            // Only the step setting goes through StepOn into the command list; the other three add
            // nothing here.
            this.StepOn(this.step).Collect(commands);
        }

        protected override void ConformToUnit(Smu unit)
        {
            // The unit is reassigned before clipping, so SetPowerComplianceInRange checks the
            // stored value against the new unit's traits.
            this.start.Assign(unit);
            this.stop.Assign(unit);
            this.step.Assign(unit);
            this.zero.Assign(unit);
            this.SetPowerComplianceInRange(this.powerCompliance);
        }

        protected override Agilent.B1500.DataModels.IQualifiedDouble CreateAutoRangingStep()
        {
            // The auto-ranging step uses a non-pulsed current value of 0, unlike the pulsed
            // variant.
            return this.Traits.CreateAutoRangingIsValue(0.0);
        }
        
        protected override Agilent.B1500.DataModels.IQualifiedDouble GetPowerCompliance()
        {
            return SetupIntrinsic.CreatePwrCmp(Unit, this.powerCompliance);
        }

        protected override void SetPowerCompliance(Agilent.B1500.DataModels.IQualifiedDouble value)
        {
            this.SetPowerComplianceInRange(value.Value);
        }

        protected override Agilent.B1500.DataModels.IQualifiedDouble[] GetPowerCompliances()
        {
            // Returns the unit's typical non-pulsed compliance list.
            return Traits.GetTypicalPowerCompliances();
        }

        protected override double GetStartSetting()
        {
            // Start and stop settings are read from the source values of the stepped bias
            // settings.
            return this.start.Source.Value;
        }

        protected override double GetStopSetting()
        {
            return this.stop.Source.Value;
        }

        private void SetPowerComplianceInRange(double value)
        {
            // The sign is dropped before clipping; if MaxPower were 2.0, -3.0 would become 2.0.
            // When compliance does not apply, the result is 0.
            this.powerCompliance = InstrumentalSetting.Clip(Math.Abs(value), 0.0, Traits.PowerComplianceApplicable ? Traits.MaxPower : 0.0);
        }
    }
}
