using System.Collections.Generic;
using System.Collections.Specialized;

using Agilent.B1500.Library;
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
  /// Appends this setting's cacheable commands to the list passed in and returns an int, so several
  /// settings can fill one list in sequence.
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
}
