// Stand-in for the maker's tracer-test service interfaces (Agilent.B1500.Test.Methods.TracerTest.ServiceInterface):
// samples, ranges and traces, interlaced sample lists, scope and stop-condition data, sample finders, trace
// recording and tracking, the channel-setting interfaces and the enums the plug-in exchanges with its host.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

namespace Agilent.B1500.Test.Methods.TracerTest.ServiceInterface
{
    /// <summary>A pair of an X and a Y value (equal when both are).</summary>
    public struct Sample<TX, TY>
    {
        public Sample(TX x, TY y)
        {
            this.X = x;
            this.Y = y;
        }

        public Sample(Sample<TX, TY> x) : this(x.X, x.Y)
        {
        }

        public TX X { get; set; }
        public TY Y { get; set; }
    }

    /// <summary>The corners of a rectangle; the default range has both corners at the default sample.</summary>
    public class Range<TX, TY>
    {
        public Range()
        {
        }

        public Range(Range<TX, TY> x) : this(x.Minimum, x.Maximum)
        {
        }

        public Range(Sample<TX, TY> minimum, Sample<TX, TY> maximum)
        {
            this.Minimum = minimum;
            this.Maximum = maximum;
        }

        public Sample<TX, TY> Minimum { get; }
        public Sample<TX, TY> Maximum { get; }

        public override bool Equals(object obj)
        {
            return obj is Range<TX, TY> other && other.Minimum.Equals(this.Minimum) && other.Maximum.Equals(this.Maximum);
        }

        public override int GetHashCode()
        {
            return this.Minimum.GetHashCode() ^ this.Maximum.GetHashCode();
        }
    }

    /// <summary>
    /// A sample with every datum the tracer read for one point: X first, Y second, then the others in the
    /// order of the <see cref="TraceTrackKey"/> names that came with it.
    /// </summary>
    public class ExtendedSample<T>
    {
        private readonly T[] values;

        public ExtendedSample(params T[] values)
        {
            this.values = values;
        }

        public T X { get { return this.values[0]; } }
        public T Y { get { return this.values[1]; } }

        /// <summary>All values of the sample, X and Y first.</summary>
        public IList<T> Values { get { return this.values; } }
    }

    /// <summary>One curve as the host draws it.</summary>
    public interface ITrace<TX, TY>
    {
        /// <summary>The step (curve) index the samples belong to.</summary>
        int Index { get; }

        /// <summary>The scope range predicted for the curve.</summary>
        Range<TX, TY> Scoping { get; }

        /// <summary>The samples in curve order; none in <see cref="CompactTrace{TX, TY}.Empty"/>.</summary>
        Sample<TX, TY>[] Samples { get; }
    }

    public class CompactTrace<TX, TY> : ITrace<TX, TY>
    {
        /// <summary>The trace with no samples that marks the end of a scan.</summary>
        public static readonly CompactTrace<TX, TY> Empty = new CompactTrace<TX, TY>(0, new Range<TX, TY>(), new Sample<TX, TY>[0]);

        public CompactTrace(int index, Range<TX, TY> scoping, Sample<TX, TY>[] samples)
        {
            this.Index = index;
            this.Scoping = scoping;
            this.Samples = samples;
        }

        public int Index { get; }
        public Range<TX, TY> Scoping { get; }
        public Sample<TX, TY>[] Samples { get; }
    }

    public static class LinearInterpolation
    {
        /// <summary>
        /// The Y at <paramref name="x"/> on the polyline of samples in ascending X; outside it the end value
        /// is held, and no samples give NaN.
        /// </summary>
        public static IQualifiedDouble Interpolate(double x, IList<Sample<IQualifiedDouble, IQualifiedDouble>> samples)
        {
            if (samples.Count == 0)
            {
                return new FullScaleQualifiedDouble(double.NaN);
            }

            int upper = 0;
            while (upper < samples.Count && samples[upper].X.Value < x)
            {
                upper++;
            }

            if (upper == 0 || upper == samples.Count)
            {
                return new FullScaleQualifiedDouble(samples[upper == 0 ? 0 : upper - 1].Y.Value);
            }

            Sample<IQualifiedDouble, IQualifiedDouble> a = samples[upper - 1], b = samples[upper];
            double ratio = (x - a.X.Value) / (b.X.Value - a.X.Value);
            return new FullScaleQualifiedDouble(a.Y.Value + (b.Y.Value - a.Y.Value) * ratio);
        }

        /// <summary>The point <paramref name="index"/> of <paramref name="divisor"/> equal divisions from left to right.</summary>
        public static double Interpolate(int index, double left, double right, int divisor)
        {
            return left + (right - left) * index / divisor;
        }

