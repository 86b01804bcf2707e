/*
 * Placeholder implementations of SMU channel, direct sampling, pulse and arithmetic service
 * interfaces for a channel or measurement that lacks that feature. Setters and event subscriptions
 * are dropped, and operations do nothing. Queries return fixed values such as NaN, zero, false,
 * double.MaxValue, empty arrays or empty traces. The arithmetic indexer throws, since there is no
 * element. Fluent operators return the same object, so a chain of calls keeps running through the
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.Transport;

    /// <summary>
    /// Ignores every swap notification about a channel assignment, because it holds no state that
    /// would need updating.
    /// </summary>
    public class NullSmuChannelAssignmentSurrogate : ISmuChannelAssignmentSurrogate
    {
        public void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released)
        {
        }

        public void ActForVNameSwap(SmuChannelAssignment assigned, string released)
        {
        }

        public void ActForINameSwap(SmuChannelAssignment assigned, string released)
        {
        }

        public void ActForModeSwap(SmuChannelAssignment assigned, SmuOutputMode released)
        {
        }

        public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuOutputFunction released)
        {
        }
    }

    public class NullSmuChannelConfigurationSurrogate : ISmuChannelConfigurationSurrogate
    {
        /// <summary>
        /// Always false, and Align does nothing, so Aligned never turns true after calling Align.
        /// </summary>
        public bool Aligned
        {
            get { return false; }
        }

        public void Align(List<SmuDescriptor> order)
        {
        }

        public void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released)
        {
        }

        public void ActForDataNameSwap(string assigned, string released)
        {
        }

        public void ActForModeSwap(SmuChannelAssignment assigned, SmuOutputMode released)
        {
        }

        public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuOutputFunction released)
        {
        }

        public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuChannelAssignment replaced)
        {
        }

        public void ActForInsertion(int index, SmuChannelAssignment inserted)
        {
        }

        public void ActForRemoval(SmuChannelAssignment removed)
        {
        }

        public void ActForMovement(int from, int to)
        {
        }
    }

    /// <summary>
    /// A direct sampler that cannot operate. Operable is false, every setting reads as NaN and
    /// drops writes, and both buffers hand back empty traces.
    /// </summary>
    public class NullSmuDirectSampler : AutoMarshalByRefObject, ISmuDirectSampler, ISmuDirectSamplerSetting, ISmuDirectSamplerBuffer<double, double>, ISmuDirectSamplerOperation
    {
        bool ISmuDirectSamplerOperation.Operable
        {
            get { return false; }
        }

        IQualifiedDouble ISmuDirectSamplerSetting.Nos

        {

            get { return NaN(); }

            set { }

        }



        IQualifiedDouble ISmuDirectSamplerSetting.Duration

        {

            get { return NaN(); }

            set { }

        }



        IQualifiedDouble ISmuDirectSamplerSetting.Interval

        {

            get { return NaN(); }

            set { }

        }



        IQualifiedDouble ISmuDirectSamplerSetting.Delay

        {

            get { return NaN(); }

            set { }

        }



        int ISmuDirectSamplerOperation.ArmingEventCount

        {

            get { return 0; }

            set { }

        }



        double ISmuDirectSamplerOperation.TimeOrigin

        {

            get { return 0; }

            set { }

        }



        /// <summary>
        /// Leaves the command list untouched and returns 0.
        /// </summary>
        int IInstrumentalSetting.Collect(List<ICommandCache> commands)

        {

            return 0;

        }



        /// <summary>
        /// Flush and Feed both return false without doing anything.
        /// </summary>
        bool ISmuDirectSamplerOperation.Flush()

        {

            return false;

        }



        bool ISmuDirectSamplerOperation.Feed()

        {

            return false;

        }



        ITrace<double, double> ISmuDirectSamplerBuffer<double, double>.GetVoltageTrace()

        {

            // Returns an empty trace rather than null, so callers get a trace with no samples.
            return CompactTrace<double, double>.Empty;

        }



        ITrace<double, double> ISmuDirectSamplerBuffer<double, double>.GetCurrentTrace()

        {

            return CompactTrace<double, double>.Empty;

        }



        IQualifiedDouble ISmuDirectSamplerBuffer<double, double>.QualifyVoltageAt(double time)

        {

            return NaN();

        }



        IQualifiedDouble ISmuDirectSamplerBuffer<double, double>.QualifyCurrentAt(double time)

        {

            return NaN();

        }



        /// <summary>
        /// Accepts any unit, null included, and keeps no reference to it.
        /// </summary>
        void ISmuDirectSampler.Assign(Smu unit) { } 



        /// <summary>
        /// Each call builds a new FullScaleQualifiedDouble around NaN, so no returned value is
        /// shared.
        /// </summary>
        private static IQualifiedDouble NaN()

        {

            return new FullScaleQualifiedDouble( double.NaN );

        }

    }



    /// <summary>
    /// A pulse output setting with no pulse. Its pulse base comes from NullSmuPulseBaseSetting, and
    /// Timing is SmuPulseTimingTraits.Null.
    /// </summary>
    public class NullSmuPulseOutputSetting : NullSmuPulseBaseSetting, ISmuPulseOutputSetting

    {

        public event EventHandler PulseSet

        {



            // Subscribing and unsubscribing keep nothing, so PulseSet never reaches a handler.
            add { }



            remove { }



        }



        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing

        {

            get { return SmuPulseTimingTraits.Null; }

        }

    }

    /// <summary>
    /// Pulse base placeholder: the base reads as NaN, settings are dropped and nothing is offered.
    /// </summary>
    public class NullSmuPulseBaseSetting : ISmuPulseBaseSetting
    {
        IQualifiedDouble ISmuPulseBaseSetting.PulseBase
        {
            get { return new FullScaleQualifiedDouble( double.NaN ); }

            set { }
        }

        IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases
        {
            // A new zero-length array on each read, not null.
            get { return new IQualifiedDouble[0]; }
        }
    }

    /// <summary>
    /// Placeholder for channels that share no pulse timing: there is nothing to conform.
    /// </summary>
    public class NullSmuPulseTimingConformity : ISmuPulseTimingConformable
    {
        public void ConformToConstraints()
        {
        }
    }

    /// <summary>
    /// The timing of a channel that does not pulse: no peak (double.MaxValue) and no minimum
    /// period, so it leaves every constraint of the pulse common setting at its neutral value.
    /// </summary>
    public class NullSmuPulseChannelTiming : ISmuPulseChannelTiming
    {
        public IQualifiedDouble PeakStart
        {
            get { return new FullScaleQualifiedDouble( double.MaxValue ); }
        }

        public IQualifiedDouble PeakEnd
        {
            get { return new FullScaleQualifiedDouble( double.MaxValue ); }
        }

        public IQualifiedDouble MinPeriod
        {
            get { return new FullScaleQualifiedDouble( 0.0 ); }
        }
    }

    /// <summary>
    /// Direct sampling of a staircase measurement, which has none: no delay, no duration, and every
    /// operation does nothing.
    /// </summary>
    public class NullSmuDirectSamplingCommonSetting : ISmuDirectSamplingCommonOperator
    {
        public IQualifiedDouble Delay
        {
            get { return new FullScaleQualifiedDouble( 0.0 ); }
        }

        public IQualifiedDouble Duration
        {
            get { return new FullScaleQualifiedDouble( 0.0 ); }
        }

        /// <summary>
        /// Every operator returns this, so a chained call sequence runs to its end with no effect.
        /// </summary>
        public ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger) { return this; }

        public ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration) { return this; }

        public ISmuDirectSamplingCommonOperator Suspend() { return this; }

        public ISmuDirectSamplingCommonOperator Resume() { return this; }

        public ISmuDirectSamplingCommonOperator Sync() { return this; }

        public ISmuDirectSamplingCommonOperator Index() { return this; }

        public ISmuDirectSamplingCommonOperator Unindex() { return this; }
    }

    /// <summary>
    /// Arithmetic placeholder: no operations, so no data names, columns or operators are added.
    /// </summary>
    public class NullArithmeticSetting : IArithmeticChannelSetting
    {
        public event EventHandler IdChanged
        {
            add { }

            remove { }
        }

        public int Count
        {
            get { return 0; }
        }

        public ArithmeticBinomialOperation this[int index]
        {
            // Count is 0, so any index is out of range and throws.
            get { throw new ArgumentOutOfRangeException( "index" ); }
        }

        public int CountEnabled()
        {
            return 0;
        }

        /// <summary>
        /// The caller's data name collection and generator list are left as they are.
        /// </summary>
        public void Collect(StringCollection data, List<NanDataGenerator> generators)
        {
        }

        /// <summary>
        /// No operands or operators are added to the caller's lists.
        /// </summary>
        public void Compose(IList<KeyValuePair<string, IArithmeticOperand>> operands, IList<IList<IArithmeticOperator>> operators)
        {
        }
    }
}
