using System.Collections.Generic;
using System.Collections.Specialized;

using Agilent.B1500.Library;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using ChannelDataDecoder = Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ChannelDataDecoder;
using ServiceInterface = Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
  /// <summary>
  /// A command that can be built once and held; Cached tells whether Cache has already produced it.
  /// </summary>
  public interface ICommandCache
  {
    bool Cached { get; }
    ICommand Cache();
  }

  /// <summary>
  /// Appends this setting's cacheable commands to the list passed in and returns how many it
  /// appended, so several settings can fill one list in sequence.
  /// </summary>
  public interface IInstrumentalSetting
  {
    int Collect(List<ICommandCache> commands);
  }

  // Abstraction for measurement timing specified in an analyzer instrument
  public interface ISmuMeasurementCommonSetting : IInstrumentalSetting, ISmuMeasurementTiming
  {
    bool AutoSweepAborting { get; set; }
    double Interval { get; }

    ISmuDirectSamplingCommonOperator DirectSampling { get; }

    bool TestStillness();
    void PresetAdcSetting();
    void PresetMonitorChannels(Channel[] channels);
  }

  /// <summary>
  /// The Assign methods return a setting so calls can be chained; IsNull marks a setting that
  /// stands for no channel.
  /// </summary>
  public interface ISmuChannelUnitSetting
  {
    bool IsNull { get; }
    SmuDescriptor Unit { get; }
    int OutputOrder { get; }
    ServiceInterface.SmuOutputMode OutputMode { get; }
    ServiceInterface.SmuOutputFunction OutputFunction { get; }

    ISmuChannelUnitSetting Assign(SmuDescriptor unit);
    ISmuChannelUnitSetting SyncUnitAssignment();
    ISmuChannelUnitSetting AssignOutputOrder(int value); 
    ISmuChannelUnitSetting Assign(ServiceInterface.SmuOutputMode outputMode);

    /// <summary>
    /// Adds text to data, decoder entries per channel and data generators, so all three lists are
    /// filled by one call.
    /// </summary>
    void Collect(StringCollection data, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators);
  }

  /// <summary>
  /// Each ActFor method receives the new assignment and the value it replaced.
  /// </summary>
  public interface ISmuChannelAssignmentSurrogate
  {
    void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released);
    void ActForVNameSwap(SmuChannelAssignment assigned, string released);
    void ActForINameSwap(SmuChannelAssignment assigned, string released);
    void ActForModeSwap(SmuChannelAssignment assigned, ServiceInterface.SmuOutputMode released);
    void ActForFunctionSwap(SmuChannelAssignment assigned, ServiceInterface.SmuOutputFunction released);
  }

  /// <summary>
  /// Align takes the unit order to follow; Aligned reports whether that has been applied.
  /// </summary>
  public interface ISmuChannelConfigurationSurrogate
  {
    bool Aligned { get; }
    void Align(List<SmuDescriptor> order);
    void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released);
    void ActForDataNameSwap(string assigned, string released);
    void ActForModeSwap(SmuChannelAssignment assigned, ServiceInterface.SmuOutputMode released);
    void ActForFunctionSwap(SmuChannelAssignment assigned, ServiceInterface.SmuOutputFunction released);
    /// <summary>
    /// This overload gets the whole replaced assignment rather than only its previous output
    /// function.
    /// </summary>
    void ActForFunctionSwap(SmuChannelAssignment assigned, SmuChannelAssignment replaced);

    void ActForInsertion(int index, SmuChannelAssignment added);
    void ActForRemoval(SmuChannelAssignment removed);
    /// <summary>
    /// Uses two positions in the list of channel assignments.
    /// </summary>
    void ActForMovement(int from, int to);
  }

  public interface ISweepSetting : ISweepTiming
  {
    SweepMode Mode { get; }
    int StepCount { get; }
    IIndexer Interlacing { get; }
    int InterlacedStepCount { get; }
    int TotalSampleCount { get; }
    int SampleDivision { get; }
    IIndexer Duplex { get; }
    double Gain { get; }
  }

  public interface ISmuSweepPredicate
  {
    ISweepSetting PredicateSweepSetting();
  }

  public interface ISmuPulseOutputSetting : ISmuPulseBaseSetting
  {
    event System.EventHandler PulseSet;

    SmuPulseTimingTraits Timing { get; }
  }

  /// <summary>
  /// Joins setting, buffer and operation contracts for a sampler bound to a single Smu through
  /// Assign.
  /// </summary>
  public interface ISmuDirectSampler : IInstrumentalSetting, ServiceInterface.ISmuDirectSamplerSetting, ServiceInterface.ISmuDirectSamplerBuffer<double, double>, ISmuDirectSamplerOperation
  {
    void Assign(Smu unit);
  }

  public interface ISmuDirectSamplerFactory
  {
    ISmuDirectSampler Create(ISetupContext context, Smu unit);
  }

  /// <summary>
  /// The steps of a secondary sweep: how many there are and which one is applied now.
  /// </summary>
  public interface IStepSetting
  {
    int StepCount { get; }
    int StepIndex { get; }
  }

  public interface ISweepTiming
  {
    IQualifiedDouble HoldTime { get; }
  }

  public interface ISmuMeasurementTiming
  {
    IQualifiedDouble HoldTime { get; set; }
  }

  public interface ISmuPulseBaseSetting
  {
    IQualifiedDouble PulseBase { get; set; }
    IQualifiedDouble[] PulseBases { get; }
  }

  /// <summary>
  /// Conforms a pulse timing to the constraints of the channels that share it.
  /// </summary>
  public interface ISmuPulseTimingConformable
  {
    void ConformToConstraints();
  }

  /// <summary>
  /// The pulse timing of one channel; a peak start or end of double.MaxValue means no peak.
  /// </summary>
  public interface ISmuPulseChannelTiming
  {
    IQualifiedDouble PeakStart { get; }
    IQualifiedDouble PeakEnd { get; }
    IQualifiedDouble MinPeriod { get; }
  }

  public interface ISmuSweepModeSurrogate
  {
    void ActForSweepModeChange();
  }

  /// <summary>
  /// Widens or replaces the given bounds with the range a channel can put out or measure.
  /// </summary>
  public interface ISmuOperationRangePredicate
  {
    void PredicateVRange(ref double minimum, ref double maximum);
    void PredicateIRange(ref double minimum, ref double maximum);
  }

  public interface ISmuDirectSamplerOperation
  {
    bool Operable { get; }
    int ArmingEventCount { get; set; }
    double TimeOrigin { get; set; }
    bool Flush();
    bool Feed();
  }

  /// <summary>
  /// A channel's direct sampling as the common setting drives it; Suspend and Resume return the
  /// operator so calls can be chained.
  /// </summary>
  public interface ISmuDirectSamplingOperator : ServiceInterface.ISmuDirectSampling
  {
    ISmuDirectSamplerOperation Operation { get; }
    ISmuDirectSamplingOperator Suspend();
    ISmuDirectSamplingOperator Resume();
  }

  /// <summary>
  /// Tells the direct samplers how many arming events a sweep gives.
  /// </summary>
  public interface ISmuDirectSamplingTriggerOperator
  {
    int GetLastArmingEventCount();
  }

  /// <summary>
  /// Lists the channels whose direct sampling is driven, each under its data names.
  /// </summary>
  public delegate IList<KeyValuePair<ServiceInterface.ISmuDataName, ISmuDirectSamplingOperator>> SmuDirectSamplingEnumeration();

  /// <summary>
  /// The direct sampling shared by all channels; every call returns the operator so calls can be
  /// chained.
  /// </summary>
  public interface ISmuDirectSamplingCommonOperator : ServiceInterface.ISmuDirectSamplingCommonSetting
  {
    ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger);
    ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration);
    ISmuDirectSamplingCommonOperator Suspend();
    ISmuDirectSamplingCommonOperator Resume();
    ISmuDirectSamplingCommonOperator Sync();
    ISmuDirectSamplingCommonOperator Index();
    ISmuDirectSamplingCommonOperator Unindex();
  }
}
