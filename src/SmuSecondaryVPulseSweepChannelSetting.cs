/*
 * Models a secondary SMU channel that sweeps a pulsed voltage. It keeps four pulse bias settings,
 * for start, stop, step and zero, and the inherited sweep logic reaches them through the
 * overridden accessors. The pulse base lives on the step setting and is copied to the other three
 * whenever it changes. When start or stop raises PulseSet, a handler re-checks their polarities
 * and forces the base to 0 if the sweep crosses zero beyond the bipolar pulse limit. Power
 * compliance is kept as a magnitude clipped to the pulsed maximum of the traits.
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


    public class SmuSecondaryVPulseSweepChannelSetting : 
        SmuSecondaryVSweepChannelSetting, ISmuPulseOutputSetting
    {       
        // constructor ///////////////////////////////////////////////////////

        public SmuSecondaryVPulseSweepChannelSetting(
            ISetupContext context, Smu smu, IStepSetting stepping) : 
            base(context, smu, stepping)
        {
            // Only start and stop subscribe to PulseSet, because the zero-base predicate reads
            // just their source values; step and zero cannot change its outcome.
            this.start = new SmuVPulseBiasChannelSetting(context, smu);
            this.start.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.stop = new SmuVPulseBiasChannelSetting(context, smu);
            this.stop.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;
            this.step = new SmuVPulseBiasChannelSetting(context, smu);
            this.zero = new SmuVPulseBiasChannelSetting(context, smu);
            this.powerCompliance = 0;
        }


        /// <summary>
        /// Converts any secondary voltage sweep into the pulsed form by copying its four bias
        /// settings; power compliance restarts at 0 and is then taken over by Adopt.
        /// </summary>
        public SmuSecondaryVPulseSweepChannelSetting(
            SmuSecondaryVSweepChannelSetting x) : base(Typesafe.ThrowForNull(x))
        {
            // Each bias setting is rebuilt from the matching setting of x, read through GetVStart
            // and its siblings. Start and stop are wired to the polarity check just as in the
            // other constructor.
            this.start = new SmuVPulseBiasChannelSetting(GetVStart(x));
            this.start.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;

            this.stop = new SmuVPulseBiasChannelSetting(GetVStop(x));
            this.stop.PulseSet += this.AdjustPulseBaseToPulsePeakPolarities;

            this.step = new SmuVPulseBiasChannelSetting(GetVStep(x));
            this.zero = new SmuVPulseBiasChannelSetting(GetVZero(x));
            this.powerCompliance = 0;

            // Adopt runs after the power compliance is reset, so the source's power compliance,
            // clipped to this unit's pulsed limit, is the one kept.
            Adopt(this, x);
        }


        // interface (ISmuPulseBaseSetting) //////////////////////////////////

        IQualifiedDouble ISmuPulseBaseSetting.PulseBase
        {
            get { return this.GetPulseBase(); }
            // A null value throws before any range handling; the base is then treated as in
            // SetPulseBase.
            set { this.SetPulseBase(Typesafe.ThrowForNull(value)); }
        }

        IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases
        {
            get { return this.GetPulseBases(); }
        }


        // interface (ISmuPulseOutputSetting) ////////////////////////////////

        public event EventHandler PulseSet
        {
            // A handler added here is attached to both start and stop, so it runs when either
            // raises PulseSet; remove detaches it from both.
            add { this.start.PulseSet += value; this.stop.PulseSet += value; }
            remove { this.stop.PulseSet -= value; this.start.PulseSet -= value; }
        }

        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing
        {
            // The timing traits are chosen from the start setting's current compliance.
            get { return this.Traits.GetPulseTimingForICompliance(start.Compliance.Value).Value; }
        }


        // override (SmuSecondarySweepChannelSetting) ////////////////////////

        protected override SmuTraits Traits 
        {
            // Each read builds a new PulsedSmuTraits over the base traits, so every limit lookup
            // here, including power compliance and pulse base limits, goes through the pulsed
            // view.
            get { return new PulsedSmuTraits(base.Traits); }
        }


        /// <summary>
        /// The eight accessors hand the inherited sweep logic the pulse settings, each exposed both
        /// as a plain bias and as a voltage bias.
        /// </summary>
        protected override SmuBiasChannelSetting Start
        {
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
            // Each bias setting moves to the new unit first. The stored power compliance is then
            // re-clipped, because the traits of the new unit may allow a different maximum or none
            // at all.
            this.start.Assign(unit);
            this.stop.Assign(unit);
            this.step.Assign(unit);
            this.zero.Assign(unit);

            this.SetPowerComplianceInRange(this.powerCompliance);
        }


        protected override IQualifiedDouble CreateAutoRangingStep()
        {
            // The auto-ranging step is a voltage source value of 0 from the pulsed traits.
            return this.Traits.CreateAutoRangingVsValue(0);
        }


        protected override IQualifiedDouble GetPowerCompliance()
        {
            // The stored magnitude is wrapped for the current unit on every read.
            return SetupIntrinsic.CreatePwrCmp(this.Unit, this.powerCompliance);
        }


        protected override void SetPowerCompliance(IQualifiedDouble value)
        {
            this.SetPowerComplianceInRange(value.Value);
        }


        protected override IQualifiedDouble[] GetPowerCompliances()
        {
            // Offers the pulsed list of typical compliances, not the list the staircase form uses.
            return this.Traits.GetTypicalPulsedPowerCompliances();
        }

        protected IQualifiedDouble GetPulseBase()
        {
            // The step setting holds the governing pulse base; the other three receive copies of
            // it in SetPulseBaseInRange.
            return this.StepPulseBase.PulseBase;
        }


        protected void SetPulseBase(IQualifiedDouble value)
        {
            // When the zero-base condition holds, the requested value is ignored and 0 is stored
            // instead.
            this.SetPulseBaseInRange(this.PredicateZeroPulseBaseCondition() ? 0 : value.Value);
        }


        protected IQualifiedDouble[] GetPulseBases()
        {
            // Outside the zero-base condition the typical pulsed bases are offered. Inside it the
            // only choice is 0 with resolution 0, so no value is offered that the setter would
            // discard.
            if (!this.PredicateZeroPulseBaseCondition())
            {
                return this.Traits.GetTypicalVPulseBases();
            }
            return new IQualifiedDouble[] { InstrumentalSetting.Qualify(0.0, 0.0) };
        }


        protected override double GetStartSetting()
        {
            return this.start.Source.Value;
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


        protected override double GetStopSetting()
        {
            return this.stop.Source.Value;
        }


        // operation /////////////////////////////////////////////////////////

        private void SetPulseBaseInRange(double value)
        {
            // The value is qualified at the step setting's current resolution before it is stored.
            this.StepPulseBase.PulseBase = InstrumentalSetting.Qualify(value, this.StepPulseBase.PulseBase.Resolution);

            // The copies below read the step's pulse base after this call, so all four settings
            // end up with the same value.
            this.ConformStepSourceToSweepRange();

            this.StopPulseBase.PulseBase = this.StepPulseBase.PulseBase;
            this.StartPulseBase.PulseBase = this.StepPulseBase.PulseBase;
            this.ZeroPulseBase.PulseBase = this.StepPulseBase.PulseBase;
        }


        private void SetPowerComplianceInRange(double value)
        {
            // Example: -3 becomes its magnitude 3 and is then held to the pulsed maximum if that
            // is lower. When the traits say power compliance is not applicable, the range is 0 to
            // 0, so any value becomes 0.
            this.powerCompliance =
                InstrumentalSetting.Clip(
                    Math.Abs(value), 0, this.Traits.PowerComplianceApplicable ?
                    this.Traits.MaxPulsedPower : 0);
        }


        private void AdjustPulseBaseToPulsePeakPolarities()
        {
            // This only forces the base to 0; when the condition is false, the existing base is
            // left as it is.
            if (this.PredicateZeroPulseBaseCondition())
            {
                this.SetPulseBaseInRange(0);
            }
        }


        /// <summary>
        /// Adapts the PulseSet handler signature to the parameterless check.
        /// </summary>
        private void AdjustPulseBaseToPulsePeakPolarities(Object sender, EventArgs args)
        {
            this.AdjustPulseBaseToPulsePeakPolarities();
        }


        private bool PredicateZeroPulseBaseCondition()
        {
            // The product is negative only when start and stop have opposite signs. Start 2 and
            // stop 5 give 10, so the base is kept whatever the magnitudes. Start -5 and stop 10
            // give -50, so the base is forced to 0 if the absolute AbsMax of the two exceeds
            // MaxBipolarPulsedVs.
            return this.start.Source.Value * this.stop.Source.Value < 0.0 && Math.Abs(InstrumentalSetting.AbsMax(this.start.Source.Value, this.stop.Source.Value)) > this.Traits.MaxBipolarPulsedVs;
        }


        // data member ///////////////////////////////////////////////////////

        private SmuVPulseBiasChannelSetting start;
        /// <summary>
        /// These are the pulse bias settings owned by this channel; start and stop carry the
        /// polarity handler.
        /// </summary>
        private SmuVPulseBiasChannelSetting stop;
        private SmuVPulseBiasChannelSetting step;
        private SmuVPulseBiasChannelSetting zero;

        /// <summary>
        /// Kept as a non-negative magnitude; every write after construction goes through
        /// SetPowerComplianceInRange.
        /// </summary>
        private double powerCompliance;
    }
}
