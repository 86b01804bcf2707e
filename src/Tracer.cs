/*
 * Runs a measurement trace on a control unit, with concrete subclasses supplying the settings,
 * recorder, tracker, exposure and the trace itself. Two locks split the work: sync, which is the
 * setup context object, guards setting reads, writes and tracking, while the private tracing lock
 * serializes trace runs, counter presets and retrieval-setting access. A subclass's Trace is
 * bracketed by EnterTracing and ExitTracing while tracing is held. Control-unit error and
 * interlock events raise flags during the run that ExitTracing turns into exceptions. Completed
 * reports the outcome to subscribers: an exception, a TracingAbortedException, or empty arguments.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
using IControlUnitIO = Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.IControlUnitIO;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
  public abstract class Tracer : AutoMarshalByRefObject, ITracer<double, double> {
    /// <summary>
    /// Holds the context object itself, so these locks also exclude any other code that locks the
    /// same context.
    /// </summary>
    protected readonly object sync;
    protected readonly ISetupContext context;
    protected readonly IControlUnitIO cuio;

    /// <summary>
    /// Private lock object; the ITracer entry points that take it cannot run while another trace
    /// holds it.
    /// </summary>
    private readonly object tracing;
    /// <summary>
    /// Volatile because these flags are set from Abort or from control-unit event handlers while a
    /// trace loop reads them through Aborting and ErrorAsserted.
    /// </summary>
    private volatile bool aborting;
    private volatile bool errorAsserted;
    /// <summary>
    /// Set by the InterlockOpened handler and rethrown by ExitTracing once the unit has left
    /// extended command mode.
    /// </summary>
    private InterlockOpenException interlockOpen;
    /// <summary>
    /// Starts as the no-op Fallback, so raising the event never hits a null delegate, even after
    /// every public subscriber has been removed.
    /// </summary>
    private ExceptionEventHandler completed;
    private ICounter circulation; // guarded by tracing

    protected abstract IArithmeticOperationSetting Arithmetics { get; }
    protected abstract IScopeSetting<double, double> ScopeSetting { get; }
    protected abstract IStopCondition<double, double> StopCondition { get; }
    protected abstract TraceRecorder Recorder { get; }
    protected abstract TraceTracker Tracker { get; }
    protected abstract TraceExposure Exposure { get; }
    protected abstract IRetrievalSetting RetrievalSetting { get; }
    protected abstract ITrace<double, double> Trace();
    protected abstract ErrorCode[] GetErrorMask();
    protected abstract void ReadSetting(ISetReader reader);
    protected abstract void WriteSetting(ISetWriter writer);
    protected abstract void SwitchTracking(TraceTracking tracking);
    protected abstract void TrackOn(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track);

    protected Tracer(ISetupContext context) {
      sync = Typesafe.ThrowForNull(context);
      this.context = Typesafe.ThrowForNull(context);
      cuio = this.context.Cuio;

      tracing = new object();
      aborting = false;
      errorAsserted = false;
      interlockOpen = null;
      // Fallback stays in the chain permanently; it is private and cannot be removed from outside.
      completed = Fallback;
      circulation = new InfiniteCounter(); // guarded by tracing
    }

    #region ITracer<double,double> members

    IArithmeticOperationSetting ITracer<double, double>.Arithmetics {
      get { return this.Arithmetics; }
    }

    IScopeSetting<double, double> ITracer<double, double>.ScopeSetting {
      get { return this.ScopeSetting; }
    }

    IStopCondition<double, double> ITracer<double, double>.StopCondition {
      get { return this.StopCondition; }
    }

    ITraceRecorder ITracer<double, double>.Recorder {
      get { return this.Recorder; }
    }

    ITraceTracker ITracer<double, double>.Tracker {
      get { return this.Tracker; }
    }

    ITraceExposure ITracer<double, double>.Exposure {
      get { return this.Exposure; }
    }

    IRetrievalSetting ITracer<double, double>.RetrievalSetting {
      get {
        lock (tracing) { return this.RetrievalSetting; }
      }
    }

    public event ExceptionEventHandler Completed {
      add { this.completed += value; }
      remove { this.completed -= value; }
    }

    void ITracer<double, double>.PresetInfiniteCirculation() {
      lock (tracing) { circulation = new InfiniteCounter(); }
    }

    void ITracer<double, double>.PresetFiniteCirculation(int count) {
      lock (tracing) { circulation = new FiniteCounter(count); }
    }

    /// <summary>
    /// A failing trace is not rethrown: the caller gets an empty trace, and the finally block
    /// raises Completed with the exception once that return value has been produced.
    /// </summary>
    ITrace<double, double> ITracer<double, double>.Trace() {
      lock (tracing) {
        try {
          return this.Trace();
        }
        catch (Exception e) {
          try {
            return CompactTrace<double, double>.Empty;
          }
          finally {
            NotifyCompletion(e);
          }
        }
      }
    }

    #endregion

    #region ISleeve<Data<QualifiedDouble>,IQualifiedDouble[],ISetReader,ISetWriter>

    void ITracer<double, double>.Abort() {
      Abort();
    }

    /// <summary>
    /// Cancel only raises Completed; if Abort has already set the flag, the arguments carry a
    /// TracingAbortedException instead of being empty.
    /// </summary>
    void ITracer<double, double>.Cancel() {
      NotifyCompletion();
    }

    /// <summary>
    /// Only sets the flag and takes no lock, so it can be called while a trace holds tracing; the
    /// running trace must poll Aborting to stop.
    /// </summary>
    public void Abort() {
      try {
        this.aborting = true;
      }
      catch (Exception e) {
        NotifyCompletion(e);
      }
    }

    public void Track(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track) {
      lock (sync) { TrackOn(track); }
    }

    public void Read(ISetReader reader) {
      lock (sync) { ReadSetting(Typesafe.ThrowForNull(reader)); }
    }

    public void Write(ISetWriter writer) {
      lock (sync) { WriteSetting(Typesafe.ThrowForNull(writer)); }
    }

    #endregion

    #region IExposure<TraceTracking>

    public TraceTracking GetTracking() {
      lock (sync) { return new TraceTracking(Recorder, Tracker, Exposure); }
    }

    public Tracer SetTracking(TraceTracking tracking) {
      lock (sync) {
        // A null tracking is replaced with a default TraceTracking rather than passed on.
        SwitchTracking(tracking == null ? new TraceTracking() : tracking);
        return this;
      }
    }

    #endregion

    protected bool Aborting { get { return this.aborting; } }
    protected bool ErrorAsserted { get { return this.errorAsserted; } }

    protected ICounter Circulation {
      get { return this.circulation; }
    }

    /// <summary>
    /// Flags from a previous run are reset before the event handlers are attached, so stale state
    /// cannot fail this run; the unit's error is cleared only after the handlers are attached.
    /// </summary>
    protected void EnterTracing() {
      this.circulation = Typesafe.Clone(this.circulation); // guarded by tracing, which the caller holds
      this.interlockOpen = null;
      this.errorAsserted = false;
      this.aborting = false;

      this.cuio.EnterExtendedCommandMode();
      MaskNoError();
      this.Recorder.StartTimer();
      EnableRuntimeErrorHandling();
      ClearError();
    }

    /// <summary>
    /// Stops the timer and leaves extended command mode before any error is raised, so the unit is
    /// not left in that mode.
    /// </summary>
    protected void ExitTracing() {
      try {
        this.Recorder.StopTimer();
        MaskNoError();
        this.cuio.ExitExtendedCommandMode();
        // An opened interlock takes precedence over the error-queue check.
        if (interlockOpen != null) { throw interlockOpen; }
        AssertNoError();
      }
      finally {
        // Handlers are detached even when an exception is thrown, so events after the run cannot
        // touch its flags.
        DisableRuntimeErrorHandling();
      }
    }

    protected void NotifyCompletion() {
      this.completed(this, this.aborting ? new ExceptionEventArgs(new TracingAbortedException()) : ExceptionEventArgs.Empty);
    }

    /// <summary>
    /// Builds the finder used to stop on samples that the stop condition flags as abnormal.
    /// </summary>
    protected IExtendedSampleFinder<IQualifiedDouble> PredicateAbnormality() {
      return CreateAbnormalSampleFinder(this.StopCondition);
    }

    /// <summary>
    /// Keeps only the Value of each X and Y, dropping qualifiers; an empty list yields an empty
    /// array.
    /// </summary>
    protected static Sample<double, double>[] CreateSampleArray(IList<ExtendedSample<IQualifiedDouble>> samples) {
      Sample<double, double>[] sampleArray = new Sample<double, double>[samples.Count];
      for (int index = 0; index < sampleArray.Length; index++) {
        ExtendedSample<IQualifiedDouble> sample = samples[index];
        sampleArray[index] = new Sample<double, double>(sample.X.Value, sample.Y.Value);
      }

      return sampleArray;
    }

    #region protected nested class

    protected class TraceRetrievalException : ApplicationException {
      public TraceRetrievalException() : base() { }
    }

    protected class TraceTriggerException : ApplicationException {
      public TraceTriggerException() : base() { }
    }

    #endregion

    #region protected nested delegate

    /// <summary>
    /// Reports whether retrieval succeeded, returning the scoped range and the samples for one
    /// track key through out parameters.
    /// </summary>
    protected delegate bool Retrieving(IExtendedSampleFinder<IQualifiedDouble> finder, out Range<double, double> scoping, out List<ExtendedSample<IQualifiedDouble>> samples, TraceTrackKey key);
    protected delegate ITrace<double, double> Tracing();

    #endregion

    #region private members

    /// <summary>
    /// The exception is written through System.Diagnostics.Trace, which compiles in because TRACE
    /// is defined at the top of the file.
    /// </summary>
    private void NotifyCompletion(Exception e) {
      System.Diagnostics.Trace.WriteLine(e);
      this.completed(this, new ExceptionEventArgs(e));
    }

    private void EnableRuntimeErrorHandling() {
      this.cuio.ErrorOccurred += AssertError;
      this.cuio.InterlockOpened += ReportInterlockOpen;
    }

    private void DisableRuntimeErrorHandling() {
      this.cuio.InterlockOpened -= ReportInterlockOpen;
      this.cuio.ErrorOccurred -= AssertError;
    }

    private void AssertError(Object sender, EventArgs args) {
      this.errorAsserted = true;
    }

    private void ReportInterlockOpen(Object sender, EventArgs args) {
      interlockOpen = new InterlockOpenException();
    }

    private void MaskNoError() {
    }

    private void ClearError() {
      this.cuio.ClearError();
    }

    /// <summary>
    /// When the unit is offline, the method returns without clearing the buffer or checking errors.
    /// </summary>
    private void AssertNoError() {
      try { this.cuio.AssertOnline(); } catch (OfflineOperationException) { return; }
      this.cuio.ClearBuffer();
      // Lets Setup raise any error in the context that GetErrorMask selects.
      Setup.ThrowOnError(this.context, GetErrorMask());
    }

    private static IExtendedSampleFinder<IQualifiedDouble> CreateAbnormalSampleFinder(IStopCondition<double, double> condition) {
      // With no stop condition, a null finder is returned; otherwise the finder covers the
      // rectangle given by the stop condition's range.
      if (condition.IsNull) { return new NullExtendedSampleFinder<IQualifiedDouble>(); }
      return new RectangularExtendedSampleFinder<IQualifiedDouble>(new QualifiedStopRange(condition));
    }

    private static void Fallback(Object sender, ExceptionEventArgs args) { }
    #endregion
  }
}
