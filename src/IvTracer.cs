/*
 * Runs a repeated IV sweep on SMU channels and hands back one trace per call of Trace, switching
 * among three state handlers kept in the tracing delegate: StartTracing, then ContinueTracing,
 * then FinishTracing, then back to StartTracing. StartTracing takes the cuio context lock, sets up
 * every setting and triggers a measurement with Xe. Each ContinueTracing reads samples through the
 * retrieving delegate and triggers the next measurement via UpdateAndTrigger. It then files the
 * samples into per-step buffers in traces, keyed by secondary step index. The transition lock
 * guards the state delegate and the retrieval setting, and the sync lock guards settings and
 * instrument access. ReadSetting and WriteSetting persist all settings under the sections named by
 * xferEntry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Represents an IV tracer designed for E5270B type instruments.
    /// </summary>
    public class IvTracer : Tracer, IIvTracer<double, double>
    {
        /// <summary>
        /// Shared by every instance; its ToString names the top-level section, and its members name
        /// the subsections read and written by ReadSetting and WriteSetting.
        /// </summary>
        private static readonly IvTracerSettingXferEntry xferEntry = new IvTracerSettingXferEntry();

        // Scope.
        private readonly IRangePredicate<Sample<IDescriptor, IDescriptor>, double, double> scopeRanging;
        /// <summary>
        /// Not readonly because ScopeSettingXferring.Read receives it by ref and may replace the
        /// object.
        /// </summary>
        private ScopeSetting<double, double> scope;

        // Stop condition.
        private readonly StopCondition<double, double> stopCondition;

        // Trace tracking.
        private readonly TraceRecorder recorder;
        /// <summary>
        /// Receives finished traces through TrackLast, TrackEmpty and TrackOn, and is merged with
        /// another tracking by SwitchTracking.
        /// </summary>
        private readonly TraceTracker tracker;
        /// <summary>
        /// Only merged in SwitchTracking and exposed to the base through the Exposure property.
        /// </summary>
        private readonly TraceExposure exposure;

        // Arithmetic operation.
        private readonly ArithmeticOperationSetting arithmetics;

        // SMU common setting.
        private readonly SmuCommonSetting common;

        // SMU sweep / bias settings.
        private readonly SmuPrimarySweepSetting primarySweep;
        private readonly SmuSecondarySweepSetting secondarySweep;
        private readonly SmuBiasSetting bias;

        // SMU measurement configuration.
        private readonly SmuChannelConfiguration channelConfiguration;

        // Operation control.
        private readonly object transition;
        /// <summary>
        /// Current state handler, replaced only under the transition lock, so each call of Trace
        /// runs whichever step comes next.
        /// </summary>
        private Tracing tracing;
        /// <summary>
        /// Set once in the constructor: Retrieve reads the instrument, while RetrieveRandom
        /// produces simulated samples when the context was offline.
        /// </summary>
        private Retrieving retrieving;
        /// <summary>
        /// Describes the measurement whose samples the next ContinueTracing reads; a SampleCount of
        /// 0 marks that no further measurement was triggered.
        /// </summary>
        private RetrievalSetting retrieval;
        /// <summary>
        /// Key of the last successful retrieval; when a retrieval fails, TrackLast files the stored
        /// traces under this key instead.
        /// </summary>
        private TraceTrackKey lastKey;

        // Temporary storage.
        private readonly SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces;
        /// <summary>
        /// Switched between EnumerateDirectSampling and EnumerateNoDirectSampling by the
        /// direct-sampling enable and disable methods.
        /// </summary>
        private SmuDirectSamplingEnumeration sampling;
        /// <summary>
        /// Opaque image that is only stored, returned and persisted here, never interpreted.
        /// </summary>
        private byte[] samplingTraits;
        /// <summary>
        /// Holds whatever cuio.LockContext returned; the no-op placeholder lets UnlockCuioContext
        /// call Dispose unconditionally.
        /// </summary>
        private IDisposable cuioContextLock;

        // Simulation mode.
        private Stopwatch timer;
        /// <summary>
        /// Simulated measurement time still owed; RetrieveRandom sleeps for whatever part of it has
        /// not already elapsed.
        /// </summary>
        private TimeSpan interval;
        private readonly Random random;
        
        /// <summary>
        /// Initializes a new instance of the tracer class.
        /// </summary>
        /// <param name="context">The target setup context.</param>
        public IvTracer(ISetupContext context) : base(context)
        {
            // Lets the scope setting ask the sweep, bias and arithmetic settings for axis ranges
            // and units through PredicateScopeRange.
            this.scopeRanging = new RangePredicate<Sample<IDescriptor, IDescriptor>, double, double>(this.PredicateScopeRange);
            this.scope = new ScopeSetting<double, double>(context, this.scopeRanging);

            this.stopCondition = new StopCondition<double, double>(context);

            this.recorder = new TraceRecorder();
            this.tracker = new TraceTracker();
            this.exposure = new TraceExposure();

            this.arithmetics = new ArithmeticOperationSetting(context);

            this.common = new SmuCommonSetting(context);
            // The pulse setting gets its timing source here, before the sweep and bias settings
            // receive it below.
            this.common.Pulse.Associate(this.PredicatePulseChannelTiming);
            this.primarySweep = new SmuPrimarySweepSetting(context, this.common.Pulse);
            this.secondarySweep = new SmuSecondarySweepSetting(context, this.common.Pulse, this.primarySweep, this.common);
            this.bias = new SmuBiasSetting(context, this.common.Pulse);

            // The surrogate is handed every setting object built above, so all of them must exist
            // before this line.
            SmuChannelConfigurationSurrogate surrogate = new SmuChannelConfigurationSurrogate(this.scope, this.common, this.primarySweep, this.secondarySweep, this.bias, this.arithmetics);
            this.channelConfiguration = new SmuChannelConfiguration(context, surrogate);

            this.transition = new object();
            // Initial state: the first Trace call starts a new sweep, and retrieval has a
            // SampleCount of 0 until one is triggered.
            this.tracing = this.StartTracing;
            this.retrieving = this.Retrieve;
            this.retrieval = new RetrievalSetting(0);
            this.lastKey = new TraceTrackKey();

            this.traces = new SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>>();
            // Direct sampling starts disabled, with empty traits and a placeholder context lock,
            // so UnlockCuioContext is harmless before any lock.
            this.sampling = this.EnumerateNoDirectSampling;
            this.samplingTraits = new byte[0];
            this.cuioContextLock = new NullCuioContextLock();

            this.timer = new Stopwatch();
            this.interval = TimeSpan.Zero;
            this.random = new Random();

            try
            {
                // Online or offline is decided once here; an OfflineOperationException switches
                // retrieval to simulated data for this instance's lifetime.
                context.Cuio.AssertOnline();
            }
            catch (OfflineOperationException)
            {
                this.retrieving = this.RetrieveRandom;
            }
        }

        /// <summary>
        /// Initializes a new instance of the tracer class.
        /// </summary>
        /// <param name="context">The target setup context.</param>
        /// <param name="options">The target test options.</param>
        public IvTracer(ISetupContext context, ITracerTestOptions options) : this(context)
        {
            // Options is assigned on the type, not on this.common, so it applies to every
            // SmuCommonSetting user.
            SmuCommonSetting.Options = options;
        }

        /// <summary>
        /// The explicit interface getters read the setting under the sync lock, while the public
        /// getters below return the same objects without locking.
        /// </summary>
        ISmuChannelConfiguration IIvTracer<double, double>.ChannelConfiguration
        {
            get
            {
                lock (this.sync)
                {
                    return this.channelConfiguration;
                }
            }
        }

        /// <summary>
        /// Gets a configuration through which SMUs will be configured.
        /// </summary>
        /// <remarks>
        /// The returned object is thread-safe when using <see cref="SyncBlock"/>.
        /// </remarks>
        public SmuChannelConfiguration ChannelConfiguration
        {
            get { return this.channelConfiguration; }
        }

        ISmuPrimarySweepSetting IIvTracer<double, double>.PrimarySweep
        {
            get
            {
                lock (this.sync)
                {
                    return this.primarySweep;
                }
            }
        }

        ISmuSecondarySweepSetting IIvTracer<double, double>.SecondarySweep
        {
            get
            {
                lock (this.sync)
                {
                    return this.secondarySweep;
                }
            }
        }

        ISmuBiasSetting IIvTracer<double, double>.Bias
        {
            get
            {
                lock (this.sync)
                {
                    return this.bias;
                }
            }
        }

        ISmuCommonSetting IIvTracer<double, double>.Common
        {
            get
            {
                lock (this.sync)
                {
                    return this.common;
                }
            }
        }

        /// <summary>
        /// Activates direct sampling and sets preset arming.
        /// </summary>
        void IIvTracer<double, double>.EnableDirectSampling()
        {
            lock (this.sync)
            {
                // The trigger operator combines both sweep settings to arm direct sampling.
                ISmuDirectSamplingTriggerOperator triggerOperator = new SmuDirectSamplingTriggerOperator(this.primarySweep, this.secondarySweep);
                // The assignment to this.sampling happens while building Charge's argument, after
                // PresetArming and before Resume and Sync in the chain.
                this.common.Measurement.DirectSampling.PresetArming(triggerOperator).Charge(this.sampling = this.EnumerateDirectSampling).Resume().Sync();
            }
        }

        /// <summary>
        /// Deactivates direct sampling and sets sync preset.
        /// </summary>
        void IIvTracer<double, double>.DisableDirectSampling()
        {
            lock (this.sync)
            {
                // After this, RetrieveDirectSamples sees an empty channel list, although enabled
                // arithmetics still run over that empty list.
                this.common.Measurement.DirectSampling.Suspend().Charge(this.sampling = this.EnumerateNoDirectSampling);
            }
        }

        /// <summary>
        /// Reads direct sampling traits.
        /// </summary>
        /// <returns>An image of direct sampling traits.</returns>
        byte[] IIvTracer<double, double>.RecallDirectSamplingTraits()
        {
            lock (this.sync)
            {
                // Returns the stored array itself, so a caller that changes its contents changes
                // the stored image too.
                return this.samplingTraits;
            }
        }

        /// <summary>
        /// Stores an image of direct sampling traits.
        /// </summary>
        /// <param name="image">The target image of direct sampling traits.</param>
        void IIvTracer<double, double>.StoreDirectSamplingTraits(byte[] image)
        {
            lock (this.sync)
            {
                this.samplingTraits = image;
            }
        }

        /// <summary>
        /// Reads out the arithmetic samplers.
        /// </summary>
        /// <returns>
        /// The arithmetic operation definition, and the corresponding
        /// pair of sample holders.
        /// </returns>
        IList<KeyValuePair<ArithmeticBinomialOperation, IArithmeticSamplerBuffer<double, double>>> IIvTracer<double, double>.QueryArithmeticSamplers()
        {
            lock (this.sync)
            {
                return this.arithmetics.GetSamplers();
            }
        }

        /// <summary>
        /// Gets a <see cref="ArithmeticOperationSetting"/> through which arithmetic operations will be configured.
        /// </summary>
        /// <remarks>
        /// The returned object is thread-safe when using <see cref="SyncBlock"/>.
        /// </remarks>
        protected override IArithmeticOperationSetting Arithmetics
        {
            get { return this.arithmetics; }
        }

        /// <summary>
        /// Gets a <see cref="ScopeSetting{double, double}"/> through which scope ranging will be configured.
        /// </summary>
        /// <remarks>
        /// The returned object is thread-safe when using <see cref="SyncBlock"/>.
        /// </remarks>
        protected override IScopeSetting<double, double> ScopeSetting
        {
            get { return this.scope; }
        }

        /// <summary>
        /// Gets a <see cref="StopCondition{double, double}"/> through which the stop condition will be configured.
        /// </summary>
        /// <remarks>
        /// The returned object is thread-safe when using <see cref="SyncBlock"/>.
        /// </remarks>
        protected override IStopCondition<double, double> StopCondition
        {
            get { return this.stopCondition; }
        }

        /// <summary>
        /// Exposes the trace recorder.
        /// </summary>
        protected override TraceRecorder Recorder
        {
            get { return this.recorder; }
        }

        /// <summary>
        /// Exposes the trace tracker.
        /// </summary>
        protected override TraceTracker Tracker
        {
            get { return this.tracker; }
        }

        /// <summary>
        /// Exposes the trace exposure.
        /// </summary>
        protected override TraceExposure Exposure
        {
            get { return this.exposure; }
        }

        protected override IRetrievalSetting RetrievalSetting
        {
            get
            {
                // Read under transition, the same lock under which ContinueTracing replaces the
                // field.
                lock (this.transition)
                {
                    return this.retrieval;
                }
            }
        }

        /// <summary>
        /// Starts tracing and then transits into scanning state.
        /// </summary>
        protected override ITrace<double, double> Trace()
        {
            ITrace<double, double> result;

            // The whole step runs under transition; the handlers' own transition locks re-enter
            // it, since Monitor locks are reentrant in .NET.
            lock (this.transition)
            {
                try
                {
                    try
                    {
                        // ContinueTracing throws TraceRetrievalException when samples cannot be
                        // read, and SetUpAndTrigger throws TraceTriggerException when no channel
                        // is configured; both end tracing through FinishTracing, which returns the
                        // empty trace.
                        result = this.tracing();
                    }
                    catch (TraceRetrievalException)
                    {
                        // Trace finished.
                        result = this.FinishTracing();
                    }
                    catch (TraceTriggerException)
                    {
                        // Nothing to trace, since no channel is configured.
                        result = this.FinishTracing();
                    }
                }
                catch
                {
                    // Any other exception releases the context lock and resets the state so the
                    // next call starts fresh; SetDown and ExitTracing are not run on this path.
                    UnlockCuioContext();
                    this.tracing = this.StartTracing;

                    throw;
                }
            }

            return result;
        }

        protected override ErrorCode[] GetErrorMask()
        {
            // Builds a new one-element mask on each call.
            return new ErrorCode[] { new ErrorCode(227) };
        }

        protected override void ReadSetting(ISetReader reader)
        {
            // Rebinds reader to the section named by xferEntry; each Argue below then reads one
            // named subsection from it.
            reader.Get(xferEntry.ToString(), ref reader);
            this.arithmetics.Read(reader.Argue(xferEntry.Arithmetics));
            // Output order is realigned right after the channel configuration is read, before the
            // sweep settings that follow.
            this.channelConfiguration.Read(reader.Argue(xferEntry.Channel));
            this.channelConfiguration.AlignOutputOrder();
            this.primarySweep.Read(reader.Argue(xferEntry.Primary));
            this.secondarySweep.Read(reader.Argue(xferEntry.Secondary));
            this.bias.Read(reader.Argue(xferEntry.Bias));
            // The common setting reads three separate sections: plain, step and pulse.
            this.common.Read(reader.Argue(xferEntry.Common));
            this.common.Read(reader.Argue(xferEntry.StepCommon));
            this.common.Read(reader.Argue(xferEntry.PulseCommon));

            // Passed by ref because the read can replace the scope object itself.
            ScopeSettingXferring.Read(reader.Argue(xferEntry.Scope), ref this.scope);

            // Runs after channel, sweep, bias and common settings are loaded, so the option is
            // applied to the freshly read configuration.
            new SmuChannelConfigurator(this.context, this.channelConfiguration).ApplyOption();

            DirectSamplingXferring.Read(reader.Argue(xferEntry.Sampling), ref this.samplingTraits);
        }

        protected override void WriteSetting(ISetWriter writer)
        {
            // Writes the same sections as ReadSetting but in a different order: common comes
            // before the sweeps, and output order is aligned before the channel section is
            // written.
            writer.Get(xferEntry.ToString(), ref writer);
            this.arithmetics.Write(writer.Argue(xferEntry.Arithmetics));
            this.channelConfiguration.AlignOutputOrder();
            this.channelConfiguration.Write(writer.Argue(xferEntry.Channel));
            this.common.Write(writer.Argue(xferEntry.Common));
            this.common.Write(writer.Argue(xferEntry.StepCommon));
            this.common.Write(writer.Argue(xferEntry.PulseCommon));
            this.primarySweep.Write(writer.Argue(xferEntry.Primary));
            this.secondarySweep.Write(writer.Argue(xferEntry.Secondary));
            this.bias.Write(writer.Argue(xferEntry.Bias));

            ScopeSettingXferring.Write(writer.Argue(xferEntry.Scope), this.scope);

            DirectSamplingXferring.Write(writer.Argue(xferEntry.Sampling), this.samplingTraits);
        }

        protected override void SwitchTracking(TraceTracking tracking)
        {
            // All three tracking parts are merged from the given tracking.
            this.recorder.Merge(tracking.Recorder);
            this.tracker.Merge(tracking.Tracker);
            this.exposure.Merge(tracking.Exposure);
        }

        protected override void TrackOn(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            // The track goes to the tracker first and is then kept as the recorder's last track.
            this.tracker.Track(track);
            this.recorder.SetLastTrack(track);
        }

        private void LockCuioContext()
        {
            lock (this.sync)
            {
                // Called at the start of tracing and again after each retrieval in
                // ContinueTracing.
                this.cuioContextLock = this.cuio.LockContext();
            }
        }

        private void UnlockCuioContext()
        {
            lock (this.sync)
            {
                // The placeholder swap makes a second unlock dispose only the no-op object, so
                // unlocking twice does nothing extra.
                this.cuioContextLock.Dispose();
                this.cuioContextLock = new NullCuioContextLock();
            }
        }

        /// <summary>
        /// Starts from the current range and unit, lets the settings adjust them, and writes them
        /// back only if some predicate reported a change; the returned range is read from the scope
        /// either way.
        /// </summary>
        private Range<double, double> PredicateScoping()
        {
            Range<double, double> range = this.scope.Range;
            Sample<PhysicalUnit, PhysicalUnit> unit = this.scope.Unit;

            if (this.PredicateScopeRange(this.scope.Datum, ref range, ref unit))
            {
                this.scope.Range = range;
                this.scope.Unit = unit;
            }

            return this.scope.Range;
        }

        private bool PredicateScopeRange(Sample<IDescriptor, IDescriptor> key, ref Range<double, double> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            Sample<String, String> names = new Sample<String, String>(key.X.Name, key.Y.Name);
            // The non-short-circuit | runs every Predicate even after one returns true, so each
            // can adjust range and unit by ref, and later ones see earlier changes.
            return this.primarySweep.Predicate(names, ref range, ref unit) |
                   this.secondarySweep.Predicate(names, ref range, ref unit) |
                   this.bias.Predicate(names, ref range, ref unit) |
                   this.arithmetics.Predicate(names, ref range, ref unit);
        }

        /// <summary>
        /// Takes the context lock first; if SetUpAndTrigger throws, the state is not advanced and
        /// Trace handles the exception.
        /// </summary>
        private ITrace<double, double> StartTracing()
        {
            this.LockCuioContext();

            lock (this.sync)
            {
                this.EnterTracing();

                // A new sweep clears the previous key and every stored step buffer before
                // triggering.
                this.lastKey = new TraceTrackKey();
                this.traces.Clear();

                this.retrieval = this.SetUpAndTrigger();
            }

            lock (this.transition)
            {
                this.tracing = this.ContinueTracing;
            }

            // Runs the first ContinueTracing right away, so the call that starts tracing already
            // returns the first trace.
            return this.tracing();
        }

        private ITrace<double, double> FinishTracing()
        {
            lock (this.sync)
            {
                // The nested finally blocks make ExitTracing and the unlock run even when SetDown
                // throws, and the unlock even when ExitTracing throws.
                try
                {
                    this.SetDown();
                }
                finally
                {
                    try
                    {
                        this.ExitTracing();
                    }
                    finally
                    {
                        this.UnlockCuioContext();
                    }
                }
            }

            ITrace<double, double> result;

            try
            {
                result = CompactTrace<double, double>.Empty;
            }
            finally
            {
                // State reset and completion notice sit in finally, so the next Trace call starts
                // a new sweep.
                lock (this.transition)
                {
                    this.tracing = this.StartTracing;
                }

                this.NotifyCompletion();
            }

            return result;
        }

        private ITrace<double, double> ContinueTracing()
        {
            // If the finder reports Found after retrieval, the sweep is stopped after this trace.
            IExtendedSampleFinder<IQualifiedDouble> finder = this.PredicateAbnormality();

            Range<double, double> scoping;
            List<ExtendedSample<IQualifiedDouble>> samples;
            TraceTrackKey key = new TraceTrackKey();

            // False means an error, abort or failed read; the traces stored so far are filed under
            // the previous key, and Trace turns the exception into FinishTracing.
            if (this.retrieving(finder, out scoping, out samples, key) == false)
            {
                this.TrackLast(this.lastKey);
                throw new TraceRetrievalException();
            }

            this.lastKey = key;
            // Releasing the context lock between measurements, and yielding the rest of the time
            // slice, gives other threads waiting on the lock a chance to take it.
            this.UnlockCuioContext();

            Thread.Sleep(TimeSpan.Zero);

            this.LockCuioContext();

            // Defaults to an empty setting, so on the abort or found path SampleCount is 0 and the
            // traces are filed via TrackLast below.
            RetrievalSetting next = new RetrievalSetting(0);

            if (this.Aborting || finder.Found)
            {
                lock (this.transition)
                {
                    // Force the scan loop to stop.
                    this.tracing = this.FinishTracing;
                }
            }
            else
            {
                lock (this.sync)
                {
                    // The next measurement is triggered before this one's samples are arranged,
                    // and the scope takes the range that came back with them.
                    next = this.UpdateAndTrigger();
                    this.scope.Assign(scoping);
                }

                if (next.SampleCount == 0)
                {
                    lock (this.transition)
                    {
                        // Scan loop finished.
                        this.tracing = this.FinishTracing;
                    }
                }
            }

            // Prepares the stored buffers for the setting whose samples were just read, not for
            // the next one.
            Preset(this.traces, this.retrieval);

            InterlacedList<ExtendedSample<IQualifiedDouble>> buffer;

            // One buffer per secondary step index, created on first use and reused on later passes
            // over the same step.
            if (this.traces.ContainsKey(this.retrieval.StepIndex) == false)
            {
                buffer = this.traces[this.retrieval.StepIndex] = new InterlacedList<ExtendedSample<IQualifiedDouble>>();
            }
            else
            {
                buffer = this.traces[this.retrieval.StepIndex];
            }

            // Samples are split into divisor equal chunks; for example, SampleCount 10 with
            // divisor 2 gives period 5, samples 0 to 4 at alignment 0 and 5 to 9 at alignment 1.
            // The direction flag is true for even alignments, so consecutive chunks alternate. Due
            // to integer division, samples beyond divisor × period are not arranged.
            for (int alignment = 0, divisor = this.retrieval.SampleDivision, period = (this.retrieval.SampleCount / divisor); alignment < divisor; alignment++)
            {
                buffer.Arrange(
                    Interlace.PredicateCompleteAlignment(this.retrieval) * alignment,
                    Interlace.PredicateDirectionalOffset(alignment % 2 == 0, this.retrieval),
                    this.retrieval.SampleIndexGain,
                    samples, period * alignment, period);
            }

            // All step buffers are recorded under this retrieval's key, not only the current step.
            this.recorder.Record(key, this.traces);

            if (next.SampleCount == 0)
            {
                this.TrackLast(key);
            }

            ITrace<double, double> result;

            try
            {
                // The returned trace holds the current step's buffer; the finally still advances
                // retrieval to next if building it throws.
                result = new CompactTrace<double, double>(this.retrieval.StepIndex, scoping, Tracer.CreateSampleArray(buffer.Values));
            }
            finally
            {
                this.retrieval = next;
            }

            return result;
        }

        private void TrackLast(TraceTrackKey key)
        {
            this.tracker.Track(key, this.traces);
        }

        private void TrackEmpty()
        {
            // Used when no channel is configured, filing an empty key with no step buffers.
            this.tracker.Track(TraceTrackKey.Empty, new SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>>());
        }

        private bool Retrieve(IExtendedSampleFinder<IQualifiedDouble> finder, out Range<double, double> scoping, out List<ExtendedSample<IQualifiedDouble>> samples, TraceTrackKey key)
        {
            try
            {
                // The finally makes direct samples and arithmetics get processed even when the
                // trace read throws or returns false.
                return this.RetrieveTraceSamples(finder, out scoping, out samples, key);
            }
            finally
            {
                this.RetrieveDirectSamples();
            }
        }

        private bool RetrieveTraceSamples(IExtendedSampleFinder<IQualifiedDouble> finder, out Range<double, double> scoping, out List<ExtendedSample<IQualifiedDouble>> samples, TraceTrackKey key)
        {
            // These values are what the caller gets if the loop gives up, with samples left null.
            scoping = this.retrieval.Scoping;
            samples = null;

            bool aborted = false;

            // Timeouts are retried until an error is asserted. Once an abort is requested, the
            // first timeout writes AB and marks aborted, and the next timeout gives up and returns
            // false.
            while (this.ErrorAsserted == false)
            {
                try
                {
                    // A completed read returns Read's own result, which ContinueTracing treats as
                    // success or failure.
                    return this.common.Read(this.retrieval.SampleCount, out samples, finder, key);
                }
                catch (TimeoutException)
                {
                    if (aborted)
                    {
                        break;
                    }
                }

                if (this.Aborting)
                {
                    // Without additional COM operation after 'AB'.
                    // Since waiting time needed 'AB' terminate
                    // could be insufficient by certain reason,
                    // we have to wait until the status register
                    // reflect the measurement completion bit.
                    this.cuio.WriteAb();
                    aborted = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves direct sampling and then sends arithmetic operation.
        /// </summary>
        private void RetrieveDirectSamples()
        {
            // An empty list when direct sampling is disabled, which skips the channel loop.
            IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> enabled = this.sampling();

            for (int i = 0; i < enabled.Count && this.ErrorAsserted == false; i++)
            {
                ISmuDirectSamplerOperation operation = enabled[i].Value.Operation;

                // Only operators whose Flush returns true are fed. A timeout in Feed jumps to the
                // loop condition, so feeding repeats until it succeeds or an abort is requested.
                if (operation.Flush())
                {
                    do
                    {
                        try
                        {
                            operation.Feed();
                        }
                        catch (TimeoutException)
                        {
                            continue;
                        }

                        break;
                    }
                    while (this.Aborting == false);
                }
            }

            // Arithmetics run whenever any is enabled, even with an empty channel list.
            if (this.arithmetics.CountEnabled() > 0)
            {
                this.ApplyArithmetics(enabled);
            }
        }

        private IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> EnumerateNoDirectSampling()
        {
            return new List<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>>();
        }

        private IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> EnumerateDirectSampling()
        {
            // Operand names referenced by the arithmetic setting decide which channels get
            // sampling switched on.
            IList<String> needed = this.arithmetics.EnumerateOperands();
            List<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> enabled = new List<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>>();

            // Only channels that are assigned and support direct sampling are listed, in the order
            // primary, secondary, then bias. SwitchSampling only ever turns sampling on, so a
            // listed channel no operand uses keeps its previous Enabled value.
            if (IvTracer.TestDirectSamplingOperability(this.primarySweep.Channel))
            {
                KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> pair = new KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>(this.primarySweep.Channel, this.primarySweep.Channel.DirectSampling);
                enabled.Add(IvTracer.SwitchSampling(pair, needed));
            }

            if (IvTracer.TestDirectSamplingOperability(this.secondarySweep.Channel))
            {
                KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> pair = new KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>(this.secondarySweep.Channel, this.secondarySweep.Channel.DirectSampling);
                enabled.Add(IvTracer.SwitchSampling(pair, needed));
            }

            for (int i = 0; i < this.bias.Count; i++)
            {
                SmuIvBiasChannelSetting target = this.bias[i];

                if (IvTracer.TestDirectSamplingOperability(target))
                {
                    KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> pair = new KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>(target, target.DirectSampling);
                    enabled.Add(IvTracer.SwitchSampling(pair, needed));
                }
            }

            return enabled;
        }

        /// <summary>
        /// Lists every assigned channel in the order primary, secondary, then bias, skipping null
        /// channels.
        /// </summary>
        private List<ISmuChannelUnitSetting> EnumerateAssignedChannels()
        {
            List<ISmuChannelUnitSetting> container = new List<ISmuChannelUnitSetting>();

            if (this.primarySweep.Channel.IsNull == false)
            {
                container.Add(this.primarySweep.Channel);
            }

            if (this.secondarySweep.Channel.IsNull == false)
            {
                container.Add(this.secondarySweep.Channel);
            }

            for (int i = 0; i < this.bias.Count; i++)
            {
                SmuIvBiasChannelSetting channel = this.bias[i];

                if (channel.IsNull == false)
                {
                    container.Add(channel);
                }
            }

            return container;
        }

        /// <summary>
        /// Pre-sets scope and the setting, then apply them, and then triggers measurement.
        /// </summary>
        /// <returns>The retrieval setting.</returns>
        private RetrievalSetting SetUpAndTrigger()
        {
            // With no channel configured, an empty track is filed and the exception tells Trace to
            // finish without measuring.
            if (this.channelConfiguration.Count == 0)
            {
                this.TrackEmpty();
                throw new TraceTriggerException();
            }

            try
            {
                this.channelConfiguration.SetUp();
            }
            catch (OfflineOperationException)
            {
                // Ignore, UI framework failed to attach
                // the MainXT framework.
            }

            // Interlacing and step positions restart before the data readers are preset for this
            // sweep.
            this.primarySweep.ResetInterlacing();
            this.secondarySweep.ResetStep();

            // Data readers are preset both before and after the settings' SetUp calls, with the
            // same arguments each time.
            this.common.PresetDataReaders(this.scope.Datum, this.EnumerateAssignedChannels(), this.arithmetics);
            this.common.Measurement.DirectSampling.Sync().Index();

            // Auto sweep aborting is turned on exactly when some assigned channel allows output
            // voltage comparison.
            this.common.Measurement.AutoSweepAborting = TestOutputVoltageComparison();

            this.common.SetUp();
            this.primarySweep.SetUp();
            this.secondarySweep.SetUp();
            this.bias.SetUp();

            this.common.PresetDataReaders(this.scope.Datum, this.EnumerateAssignedChannels(), this.arithmetics);

            // It clears buffers before invoking subsequent measurements by single Xe.
            this.cuio.ClearBuffer();
            this.cuio.Write(new Xe());

            // The final flag is true only when no step buffer is stored; StartTracing clears them,
            // but a re-setup from UpdateAndTrigger may find buffers present.
            return new RetrievalSetting(this.primarySweep, this.secondarySweep, this.PredicateScoping(), (this.traces.Count == 0));
        }

        /// <summary>
        /// Transfers the complete settings which have been corrupted by logical limitations.
        /// </summary>
        /// <remarks>
        /// This method will be called when current circulation is completion, therefore, pre-triggering
        /// operation need not be wrapped by 'Try' function.
        /// </remarks>
        /// <returns>The retrieval setting.</returns>
        private RetrievalSetting UpdateAndTrigger()
        {
            // If the configuration is no longer applied, the whole setup and trigger is repeated
            // instead of an incremental update.
            if (this.channelConfiguration.Applied == false)
            {
                return this.SetUpAndTrigger();
            }

            // Counters cascade: the secondary sweep steps when the duplex index comes back to 0,
            // and interlacing advances when the step counter comes back to 0. Because &&
            // short-circuits, Circulation.Count runs only when interlacing also wraps, and a
            // completed circulation returns an empty setting that ends the sweep.
            if (this.primarySweep.Duplex.IndexNext() == 0)
            {
                this.secondarySweep.StepNext();

                if (this.secondarySweep.StepCounter == 0)
                {
                    if (this.primarySweep.Interlacing.IndexNext() == 0 && this.Circulation.Count().Completed)
                    {
                        return new RetrievalSetting(0);
                    }
                }
            }

            // Key is true only when the update was incremental; Value holds the commands to send.
            KeyValuePair<bool, IList<ICommandCache>> updates = this.ConfineUpdates();

            IList<ICommandCache> carriers = updates.Value;

            for (int i = 0; i < carriers.Count; i++)
            {
                // Cached commands are written before the buffer clear and Xe, so the next
                // measurement runs with them.
                this.cuio.Write(carriers[i].Cache());
            }

            // It clears buffers before invoking subsequent measurements by single Xe.
            this.cuio.ClearBuffer();
            this.cuio.Write(new Xe());

            // The secondary sweep is confined only after the trigger has been sent.
            this.secondarySweep.Confine();

            return new RetrievalSetting(this.primarySweep, this.secondarySweep, this.PredicateScoping(), updates.Key);
        }

        /// <summary>
        /// Three outcomes. A changed data-reader allocation, or a setting that is not still, leads
        /// to counter resets and a full command set with Key false. Otherwise Key is true with
        /// incremental commands.
        /// </summary>
        private KeyValuePair<bool, IList<ICommandCache>> ConfineUpdates()
        {
            this.common.Measurement.DirectSampling.Sync();
            this.common.Measurement.AutoSweepAborting = this.TestOutputVoltageComparison();

            List<ICommandCache> carriers = new List<ICommandCache>();

            // Since sweep setting region(s) will be changed, reinitialize step counter.
            // Data reader allocation must be called before confining settings.
            if (this.common.PresetDataReaders(this.scope.Datum, this.EnumerateAssignedChannels(), this.arithmetics))
            {
                // Since the data reader allocation requires channel/unit reconfiguration, a full update is needed.
                this.secondarySweep.ResetStep();
                this.primarySweep.ResetInterlacing();

                this.common.Measurement.DirectSampling.Sync();
                this.ConfineSetting(carriers);

                return new KeyValuePair<bool, IList<ICommandCache>>(false, carriers);
            }

            // A false result means some setting was not still, so the partial command list is
            // discarded and rebuilt after the resets below.
            if (this.ConfineSetting(carriers) == false)
            {
                // Measurement mode change occurred, settings must be fully updated.
                carriers.Clear();
                // This path resets with ResetStepCounter, while the reader-change path above uses
                // ResetStep.
                this.secondarySweep.ResetStepCounter();
                this.primarySweep.ResetInterlacing();
                this.common.Measurement.DirectSampling.Sync();
                this.ConfineSetting(carriers);

                return new KeyValuePair<bool, IList<ICommandCache>>(false, carriers);
            }

            return new KeyValuePair<bool, IList<ICommandCache>>(true, carriers);
        }

        /// <summary>
        /// The &amp;= does not short-circuit, so every setting is tested and contributes its
        /// commands, appended in the order common, bias, secondary, primary.
        /// </summary>
        private bool ConfineSetting(List<ICommandCache> updates)
        {
            bool positive = true;

            positive &= this.common.TestStillness();
            this.common.CollectUpdates(updates);

            positive &= this.bias.TestStillness();
            this.bias.CollectUpdates(updates);

            positive &= this.secondarySweep.TestStillness();
            this.secondarySweep.CollectUpdates(updates);

            positive &= this.primarySweep.TestStillness();
            this.primarySweep.CollectUpdates(updates);

            // Reader allocation is refreshed after collecting updates, and its result is ignored
            // here.
            this.common.PresetDataReaders(this.scope.Datum, this.EnumerateAssignedChannels(), this.arithmetics);

            return positive;
        }

        private void SetDown()
        {
            try
            {
                // If SetDown throws the offline exception, Unindex is skipped because both share
                // this try.
                this.channelConfiguration.SetDown();
                this.common.Measurement.DirectSampling.Unindex();
            }
            catch (OfflineOperationException)
            {
                // Ignore, UI framework failed to attach
                // the MainXT framework.
            }
        }

        /// <summary>
        /// Handed to the pulse setting in the constructor; timings are listed in the order primary,
        /// secondary, then bias.
        /// </summary>
        private IList<ISmuPulseChannelTiming> PredicatePulseChannelTiming(bool enabled)
        {
            List<ISmuPulseChannelTiming> timings = new List<ISmuPulseChannelTiming>();

            // When enabled is false, every channel's timing is returned. When it is true, only
            // channels with direct sampling enabled are returned.
            if (enabled == false || this.primarySweep.Channel.DirectSampling.Enabled)
            {
                timings.Add(this.primarySweep.PulseChannelTiming);
            }

            if (enabled == false || this.secondarySweep.Channel.DirectSampling.Enabled)
            {
                timings.Add(this.secondarySweep.PulseChannelTiming);
            }

            for (int i = 0; i < this.bias.Count; i++)
            {
                if (enabled == false || this.bias[i].DirectSampling.Enabled)
                {
                    timings.Add(this.bias[i].PulseTiming);
                }
            }

            return timings;
        }

        /// <summary>
        /// True as soon as any assigned channel allows output voltage comparison, checking primary,
        /// secondary and then bias; false with no such channel.
        /// </summary>
        private bool TestOutputVoltageComparison()
        {
            if (this.primarySweep.Channel.IsNull == false && this.primarySweep.Channel.OutputVoltageComparisonApplicable)
            {
                return true;
            }

            if (this.secondarySweep.Channel.IsNull == false && this.secondarySweep.Channel.OutputVoltageComparisonApplicable)
            {
                return true;
            }

            for (int i = 0; i < this.bias.Count; i++)
            {
                SmuIvBiasChannelSetting channel = this.bias[i];

                if (channel.IsNull == false && channel.OutputVoltageComparisonApplicable)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Operates all arithmetics referencing direct samplings.
        /// </summary>
        /// <param name="channels">An enabled channel direct sampler operators.</param>
        private void ApplyArithmetics(IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> channels)
        {
            // Delay and Duration define the window over which every operation is evaluated.
            ISmuDirectSamplingCommonSetting sampling = this.common.Measurement.DirectSampling;
            double start = sampling.Delay.Value;
            double duration = sampling.Duration.Value;
            // One indexer is shared by all operands, so setting its Index moves every channel
            // sequence and every sampler to the same point.
            ArithmeticVariableIndexer<double> indexer = new ArithmeticVariableIndexer<double>(start);
            IList<KeyValuePair<String, IArithmeticOperand>> operands = new List<KeyValuePair<String, IArithmeticOperand>>();

            // Data samplers drawn in the traditional IV sampling.
            for (int i = 0; i < channels.Count; i++)
            {
                // Each channel adds two operands, named by its VName and IName, reading voltage
                // and current from its direct-sampling buffer.
                KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> pair = channels[i];
                operands.Add(new KeyValuePair<String, IArithmeticOperand>(pair.Key.VName, new ArithmeticVariableSequence<double>(indexer, new SmuVoltageSampleAccessor(pair.Value.Buffer))));
                operands.Add(new KeyValuePair<String, IArithmeticOperand>(pair.Key.IName, new ArithmeticVariableSequence<double>(indexer, new SmuCurrentSampleAccessor(pair.Value.Buffer))));
            }

            // Arithmetic data samplers.
            IList<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>> buffers = this.arithmetics.ResetSamplers(start, duration);

            // Sampler buffers are added under each operation's ID, so operations can use other
            // operations' results as operands.
            for (int i = 0; i < buffers.Count; i++)
            {
                KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer> operation = buffers[i];
                operands.Add(new KeyValuePair<String, IArithmeticOperand>(operation.Key.ID, new ArithmeticVariableSequence<double>(indexer, operation.Value)));
            }

            IList<IList<IArithmeticOperator>> operators = new List<IList<IArithmeticOperator>>();

            // Instantiate new operator graphs and create indices to the arithmetic sampler if any.
            this.arithmetics.Compose(operands, operators);

            // Sampling step in the same units as Delay and Duration.
            const double interval = 2e-6;

            // The number of samples based on the direct sampling interval.
            int divisor = LinearInterpolation.Divide(duration, interval);

            double left = start;
            double right = start + duration;

            // The loop includes both ends, so it evaluates divisor + 1 points from start to start
            // + duration; for example, if Divide gives 50, it runs 51 times.
            for (int i = 0; i <= divisor; i++)
            {
                indexer.Index = LinearInterpolation.Interpolate(i, left, right, divisor);
                ArithmeticBinomial.Operate(operators);
            }
        }

        private bool RetrieveRandom(IExtendedSampleFinder<IQualifiedDouble> finder, out Range<double, double> scoping, out List<ExtendedSample<IQualifiedDouble>> samples, TraceTrackKey key)
        {
            // Paces simulated data: time since the last call is subtracted from the owed interval,
            // and only the remainder is slept. On the first call the timer never ran, so nothing
            // is slept.
            this.timer.Stop();
            this.interval = this.interval - this.timer.Elapsed;

            if (this.interval > TimeSpan.Zero)
            {
                Thread.Sleep(this.interval);
            }

            scoping = this.PredicateScoping();

            int count = this.primarySweep.StepCount;

            // With no primary channel, X starts at the middle of the range rather than its
            // minimum.
            double origin = this.primarySweep.Channel.IsNull ? (scoping.Minimum.X + scoping.Maximum.X) / 2 : scoping.Minimum.X;
            double endpoint = scoping.Maximum.X;
            double magnitude = scoping.Maximum.Y * 0.1;
            // The multiplication by Maximum.Y is done first in double, so the step ratio is not
            // truncated; for example, Maximum.Y 1, StepIndex 2 and StepCount 4 give amplitude 0.5,
            // and with magnitude 0.1 each y falls in [0.5, 0.6).
            double amplitude = scoping.Maximum.Y * this.secondarySweep.StepIndex / this.secondarySweep.StepCount;

            samples = new List<ExtendedSample<IQualifiedDouble>>(count);

            for (int sample = 0, terminal = (count - 1); sample < count; sample++)
            {
                // With one sample, terminal is 0 and x is just origin; otherwise x steps linearly
                // from origin to endpoint over count points.
                IQualifiedDouble x = new FullScaleQualifiedDouble(terminal == 0 ? origin : LinearInterpolation.Interpolate(sample, origin, endpoint, terminal));
                IQualifiedDouble y = new FullScaleQualifiedDouble(amplitude + magnitude * this.random.NextDouble());
                // Each simulated sample passes through the finder, just as real samples do, so
                // abnormality detection still applies.
                samples.Add(finder.Find(new ExtendedSample<IQualifiedDouble>(x, y)));
            }

            // Next call's pacing equals the measurement interval times the sample count just
            // generated.
            this.interval = TimeSpan.FromSeconds(this.common.Measurement.Interval * count);
            this.timer = Stopwatch.StartNew();

            // An abort request makes the caller treat this as a failed retrieval and finish.
            return this.Aborting == false;
        }

        /// <summary>
        /// Performs partial clear on the empty region.
        /// </summary>
        /// <param name="traces">The temporary storage of the accumulated traces.</param>
        /// <param name="retrieval">The current retrieval setting.</param>
        private static void Preset(SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces, RetrievalSetting retrieval)
        {
            // A non-traceable setting clears the incomplete steps; a traceable one is trimmed only
            // at step 0, and other steps are left as they are.
            if (retrieval.Traceable == false)
            {
                IvTracer.Empty(traces, retrieval);
            }
            else if (retrieval.StepIndex == 0)
            {
                IvTracer.Resize(traces, retrieval);
            }
        }

        private static void Resize(SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces, RetrievalSetting retrieval)
        {
            // The size of returned trace could change as a result of Xf setting change.
            // This change will leave the updated samples arranged because of reduction of data volume,
            // and then we must clear exceeding previous samples in order to arrange the next samples onto
            // empty region.
            int count = retrieval.StepCount;
            // Keys is a live sorted view of the list, so walking from the highest key down makes
            // each removal affect only positions already visited.
            IList<int> indices = traces.Keys;

            // Removes keys from the top down and stops at the first key below StepCount; for
            // example, keys 0 to 4 with StepCount 3 lose 4 and 3, then the loop returns at 2.
            for (int index = indices.Count; index > 0; )
            {
                int key = indices[--index];

                if (key < count)
                {
                    return;
                }

                traces.Remove(key);
            }
        }

        /// <summary>
        /// Clears an image of partial traces on the incomplete region.
        /// </summary>
        /// <param name="traces">The temporary storage of the accumulated traces.</param>
        /// <param name="retrieval">The current retrieval setting.</param>
        private static void Empty(SortedList<int, InterlacedList<ExtendedSample<IQualifiedDouble>>> traces, RetrievalSetting retrieval)
        {
            // For example, keys 0 to 4 with StepCount 3 remove 4 and 3 and replace the buffers at
            // 2, 1 and 0 with new empty lists.
            int count = retrieval.StepCount;
            IList<int> indices = traces.Keys;

            // Assigning to an existing key does not change Keys. Removal only happens at indices
            // at or above count, which are all at the end, so the loop walks backwards and no key
            // is skipped after a removal.
            for (int i = indices.Count; i > 0; )
            {
                int index = indices[--i];

                if (index < count)
                {
                    traces[index] = new InterlacedList<ExtendedSample<IQualifiedDouble>>();
                }
                else
                {
                    traces.Remove(index);
                }
            }
        }

        private static bool TestDirectSamplingOperability<T>(ISmuChannelSetting<T> channel)
        {
            // A null channel is rejected before its DirectSampling is read.
            return channel.IsNull == false && channel.DirectSampling.Supporting;
        }

        private static KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> SwitchSampling(KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator> named, IList<String> operands)
        {
            // Turns sampling on when either the voltage or the current name is an operand; it
            // never turns sampling off.
            if (operands.Contains(named.Key.VName) || operands.Contains(named.Key.IName))
            {
                named.Value.Enabled = true;
            }

            return named;
        }

        /// <summary>
        /// Placeholder lock whose Dispose does nothing, so unlocking without a real lock is
        /// harmless.
        /// </summary>
        private sealed class NullCuioContextLock : IDisposable
        {
            public NullCuioContextLock()
            {
            }

            void IDisposable.Dispose()
            {
            }
        }
    }
}
