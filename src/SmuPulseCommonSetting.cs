/*
 * Holds the shared timing of an SMU pulse measurement: aperture time, measurement delay, hold time
 * and pulse period. These values live in the buffers of six cached instrument commands, which
 * CollectSetting hands to the base class. Each setter clips and rounds its value, then runs a
 * fixed chain of conform steps. That chain keeps period, aperture and delay consistent with each
 * other and with the per-channel timings from the delegate installed through Associate. Without
 * Associate an empty channel list is used, so the channel bounds drop out. Read restores the three
 * timing values in aperture, period, delay order, and Write stores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Implements several timing interfaces over one shared state; the explicit interface members
    /// take the base class sync lock before calling the private getters and setters below.
    /// </summary>
    public class SmuPulseCommonSetting : InstrumentalSetting,
                                         ISmuPulseCommonSetting,
                                         ISmuMonitorCommonSetting,
                                         ISmuMeasurementCommonSetting,
                                         ISmuMeasurementTiming,
                                         ISmuDirectSamplingTiming,
                                         ISmuPulseTimingConformable
    {
        /// <summary>
        /// A periodic delay in [s] effected in both the gauge unit and the ADC timing trait.
        /// </summary>
        private const double periodicDelay = 110e-6;
        /// <summary>
        /// Returns the pulse timings of the channels; the predicates pass false when computing the
        /// minimum period and true when looking at peak starts and ends.
        /// </summary>
        public delegate IList<ISmuPulseChannelTiming> ChannelTimingPredicate(bool enabled);

        /// <summary>
        /// Initializes a new instance of the SmuPulseCommonSetting class.
        /// </summary>
        /// <param name="context">Setup context which this instance is attached to</param>
        public SmuPulseCommonSetting(ISetupContext context)
            : base(context)
        {
            // Half of this goes to the delay time and half to the step delay time of the timing
            // command; see PeriodSetting.
            this.PeriodSetting = 500e-6;
            // Passes this instance to the direct sampling setting, which is then exposed through
            // both DirectSampling properties.
            this.directSampling = new SmuDirectSamplingCommonSetting(context, this);
        }

        #region ISmuMonitorCommonSetting members

        IQualifiedDouble ISmuMonitorCommonSetting.ApertureTime
        {
            get { lock (this.sync) { return this.GetApertureTime(); } }
            // Null throws; otherwise the aperture is clipped and rounded, then capped by the
            // channel peaks, and the period and delay are adjusted to fit it (see
            // SetApertureTime).
            set { lock (this.sync) { this.SetApertureTime(Typesafe.ThrowForNull(value)); } }
        }

        IQualifiedDouble[] ISmuMonitorCommonSetting.ApertureTimes
        {
            get { lock (this.sync) { return GetApertureTimes(); } }
        }

        IQualifiedDouble ISmuMonitorCommonSetting.ActualApertureDelay
        {
            get { lock (this.sync) { return this.GetActualApertureDelay(); } }
        }

        IQualifiedDouble ISmuMonitorCommonSetting.ApertureDelay
        {
            get { lock (this.sync) { return this.GetApertureDelay(); } }
            // Null throws; otherwise the delay is clipped, rounded and pulled back so the aperture
            // still ends by the earliest channel peak end.
            set { lock (this.sync) { this.SetApertureDelay(Typesafe.ThrowForNull(value)); } }
        }

        IQualifiedDouble[] ISmuMonitorCommonSetting.ApertureDelays
        {
            get { lock (this.sync) { return GetApertureDelays(); } }
        }

        ISmuDirectSamplingCommonSetting ISmuMonitorCommonSetting.DirectSampling
        {
            get { return this.directSampling; }
        }

        #endregion
        #region ISmuPulseCommonSetting members

        IQualifiedDouble ISmuPulseCommonSetting.PulsePeriod
        {
            get { lock (this.sync) { return this.GetPulsePeriod(); } }
            set { lock (this.sync) { this.SetPulsePeriod(Typesafe.ThrowForNull(value)); } }
        }

        IQualifiedDouble[] ISmuPulseCommonSetting.PulsePeriods
        {
            // Copies the typical periods of the current period traits into a new array.
            get { lock (this.sync) { return this.periodTraits.TypicalValues.ToArray(); } }
        }

        #endregion

        #region ISmuSpotCommonSetting members

        public IQualifiedDouble HoldTime
        {
            // The hold time lives in the timing command buffer; the setter clips it to 0 to 655.35
            // s and rounds it to 0.01 s.
            get { return this.GetHoldTime(); }
            set { this.SetHoldTime(Typesafe.ThrowForNull(value)); }
        }

        #endregion
        public bool AutoSweepAborting
        {
            // Reads the abort switch of the sweep command buffer, which starts Off.
            get { return this.wm.Buffer.AutoSweepAbort.Equals(AutoSweepAbortSwitch.On); }
            set
            {
                this.wm.Buffer.AutoSweepAbort = (value) ? AutoSweepAbortSwitch.On : AutoSweepAbortSwitch.Off;
            }
        }
        #region ISmuMeasurementTiming members

        public double Interval
        {
            // The measurement interval is the pulse period, qualified with the period resolution
            // but returned as a raw double.
            get { return this.GetPulsePeriod().Value; }
        }

        ISmuDirectSamplingCommonOperator ISmuMeasurementCommonSetting.DirectSampling
        {
            get { return this.directSampling; }
        }

        #endregion

        #region ISmuDirectSamplingTiming members

        IQualifiedDouble ISmuDirectSamplingTiming.SamplingOrigin
        {
            // The origin is the fixed periodicDelay, independent of the measurement delay that is
            // set.
            get
            {
                // See shaded column "MSR Start Time" in the SAS view of PERIOD.
                return Qualify(periodicDelay, this.measurementDelayTraits.Resolution);
            }
        }

        IQualifiedDouble ISmuDirectSamplingTiming.SamplingEnd
        {
            get
            {
                // See shaded column "MSR Stop Time" in the SAS view of PERIOD.
                return Qualify(this.PredicateActualPeriod(), this.periodTraits.Resolution);
            }
        }

        IQualifiedDouble ISmuDirectSamplingTiming.ApertureEnd
        {
            get { return this.GetActualApertureEnd(); }
        }

        IQualifiedDouble ISmuDirectSamplingTiming.FirstPeakStart
        {
            get { return this.GetFirstPeakStart(); }
        }

        IQualifiedDouble ISmuDirectSamplingTiming.LastPeakEnd
        {
            get { return this.GetLastPeakEnd(); }
        }

        #endregion

        #region InstrumentalSetting members

        /// <summary>
        /// Tests the stillness by referring to the caches states.
        /// </summary>
        public bool TestStillness()
        {
            // Reports still only when the mm16, watSource, watMonitor, wm and ait caches all
            // report Cached.
            return this.mm16.Cached
                && this.watSource.Cached
                && this.watMonitor.Cached
                && this.wm.Cached
                && this.ait.Cached;
        }

        #endregion
        #region ISmuMeasurementCommonSetting members

        /// <summary>
        /// Associates this instance with the given functor.
        /// </summary>
        public SmuPulseCommonSetting Associate(ChannelTimingPredicate channelTiming)
        {
            // A null functor falls back to the empty-list predicate, so the predicates never call
            // a null delegate; returning this allows chaining after construction.
            this.channelTiming = (channelTiming != null) ? channelTiming : PredicateNoChannelTiming;
            return this;
        }

        #endregion

        #region ISmuPulseTimingConformable members

        void ISmuPulseTimingConformable.ConformToConstraints()
        {
            // Order matters here: the period is raised to the channel minimum first, so the
            // aperture is clipped against the final period, then against the earliest peak end,
            // and the delay is pulled back inside the peak last.
            this.ConformPeriodToMinPeriod();
            this.ConformApertureTimeToPeriod();
            this.ConformApertureTimeToFirstPeakEnd();
            this.ConformMeasurementDelayToApertureTime();
        }

        #endregion

        #region Common methods

        public void PresetAdcSetting()
        {
            Context.HsAdcSetting = Typesafe.Clone(this.ait.Buffer);
        }

        public void PresetMonitorChannels(Channel[] channels)
        {
            // A null array throws; an empty one leaves the existing monitor channel list
            // unchanged.
            if (Typesafe.ThrowForNull(channels).Length > 0)
            {
                this.mm16.Buffer.Channels = new ChannelCollection(channels);
            }
        }

        #region Xfer methods

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PulseCommonEntry> xfer)
        {
            ISetReader set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);
            // A missing set leaves all three values as they are.
            if (set == null)
            {
                return;
            }
            IElementReader<IQualifiedDouble> apertureTimeElement = null;
            set.Get(xfer.Entry.MeasurementTime.ToString(), ref apertureTimeElement);
            // Aperture, period, delay is the needed order: each setter conforms the values set
            // before it, so the delay is finally checked against the final aperture and period.
            this.SetApertureTime(apertureTimeElement.Read(new QualifiedDoubleValueParser()));
            IElementReader<IQualifiedDouble> pulsePeriodElement = null;
            set.Get(xfer.Entry.PulsePeriod.ToString(), ref pulsePeriodElement);
            this.SetPulsePeriod(pulsePeriodElement.Read(new QualifiedDoubleValueParser()));
            IElementReader<IQualifiedDouble> measurementDelayElement = null;
            set.Get(xfer.Entry.MeasurementDelay.ToString(), ref measurementDelayElement);
            // The delay element is optional; when absent, the traits supply an automatic delay,
            // which still goes through clipping and conforming.
            this.SetApertureDelay((measurementDelayElement != null)
                ? measurementDelayElement.Read(new QualifiedDoubleValueParser())
                : this.measurementDelayTraits.CreateAutoMeasurementDelay());
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PulseCommonEntry> xfer)
        {
            ISetWriter set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);
            IElementWriter<IQualifiedDouble> apertureTimeElement = null;
            set.Get(xfer.Entry.MeasurementTime.ToString(), ref apertureTimeElement);
            // Writes the same three entries in the same order as Read, using the rounded,
            // qualified values.
            apertureTimeElement.Write(new QualifiedDoubleValueTextizer(), this.GetApertureTime());
            IElementWriter<IQualifiedDouble> pulsePeriodElement = null;
            set.Get(xfer.Entry.PulsePeriod.ToString(), ref pulsePeriodElement);
            pulsePeriodElement.Write(new QualifiedDoubleValueTextizer(), this.GetPulsePeriod());
            IElementWriter<IQualifiedDouble> measurementDelayElement = null;
            set.Get(xfer.Entry.MeasurementDelay.ToString(), ref measurementDelayElement);
            measurementDelayElement.Write(new QualifiedDoubleValueTextizer(), this.GetApertureDelay());
        }

        #endregion
        #endregion

        #region InstrumentalSetting members

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // The timing command wt, added last, holds period, delay and hold time.
            commands.Add(this.mm16);
            commands.Add(this.watSource);
            commands.Add(this.watMonitor);
            commands.Add(this.wm);
            commands.Add(this.ait);
            commands.Add(this.wt);
        }

        #endregion
        #region Member variables

        /// <summary>
        /// Timing limits default to the virtual SMU traits; the period range and resolution, duty
        /// cycle gap and delay range and resolution all come from these three fields.
        /// </summary>
        private SmuPulseTimingTraits.PeriodTraits periodTraits = SmuPulseTimingTraits.VirtualSmu.Period;
        SmuPulseTimingTraits.DutyCycleTraits dutyCycleTraits = SmuPulseTimingTraits.VirtualSmu.DutyCycle;
        SmuPulseTimingTraits.MeasurementDelayTraits measurementDelayTraits = SmuPulseTimingTraits.VirtualSmu.MeasurementDelay;

        private readonly Command<Mm16> mm16 = new Command<Mm16>();
        private readonly Command<Wat> watSource = new Command<Wat>
                                                  {
                                                      Buffer = {Type = Wat.Types.Source}
                                                  };
        private readonly Command<Wat> watMonitor = new Command<Wat>
                                                   {
                                                       Buffer = {Type = Wat.Types.Monitor}
                                                   };
        /// <summary>
        /// The sweep command starts with auto abort off and the output returning to the start value
        /// after the sweep.
        /// </summary>
        private readonly Command<Wm> wm = new Command<Wm>
                                          {
                                              Buffer =
                                              {
                                                  AutoSweepAbort = AutoSweepAbortSwitch.Off,
                                                  PostSweepOutput = PostSweepOutput.StartValue
                                              }
                                          };
        private readonly Command<AitHsManual> ait = new Command<AitHsManual>();
        /// <summary>
        /// The measurement delay starts at zero.
        /// </summary>
        private readonly Command<Wt> wt = new Command<Wt>
                                          {
                                              Buffer = {StepMeasurementDelayTimeValue = 0.0}
                                          };

        /// <summary>
        /// Starts with the empty-list predicate so the Predicate methods work before Associate is
        /// called.
        /// </summary>
        private ChannelTimingPredicate channelTiming = PredicateNoChannelTiming;
        private readonly ISmuDirectSamplingCommonOperator directSampling;

        #endregion

        #region Delegated portion

        #region Parameter accessors

        #region Apertures

        private double ApertureTimeSetting
        {
            // The ADC coefficient counts 50 us steps, so coefficient 3 reads back as 150 us.
            get { return this.ait.Buffer.Coeff * 50e-6; }
            // Adds one fifth of a step before truncating, so values at or above 0.8 of a step
            // round up. For example, 90e-6 becomes (90+10)/50, truncated to 2, giving 100 us,
            // while 80e-6 becomes 1, giving 50 us. The coefficient is at least 1, so 10 us and
            // 20 us give 50 us.
            set { this.ait.Buffer.Coeff = Math.Max(1, (int)((value + (50e-6 / 5.0)) / 50e-6)); }
        }

        private class AitHsTime
        {
            /// <summary>
            /// Resolution 2 us is used for qualifying and pre-rounding, but the stored value moves
            /// in 50 us steps through ApertureTimeSetting.
            /// </summary>
            public const double Resolution = 2e-06;
            public const double MinTime = 2e-06;
            public const double MaxTime = 20e-3;
        }

        private IQualifiedDouble GetApertureTime()
        {
            return Qualify(this.ApertureTimeSetting, AitHsTime.Resolution);
        }

        private void SetApertureTime(IQualifiedDouble value)
        {
            // Example: 1e-6 clips to 2e-6, and the setter's floor of one step stores 50 us.
            this.SetApertureTimeInRange(value.Value);
            // Capped against the earliest channel peak end before the period is raised, so the
            // period is sized for the final aperture.
            this.ConformApertureTimeToFirstPeakEnd();
            this.ConformPeriodToApertureTime();
            this.ConformMeasurementDelayToApertureTime();
        }

        private IQualifiedDouble GetActualApertureDelay()
        {
            return Qualify(this.MeasurementDelaySetting, this.measurementDelayTraits.Resolution);
        }

        /// <summary>
        /// End of the aperture measured from the start of the period: delay plus aperture time.
        /// </summary>
        private IQualifiedDouble GetActualApertureEnd()
        {
            return Qualify(
                this.MeasurementDelaySetting + this.ApertureTimeSetting, this.measurementDelayTraits.Resolution);
        }

        private IQualifiedDouble GetFirstPeakStart()
        {
            double firstChannelPeakStart = this.PredicateFirstPeakStart();
            // Channel peak starts equal to double.MaxValue are skipped, so with no channels the
            // measurement delay itself is returned.
            double value = Math.Min(this.MeasurementDelaySetting, firstChannelPeakStart);
            return Qualify(value, this.measurementDelayTraits.Resolution);
        }

        private IQualifiedDouble GetLastPeakEnd()
        {
            double apertureEnd = this.MeasurementDelaySetting + this.ApertureTimeSetting;
            double lastChannelPeakEnd = this.PredicateLastPeakEnd();
            // With no channel peak ends the predicate returns double.MinValue, so the aperture end
            // wins.
            double value = Math.Max(apertureEnd, lastChannelPeakEnd);
            return Qualify(value, this.measurementDelayTraits.Resolution);
        }

        private void SetApertureTimeInRange(double value)
        {
            this.ApertureTimeSetting = Round(
                Clip(value, AitHsTime.MinTime, AitHsTime.MaxTime), AitHsTime.Resolution);
        }

        private void ConformPeriodToApertureTime()
        {
            // The period must hold the aperture plus the duty cycle gap, compared at the 2 us
            // aperture resolution.
            double requiredPeriod = Round(this.ApertureTimeSetting + this.dutyCycleTraits.MinGapSubthreshold, AitHsTime.Resolution);
            // The period is only lengthened here, never shortened.
            if (Round(this.PeriodSetting, AitHsTime.Resolution) >= requiredPeriod)
            {
                return;
            }

            this.PeriodSetting = Round(requiredPeriod, this.periodTraits.Resolution);
            // Rounding to the period resolution can land below the required value. One more period
            // step guarantees the period is not below requiredPeriod.
            if (Round(this.PeriodSetting, AitHsTime.Resolution) < requiredPeriod)
            {
                this.PeriodSetting = Round(requiredPeriod + this.periodTraits.Resolution, this.periodTraits.Resolution);
            }
        }

        void ConformPeriodToMinPeriod()
        {
            // Largest MinPeriod over the channels, or 0 with none, so an empty list never raises
            // the period; the value is applied without rounding.
            double minPeriod = this.PredicateMinPeriod();
            if (this.PeriodSetting < minPeriod)
            {
                this.PeriodSetting = minPeriod;
            }
        }

        #endregion

        #region Aperture delays

        private IQualifiedDouble GetApertureDelay()
        {
            return Qualify(this.MeasurementDelaySetting, this.measurementDelayTraits.Resolution);
        }

        private void SetApertureDelay(IQualifiedDouble value)
        {
            // Changing the delay only clips it and checks it against the peaks; the aperture and
            // period never move.
            this.SetMeasurementDelayInRange(value.Value);
            this.ConformMeasurementDelayToApertureTime();
        }

        /// <summary>
        /// Returns the static typical delays of MeasurementDelayTraits, not values taken from the
        /// instance traits field.
        /// </summary>
        private IQualifiedDouble[] GetApertureDelays()
        {
            // The "auto" is gone as of PGA 1.3.0.0.
            return SmuPulseTimingTraits.MeasurementDelayTraits.Typicals.ToArray();
        }

        private void SetMeasurementDelayInRange(double value)
        {
            // Clips to the delay traits range and rounds to its resolution; the check against the
            // channel peaks follows in ConformMeasurementDelayToApertureTime.
            this.MeasurementDelaySetting = Round(
                Clip(value, this.measurementDelayTraits.MinValue, this.measurementDelayTraits.MaxValue),
                this.measurementDelayTraits.Resolution);
        }

        private void ConformMeasurementDelayToApertureTime()
        {
            // The aperture must end by the earliest channel peak end, so the latest allowed delay
            // is that end minus the aperture time. Example: a peak end of 300 us and an aperture
            // of 100 us allow a delay of at most 200 us.
            double maxDelay = Round(this.PredicateFirstPeakEnd() - this.ApertureTimeSetting,
                this.measurementDelayTraits.Resolution);
            // Only lowers the delay; a smaller delay is left alone.
            if (this.MeasurementDelaySetting > maxDelay)
            {
                this.MeasurementDelaySetting = maxDelay;
            }
        }

        #endregion

        #region Hold times

        private IQualifiedDouble GetHoldTime()
        {
            // Qualified with the same fixed 0.01 s resolution used for rounding in
            // SetHoldTimeInRange.
            return Qualify(this.HoldTimeSetting, 0.01);
        }

        private void SetHoldTime(IQualifiedDouble value)
        {
            this.SetHoldTimeInRange(value.Value);
        }

        private void SetHoldTimeInRange(double value)
        {
            // Example: 700 s clips to 655.35 s; the result is rounded to 0.01 s steps.
            this.HoldTimeSetting = Round(Clip(value, 0.0, 655.35), 0.01);
        }

        /// <value>Hold time setting</value>
        private double HoldTimeSetting
        {
            get { return this.wt.Buffer.HoldTimeValue; }
            set { this.wt.Buffer.HoldTimeValue = value; }
        }

        #endregion
        #region Measurement delays

        private double MeasurementDelaySetting
        {
            get { return this.wt.Buffer.StepMeasurementDelayTimeValue; }
            set { this.wt.Buffer.StepMeasurementDelayTimeValue = value; }
        }

        #endregion

        #region Pulse periods

        private IQualifiedDouble GetPulsePeriod()
        {
            return Qualify(this.PeriodSetting, this.periodTraits.Resolution);
        }

        private void SetPulsePeriod(IQualifiedDouble value)
        {
            this.SetPeriodInRange(value.Value);
            // The channel minimum is applied after the traits clip and without rounding, so it can
            // lift the period past the traits range.
            this.ConformPeriodToMinPeriod();
            // The aperture is then clipped to the new period minus the duty cycle gap, and the
            // delay pulled back to fit.
            this.ConformApertureTimeToPeriod();
            this.ConformMeasurementDelayToApertureTime();
        }

        private double PeriodSetting
        {
            // The period is the sum of the two delay fields of the timing command.
            get { return this.wt.Buffer.DelayTimeValue + this.wt.Buffer.StepDelayTimeValue; }
            set
            {
                // Halving is exact in binary floating point, so both fields get value / 2 and
                // their sum gives back the value.
                this.wt.Buffer.DelayTimeValue = value / 2.0;
                this.wt.Buffer.StepDelayTimeValue = value - this.wt.Buffer.DelayTimeValue;
            }
        }

        private void SetPeriodInRange(double value)
        {
            // Clipped to the period traits range, then rounded to its resolution, before any
            // conforming.
            this.PeriodSetting = Round(
                Clip(value, this.periodTraits.MinValue, this.periodTraits.MaxValue), this.periodTraits.Resolution);
        }

        private void ConformApertureTimeToPeriod()
        {
            // Leaves room for the duty cycle gap after the aperture; a period of 500 us with gap G
            // allows an aperture of at most 500 us minus G.
            double maxAperture = Round(this.PeriodSetting - this.dutyCycleTraits.MinGapSubthreshold,
                AitHsTime.Resolution);
            if (this.ApertureTimeSetting > maxAperture)
            {
                this.CapApertureTime(maxAperture);
            }
        }

        private void ConformApertureTimeToFirstPeakEnd()
        {
            // With no channels this is double.MaxValue, so the aperture is not capped.
            double maxAperture = this.PredicateFirstPeakEnd();
            if (this.ApertureTimeSetting > maxAperture)
            {
                this.CapApertureTime(maxAperture);
            }
        }

        private void CapApertureTime(double maxAperture)
        {
            // Goes through the 50 us setter. Example: a cap of 90 us first stores 100 us, which
            // exceeds it, so 40 us is stored next, giving one step, 50 us.
            this.ApertureTimeSetting = maxAperture;
            // Rounding to 50 us steps can land above the cap; one step less keeps it below.
            if (Round(this.ApertureTimeSetting, AitHsTime.Resolution) > maxAperture)
            {
                this.ApertureTimeSetting = maxAperture - 50e-6;
            }
        }

        #endregion

        #endregion

        #region Predicates

        private double PredicateMinPeriod()
        {
            double result = 0.0;
            IList<ISmuPulseChannelTiming> timings = this.channelTiming(false);
            for (int index = 0; index < timings.Count; ++index)
            {
                result = Math.Max(result, timings[index].MinPeriod.Value);
            }
            return result;
        }

        private double PredicateFirstPeakEnd()
        {
            // No sentinel check is needed here, because a double.MaxValue entry cannot lower the
            // minimum.
            double result = double.MaxValue;
            IList<ISmuPulseChannelTiming> timings = this.channelTiming(true);
            for (int index = 0; index < timings.Count; ++index)
            {
                result = Math.Min(result, timings[index].PeakEnd.Value);
            }
            return result;
        }

        private double PredicateFirstPeakStart()
        {
            double result = double.MaxValue;
            IList<ISmuPulseChannelTiming> timings = this.channelTiming(true);
            for (int index = 0; index < timings.Count; ++index)
            {
                // A PeakStart of double.MaxValue marks a channel without a peak and is ignored.
                if (timings[index].PeakStart.Value != double.MaxValue)
                {
                    result = Math.Min(result, timings[index].PeakStart.Value);
                }
            }
            return result;
        }

        private double PredicateLastPeakEnd()
        {
            // Starts at double.MinValue so any real peak end replaces it.
            double result = double.MinValue;
            IList<ISmuPulseChannelTiming> timings = this.channelTiming(true);
            for (int index = 0; index < timings.Count; ++index)
            {
                if (timings[index].PeakEnd.Value != double.MaxValue)
                {
                    result = Math.Max(result, timings[index].PeakEnd.Value);
                }
            }
            return result;
        }

        double PredicateActualPeriod()
        {
            // SamplingEnd reports this raw period as the end of sampling.
            return this.PeriodSetting;
        }

        #endregion

        #endregion

        #region Static delegated portion

        private static IQualifiedDouble[] GetApertureTimes()
        {
            // Eleven fixed choices from 10 us to 20 ms; a chosen value still goes through the 2 us
            // to 20 ms clip and the 50 us steps.
            return new IQualifiedDouble[]{
                new FullScaleQualifiedDouble(10e-6),
                new FullScaleQualifiedDouble(20e-6),
                new FullScaleQualifiedDouble(50e-6),
                new FullScaleQualifiedDouble(100e-6),
                new FullScaleQualifiedDouble(200e-6),
                new FullScaleQualifiedDouble(500e-6),
                new FullScaleQualifiedDouble(1e-3),
                new FullScaleQualifiedDouble(2e-3),
                new FullScaleQualifiedDouble(5e-3),
                new FullScaleQualifiedDouble(10e-3),
                new FullScaleQualifiedDouble(20e-3)
            };
        }

        private static IList<ISmuPulseChannelTiming> PredicateNoChannelTiming(bool enabled)
        {
            // A new empty list on each call, so every predicate returns its start value: 0,
            // double.MaxValue or double.MinValue.
            return new List<ISmuPulseChannelTiming>();
        }

        #endregion
    }
}
