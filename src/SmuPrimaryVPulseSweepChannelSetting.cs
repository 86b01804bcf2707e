/*
 * Gives a primary voltage sweep channel its voltage-pulse form, overriding the range, compliance,
 * start, stop and pulse-base accessors of the voltage sweep base. Ranging is fixed to auto for
 * both voltage output (VsAuto) and current compliance (ImAuto), and the lists of typical values
 * come from pulsed traits. Reported values are qualified with the resolution of the source range
 * that `PredicateVsRange` picks from the pulse base and pulse peaks. Private helpers clip the
 * pulse base, start, stop and compliance against one another's limits, and several of them act
 * only while power compliance is zero. Sweep gain, interlacing and mode are read back through
 * `stepping.PredicateSweepSetting()`.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuPrimaryVPulseSweepChannelSetting : SmuPrimaryVSweepChannelSetting, ISmuPulseOutputSetting, ISmuPulseBaseSetting
    {
        /// <summary>
        /// Adds a pulse-base default of 0 to the voltage sweep defaults.
        /// </summary>
        public class Default : SmuPrimaryVSweepChannelSetting.Default
        {
            public const double PulseBase = 0d;
        }

        public SmuPrimaryVPulseSweepChannelSetting(ISetupContext context, Smu smu, ISmuSweepPredicate stepping)
            : base(context, smu, stepping)
        {
            this.pulseSet = Fallback;
        }

        public SmuPrimaryVPulseSweepChannelSetting(SmuPrimaryVSweepChannelSetting x)
            : base(Typesafe.ThrowForNull(x))
        {
            this.pulseSet = Fallback;
            Adopt(this, x);
        }

        IQualifiedDouble ISmuPulseBaseSetting.PulseBase { get { return this.GetPulseBase(); } set { this.SetPulseBase(Typesafe.ThrowForNull(value)); } }
        /// <summary>
        /// Offers the typical voltage pulse bases that the pulsed traits provide.
        /// </summary>
        IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases { get { return Traits.GetTypicalVPulseBases(); } }

        private EventHandler pulseSet;
        public event EventHandler PulseSet { add { this.pulseSet += value; } remove { this.pulseSet -= value; } }

        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing
        {
            // Takes the pulse timing that the traits give for the present current compliance.
            get { return Traits.GetPulseTimingForICompliance(this.ComplianceSetting).Value; }
        }

        /// <summary>
        /// Wraps the base traits in a new `PulsedSmuTraits` on every access, so each `Traits` call
        /// in this class uses pulsed limits.
        /// </summary>
        protected override SmuTraits Traits { get { return new PulsedSmuTraits(base.Traits); } }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            base.CollectSetting(commands);
            var sweep = this.stepping.PredicateSweepSetting();
            var tmp = sweep.Interlacing;
            tmp = sweep.Duplex;
            var gain = sweep.Gain;
        }

        /// <summary>
        /// Start and stop both begin at the sweep gain and are adjusted by
        /// `PredicateInterlacedRange` only for interlacing index 1 and up; for example, gain 2 at
        /// index 0 gives start = stop = 2.
        /// </summary>
        protected override void PredicateInterlacedSweepRange(out double start, out double stop)
        {
            var sweep = this.stepping.PredicateSweepSetting();
            double gain = sweep.Gain;
            start = gain;
            stop = gain;
            if (sweep.Interlacing.Index > 0)
            {
                this.PredicateInterlacedRange(ref start, ref stop);
            }
        }

        protected override bool TestSettingStillness()
        {
            return false;
        }

        protected override void ConformToUnit(Smu unit)
        {
        }

        protected override int GetOutputOrder()
        {
            return 1;
        }

        protected override void SetOutputOrder(int value)
        {
        }

        protected override IDescriptor GetSweepRange()
        {
            return SmuVsRanging.VsAuto;
        }

        protected override void SetSweepRange(IDescriptor value)
        {
        }

        protected override IDescriptorSet GetSweepRanges()
        {
            return CreateDescriptorSet(SmuVsRanging.VsAuto.Name);
        }

        protected override IQualifiedDouble GetStart()
        {
            // Start is a pulse peak, so its resolution comes from the range that covers both the
            // pulse base and the start.
            return Qualify(this.StartSetting, this.PredicateVsRange(this.PulseBaseSetting, this.StartSetting).Resolution);
        }

        protected override void SetStart(IQualifiedDouble value)
        {
        }

        protected override IQualifiedDouble[] GetStarts()
        {
            // Start and stop are pulse peaks, so they offer the typical pulse-peak values rather
            // than sweep voltages.
            return Traits.GetTypicalVPulsePeaks();
        }

        protected override IQualifiedDouble GetStop()
        {
            return Qualify(this.StopSetting, this.PredicateVsRange(this.PulseBaseSetting, this.StopSetting).Resolution);
        }

        protected override void SetStop(IQualifiedDouble value)
        {
        }

        protected override IQualifiedDouble[] GetStops()
        {
            return Traits.GetTypicalVPulsePeaks();
        }

        protected override IQualifiedDouble CreateAutoRangingStep()
        {
            // Auto-ranging step built from 0 V.
            return Traits.CreateAutoRangingVsValue(0d);
        }

        protected override IQualifiedDouble CreateSource(int count)
        {
            // Returns `count` multiples of the resolution of the range chosen for the pulse base
            // with a zero peak; for example, resolution 1e-3 and count 5 give 5e-3, qualified at
            // 1e-3.
            var resolution = this.PredicateVsRange(this.PulseBaseSetting, 0.0).Resolution;
            return Qualify(resolution * count, resolution);
        }

        protected override IDescriptor GetComplianceRange()
        {
            return SmuImRanging.ImAuto;
        }

        protected override void SetComplianceRange(IDescriptor value)
        {
        }

        protected override IDescriptorSet GetComplianceRanges()
        {
            return CreateDescriptorSet(SmuImRanging.ImAuto.Name);
        }

        protected override IQualifiedDouble GetCompliance()
        {
            // Compliance is reported as an auto-ranging pulsed current value.
            return Traits.CreateAutoRangingPulsedIsValue(this.ComplianceSetting);
        }

        protected override void SetCompliance(IQualifiedDouble value)
        {
        }

        protected override IQualifiedDouble[] GetCompliances()
        {
            return Traits.GetTypicalPulsedICompliances();
        }

        protected override IQualifiedDouble GetPowerCompliance()
        {
            return SetupIntrinsic.CreatePwrCmp(Unit, this.PowerComplianceSetting);
        }

        protected override void SetPowerCompliance(IQualifiedDouble value)
        {
            // Power compliance is stored first because the two conform calls act only when it is
            // zero; reversing the order would make them test the old value.
            this.SetPowerComplianceInRange(value.Value);
            this.ConformComplianceToStart();
            this.ConformComplianceToStop();
        }

        protected override IQualifiedDouble[] GetPowerCompliances()
        {
            return Traits.GetTypicalPulsedPowerCompliances();
        }

        protected IQualifiedDouble GetPulseBase()
        {
            // The pulse base's resolution comes from the range that covers it together with the
            // larger of |start| and |stop|.
            return Qualify(this.PulseBaseSetting, this.PredicateVsRange(this.PulseBaseSetting, Math.Max(Math.Abs(this.StartSetting), Math.Abs(this.StopSetting))).Resolution);
        }

        protected void SetPulseBase(IQualifiedDouble value)
        {
        }

        protected override double GetStartSetting()
        {
            return this.StartSetting;
        }

        protected override double GetStopSetting()
        {
            return this.StopSetting;
        }

        protected override double GetComplianceSetting()
        {
            return this.ComplianceSetting;
        }

        protected override ISmuVsRangePredicate CreateRangePredicate()
        {
            // With power compliance at zero, the predicate takes base, start and stop into
            // account; otherwise it is a spot predicate that uses only the pulse base.
            return this.PowerComplianceSetting == 0.0
                ? (ISmuVsRangePredicate)new SmuVPulseSweepRangePredicate(this.Traits, SmuVsRanging.VsAuto, this.PulseBaseSetting, this.StartSetting, this.StopSetting)
                : new SmuVPulseSpotRangePredicate(this.Traits, SmuVsRanging.VsAuto, this.PulseBaseSetting);
        }

        private double PulseBaseSetting { get { return 0d; } set { } }
        private double StartSetting { get { return 0d; } set { } }
        private double StopSetting { get { return 0d; } set { } }
        private double ComplianceSetting { get { return 0d; } set { } }
        private double PowerComplianceSetting { get { return 0d; } set { } }

        private SmuVsRange PredicateVsRange(double pulseBase, double pulsePeak)
        {
            try
            {
                // With nonzero power compliance, the range covers the given base and peak. With
                // zero, the arguments are ignored in favour of the largest of |base|, |start| and
                // |stop|; for example, base 0, start -3 and stop 2 select the range for 3.
                return PowerComplianceSetting != 0
                    ? Traits.GetVsRange(SmuVsRanging.VsAuto, Math.Max(Math.Abs(pulseBase), Math.Abs(pulsePeak)))
                    : Traits.GetVsRange(SmuVsRanging.VsAuto, Math.Max(Math.Abs(this.PulseBaseSetting), Math.Max(Math.Abs(this.StartSetting), Math.Abs(this.StopSetting))));
            }
            catch
            {
                // Any exception during range lookup falls back to the range for the traits'
                // maximum voltage at 0.
                return Traits.GetVsRange(SmuVsRanging.VsAuto, Traits.GetMaxVsFor(0d));
            }
        }

        private void SetPulseBaseInRange(double value)
        {
            // When start and stop have opposite signs (product < 0), the base is limited by the
            // bipolar maximum; otherwise by the maximum base the traits allow for zero compliance.
            this.PulseBaseSetting = AbsClip(value, (this.StartSetting * this.StopSetting) < 0
                    ? Traits.MaxBipolarPulsedVs
                    : Traits.GetMaxVPulseBaseForICompliance(0d));
            this.PulseBaseSetting = Qualify(this.PulseBaseSetting, this.PredicateVsRange(this.PulseBaseSetting, Math.Max(Math.Abs(this.StartSetting), Math.Abs(this.StopSetting))).Resolution).Value;
        }

        private void ConformPulseBaseTo(double pulsePeak)
        {
            this.PulseBaseSetting = AbsClip(this.PulseBaseSetting, Traits.GetMaxVPulseBaseForVPulsePeak(pulsePeak));
            // When base and peak differ in sign and the larger magnitude exceeds the bipolar
            // maximum, the base's sign is flipped; for example, base -1 and peak 30 with a bipolar
            // maximum of 20 give base 1.
            if (((this.PulseBaseSetting * pulsePeak) < 0) && Math.Abs(AbsMax(this.PulseBaseSetting, pulsePeak)) > Traits.MaxBipolarPulsedVs)
                this.PulseBaseSetting *= -1;
        }

        private void ConformComplianceTo(double pulsePeak)
        {
            // Limits compliance to the largest current the traits allow for this pulse peak.
            this.ComplianceSetting = AbsClip(this.ComplianceSetting, Traits.GetMaxIComplianceForVPulsePeak(pulsePeak));
        }

        private void SetStartInRange(double value)
        {
            // Limits the start to the maximum pulse peak for zero compliance, then qualifies it at
            // the resolution of its own range.
            this.StartSetting = AbsClip(value, Traits.GetMaxVPulsePeakForICompliance(0d));
            this.StartSetting = Qualify(this.StartSetting, this.PredicateVsRange(this.PulseBaseSetting, this.StartSetting).Resolution).Value;
        }

        private void ConformPulseBaseToStart()
        {
            this.ConformPulseBaseTo(this.StartSetting);
        }

        private void ConformComplianceToStart()
        {
            // Compliance follows the peaks only while power compliance is zero.
            if (this.PowerComplianceSetting == 0.0)
            {
                this.ConformComplianceTo(this.StartSetting);
            }
        }

        private void SetStopInRange(double value)
        {
            this.StopSetting = AbsClip(value, Traits.GetMaxVPulsePeakForICompliance(0d));
            this.StopSetting = Qualify(this.StopSetting, this.PredicateVsRange(this.PulseBaseSetting, this.StopSetting).Resolution).Value;
        }

        private void ConformPulseBaseToStop()
        {
            this.ConformPulseBaseTo(this.StopSetting);
        }

        private void ConformComplianceToStop()
        {
            if (this.PowerComplianceSetting == 0.0)
            {
                this.ConformComplianceTo(this.StopSetting);
            }
        }

        private void ConformComplianceToPulseBase()
        {
            // Limits compliance to the largest current allowed at the present pulse base.
            this.ComplianceSetting = AbsClip(this.ComplianceSetting, Traits.GetMaxIComplianceForVPulseBase(this.PulseBaseSetting));
        }

        private void SetComplianceInRange(double value)
        {
            // Applies both the base limit and the peak limit at zero, so the tighter of the two
            // applies.
            this.ComplianceSetting = AbsClip(AbsClip(value, Traits.GetMaxIComplianceForVPulseBase(0)), Traits.GetMaxIComplianceForVPulsePeak(0));
        }

        private void ConformPulseBaseToCompliance()
        {
            this.PulseBaseSetting = AbsClip(this.PulseBaseSetting, Traits.GetMaxVPulseBaseForICompliance(this.ComplianceSetting));
        }

        private void ConformStartToCompliance()
        {
            if (this.PowerComplianceSetting == 0.0)
            {
                // The start follows compliance only while power compliance is zero.
                this.StartSetting = AbsClip(this.StartSetting, Traits.GetMaxVPulsePeakForICompliance(this.ComplianceSetting));
            }
        }

        private void ConformStopToCompliance()
        {
            if (this.PowerComplianceSetting == 0.0)
            {
                this.StopSetting = AbsClip(this.StopSetting, Traits.GetMaxVPulsePeakForICompliance(this.ComplianceSetting));
            }
        }

        private void SetPowerComplianceInRange(double value)
        {
            // Takes the magnitude and clips it to [0, MaxPulsedPower]; when power compliance is
            // not applicable, the upper bound is 0. For example, -0.5 with a maximum of 2 gives
            // 0.5.
            this.PowerComplianceSetting = Clip(Math.Abs(value), 0d, Traits.PowerComplianceApplicable ? Traits.MaxPulsedPower : 0d);
        }

        /// <summary>
        /// Returns early when the peaks share a sign (product &gt;= 0) or fit within the bipolar
        /// maximum; otherwise it assigns 0 to the peak with the smaller magnitude. For example,
        /// start -5 and stop 30 with a maximum of 20 set start to 0.
        /// </summary>
        private void ArrangePulsePeakPolarity()
        {
            if (this.StartSetting * this.StopSetting >= 0)
            {
                return;
            }
            if (Math.Abs(AbsMax(this.StartSetting, this.StopSetting)) <= Traits.MaxBipolarPulsedVs)
            {
                return;
            }
            if (Math.Abs(this.StartSetting) < Math.Abs(this.StopSetting))
            {
                this.StartSetting = 0d;
            }
            else
            {
                this.StopSetting = 0d;
            }
        }
    }
}
