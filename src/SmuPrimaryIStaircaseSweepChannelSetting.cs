/*
 * Configures an SMU channel as the primary current source of a staircase sweep, holding every
 * sweep parameter in the buffer of one `Command<Wi>` (`wi`) plus a second command (`interlaced`)
 * used on interlaced or duplex passes. Public getters and setters clip each new start, stop,
 * compliance or power compliance into range, then adjust the related values so that current limits
 * and voltage compliance stay consistent. `CollectSetting` reads the stepping predicate's sweep
 * setting, copies its mode and step count into `wi`, and emits either `wi`, a gain-scaled copy, or
 * `interlaced` with a narrowed range. Source and compliance ranging are fixed to auto, and output
 * order is fixed at 1.
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuPrimaryIStaircaseSweepChannelSetting : SmuPrimaryISweepChannelSetting
    {
        public SmuPrimaryIStaircaseSweepChannelSetting(ISetupContext context, Smu smu, ISmuSweepPredicate stepping)
            : base(context, smu, stepping)
        {
            // Defaults: linear single sweep, auto ranging, 101 steps; `interlaced` starts as a
            // copy of these values.
            wi = new Command<Wi>();
            wi.Buffer.Channel = smu.Channel;
            wi.Buffer.Mode = SweepMode.LinearSingle;
            wi.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            wi.Buffer.Start = Default.Start;
            wi.Buffer.Stop = Default.Stop;
            wi.Buffer.Step = 101;
            wi.Buffer.Compliance = Default.Compliance;
            wi.Buffer.PowerCompliance = Default.PowerCompliance;
            interlaced = new Command<Wi>(wi);

            SetIVRange();
        }

        public SmuPrimaryIStaircaseSweepChannelSetting(SmuPrimaryISweepChannelSetting x)
            : base(Typesafe.ThrowForNull(x))
        {
            // Builds the same default buffer as the other constructor before settings are taken
            // over from `x`.
            wi = new Command<Wi>();
            wi.Buffer.Channel = GetUnit(x).Channel;
            wi.Buffer.Mode = SweepMode.LinearSingle;
            wi.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            wi.Buffer.Start = Default.Start;
            wi.Buffer.Stop = Default.Stop;
            wi.Buffer.Step = 101;
            wi.Buffer.Compliance = Default.Compliance;
            wi.Buffer.PowerCompliance = Default.PowerCompliance;
            interlaced = new Command<Wi>(wi);

            SmuPrimarySweepChannelSetting.Adopt(this, x);

            SetIVRange();
        }

        /// <summary>
        /// Overwrites the constructor's default mode and step count with the sweep setting's values
        /// on every collection.
        /// </summary>
        private void SetMcwsParams(ISweepSetting sweep)
        {
            wi.Buffer.Mode = sweep.Mode;
            wi.Buffer.Step = sweep.StepCount;
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            base.CollectSetting(commands);

            ISweepSetting sweep = stepping.PredicateSweepSetting();
            IIndexer interlacing = sweep.Interlacing;
            IIndexer duplex = sweep.Duplex;
            double gain = sweep.Gain;

            SetMcwsParams(sweep);

            // `wi` itself is sent on a single pass (interlacing count × duplex count == 1, e.g. 1
            // × 1) or when `TestDuplexStillness` is false, i.e. `wi` is not cached and this is
            // duplex index 0.
            if (interlacing.Count*duplex.Count == 1 || !TestDuplexStillness(wi, duplex))
            {
                // Refreshes `interlaced` from `wi` whenever their buffers differ, so later
                // interlaced passes start from current values.
                if (!wi.BufferEquals(interlaced))
                {
                    interlaced = new Command<Wi>(wi.ClearCache());
                }

                commands.Add(wi);
            }
            else
            {
                // First interlace pass: without duplex, `interlaced` is reused when it already
                // matches `wi`, otherwise it is recopied; with duplex, it becomes a gain-scaled
                // copy. Either result is stored in `interlaced`.
                if (interlacing.Index == 0)
                {
                    commands.Add(interlaced = duplex.Count == 1
                        ? (interlaced.BufferEquals(wi) ? interlaced : new Command<Wi>(wi))
                        : Magnify(wi, gain));
                }
                else
                {
                    // Later passes scale by gain, narrow the range and quantize each end to its
                    // range's resolution. The step count is one less than `wi`'s, e.g. 101 becomes
                    // 100.
                    double start = gain*wi.Buffer.Start;
                    double stop = gain*wi.Buffer.Stop;

                    PredicateInterlacedRange(ref start, ref stop);

                    interlaced.Buffer.Start = Qualify(start, PredicateIsRange(start).Resolution).Value;
                    interlaced.Buffer.Stop = Qualify(stop, PredicateIsRange(stop).Resolution).Value;
                    interlaced.Buffer.Step = wi.Buffer.Step - 1;

                    commands.Add(interlaced);
                }
            }
        }

        /// <summary>
        /// Computes the same range as `CollectSetting` does for a later interlaced pass, without
        /// changing `interlaced`; the two computations must stay in step. At interlacing index 0
        /// only the gain scaling applies.
        /// </summary>
        protected override void PredicateInterlacedSweepRange(out double start, out double stop)
        {
            ISweepSetting sweep = stepping.PredicateSweepSetting();
            double gain = sweep.Gain;

            start = gain*wi.Buffer.Start;
            stop = gain*wi.Buffer.Stop;

            if (sweep.Interlacing.Index > 0)
            {
                PredicateInterlacedRange(ref start, ref stop);

                start = Qualify(start, PredicateIsRange(start).Resolution).Value;
                stop = Qualify(stop, PredicateIsRange(stop).Resolution).Value;
            }
        }

        /// <summary>
        /// True when `wi` is cached or the duplex index is past 0.
        /// </summary>
        protected override bool TestSettingStillness()
        {
            return TestDuplexStillness(wi, stepping.PredicateSweepSetting().Duplex);
        }

        /// <summary>
        /// Re-clips everything for the new unit. Power compliance goes first because each
        /// `Conform*` call below skips its work unless power compliance is 0.
        /// </summary>
        protected override void ConformToUnit(Smu unit)
        {
            base.ConformToUnit(unit);

            wi.Buffer.Channel = unit.Channel;

            SetPowerComplianceInRange(PowerComplianceSetting);
            SetComplianceInRange(ComplianceSetting);

            SetStartInRange(StartSetting);
            SetStopInRange(StopSetting);

            ConformComplianceToStart();
            ConformComplianceToStop();
            ConformComplianceToSweepPolarity();
        }

        /// <summary>
        /// Output order is always 1 and the setter ignores writes, as do the range setters below.
        /// </summary>
        protected override int GetOutputOrder()
        {
            return 1;
        }

        protected override void SetOutputOrder(int value)
        {
            // Leave the value as is.
        }

        protected override IDescriptor GetSweepRange()
        {
            return SmuIsRanging.IsAuto;
        }

        protected override void SetSweepRange(IDescriptor value)
        {
            // Leave the value as is.
        }

        protected override IDescriptorSet GetSweepRanges()
        {
            return CreateDescriptorSet(SmuIsRanging.IsAuto.Name);
        }

        /// <summary>
        /// Reports start quantized to the resolution of its current range.
        /// </summary>
        protected override IQualifiedDouble GetStart()
        {
            return Qualify(StartSetting, PredicateIsRange(StartSetting).Resolution);
        }

        /// <summary>
        /// After clipping start, compliance is lowered to what that current allows, then to the
        /// bipolar limit if the sweep crosses zero.
        /// </summary>
        protected override void SetStart(IQualifiedDouble value)
        {
            SetStartInRange(value.Value);
            ConformComplianceToStart();
            ConformComplianceToSweepPolarity();
        }

        protected override IQualifiedDouble[] GetStarts()
        {
            return Traits.GetTypicalISources();
        }

        protected override IQualifiedDouble GetStop()
        {
            return Qualify(StopSetting, PredicateIsRange(StopSetting).Resolution);
        }

        protected override void SetStop(IQualifiedDouble value)
        {
            SetStopInRange(value.Value);
            ConformComplianceToStop();
            ConformComplianceToSweepPolarity();
        }

        protected override IQualifiedDouble[] GetStops()
        {
            return Traits.GetTypicalISources();
        }

        /// <summary>
        /// Auto ranging has no fixed step, so the step is reported as 0.0.
        /// </summary>
        protected override IQualifiedDouble CreateAutoRangingStep()
        {
            return Traits.CreateAutoRangingIsValue(0.0);
        }

        /// <summary>
        /// Returns `count` multiples of the resolution chosen for 0 A; e.g. count 3 gives 3 ×
        /// resolution.
        /// </summary>
        protected override IQualifiedDouble CreateSource(int count)
        {
            double resolution = PredicateIsRange(0.0).Resolution;

            return Qualify(resolution*count, resolution);
        }

        protected override IDescriptor GetComplianceRange()
        {
            return SmuVmRanging.VmAuto;
        }

        protected override void SetComplianceRange(IDescriptor value)
        {
            // Leave the value as is.
        }

        protected override IDescriptorSet GetComplianceRanges()
        {
            return CreateDescriptorSet(SmuVmRanging.VmAuto.Name);
        }

        protected override IQualifiedDouble GetCompliance()
        {
            return Traits.CreateAutoRangingVsValue(ComplianceSetting);
        }

        /// <summary>
        /// Works the opposite way to the start and stop setters: start and stop are clipped to the
        /// compliance, and a bipolar sweep may lose one end (`ArrangeSweepPolarity`).
        /// </summary>
        protected override void SetCompliance(IQualifiedDouble value)
        {
            SetComplianceInRange(value.Value);
            ConformStartToCompliance();
            ConformStopToCompliance();
            ArrangeSweepPolarity();
        }

        protected override IQualifiedDouble[] GetCompliances()
        {
            return Traits.GetTypicalVCompliances();
        }

        protected override IQualifiedDouble GetPowerCompliance()
        {
            return SetupIntrinsic.CreatePwrCmp(Unit, PowerComplianceSetting);
        }

        /// <summary>
        /// A new power compliance changes which cross-limits apply, so compliance is re-checked
        /// against start, stop and polarity.
        /// </summary>
        protected override void SetPowerCompliance(IQualifiedDouble value)
        {
            SetPowerComplianceInRange(value.Value);
            ConformComplianceToStart();
            ConformComplianceToStop();
            ConformComplianceToSweepPolarity();
        }

        protected override IQualifiedDouble[] GetPowerCompliances()
        {
            return Traits.GetTypicalPowerCompliances();
        }

        protected override double GetStartSetting()
        {
            return StartSetting;
        }

        protected override double GetStopSetting()
        {
            return StopSetting;
        }

        protected override double GetComplianceSetting()
        {
            return ComplianceSetting;
        }

        /// <summary>
        /// Per-value (spot) ranging applies when power compliance is set or the sweep is
        /// logarithmic; otherwise one range must cover both start and stop.
        /// </summary>
        protected override ISmuIsRangePredicate CreateRangePredicate()
        {
            return
                PowerComplianceSetting != 0.0 ||
                stepping.PredicateSweepSetting().Mode is LogSweepMode
                ? (ISmuIsRangePredicate)new SmuISpotRangePredicate(Traits, SmuIsRanging.IsAuto)
                : new SmuISweepRangePredicate(Traits, SmuIsRanging.IsAuto, StartSetting, StopSetting);
        }

        /// <summary>
        /// These properties alias fields of `wi`'s buffer, so all channel state lives in `wi`.
        /// </summary>
        private double StartSetting
        {
            get { return wi.Buffer.Start; }
            set { wi.Buffer.Start = value; }
        }

        private double StopSetting
        {
            get { return wi.Buffer.Stop; }
            set { wi.Buffer.Stop = value; }
        }

        private double ComplianceSetting
        {
            get { return wi.Buffer.Compliance; }
            set { wi.Buffer.Compliance = value; }
        }

        private double PowerComplianceSetting
        {
            get { return wi.Buffer.PowerCompliance; }
            set { wi.Buffer.PowerCompliance = value; }
        }

        /// <summary>
        /// In linear mode without power compliance the range ignores `value` and is picked from
        /// max(|start|, |stop|); e.g. start 1e-3 and stop -5e-3 both use the range for 5e-3, so
        /// they share one resolution. Any exception falls back to the range for the largest current
        /// at 0 V.
        /// </summary>
        private SmuIsRange PredicateIsRange(double value)
        {
            try
            {
                return
                    PowerComplianceSetting != 0.0 ||
                    stepping.PredicateSweepSetting().Mode is LogSweepMode
                    ? Traits.GetIsRange(SmuIsRanging.IsAuto, value)
                    : Traits.GetIsRange(SmuIsRanging.IsAuto, Math.Max(Math.Abs(StartSetting), Math.Abs(StopSetting)));
            }
            catch
            {
                return Traits.GetIsRange(SmuIsRanging.IsAuto, Traits.GetMaxIsFor(0.0));
            }
        }

        /// <summary>
        /// Clips the magnitude to the largest current at 0 V, then quantizes. In linear mode the
        /// resolution also depends on stop.
        /// </summary>
        private void SetStartInRange(double value)
        {
            StartSetting = AbsClip(value, Traits.GetMaxIsFor(0.0));
            StartSetting = Qualify(StartSetting, PredicateIsRange(StartSetting).Resolution).Value;
        }

        /// <summary>
        /// Compliance is limited to the largest voltage allowed at the start current, but only when
        /// power compliance is 0.
        /// </summary>
        private void ConformComplianceToStart()
        {
            if (PowerComplianceSetting == 0.0)
            {
                ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxVsFor(StartSetting));
            }
        }

        private void SetStopInRange(double value)
        {
            StopSetting = AbsClip(value, Traits.GetMaxIsFor(0.0));
            StopSetting = Qualify(StopSetting, PredicateIsRange(StopSetting).Resolution).Value;
        }

        private void ConformComplianceToStop()
        {
            if (PowerComplianceSetting == 0.0)
            {
                ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxVsFor(StopSetting));
            }
        }

        /// <summary>
        /// Compliance magnitude is capped at the largest voltage allowed at 0 A.
        /// </summary>
        private void SetComplianceInRange(double value)
        {
            ComplianceSetting = AbsClip(value, Traits.GetMaxVsFor(0.0));
        }

        /// <summary>
        /// Start is limited to the largest current allowed at the compliance voltage when power
        /// compliance is 0.
        /// </summary>
        private void ConformStartToCompliance()
        {
            if (PowerComplianceSetting == 0.0)
            {
                StartSetting = AbsClip(StartSetting, Traits.GetMaxIsFor(ComplianceSetting));
            }
        }

        private void ConformStopToCompliance()
        {
            if (PowerComplianceSetting == 0.0)
            {
                StopSetting = AbsClip(StopSetting, Traits.GetMaxIsFor(ComplianceSetting));
            }
        }

        /// <summary>
        /// A negative product means the sweep crosses zero; a product of 0 counts as unipolar. The
        /// limit is written as a positive value even if compliance was negative.
        /// </summary>
        private void ConformComplianceToSweepPolarity()
        {
            if (StartSetting * StopSetting >= 0.0)
            {
                return;
            }

            if (PowerComplianceSetting == 0.0 && Math.Abs(ComplianceSetting) > Traits.MaxBipolarPulsedVs)
            {
                ComplianceSetting = Traits.MaxBipolarPulsedVs;
            }
        }

        private void SetPowerComplianceInRange(double value)
        {
            // Stores the magnitude, clipped to [0, MaxPower], or forced to 0 when power compliance
            // does not apply.
            PowerComplianceSetting = Clip(Math.Abs(value), 0.0, Traits.PowerComplianceApplicable ? Traits.MaxPower : 0.0);
        }


        /// <summary>
        /// For a zero-crossing sweep whose compliance exceeds the bipolar limit, the end with the
        /// smaller magnitude is set to 0. For example, start -1e-3 and stop 5e-3 give start 0;
        /// equal magnitudes zero the stop.
        /// </summary>
        private void ArrangeSweepPolarity()
        {
            if (StartSetting * StopSetting >= 0.0)
            {
                return;
            }

            if (Math.Abs(ComplianceSetting) <= Traits.MaxBipolarPulsedVs)
            {
                return;
            }

            if (Math.Abs(StartSetting) < Math.Abs(StopSetting))
            {
                StartSetting = 0.0;
            }
            else
            {
                StopSetting = 0.0;
            }
        }

        private static bool TestDuplexStillness(Command<Wi> wi, IIndexer duplex)
        {
            return wi.Cached || duplex.Index != 0;
        }

        /// <summary>
        /// Scales a copy so `wi` keeps its unscaled values; e.g. gain 2 turns start 1e-3 into 2e-3.
        /// </summary>
        private static Command<Wi> Magnify(Command<Wi> wi, double gain)
        {
            Command<Wi> magnified = new Command<Wi>(wi);

            magnified.Buffer.Start *= gain;
            magnified.Buffer.Stop *= gain;

            return magnified;
        }

        /// <summary>
        /// Holds the channel's live settings; all property accessors read and write its buffer.
        /// </summary>
        private Command<Wi> wi;
        /// <summary>
        /// Last command sent or prepared for interlaced passes; `CollectSetting` replaces or edits
        /// it in place.
        /// </summary>
        private Command<Wi> interlaced;
    }
}
