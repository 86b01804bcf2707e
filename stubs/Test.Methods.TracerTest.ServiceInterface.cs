// Compile skeleton of Agilent.B1500.Test.Methods.TracerTest.ServiceInterface
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.ServiceInterface
{
    public struct Sample<TX, TY>
    {
        public Sample(TX x, TY y) { throw new System.NotImplementedException(); }
        public Sample(Sample<TX, TY> x) { throw new System.NotImplementedException(); }
        public TX X { get; set; }
        public TY Y { get; set; }
    }

    public class Range<TX, TY>
    {
        public Range() { throw new System.NotImplementedException(); }
        public Range(Range<TX, TY> x) { throw new System.NotImplementedException(); }
        public Range(Sample<TX, TY> minimum, Sample<TX, TY> maximum) { throw new System.NotImplementedException(); }
        public Sample<TX, TY> Minimum { get; }
        public Sample<TX, TY> Maximum { get; }
    }

    public class ExtendedSample<T>
    {
        public ExtendedSample(params T[] values) { throw new System.NotImplementedException(); }
        public T X { get; }
        public T Y { get; }
    }

    public interface ITrace<TX, TY>
    {
    }

    public class CompactTrace<TX, TY> : ITrace<TX, TY>
    {
        public static readonly CompactTrace<TX, TY> Empty = null;
        public CompactTrace(int index, Range<TX, TY> scoping, Sample<TX, TY>[] samples) { throw new System.NotImplementedException(); }
    }

    public static class LinearInterpolation
    {
        public static IQualifiedDouble Interpolate(double x, IList<Sample<IQualifiedDouble, IQualifiedDouble>> samples) { throw new System.NotImplementedException(); }
        public static double Interpolate(int index, double left, double right, int divisor) { throw new System.NotImplementedException(); }
        public static int Divide(double value, double resolution) { throw new System.NotImplementedException(); }
    }

    public class InterlacedList<T>
    {
        public IList<T> Values { get; }
        public void Arrange(int alignment, int offset, int gain, IList<T> samples, int start, int count) { throw new System.NotImplementedException(); }
    }

    public interface IRangePredicate<TData, TX, TY>
    {
        bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit);
    }

    public class RangePredicate<TData, TX, TY> : IRangePredicate<TData, TX, TY>
    {
        public RangePredicate(Handler predicate) { throw new System.NotImplementedException(); }
        public bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit) { throw new System.NotImplementedException(); }
        public delegate bool Handler(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit);
    }

    public class NullRangePredicate<TData, TX, TY> : IRangePredicate<TData, TX, TY>
    {
        public bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit) { throw new System.NotImplementedException(); }
    }

    public enum ScopeScale
    {
        LinearScale
    }

    public interface IScopeSetting<TX, TY>
    {
        Sample<IDescriptor, IDescriptor> Datum { get; set; }
        Sample<IDescriptorSet, IDescriptorSet> Data { get; }
        Sample<PhysicalUnit, PhysicalUnit> Unit { get; }
        Sample<ScopeScale, ScopeScale> Scale { get; set; }
        Range<TX, TY> Range { get; set; }
    }

    public class ScopeSetting<TX, TY>
    {
        public Sample<IDescriptor, IDescriptor> Datum { get; set; }
        public Sample<IDescriptorSet, IDescriptorSet> Data { get; set; }
        public Sample<PhysicalUnit, PhysicalUnit> Unit { get; set; }
        public Sample<ScopeScale, ScopeScale> Scale { get; set; }
        public Range<TX, TY> Range { get; set; }
        public bool AutoRanging { get; set; }
    }

    public interface IStopCondition<TX, TY>
    {
        bool IsNull { get; }
        Range<TX, TY> StopRange { get; set; }
        void Nullify();
    }

    public interface IExtendedSampleFinder<T>
    {
        bool Found { get; }
        ExtendedSample<T> Find(ExtendedSample<T> sample);
    }

    public class NullExtendedSampleFinder<T> : IExtendedSampleFinder<T>
    {
        public bool Found { get; }
        public ExtendedSample<T> Find(ExtendedSample<T> sample) { throw new System.NotImplementedException(); }
    }

    public class RectangularExtendedSampleFinder<T> : IExtendedSampleFinder<T>
    {
        public RectangularExtendedSampleFinder(QualifiedStopRange range) { throw new System.NotImplementedException(); }
        public bool Found { get; }
        public ExtendedSample<T> Find(ExtendedSample<T> sample) { throw new System.NotImplementedException(); }
    }

    public class QualifiedStopRange
    {
        public QualifiedStopRange(IStopCondition<double, double> condition) { throw new System.NotImplementedException(); }
    }

    public interface IRetrievalSetting
    {
    }

    public interface ITracer<TX, TY>
    {
        IArithmeticOperationSetting Arithmetics { get; }
        IScopeSetting<TX, TY> ScopeSetting { get; }
        IStopCondition<TX, TY> StopCondition { get; }
        ITraceRecorder Recorder { get; }
        ITraceTracker Tracker { get; }
        ITraceExposure Exposure { get; }
        IRetrievalSetting RetrievalSetting { get; }
        void PresetInfiniteCirculation();
        void PresetFiniteCirculation(int count);
        ITrace<TX, TY> Trace();
        void Abort();
        void Cancel();
    }

    public interface IIvTracer<TX, TY>
    {
        ISmuChannelConfiguration ChannelConfiguration { get; }
        ISmuPrimarySweepSetting PrimarySweep { get; }
        ISmuSecondarySweepSetting SecondarySweep { get; }
        ISmuBiasSetting Bias { get; }
        ISmuCommonSetting Common { get; }
        void EnableDirectSampling();
        void DisableDirectSampling();
        byte[] RecallDirectSamplingTraits();
        void StoreDirectSamplingTraits(byte[] image);
        IList<KeyValuePair<ArithmeticBinomialOperation, IArithmeticSamplerBuffer<double, double>>> QueryArithmeticSamplers();
    }

    public interface IIvTracerTestSetup
    {
        IIvTracer<double, double> Tracer { get; }
    }

    public interface ITracerTestOptions
    {
        bool AcquireAllDataAsDefault { get; }
    }

    public interface ITracerTestProfile
    {
    }

    public class TracingAbortedException : Exception
    {
    }

    public interface ITraceRecorder
    {
    }

    public interface ITraceExposure
    {
    }

    public interface ITraceTracker
    {
        int Count { get; }
        KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index);
    }

    public class TraceTrackKey
    {
        public static readonly TraceTrackKey Empty = null;
        public List<string> Keys { get; }
    }

    public class TraceRecorder : ITraceRecorder
    {
        public void StartTimer() { throw new System.NotImplementedException(); }
        public void StopTimer() { throw new System.NotImplementedException(); }
        public void Merge(TraceRecorder recorder) { throw new System.NotImplementedException(); }
        public void SetLastTrack(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track) { throw new System.NotImplementedException(); }
        public void Record(TraceTrackKey key, SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces) { throw new System.NotImplementedException(); }
    }

    public class TraceTracker : ITraceTracker
    {
        public int Count { get; }
        public KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index) { throw new System.NotImplementedException(); }
        public void Merge(TraceTracker tracker) { throw new System.NotImplementedException(); }
        public void Track(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track) { throw new System.NotImplementedException(); }
        public void Track(TraceTrackKey key, SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces) { throw new System.NotImplementedException(); }
    }

    public class TraceExposure : ITraceExposure
    {
        public void Merge(TraceExposure exposure) { throw new System.NotImplementedException(); }
    }

    public class TraceTracking
    {
        public TraceTracking() { throw new System.NotImplementedException(); }
        public TraceTracking(TraceRecorder recorder, TraceTracker tracker, TraceExposure exposure) { throw new System.NotImplementedException(); }
        public TraceRecorder Recorder { get; }
        public TraceTracker Tracker { get; }
        public TraceExposure Exposure { get; }
    }

    public enum SmuOutputMode
    {
        Unknown, Voltage, Current, V, I, Common, CV_AFTER_MSMT_DELAY, CV_BEFORE_MSMT_DELAY
    }

    public enum SmuOutputFunction
    {
        Bias, PrimarySweep, SecondarySweep, BIAS, PRIMARY_SWEEP, SECONDARY_SWEEP, Const, Var1, Var2, VForceIMeasure, VMeasureIForce
    }

    public enum LimitationByPolarity
    {
        None, NoLimit, Off
    }

    public interface IPolarityFilter
    {
        LimitationByPolarity LimitationByPolarity { get; set; }
    }

    public class PolarityFilter
    {
        public LimitationByPolarity LimitationByPolarity { get; set; }
        public IQualifiedDouble Clip(IQualifiedDouble value) { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] Clip(IQualifiedDouble[] values) { throw new System.NotImplementedException(); }
    }

    public interface IOutputOrderPredicate
    {
    }

    public interface ISmuDataName
    {
        string VName { get; }
        string IName { get; }
    }

    public interface ISmuChannelSetting<T>
    {
        bool IsNull { get; }
        IDescriptor Unit { get; }
        SmuOutputMode OutputMode { get; }
        T Function { get; }
        ISmuPulseChannelSetting Pulse { get; }
        ISmuDirectSampling DirectSampling { get; }
    }

    public interface ISmuBiasChannelSetting
    {
        IDescriptor SourceRange { get; set; }
        IDescriptorSet SourceRanges { get; }
        IQualifiedDouble Source { get; set; }
        IQualifiedDouble[] Sources { get; }
        IDescriptor ComplianceRange { get; set; }
        IDescriptorSet ComplianceRanges { get; }
        IQualifiedDouble Compliance { get; set; }
        IQualifiedDouble[] Compliances { get; }
        IQualifiedDouble OutputVoltageComparison { get; set; }
        IQualifiedDouble[] OutputVoltageComparisons { get; }
    }

    public interface ISmuPrimarySweepChannelSetting
    {
        IDescriptor SweepRange { get; set; }
        IDescriptorSet SweepRanges { get; }
        IQualifiedDouble Start { get; set; }
        IQualifiedDouble[] Starts { get; }
        IQualifiedDouble Stop { get; set; }
        IQualifiedDouble[] Stops { get; }
        IQualifiedDouble Step { get; }
        IDescriptor ComplianceRange { get; set; }
        IDescriptorSet ComplianceRanges { get; }
        IQualifiedDouble Compliance { get; set; }
        IQualifiedDouble[] Compliances { get; }
        IQualifiedDouble PowerCompliance { get; set; }
        IQualifiedDouble[] PowerCompliances { get; }
        IQualifiedDouble OutputVoltageComparison { get; set; }
        IQualifiedDouble[] OutputVoltageComparisons { get; }
    }

    public interface ISmuSecondarySweepChannelSetting
    {
        IDescriptor SweepRange { get; set; }
        IDescriptorSet SweepRanges { get; }
        IQualifiedDouble Start { get; set; }
        IQualifiedDouble[] Starts { get; }
        IQualifiedDouble Stop { get; set; }
        IQualifiedDouble[] Stops { get; }
        IQualifiedDouble Step { get; }
        IDescriptor ComplianceRange { get; set; }
        IDescriptorSet ComplianceRanges { get; }
        IQualifiedDouble Compliance { get; set; }
        IQualifiedDouble[] Compliances { get; }
        IQualifiedDouble PowerCompliance { get; set; }
        IQualifiedDouble[] PowerCompliances { get; }
        IQualifiedDouble OutputVoltageComparison { get; set; }
        IQualifiedDouble[] OutputVoltageComparisons { get; }
    }

    public interface ISmuPulseChannelSetting
    {
        IQualifiedDouble PulseDelay { get; set; }
        IQualifiedDouble[] PulseDelays { get; }
        IQualifiedDouble Duration { get; set; }
        IQualifiedDouble[] Durations { get; }
        IQualifiedDouble PulseBase { get; set; }
        IQualifiedDouble[] PulseBases { get; }
    }

    public interface ISmuDirectSampling
    {
        bool Supporting { get; }
        bool Enabled { get; set; }
        ISmuDirectSamplerSetting Setting { get; }
        ISmuDirectSamplerBuffer<double, double> Buffer { get; }
    }

    public interface ISmuDirectSamplerSetting
    {
        IQualifiedDouble Nos { get; set; }
        IQualifiedDouble Duration { get; set; }
        IQualifiedDouble Interval { get; set; }
        IQualifiedDouble Delay { get; set; }
    }

    public interface ISmuDirectSamplerBuffer<TX, TY>
    {
        ITrace<TX, TY> GetVoltageTrace();
        ITrace<TX, TY> GetCurrentTrace();
        IQualifiedDouble QualifyVoltageAt(TX time);
        IQualifiedDouble QualifyCurrentAt(TX time);
    }

    public interface ISmuDirectSamplingCommonSetting
    {
        IQualifiedDouble Delay { get; }
        IQualifiedDouble Duration { get; }
    }

    public interface ISmuDirectSamplingTiming
    {
        IQualifiedDouble SamplingOrigin { get; }
        IQualifiedDouble SamplingEnd { get; }
        IQualifiedDouble ApertureEnd { get; }
        IQualifiedDouble FirstPeakStart { get; }
        IQualifiedDouble LastPeakEnd { get; }
    }

    public interface ISmuBiasSetting
    {
        int Count { get; }
        ISmuChannelSetting<ISmuBiasChannelSetting> this[int index] { get; }
        ISmuChannelSetting<ISmuBiasChannelSetting> this[IDescriptor unit] { get; }
        IDescriptorSet EnumerateUnits();
    }

    public interface ISmuPrimarySweepSetting
    {
        ISmuPrimarySweepCommonSetting Common { get; }
        ISmuChannelSetting<ISmuPrimarySweepChannelSetting> Channel { get; }
    }

    public interface ISmuSecondarySweepSetting
    {
        ISmuSecondarySweepCommonSetting Common { get; }
        ISmuChannelSetting<ISmuSecondarySweepChannelSetting> Channel { get; }
    }

    public interface ISmuPrimarySweepCommonSetting
    {
        IQualifiedDouble HoldTime { get; set; }
        IQualifiedDouble[] HoldTimes { get; }
        IDescriptor Mode { get; set; }
        IDescriptorSet Modes { get; }
        IDescriptor Polarity { get; set; }
        IDescriptorSet Polarities { get; }
        IQualifiedDouble StepCount { get; set; }
        IQualifiedDouble[] StepCounts { get; }
        IQualifiedDouble InterlacingCount { get; set; }
        IQualifiedDouble[] InterlacingCounts { get; }
    }

    public interface ISmuSecondarySweepCommonSetting
    {
        IQualifiedDouble HoldTime { get; set; }
        IQualifiedDouble[] HoldTimes { get; }
        IQualifiedDouble StepCount { get; set; }
        IQualifiedDouble[] StepCounts { get; }
    }

    public interface ISmuCommonSetting
    {
        bool Pulsed { get; }
        ISmuStepCommonSetting Step { get; }
        ISmuPulseCommonSetting Pulse { get; }
        bool? AcquireAllData { get; set; }
    }

    public interface ISmuMonitorCommonSetting
    {
        IQualifiedDouble ApertureTime { get; set; }
        IQualifiedDouble[] ApertureTimes { get; }
        IQualifiedDouble ActualApertureDelay { get; }
        IQualifiedDouble ApertureDelay { get; set; }
        IQualifiedDouble[] ApertureDelays { get; }
        ISmuDirectSamplingCommonSetting DirectSampling { get; }
    }

    public interface ISmuStepCommonSetting : ISmuMonitorCommonSetting
    {
        IQualifiedDouble StepTime { get; set; }
        IQualifiedDouble[] StepTimes { get; }
    }

    public interface ISmuPulseCommonSetting
    {
        IQualifiedDouble PulsePeriod { get; set; }
        IQualifiedDouble[] PulsePeriods { get; }
    }

    public interface ISmuChannelConfiguration
    {
        ISmuChannelAssignment this[int index] { get; }
        IDescriptorSet EnumerateAssignableUnits();
        ISmuChannelAssignment Insert(int index, IDescriptor unit);
        void RemoveAt(int index);
        void Move(int from, int to);
    }

    public interface ISmuChannelAssignment
    {
        IDescriptor Unit { get; set; }
        IDescriptorSet Units { get; }
        string VName { get; set; }
        string[] VNames { get; }
        string IName { get; set; }
        string[] INames { get; }
        IDescriptor Mode { get; set; }
        IDescriptorSet Modes { get; }
        IDescriptor Function { get; set; }
        IDescriptorSet Functions { get; }
    }

    public class ArithmeticBinomialOperation : ICloneable
    {
        public ArithmeticBinomialOperation(string id) { throw new System.NotImplementedException(); }
        public string ID { get; set; }
        public PhysicalUnit Unit { get; set; }
        public Arithmetics Arithmetic { get; set; }
        public string Lhs { get; set; }
        public string Rhs { get; set; }
        public bool Enabled { get; set; }
        public object Clone() { throw new System.NotImplementedException(); }
        public enum Arithmetics { Addition, Subtraction, Multiplication, Division }
    }

    public interface IArithmeticSamplerBuffer<TX, TY>
    {
    }

    public class ArithmeticSamplerBuffer : IArithmeticSamplerBuffer<double, double>, ArithmeticVariableSequence<double>.IAccessor
    {
        public ArithmeticSamplerBuffer Reset() { throw new System.NotImplementedException(); }
        public ArithmeticSamplerBuffer Reset(double delay, double duration) { throw new System.NotImplementedException(); }
        public IQualifiedDouble this[double index] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    }

    public interface IArithmeticOperationSetting
    {
        int Count { get; }
        ArithmeticBinomialOperation this[int index] { get; set; }
    }

    public interface IArithmeticChannelSetting
    {
        event EventHandler IdChanged;
        int Count { get; }
        ArithmeticBinomialOperation this[int index] { get; }
        int CountEnabled();
        void Collect(StringCollection data, List<NanDataGenerator> generators);
        void Compose(IList<KeyValuePair<string, IArithmeticOperand>> operands, IList<IList<IArithmeticOperator>> operators);
    }
}
