/*
 * Keeps the voltage staircase sweep settings of one SMU in a single Wv command buffer, which is
 * both the state every getter reads and the command sent to the instrument. Setters clip start,
 * stop, current compliance and power compliance to the unit's limits and then conform them to one
 * another, so changing one value can move another. At collection time CollectSetting copies the
 * sweep mode and step count from the stepping predicate into the buffer. It then adds either the
 * buffer itself or a second interlaced command whose start and stop are scaled by the sweep gain.
 * Whether PowerComplianceSetting is zero switches how voltage ranges and compliance limits are
 * derived.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using System;
using System.Collections.Generic;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
  public class SmuPrimaryVStaircaseSweepChannelSetting
    : SmuPrimaryVSweepChannelSetting
  {

    /// <summary>
    /// Starts from the default start, stop and compliances with 101 steps, single linear mode and
    /// auto ranging, and seeds interlaced from wv.
    /// </summary>
    public SmuPrimaryVStaircaseSweepChannelSetting(ISetupContext context,
                                                   Smu smu,
                                                   ISmuSweepPredicate stepping)
      : base(context, smu, stepping)
    {
      wv = new Command<Wv>();
      wv.Buffer.Channel = smu.Channel;
      wv.Buffer.Mode = SweepMode.LinearSingle;
      wv.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
      wv.Buffer.Start = Default.Start;
      wv.Buffer.Stop = Default.Stop;
      wv.Buffer.Step = 101;
      wv.Buffer.Compliance = Default.Compliance;
      wv.Buffer.PowerCompliance = Default.PowerCompliance;
      interlaced = new Command<Wv>(wv);
      SetIVRange();
    }

    /// <summary>
    /// Builds the same defaults on the channel of x's unit, then calls Adopt before SetIVRange; x
    /// passes through ThrowForNull before the base constructor sees it.
    /// </summary>
    public SmuPrimaryVStaircaseSweepChannelSetting(
      SmuPrimaryVSweepChannelSetting x)
      : base(x.ThrowForNull())
    {
      wv = new Command<Wv>();
      wv.Buffer.Channel = GetUnit(x).Channel;
      wv.Buffer.Mode = SweepMode.LinearSingle;
      wv.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
      wv.Buffer.Start = Default.Start;
      wv.Buffer.Stop = Default.Stop;
      wv.Buffer.Step = 101;
      wv.Buffer.Compliance = Default.Compliance;
      wv.Buffer.PowerCompliance = Default.PowerCompliance;
      interlaced = new Command<Wv>(wv);
      Adopt(this, x);
      SetIVRange();
    }

    #region commands sent to the instrument
    /// <summary>
    /// Copies only mode and step count from the predicated sweep; start, stop and compliances keep
    /// the values set through the setters.
    /// </summary>
    void SetMcwsParams(ISweepSetting sweep)
    {
      wv.Buffer.Mode = sweep.Mode;
      wv.Buffer.Step = sweep.StepCount;
    }

    /// <summary>
    /// Reads the interlacing and duplex indexers afresh on each call, so the command chosen depends
    /// on where the stepping predicate stands at collection time.
    /// </summary>
    protected override void CollectSetting(List<ICommandCache> commands)
    {
      base.CollectSetting(commands);
      var sweep = stepping.PredicateSweepSetting();
      var interlacing = sweep.Interlacing;
      var duplex = sweep.Duplex;
      var gain = sweep.Gain;
      // Runs before any branch so that wv, and any command built from it below, carries the
      // current mode and step count.
      SetMcwsParams(sweep);
      //no interlacing or duplex, or wv changed on the first duplex leg: wv itself is sent
      if (interlacing.Count * duplex.Count == 1
          || !TestDuplexStillness(wv, duplex))
      {
        // Rebuilds interlaced whenever its buffer differs from wv, so that later passes start from
        // the current settings.
        if (!wv.BufferEquals(interlaced))
          interlaced = new Command<Wv>(wv.ClearCache());
        commands.Add(wv);
        return;
      }
      // first interlacing pass: wv as is, or magnified by gain for a duplex sweep
      if (0 == interlacing.Index)
      {
        // With duplex, the first pass sends a new gain-scaled command on every call; without
        // duplex, interlaced is rebuilt only when its buffer differs from wv, and otherwise the
        // same command is sent again.
        commands.Add(1 != duplex.Count
                       ? interlaced = Magnify(wv, gain)
                       : !interlaced.BufferEquals(wv)
                           ? interlaced = new Command<Wv>(wv)
                           : interlaced);
        return;
      }
      #region start and stop of later interlacing passes
      // Later passes scale the sweep by gain before PredicateInterlacedRange moves the ends; for
      // example, gain 2 on a 0 to 5 V sweep gives 0 to 10 V before that adjustment.
      var start = gain * wv.Buffer.Start;
      var stop = gain * wv.Buffer.Stop;
      PredicateInterlacedRange(ref start, ref stop);
      // Each end is rounded to the resolution of the range PredicateVsRange picks for it.
      interlaced.Buffer.Start = Qualify(start,
                                PredicateVsRange(start).Resolution).Value;
      interlaced.Buffer.Stop = Qualify(stop,
                                PredicateVsRange(stop).Resolution).Value;
      // Interlaced passes use one step fewer than wv, so 101 becomes 100.
      interlaced.Buffer.Step = wv.Buffer.Step - 1;
      commands.Add(interlaced);
      #endregion
    }
    #endregion


    #region staircase specific functions
    /// <summary>
    /// Returns gain-scaled start and stop; only passes after the first also get
    /// PredicateInterlacedRange and rounding, the same steps CollectSetting applies to later
    /// passes.
    /// </summary>
    protected override void PredicateInterlacedSweepRange(out double start,
                                                          out double stop)
    {
      var sweep = stepping.PredicateSweepSetting();
      var gain = sweep.Gain;
      start = gain * wv.Buffer.Start;
      stop = gain * wv.Buffer.Stop;
      if (0 < sweep.Interlacing.Index)
      {
        PredicateInterlacedRange(ref start, ref stop);
        #region values resolution
        start = Qualify(start,
                                PredicateVsRange(start).Resolution).Value;
        stop = Qualify(stop,
                                PredicateVsRange(stop).Resolution).Value;
        #endregion
      }
    }
    #endregion

    protected override bool TestSettingStillness()
    { return TestDuplexStillness(wv, stepping.PredicateSweepSetting().Duplex); }

    /// <summary>
    /// Order matters here. Power compliance goes first because whether it is zero decides the
    /// ranges and limits used by the later steps. Start and stop are clipped before polarity is
    /// arranged, and compliance is conformed last against the final ends.
    /// </summary>
    protected override void ConformToUnit(Smu unit)
    {
      base.ConformToUnit(unit);
      wv.Buffer.Channel = unit.Channel;

      SetPowerComplianceInRange(PowerComplianceSetting);
      SetComplianceInRange(ComplianceSetting);

      SetStartInRange(StartSetting);
      SetStopInRange(StopSetting);
      ArrangeSweepPolarity(); //sweep range should not cross 0 or off
      ConformComplianceToStart(); //compliance defines sweep max
      ConformComplianceToStop();
    }

    #region SMU BaseUnit interface
    protected override int GetOutputOrder()
    { return 1; }

    protected override void SetOutputOrder(int value)
    { return; }
    #endregion

    #region SMU Primary V interface

    #region sweep v range & resolution
    /// <summary>
    /// The sweep range is fixed to auto ranging: SetSweepRange discards its value and only the auto
    /// descriptor is offered.
    /// </summary>
    protected override IDescriptor GetSweepRange()
    { return SmuVsRanging.VsAuto; }

    protected override void SetSweepRange(IDescriptor value)
    { return; }

    protected override IDescriptorSet GetSweepRanges()
    { return CreateDescriptorSet(SmuVsRanging.VsAuto.Name); }
    #endregion

    #region sweep v start & stop
    protected override IQualifiedDouble GetStart()
    { return Qualify(StartSetting, PredicateVsRange(StartSetting).Resolution); }

    /// <summary>
    /// After clipping, polarity arrangement may set start or stop to zero, and compliance is then
    /// limited by the voltage at start.
    /// </summary>
    protected override void SetStart(IQualifiedDouble value)
    {
      SetStartInRange(value.Value);
      ArrangeSweepPolarity(); //sweep range should not cross 0 or off
      ConformComplianceToStart(); //compliance defines sweep max
    }

    protected override IQualifiedDouble[] GetStarts()
    { return Traits.GetTypicalVSources(); }

    protected override IQualifiedDouble GetStop()
    { return Qualify(StopSetting, PredicateVsRange(StopSetting).Resolution); }

    protected override void SetStop(IQualifiedDouble value)
    {
      SetStopInRange(value.Value);
      ArrangeSweepPolarity(); //sweep range should not cross 0 or off
      ConformComplianceToStop(); //compliance defines sweep max
    }

    protected override IQualifiedDouble[] GetStops()
    { return Traits.GetTypicalVSources(); }

    protected override IQualifiedDouble CreateAutoRangingStep()
    { return Traits.CreateAutoRangingVsValue(0); }

    /// <summary>
    /// Returns count multiples of the resolution at zero volts; for example, count 3 gives three
    /// resolution steps, qualified at that resolution.
    /// </summary>
    protected override IQualifiedDouble CreateSource(int count)
    {
      var resolution = PredicateVsRange(0).Resolution;
      return Qualify(resolution * count, resolution);
    }
    #endregion

    #region compliance i
    protected override IDescriptor GetComplianceRange()
    { return SmuImRanging.ImAuto; }

    protected override void SetComplianceRange(IDescriptor value)
    { return; }

    protected override IDescriptorSet GetComplianceRanges()
    { return CreateDescriptorSet(SmuImRanging.ImAuto.Name); }

    protected override IQualifiedDouble GetCompliance()
    { return Traits.CreateAutoRangingIsValue(ComplianceSetting); }

    /// <summary>
    /// Works in the reverse direction of SetStart: compliance is clipped first, then start and stop
    /// are pulled inside the voltage it allows, but only while power compliance is zero.
    /// </summary>
    protected override void SetCompliance(IQualifiedDouble value)
    {
      SetComplianceInRange(value.Value);
      ConformStartToCompliance(); //compliance defines sweep max
      ConformStopToCompliance(); //compliance defines sweep max
    }

    protected override IQualifiedDouble[] GetCompliances()
    { return Traits.GetTypicalICompliances(); }
    #endregion

    #region compliance pow
    protected override IQualifiedDouble GetPowerCompliance()
    { return SetupIntrinsic.CreatePwrCmp(Unit, PowerComplianceSetting); }

    /// <summary>
    /// With a nonzero power compliance, the two conform calls below change nothing.
    /// </summary>
    protected override void SetPowerCompliance(IQualifiedDouble value)
    {
      SetPowerComplianceInRange(value.Value);
      ConformComplianceToStart(); //compliance defines sweep max
      ConformComplianceToStop(); //compliance defines sweep max
    }

    protected override IQualifiedDouble[] GetPowerCompliances()
    { return Traits.GetTypicalPowerCompliances(); }
    #endregion

    #endregion


    #region IV setting state getters and range predicate

    protected override double GetStartSetting()
    { return StartSetting; }

    protected override double GetStopSetting()
    { return StopSetting; }

    protected override double GetComplianceSetting()
    { return ComplianceSetting; }

    /// <summary>
    /// Zero power compliance gives a sweep predicate built from both ends; otherwise a spot
    /// predicate is used.
    /// </summary>
    protected override ISmuVsRangePredicate CreateRangePredicate()
    {
      return PowerComplianceSetting == 0
               ? new SmuVSweepRangePredicate(Traits, SmuVsRanging.VsAuto,
                                             StartSetting, StopSetting)
               : (ISmuVsRangePredicate)(new SmuVSpotRangePredicate(Traits,
                                                               SmuVsRanging.VsAuto));
    }
    #endregion


    #region IV setting state source of truth
    /// <summary>
    /// These four properties read and write wv's buffer directly, so every setter change is already
    /// in the command CollectSetting adds.
    /// </summary>
    double StartSetting
    {
      get { return wv.Buffer.Start; }
      set { wv.Buffer.Start = value; }
    }

    double StopSetting
    {
      get { return wv.Buffer.Stop; }
      set { wv.Buffer.Stop = value; }
    }

    double ComplianceSetting
    {
      get { return wv.Buffer.Compliance; }
      set { wv.Buffer.Compliance = value; }
    }

    double PowerComplianceSetting
    {
      get { return wv.Buffer.PowerCompliance; }
      set { wv.Buffer.PowerCompliance = value; }
    }
    #endregion


    #region IV setting state ranging and conforming functions
    /// <param name="value">start/stop value</param>
    /// <returns>vs range descriptor</returns>
    SmuVsRange PredicateVsRange(double value)
    {
      // With power compliance set, each value gets its own range; with zero power compliance both
      // ends share the range of the larger magnitude, so start -3 and stop 5 both use the range
      // for 5. Any exception falls back to the range for the maximum voltage at zero current.
      try
      {
        return PowerComplianceSetting != 0
                 ? Traits.GetVsRange(SmuVsRanging.VsAuto, value)
                 : Traits.GetVsRange(SmuVsRanging.VsAuto,
                                     Math.Max(Math.Abs(StartSetting),
                                              Math.Abs(StopSetting)));
      }
      catch { return Traits.GetVsRange(SmuVsRanging.VsAuto, Traits.GetMaxVsFor(0)); }
    }

    /// <summary>
    /// Clips the magnitude to the maximum voltage at zero current, then rounds; the rounding reads
    /// the already clipped StartSetting, which PredicateVsRange may use to pick the range.
    /// </summary>
    void SetStartInRange(double value)
    {
      StartSetting = AbsClip(value, Traits.GetMaxVsFor(0));
      StartSetting = Qualify(StartSetting, PredicateVsRange(StartSetting).Resolution).Value;
    }

    /// <summary>
    /// Only without power compliance: the compliance magnitude is capped by the largest current the
    /// unit allows at the start voltage.
    /// </summary>
    void ConformComplianceToStart()
    {
      if (PowerComplianceSetting == 0)
        ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxIsFor(StartSetting));
    }

    void SetStopInRange(double value)
    {
      StopSetting = AbsClip(value, Traits.GetMaxVsFor(0));
      StopSetting = Qualify(StopSetting, PredicateVsRange(StopSetting).Resolution).Value;
    }

    void ConformComplianceToStop()
    {
      if (PowerComplianceSetting == 0)
        ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxIsFor(StopSetting));
    }

    void SetComplianceInRange(double value)
    {
      ComplianceSetting = AbsClip(value, Traits.GetMaxIsFor(0));
    }

    void ConformStartToCompliance()
    {
      if (PowerComplianceSetting == 0)
        StartSetting = AbsClip(StartSetting, Traits.GetMaxVsFor(ComplianceSetting));
    }

    void ConformStopToCompliance()
    {
      if (PowerComplianceSetting == 0)
        StopSetting = AbsClip(StopSetting, Traits.GetMaxVsFor(ComplianceSetting));
    }

    /// <summary>
    /// Stores the magnitude clipped to MaxPower, or forces zero when power compliance is not
    /// applicable; for example, -2 becomes 2 before clipping.
    /// </summary>
    void SetPowerComplianceInRange(double value)
    {
      PowerComplianceSetting = Clip(Math.Abs(value), 0,
                                    Traits.PowerComplianceApplicable
                                      ? Traits.MaxPower
                                      : 0);
    }

    /// <summary>
    /// Same-sign or zero-ended sweeps return at once. A bipolar sweep is kept while its larger
    /// magnitude stays within MaxBipolarPulsedVs; otherwise the end nearer zero is set to 0, so -1
    /// to 30 with a lower limit becomes 0 to 30.
    /// </summary>
    void ArrangeSweepPolarity()
    {
      //going bipolar
      if (StartSetting * StopSetting >= 0) return;
      if (Math.Abs(AbsMax(StartSetting, StopSetting))
          <= Traits.MaxBipolarPulsedVs) return;

      if (Math.Abs(StartSetting) < Math.Abs(StopSetting))
        StartSetting = 0;
      else
        StopSetting = 0;
    }
    #endregion


    #region interlaced command predicates
    /// <summary>
    /// True when wv is cached or the duplex index is past the first leg; CollectSetting then goes
    /// on to the interlacing branches.
    /// </summary>
    static bool TestDuplexStillness(Command<Wv> wv,
                                    IIndexer duplex)
    { return wv.Cached || (0 != duplex.Index); }

    /// <summary>
    /// Scales only start and stop of a new command built from wv; step count and compliances are
    /// not scaled.
    /// </summary>
    static Command<Wv> Magnify(Command<Wv> wv, double gain)
    {
      var magnified = new Command<Wv>(wv);
      magnified.Buffer.Start *= gain;
      magnified.Buffer.Stop *= gain;
      return magnified;
    }
    #endregion

    #region trackables
    /// <summary>
    /// wv is the stored setting and the default command; interlaced is what later interlaced passes
    /// send, and it is refreshed from wv when their buffers differ.
    /// </summary>
    Command<Wv> wv;
    Command<Wv> interlaced;
    #endregion

  }
}
