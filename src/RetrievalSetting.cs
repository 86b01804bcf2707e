/*
 * Immutable record of where a block of samples sits in a measurement: the sample count, division
 * and alignment, index gain and offset, duplex pass, step, a scope range and a traceable flag. One
 * public constructor takes a bare sample count with single-pass defaults. The other reads every
 * value from a sweep setting and a step setting. Both reach a private constructor that clamps each
 * value into range. StepCount and StepIndex fold the step and duplex values into one interleaved
 * numbering.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System;
    using System.Text;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.InterOpModels;

    public class RetrievalSetting : AutoMarshalByRefObject, IRetrievalSetting
    {
        /// <summary>
        /// Each field is set once in the private constructor, already clamped. The properties
        /// return the fields unchanged, except StepCount and StepIndex.
        /// </summary>
        private readonly int            sampleCount;
        private readonly int            sampleDivision;
        private readonly int            sampleAlignment;
        private readonly int            sampleIndexGain;
        private readonly int            sampleIndexOffset;
        private readonly int            duplexCount;
        private readonly int            duplexIndex;
        private readonly int            stepCount;
        private readonly int            stepIndex;
        private readonly Range<double, double> scoping;
        private readonly bool                  traceable;



        /// <exception cref="RemotingException">Remoting.</exception>
        public RetrievalSetting(int sampleCount) : this(sampleCount, 1, 1, 1, 0, 1, 0, 1, 0, default(Range<double, double>), false)
        {
        }

        /// <exception cref="RemotingException">Remoting.</exception>
        public RetrievalSetting(ISweepSetting sweeping, IStepSetting stepping, Range<double, double> scoping, bool traceable) : this(Typesafe.ThrowForNull(sweeping).TotalSampleCount, Typesafe.ThrowForNull(sweeping).SampleDivision, Typesafe.ThrowForNull(sweeping).StepCount, Typesafe.ThrowForNull(sweeping).Interlacing.Count, Typesafe.ThrowForNull(sweeping).Interlacing.Index, Typesafe.ThrowForNull(sweeping).Duplex.Count, Typesafe.ThrowForNull(sweeping).Duplex.Index, Typesafe.ThrowForNull(stepping).StepCount, Typesafe.ThrowForNull(stepping).StepIndex, scoping, traceable)
        {
        }

        /// <summary>
        /// sampleDivision, sampleIndexGain and stepCount are raised to at least 1, and every other
        /// count or index to at least 0. For example, stepCount 0 and stepIndex -2 become 1 and 0.
        /// No upper bound is applied, so an index is not limited by its count.
        /// </summary>
        private RetrievalSetting(int sampleCount, int sampleDivision, int sampleAlignment, int sampleIndexGain, int sampleIndexOffset, int duplexCount, int duplexIndex, int stepCount, int stepIndex, Range<double, double> scoping, bool traceable)
        {
            this.sampleCount       = sampleCount  < 0 ? 0 : sampleCount;
            this.sampleDivision    = sampleDivision  < 1 ? 1 : sampleDivision;
            this.sampleAlignment   = sampleAlignment < 0 ? 0 : sampleAlignment;
            this.sampleIndexGain   = sampleIndexGain < 1 ? 1 : sampleIndexGain;
            this.sampleIndexOffset = sampleIndexOffset < 0 ? 0 : sampleIndexOffset;
            this.duplexCount       = duplexCount < 0 ? 0 : duplexCount;
            this.duplexIndex       = duplexIndex < 0 ? 0 : duplexIndex;
            this.stepCount         = stepCount < 1 ? 1 : stepCount;
            this.stepIndex         = stepIndex < 0 ? 0 : stepIndex;
            this.scoping           = scoping;
            this.traceable         = traceable;
        }

        public int SampleCount
        {
            get { return sampleCount; }
        }

        public int SampleDivision
        {
            get { return sampleDivision; }
        }
        
        public int SampleAlignment
        {
            get { return sampleAlignment; }
        }

        public int SampleIndexGain
        {
            get { return sampleIndexGain; }
        }

        public int SampleIndexOffset
        {
            get { return sampleIndexOffset; }
        }

        public int DuplexCount
        {
            get { return duplexCount; }
        }

        public int DuplexIndex
        {
            get { return duplexIndex; }
        }

        public int StepCount
        {
            // Step numbering interleaves duplex passes, so stepCount 3 with duplexCount 2 holds
            // 3*2 = 6 steps, whichever pass is running.
            get { return stepCount * duplexCount; } 
        }

        public int StepIndex
        {
            // Interleaved index: step 2 in duplex pass 1 with duplexCount 2 gives 2*2+1 = 5, the
            // last of 0..5 when stepCount is 3. With duplexCount 0, StepCount is 0 and this
            // reduces to duplexIndex.
            get { return stepIndex * duplexCount + duplexIndex; } 
        }

        public Range<double, double> Scoping
        {
            get { return scoping; }
        }

        public bool Traceable
        {
            get { return traceable; }
        }



        /// <summary>
        /// Comma-separated values for display.
        /// </summary>
        public override string ToString()

        {

            return BuildString( "," );

        }



        private string BuildString(string delimiter)

        {

            // Writes, in order, sampleCount, sampleIndexGain, sampleIndexOffset, duplexCount,
            // duplexIndex, stepCount, stepIndex, scoping and traceable. sampleDivision and
            // sampleAlignment are left out, and the raw step fields are written rather than the
            // combined StepCount and StepIndex.
            return new StringBuilder().Append( sampleCount ).Append( delimiter ).Append( sampleIndexGain ).Append( delimiter ).Append( sampleIndexOffset ).Append( delimiter ).Append( duplexCount ).Append( delimiter ).Append( duplexIndex ).Append( delimiter ).Append( stepCount ).Append( delimiter ).Append( stepIndex ).Append( delimiter ).Append( scoping ).Append( delimiter ).Append( traceable ).ToString();

        }

    }
}
