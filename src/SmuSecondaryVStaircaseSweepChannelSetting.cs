/*
 * Models a secondary SMU channel that sweeps voltage in a staircase. It holds four step bias
 * settings, for start, stop, step and zero, and the inherited sweep logic reaches them through the
 * overridden accessors. Power compliance is kept here as a non-negative magnitude clipped to the
 * maximum power of the unit's traits. It is re-clipped whenever the channel is moved to another
 * unit, and wrapped for the unit only when read.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    #region Namespaces

    using System;
    using System.Collections.Generic;

    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Transport;

    #endregion


    public class SmuSecondaryVStaircaseSweepChannelSetting : 
        SmuSecondaryVSweepChannelSetting
    {       
        // constructor ///////////////////////////////////////////////////////

        public SmuSecondaryVStaircaseSweepChannelSetting(
            ISetupContext context, Smu smu, IStepSetting stepping) : 
            base(context, smu, stepping)
        {
            // The four settings are built for the same context and unit; unlike the pulsed form,
            // no pulse-base handler is attached.
            this.start = new SmuVStepBiasChannelSetting(context, smu);
            this.stop = new SmuVStepBiasChannelSetting(context, smu);
            this.step = new SmuVStepBiasChannelSetting(context, smu);
            this.zero = new SmuVStepBiasChannelSetting(context, smu);
            this.powerCompliance = 0;
        }


        /// <summary>
        /// Converts any secondary voltage sweep into the staircase form by copying its start, stop,
        /// step and zero settings; power compliance restarts at 0 and is then taken over by Adopt.
        /// </summary>
        public SmuSecondaryVStaircaseSweepChannelSetting(
            SmuSecondaryVSweepChannelSetting x) : base(Typesafe.ThrowForNull(x))
        {
            // Each setting is rebuilt from the matching setting of x, read through GetVStart,
            // GetVStop, GetVStep and GetVZero.
            this.start = new SmuVStepBiasChannelSetting(GetVStart(x));
            this.stop = new SmuVStepBiasChannelSetting(GetVStop(x));
            this.step = new SmuVStepBiasChannelSetting(GetVStep(x));
            this.zero = new SmuVStepBiasChannelSetting(GetVZero(x));
            this.powerCompliance = 0;

            // Adopt must run after the power compliance is reset, so the source's value is kept.
            Adopt(this, x);
        }


        // override (SmuSecondarySweepChannelSetting) ////////////////////////

        protected override SmuBiasChannelSetting Start
        {
            // Each property pair exposes the same field both as a plain bias and as a voltage
            // bias.
            get { return this.start; }
        }

        protected override SmuVBiasChannelSetting VStart
        {
            get { return this.start; }
        }


        protected override SmuBiasChannelSetting Stop
        {
            get { return this.stop; }
        }

        protected override SmuVBiasChannelSetting VStop
        {
            get { return this.stop; }
        }


        protected override SmuBiasChannelSetting Step
        {
            get { return this.step; }
        }

        protected override SmuVBiasChannelSetting VStep
        {
            get { return this.step; }
        }


        protected override SmuBiasChannelSetting Zero
        {
            get { return this.zero; }
        }

        protected override SmuVBiasChannelSetting VZero
        {
            get { return this.zero; }
        }


        // implementation (SmuSecondarySweepChannelSetting) //////////////////

        protected override void CollectSetting(List<ICommandCache> commands)
        {            
            // Commands come from StepOn applied to the step setting.
            this.StepOn(step).Collect(commands);
        }


        protected override void ConformToUnit(Smu unit)
        {
            // The settings move to the new unit before the compliance is re-clipped against that
            // unit's maximum power.
            this.start.Assign(unit);
            this.stop.Assign(unit);
            this.step.Assign(unit);
            this.zero.Assign(unit);

            this.SetPowerComplianceInRange(this.powerCompliance);
        }


        protected override IQualifiedDouble CreateAutoRangingStep()
        {
            // The auto-ranging step is a voltage source value of 0.
            return this.Traits.CreateAutoRangingVsValue(0);
        }


        protected override IQualifiedDouble GetPowerCompliance()
        {
            // The stored magnitude is wrapped for the current unit on each read.
            return SetupIntrinsic.CreatePwrCmp(this.Unit, this.powerCompliance);
        }


        protected override void SetPowerCompliance(IQualifiedDouble value)
        {
            this.SetPowerComplianceInRange(value.Value);
        }


        protected override IQualifiedDouble[] GetPowerCompliances()
        {
            // Uses the non-pulsed list of typical compliances.
            return this.Traits.GetTypicalPowerCompliances();
        }


        protected override double GetStartSetting()
        {
            return this.start.Source.Value;
        }


        protected override double GetStopSetting()
        {
            return this.stop.Source.Value;
        }


        // operation /////////////////////////////////////////////////////////

        private void SetPowerComplianceInRange(double value)
        {
            // Example: -0.2 becomes 0.2 and is then held at or below MaxPower. If power compliance
            // is not applicable, the range is 0 to 0 and the result is 0.
            this.powerCompliance =
                InstrumentalSetting.Clip(
                    Math.Abs(value), 0, this.Traits.PowerComplianceApplicable ?
                    this.Traits.MaxPower : 0);
        }


        // data member ///////////////////////////////////////////////////////

        private SmuVStepBiasChannelSetting start;
        private SmuVStepBiasChannelSetting stop;
        private SmuVStepBiasChannelSetting step;
        private SmuVStepBiasChannelSetting zero;

        /// <summary>
        /// Non-negative magnitude; every write after construction goes through
        /// SetPowerComplianceInRange.
        /// </summary>
        private double powerCompliance;
    }
}
