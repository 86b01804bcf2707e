/*
 * Holds the pulse delay and pulse width of one SMU pulse channel, while the pulse base lives in a
 * surrogate output setting whose timing traits supply the limits and typical values. Each change
 * clips the value and keeps the delay within what the width and the maximum period allow. It then
 * asks the timing conformity object to re-check the shared constraints. A PulseSet event from the
 * surrogate repeats that chain, and SuspendAdjustment and ResumeAdjustment unhook and rehook it.
 * Read and Write move the three values through named entries of a settings set.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
using System;
using System.Collections.Generic;
using SmuPulseTimingTraits = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics.SmuPulseTimingTraits;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
  public class SmuPulseChannelSetting
    : ChannelSetting<Smu>
    , ISmuPulseChannelSetting
    , ISmuPulseChannelTiming
  {
    /// <summary>
    /// Plugs in null-object implementations for the surrogate and the timing conformity.
    /// </summary>
    public SmuPulseChannelSetting(ISetupContext context,
                                  Smu smu)
      : this(context, smu, new NullSmuPulseOutputSetting(),
             new NullSmuPulseTimingConformity()) { }

    /// <summary>
    /// surrogate is required, while a null timing falls back to a null conformity; the PulseSet
    /// handler is hooked before the first ConformToConstraints call.
    /// </summary>
    public SmuPulseChannelSetting(ISetupContext context,
                                  Smu smu,
                                  ISmuPulseOutputSetting surrogate,
                                  ISmuPulseTimingConformable timing)
      : base(context, smu)
    {
      this.surrogate = surrogate.ThrowForNull();
      this.surrogate.PulseSet += AdjustPulseTiming;
      (this.timing = (timing ?? new NullSmuPulseTimingConformity()))
        .ConformToConstraints();
    }


    #region ISmuPulseChannelSetting interface
    protected SmuPulseTimingTraits TimingTraits
    { get { return surrogate.Timing; } }

    IQualifiedDouble ISmuPulseChannelSetting.PulseDelay
    {
      get
      {
        lock (sync)
          return GetPulseDelay();
      }
      set
      {
        lock (sync)
          SetPulseDelay(value.ThrowForNull());
      }
    }

    IQualifiedDouble[] ISmuPulseChannelSetting.PulseDelays
    { get { lock (sync) return GetPulseDelays(); } }

    IQualifiedDouble ISmuPulseChannelSetting.Duration
    {
      get
      {
        lock (sync)
          return GetDuration();
      }
      set
      {
        lock (sync)
          SetDuration(value.ThrowForNull());
      }
    }

    IQualifiedDouble[] ISmuPulseChannelSetting.Durations
    { get { lock (sync) return GetDurations(); } }

    IQualifiedDouble ISmuPulseChannelSetting.PulseBase
    {
      get { lock (sync) return surrogate.PulseBase; }
      set { lock (sync) surrogate.PulseBase = value; }
    }

    IQualifiedDouble[] ISmuPulseChannelSetting.PulseBases
    { get { lock (sync) return surrogate.PulseBases; } }
    #endregion

    #region ISmuPulseChannelTiming interface
    /// <summary>
    /// Peak start is the pulse delay and peak end is delay plus width, both qualified as
    /// pulse-delay values; for example, a 1 ms delay and a 2 ms width give a 3 ms peak end.
    /// </summary>
    IQualifiedDouble ISmuPulseChannelTiming.PeakStart
    { get { return TimingTraits.QualifyPulseDelay(GetPulseDelay().Value); } }

    IQualifiedDouble ISmuPulseChannelTiming.PeakEnd
    { get { return TimingTraits.QualifyPulseDelay(GetPulseDelay().Value + GetDuration().Value); } }

    IQualifiedDouble ISmuPulseChannelTiming.MinPeriod
    { get { return TimingTraits.GetMinPeriod(GetPulseDelay().Value, GetDuration().Value); } }
    #endregion


    #region Interface partial implementation

    protected override void CollectSetting(List<ICommandCache> commands) { }  //no MCWS codes

    /// <summary>
    /// Re-clips delay and width to the unit's traits, conforming the delay after the width because
    /// the width bounds the delay.
    /// </summary>
    protected override void ConformToUnit(Smu unit)
    {
      SetPulseDelayInRange(PulseDelaySetting);
      SetDurationInRange(DurationSetting);
      ConformPulseDelayToDuration();
    }
    #endregion

    #region Practical interface

    /// <summary>
    /// Suspend and Resume should be paired: each Resume adds the handler again, so two Resumes
    /// without a Suspend make one PulseSet run the adjustment twice.
    /// </summary>
    public void SuspendAdjustment()
    { surrogate.PulseSet -= AdjustPulseTiming; }

    public void ResumeAdjustment()
    { surrogate.PulseSet += AdjustPulseTiming; }

    #endregion

    #region XferArgs
    /// <summary>
    /// A missing set for this entry leaves every value unchanged. Otherwise pulse base is restored
    /// before delay and width, which then pass through the same clipping and conforming as the
    /// interface setters.
    /// </summary>
    public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PulseChannelEntry> xfer)
    {
      ISetReader setReader = null;
      xfer.IO.Get(xfer.Entry.ToString(), ref setReader);
      if (null == setReader)
        return;
      IElementReader<IQualifiedDouble> pulseBase = null;
      setReader.Get(xfer.Entry.PulseBase.ToString(), ref pulseBase);
      surrogate.PulseBase
        = pulseBase.Read(new QualifiedDoubleValueParser());
      IElementReader<IQualifiedDouble> pulseDelay = null;
      setReader.Get(xfer.Entry.PulseDelay.ToString(), ref pulseDelay);
      SetPulseDelay(pulseDelay.Read(new QualifiedDoubleValueParser()));
      IElementReader<IQualifiedDouble> pulseWidth = null;
      setReader.Get(xfer.Entry.PulseWidth.ToString(), ref pulseWidth);
      SetDuration(pulseWidth.Read(new QualifiedDoubleValueParser()));
    }

    /// <summary>
    /// Writes pulse base, delay and width under the same entry names Read uses, with delay and
    /// width qualified through the timing traits.
    /// </summary>
    public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PulseChannelEntry> xfer)
    {
      ISetWriter setWriter = null;
      xfer.IO.Get(xfer.Entry.ToString(), ref setWriter);
      IElementWriter<IQualifiedDouble> pulseBase = null;
      setWriter.Get(xfer.Entry.PulseBase.ToString(), ref pulseBase);
      pulseBase.Write(new QualifiedDoubleValueTextizer(), surrogate.PulseBase);
      IElementWriter<IQualifiedDouble> pulseDelay = null;
      setWriter.Get(xfer.Entry.PulseDelay.ToString(), ref pulseDelay);
      pulseDelay.Write(new QualifiedDoubleValueTextizer(), GetPulseDelay());
      IElementWriter<IQualifiedDouble> pulseWidth = null;
      setWriter.Get(xfer.Entry.PulseWidth.ToString(), ref pulseWidth);
      pulseWidth.Write(new QualifiedDoubleValueTextizer(), GetDuration());
    }
    #endregion


    #region Pulse delay and width settings
    double PulseDelaySetting
    {
      get { return 0; } //instrument pulse delay position reset
      set { return; } //value ignored
    }

    double DurationSetting
    {
      get { return 0; } //instrument pulse width reset
      set { return; } //value ignored
    }
    #endregion

    #region Pulse delay accessors
    IQualifiedDouble GetPulseDelay()
    { return TimingTraits.QualifyPulseDelay(PulseDelaySetting); }

    /// <summary>
    /// Clips, then bounds the delay by the width, then runs the shared constraint check;
    /// SetDuration and AdjustPulseTiming use the same order.
    /// </summary>
    void SetPulseDelay(IQualifiedDouble value)
    {
      SetPulseDelayInRange(value.Value);
      ConformPulseDelayToDuration();
      timing.ConformToConstraints();
    }

    IQualifiedDouble[] GetPulseDelays()
    { return TimingTraits.PulseDelay.TypicalValues.ToArray(); }
    #endregion

    #region Pulse delay conforming
    void SetPulseDelayInRange(double value)
    {
      var delayTraits = TimingTraits.PulseDelay;
      PulseDelaySetting = Clip(value, delayTraits.MinValue, delayTraits.MaxValue);
    }

    /// <summary>
    /// The allowed delay comes from the width and the largest period; a delay above it is lowered
    /// to it, or to 0 if that maximum is negative.
    /// </summary>
    void ConformPulseDelayToDuration()
    {
      var maxPulseDelay = TimingTraits.GetMaxPulseDelay(DurationSetting,
                                                        TimingTraits.Period.MaxValue).Value;
      if (PulseDelaySetting > maxPulseDelay)
        PulseDelaySetting = (maxPulseDelay < 0) ? 0 : maxPulseDelay;
    }
    #endregion

    #region Pulse width accessors
    IQualifiedDouble GetDuration()
    { return TimingTraits.QualifyDuration(DurationSetting); }

    void SetDuration(IQualifiedDouble value)
    {
      SetDurationInRange(value.Value);
      ConformPulseDelayToDuration();
      timing.ConformToConstraints();
    }

    IQualifiedDouble[] GetDurations()
    { return TimingTraits.Duration.TypicalValues.ToArray(); }
    #endregion

    #region Pulse width conforming
    void SetDurationInRange(double value)
    {
      var durationTraits = TimingTraits.Duration;
      DurationSetting = Clip(value, durationTraits.MinValue, durationTraits.MaxValue);
    }
    #endregion


    /// <summary>
    /// Handler for the surrogate's PulseSet event. The width is re-clipped first because its limits
    /// can depend on pulse base, then the delay is bounded by it, then the shared constraints are
    /// checked.
    /// </summary>
    void AdjustPulseTiming(object sender, EventArgs args)
    {
      SetDurationInRange(DurationSetting);  //pulsebase sensitive
      ConformPulseDelayToDuration();  //duration define pulsedelay constraint
      timing.ConformToConstraints();
    }

    /// <summary>
    /// surrogate owns the pulse base and the timing traits; timing re-checks constraints after
    /// every delay or width change.
    /// </summary>
    ISmuPulseOutputSetting surrogate;
    ISmuPulseTimingConformable timing;
  }
}