        /// <summary>The number of whole resolution steps in the value (1e-9 of a step is forgiven for rounding).</summary>
        public static int Divide(double value, double resolution)
        {
            return (int)Math.Floor(value / resolution + 1e-9);
        }
    }

    /// <summary>
    /// Samples laid at interlaced positions (alignment + offset + gain * index); <see cref="Values"/> gives
    /// the positions filled so far in position order, so interlaced passes merge into one ordered curve.
    /// </summary>
    public class InterlacedList<T>
    {
        private readonly SortedList<int, T> positions = new SortedList<int, T>();

        public IList<T> Values { get { return this.positions.Values; } }

        /// <summary>Lays samples[start .. start + count - 1] at the positions alignment + offset + gain * i.</summary>
        public void Arrange(int alignment, int offset, int gain, IList<T> samples, int start, int count)
        {
            for (int index = 0; index < count; index++)
            {
                this.positions[alignment + offset + gain * index] = samples[start + index];
            }
        }
    }

    public interface IRangePredicate<TData, TX, TY>
    {
        /// <summary>Adjusts the range and unit for the data; true when the data was recognized.</summary>
        bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit);
    }

    public class RangePredicate<TData, TX, TY> : IRangePredicate<TData, TX, TY>
    {
        private readonly Handler predicate;

        public RangePredicate(Handler predicate)
        {
            this.predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        }

        public bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            return this.predicate(data, ref range, ref unit);
        }

        public delegate bool Handler(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit);
    }

    /// <summary>Recognizes nothing and changes nothing.</summary>
    public class NullRangePredicate<TData, TX, TY> : IRangePredicate<TData, TX, TY>
    {
        public bool Predicate(TData data, ref Range<TX, TY> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            return false;
        }
    }

    public enum ScopeScale
    {
        LinearScale,
        LogarithmicScale
    }

    public interface IScopeSetting<TX, TY>
    {
        Sample<IDescriptor, IDescriptor> Datum { get; set; }
        Sample<IDescriptorSet, IDescriptorSet> Data { get; }
        Sample<PhysicalUnit, PhysicalUnit> Unit { get; }
        Sample<ScopeScale, ScopeScale> Scale { get; set; }
        Range<TX, TY> Range { get; set; }
    }

    /// <summary>The plain values of a scope setting.</summary>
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
        /// <summary>True once a sample handed to <see cref="Find"/> was abnormal.</summary>
        bool Found { get; }

        /// <summary>Inspects the sample and returns it.</summary>
        ExtendedSample<T> Find(ExtendedSample<T> sample);
    }

    /// <summary>Never finds anything.</summary>
    public class NullExtendedSampleFinder<T> : IExtendedSampleFinder<T>
    {
        public bool Found { get { return false; } }

        public ExtendedSample<T> Find(ExtendedSample<T> sample)
        {
            return sample;
        }
    }

    /// <summary>Finds a sample whose X or Y lies outside the stop range (NaN never does).</summary>
    public class RectangularExtendedSampleFinder<T> : IExtendedSampleFinder<T>
    {
        private readonly QualifiedStopRange range;

        public RectangularExtendedSampleFinder(QualifiedStopRange range)
        {
            this.range = range ?? throw new ArgumentNullException(nameof(range));
        }

        public bool Found { get; private set; }

        public ExtendedSample<T> Find(ExtendedSample<T> sample)
        {
            IQualifiedDouble x = sample.X as IQualifiedDouble, y = sample.Y as IQualifiedDouble;
            if (x != null && y != null && this.range.Excludes(x.Value, y.Value))
            {
                this.Found = true;
            }

            return sample;
        }
    }

    /// <summary>The stop range of a stop condition, taken when the range is made.</summary>
    public class QualifiedStopRange
    {
        private readonly double minimumX, maximumX, minimumY, maximumY;

        public QualifiedStopRange(IStopCondition<double, double> condition)
        {
            Range<double, double> range = condition.StopRange;
            this.minimumX = Math.Min(range.Minimum.X, range.Maximum.X);
            this.maximumX = Math.Max(range.Minimum.X, range.Maximum.X);
            this.minimumY = Math.Min(range.Minimum.Y, range.Maximum.Y);
            this.maximumY = Math.Max(range.Minimum.Y, range.Maximum.Y);
        }

        internal bool Excludes(double x, double y)
        {
            return x < this.minimumX || x > this.maximumX || y < this.minimumY || y > this.maximumY;
        }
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

        /// <summary>The next curve; <see cref="CompactTrace{TX, TY}.Empty"/> once the scan has ended.</summary>
        ITrace<TX, TY> Trace();
        void Abort();
        void Cancel();
    }

    public interface IIvTracer<TX, TY> : ITracer<TX, TY>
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

    /// <summary>Tells that a scan was ended by an abort.</summary>
    public class TracingAbortedException : Exception
    {
        public TracingAbortedException() : base("The tracing was aborted.")
        {
        }
    }

    public interface ITraceRecorder
    {
        /// <summary>The traces of the scan recorded last, with the key of their data names.</summary>
        KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> LastTrack { get; }

        /// <summary>The time the last scan took (or has taken so far).</summary>
        TimeSpan Elapsed { get; }
    }

    public interface ITraceExposure
    {
        int Count { get; }
        KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index);

        /// <summary>Keeps a track for display, in place of the one with the same key.</summary>
        void Expose(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track);
    }

    public interface ITraceTracker
    {
        /// <summary>The number of tracks kept, one per key.</summary>
        int Count { get; }

        /// <summary>The track at the index, the newest at 0.</summary>
        KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index);
    }

    /// <summary>The names of the data of a track, in the order of the values of its samples.</summary>
    public class TraceTrackKey
    {
        /// <summary>The key of a track with no data.</summary>
        public static readonly TraceTrackKey Empty = new TraceTrackKey();

        public List<string> Keys { get; } = new List<string>();

        internal bool Matches(TraceTrackKey x)
        {
            return this.Keys.SequenceEqual(x.Keys);
        }

        /// <summary>The traces of a step list as arrays, in step order.</summary>
        internal static ExtendedSample<IQualifiedDouble>[][] Freeze(SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces)
        {
            return traces.Values.Select(trace => trace.Values.ToArray()).ToArray();
        }
    }

    /// <summary>Records the traces of the running scan and times it.</summary>
    public class TraceRecorder : ITraceRecorder
    {
        private readonly System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();

        public KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> LastTrack { get; private set; } = TraceTrack.Empty;

        public TimeSpan Elapsed { get { return this.timer.Elapsed; } }

        public void StartTimer()
        {
            this.timer.Restart();
        }

        public void StopTimer()
        {
            this.timer.Stop();
        }

        /// <summary>Takes over the other recorder's last track, if it has traces.</summary>
        public void Merge(TraceRecorder recorder)
        {
            if (recorder.LastTrack.Value.Length > 0)
            {
                this.LastTrack = recorder.LastTrack;
            }
        }

        public void SetLastTrack(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            this.LastTrack = track;
        }

        /// <summary>Records a copy of the traces so far.</summary>
        public void Record(TraceTrackKey key, SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces)
        {
            this.LastTrack = new KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>(key, TraceTrackKey.Freeze(traces));
        }
    }

    /// <summary>Keeps the complete tracks of the scans, one per key, the newest first.</summary>
    public class TraceTracker : ITraceTracker
    {
        private readonly TraceTrack tracks = new TraceTrack();

        public int Count { get { return this.tracks.Count; } }

        public KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index)
        {
            return this.tracks[index];
        }

        /// <summary>Keeps the other tracker's tracks too (in their order, before these).</summary>
        public void Merge(TraceTracker tracker)
        {
            this.tracks.Merge(tracker.tracks);
        }

        public void Track(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            this.tracks.Keep(track);
        }

        /// <summary>Keeps a copy of the traces of a scan.</summary>
        public void Track(TraceTrackKey key, SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces)
        {
            this.tracks.Keep(new KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>(key, TraceTrackKey.Freeze(traces)));
        }
    }

    /// <summary>Keeps the tracks the host shows, one per key, the newest first.</summary>
    public class TraceExposure : ITraceExposure
    {
        private readonly TraceTrack tracks = new TraceTrack();

        public int Count { get { return this.tracks.Count; } }

        public KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> RecallAt(int index)
        {
            return this.tracks[index];
        }

        public void Expose(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            this.tracks.Keep(track);
        }

        public void Merge(TraceExposure exposure)
        {
            this.tracks.Merge(exposure.tracks);
        }
    }

    /// <summary>Tracks by key, the newest first.</summary>
    internal sealed class TraceTrack : List<KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>>
    {
        public static readonly KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> Empty = new KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>(TraceTrackKey.Empty, new ExtendedSample<IQualifiedDouble>[0][]);

        public void Keep(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            this.RemoveAll(kept => kept.Key.Matches(track.Key));
            this.Insert(0, track);
        }

        public void Merge(TraceTrack other)
        {
            foreach (KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track in other.ToArray().Reverse())
            {
                this.Keep(track);
            }
        }
    }

    /// <summary>The recorder, tracker and exposure of a tracer.</summary>
    public class TraceTracking
    {
        public TraceTracking() : this(new TraceRecorder(), new TraceTracker(), new TraceExposure())
        {
        }

        public TraceTracking(TraceRecorder recorder, TraceTracker tracker, TraceExposure exposure)
        {
            this.Recorder = recorder;
            this.Tracker = tracker;
            this.Exposure = exposure;
        }

        public TraceRecorder Recorder { get; }
        public TraceTracker Tracker { get; }
        public TraceExposure Exposure { get; }
    }

    /// <summary>
    /// The output mode of a channel. V and I come first (0, 1) and the two CV modes last; each alias pair
    /// prints as its short name (V, I) under Mono, which is the name an SMU lists among its modes.
    /// </summary>
    public enum SmuOutputMode
    {
        Voltage = 0, V = 0,
        Current = 1, I = 1,
        Common = 2,
        Unknown = 3,
        CV_BEFORE_MSMT_DELAY = 4,
        CV_AFTER_MSMT_DELAY = 5
    }

    /// <summary>
    /// The role of a channel: the first row of a channel table forces V and measures I as the primary
    /// sweep, later rows are bias channels. The names are laid so that each value prints as its
    /// upper-case name (PRIMARY_SWEEP, SECONDARY_SWEEP, BIAS) under Mono.
    /// </summary>
    public enum SmuOutputFunction
    {
        PrimarySweep = 0, Var1 = 0, PRIMARY_SWEEP = 0, VForceIMeasure = 0,
        SecondarySweep = 1, SECONDARY_SWEEP = 1, Var2 = 1,
        Bias = 2, BIAS = 2, Const = 2, VMeasureIForce = 2
    }

    /// <summary>The sign a source value is limited to.</summary>
    public enum LimitationByPolarity
    {
        NoLimit = 0, Off = 0, None = 0,
        PositiveOnly = 1,
        NegativeOnly = 2
    }

    public interface IPolarityFilter
    {
        LimitationByPolarity LimitationByPolarity { get; set; }
    }

    /// <summary>Clips values of the wrong sign to zero.</summary>
    public class PolarityFilter
    {
        public LimitationByPolarity LimitationByPolarity { get; set; }

        /// <summary>The value, or a zero of the same resolution when its sign is not allowed.</summary>
        public IQualifiedDouble Clip(IQualifiedDouble value)
        {
            bool clipped = (this.LimitationByPolarity == LimitationByPolarity.PositiveOnly && value.Value < 0)
                || (this.LimitationByPolarity == LimitationByPolarity.NegativeOnly && value.Value > 0);
            return clipped ? new QualifiedDouble(0.0, int.MaxValue, value.Resolution, new ValidValidityQualifier()) : value;
        }

        public IQualifiedDouble[] Clip(IQualifiedDouble[] values)
        {
            return Array.ConvertAll(values, this.Clip);
        }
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


    /// <summary>
    /// An arithmetic column: ID = Lhs (operation) Rhs, in the given unit, computed while enabled. A new one
    /// is disabled, adds, has empty operands and no unit.
    /// </summary>
    public class ArithmeticBinomialOperation : ICloneable
    {
        public ArithmeticBinomialOperation(string id)
        {
            this.ID = id;
            this.Unit = PhysicalUnit.None;
            this.Lhs = string.Empty;
            this.Rhs = string.Empty;
        }

        public string ID { get; set; }
        public PhysicalUnit Unit { get; set; }
        public Arithmetics Arithmetic { get; set; }
        public string Lhs { get; set; }
        public string Rhs { get; set; }
        public bool Enabled { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public enum Arithmetics { Addition, Subtraction, Multiplication, Division }
    }

    public interface IArithmeticSamplerBuffer<TX, TY>
    {
    }

    /// <summary>The values of an arithmetic column by sampling time; a time not written reads as NaN.</summary>
    public class ArithmeticSamplerBuffer : IArithmeticSamplerBuffer<double, double>, ArithmeticVariableSequence<double>.IAccessor
    {
        private readonly Dictionary<double, IQualifiedDouble> values = new Dictionary<double, IQualifiedDouble>();

        /// <summary>Empties the buffer.</summary>
        public ArithmeticSamplerBuffer Reset()
        {
            this.values.Clear();
            return this;
        }

        /// <summary>Empties the buffer for a new sampling window.</summary>
        public ArithmeticSamplerBuffer Reset(double delay, double duration)
        {
            return this.Reset();
        }

        public IQualifiedDouble this[double index]
        {
            get
            {
                IQualifiedDouble value;
                return this.values.TryGetValue(index, out value) ? value : new FullScaleQualifiedDouble(double.NaN);
            }
            set
            {
                this.values[index] = value;
            }
        }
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
