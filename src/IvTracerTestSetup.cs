/*
 * Wraps an IvTracer as a tracer test setup. Each constructor builds the tracer on the global
 * context, on given options or on an explicit context, then subscribes CompleteTracing to its
 * Completed event. The base class's hooks for abort, read, write, scoping and tracking all hand
 * their work straight to that tracer. Cloning builds a new setup and copies state by writing this
 * setup's package image into a memory stream and reading it back into the copy.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Library;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.Transport;
    using AG = Agilent.B1500.Library.ServiceInterface;
    using TracerTestSetup = Agilent.B1500.Test.Methods.TracerTest.TracerTestSetup;

    // 1D1A0DE8-5385-4539-B441-890E70A73B45

    /// <exception cref="RemotingException">Remoting.</exception>
    [Guid("1D1A0DE8-5385-4539-B441-890E70A73B45")]
    [XmlRoot("IvTracerTestSetup", Namespace = "Agilent.B1500.Test.Methods.TracerTest.LormeTix")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(AG.PrivateProfile), ModificationControl = false)]
    public class IvTracerTestSetup : TracerTestSetup, IIvTracerTestSetup
    {
        /// <summary>
        /// Created in each constructor and never replaced. Most overrides below only forward to it.
        /// </summary>
        private readonly IvTracer tracer;

        /// <exception cref="RemotingException">Remoting.</exception>
        public IvTracerTestSetup() : base(new IvTracerTestSetupProfile())
        {
            // Completed is subscribed in every constructor, so CompleteTracing runs whenever this
            // tracer raises it.
            tracer = new IvTracer( Setup.GlobalContext ); tracer.Completed += CompleteTracing;
        }

        public IvTracerTestSetup(ITracerTestOptions options) : base(new IvTracerTestSetupProfile())
        {
            tracer = new IvTracer( Setup.GlobalContext, options ); tracer.Completed += CompleteTracing;
        }

        public IvTracerTestSetup(ISetupContext context) : base(new IvTracerTestSetupProfile())
        {
            tracer = new IvTracer( Typesafe.ThrowForNull( context ) ); tracer.Completed += CompleteTracing;
        }
        
        public IvTracerTestSetup(ISetupContext context, TraceTracking tracking) : base(new IvTracerTestSetupProfile())
        {
            // The given tracking is applied to the new tracer before Completed is subscribed.
            tracer = new IvTracer( Typesafe.ThrowForNull( context ) ); tracer.SetTracking( tracking ); tracer.Completed += CompleteTracing;
        }

        /// <summary>
        /// Used only by Clone. The base copies from x, but the tracer here is a new one on the
        /// global context, not x's. Its state arrives afterwards from the package image that Clone
        /// reads in.
        /// </summary>
        private IvTracerTestSetup(IvTracerTestSetup x) : base(x)
        {
            tracer = new IvTracer( Setup.GlobalContext ); tracer.Completed += CompleteTracing;
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        [XmlIgnore]
        IIvTracer<double, double> IIvTracerTestSetup.Tracer
        {
            get { return tracer; }
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        [XmlIgnore]
        public IvTracer Tracer
        {
            get { return tracer; }
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        public override object Clone()
        {
            return Clone(this);
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override void AbortTracing()
        {
            tracer.Abort();
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override TracerTestSetupProfile CreateProfile()
        {
            return new IvTracerTestSetupProfile();
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override void Read(ISetReader reader)
        {
            tracer.Read(reader);
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override void Write(ISetWriter writer)
        {
            tracer.Write(writer);
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override IScopeSetting<double, double> GetScoping()
        {
            // ScopeSetting is read through the ITracer<double, double> view of the tracer.
            return ((ITracer<double, double>)tracer).ScopeSetting;
        }

        protected override KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> GetTracked()
        {
            // The tracker is reached through the same ITracer<double, double> view.
            ITraceTracker tracker = Typesafe.Cast<ITracer<double, double>>( tracer ).Tracker;

            // Only the entry at position 0 is returned. With no entries, an empty key with zero
            // traces is returned, so callers always receive a pair.
            return tracker.Count > 0 ? tracker.RecallAt( 0 ) : CreateEmptyTrack();
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override void Track(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            tracer.Track( track );
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override TraceTracking QueryTracking()
        {
            return tracer.GetTracking();
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        protected override void ApplyTracking(TraceTracking tracking)
        {
            tracer.SetTracking( tracking );
        }

        /// <summary>
        /// Builds the copy through the private constructor, then copies state by round-tripping x's
        /// package image through a memory stream.
        /// </summary>
        private static IvTracerTestSetup Clone(IvTracerTestSetup x)
        {
            var clone = new IvTracerTestSetup( x );

            using (var stream = new MemoryStream())
            {
                x.WritePackageImage(stream);
				
				// Rewinds after writing. Without this, ReadPackageImage would start at the end of
				// the stream.
				stream.Position = 0;
				
                clone.ReadPackageImage(stream);
            }

            return clone;
        }
		
		private static KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> CreateEmptyTrack()
		{
			// Pairs TraceTrackKey.Empty with a zero-length array of traces rather than null.
			return new KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>( TraceTrackKey.Empty, new ExtendedSample<IQualifiedDouble>[ 0 ][] );
		}
    }
}
