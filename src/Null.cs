using System;
using System.Collections.Generic;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.Transport;

    /// <summary>
    /// Placeholder whose reactions to channel assignment changes all do nothing, for use where no
    /// surrogate is needed.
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
        /// Always reports not aligned, and Align does nothing, so callers never see this surrogate
        /// as aligned.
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
        /// Adds no commands to the list and reports zero collected.
        /// </summary>
        int IInstrumentalSetting.Collect(List<ICommandCache> commands)

        {

            return 0;

        }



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



        void ISmuDirectSampler.Assign(Smu unit) { } 



        private static IQualifiedDouble NaN()

        {

            // Every unused reading is a NaN wrapped as a full-scale qualified value, not null, so
            // consumers can still query its qualification.
            return new FullScaleQualifiedDouble( double.NaN );

        }

    }



    /// <summary>
    /// Pulse setting placeholder: subscriptions to PulseSet are dropped, so handlers are never
    /// raised, and timing is the Null traits value.
    /// </summary>
    public class NullSmuPulseOutputSetting : NullSmuPulseBaseSetting, ISmuPulseOutputSetting

    {

        public event EventHandler PulseSet

        {



            add { }



            remove { }



        }



        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing

        {

            get { return SmuPulseTimingTraits.Null; }

        }

    }
}
