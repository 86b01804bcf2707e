using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// The direct sampling shared by the channels of a pulsed measurement. The window runs from the
    /// sampling origin to the sampling end of the pulse timing; the channels it drives are those
    /// the charged enumeration lists, and Sync hands them the window and the arming event count.
    /// </summary>
    public class SmuDirectSamplingCommonSetting : ISmuDirectSamplingCommonOperator
    {
        private readonly object sync;
        private readonly ISmuDirectSamplingTiming timing;
        private ISmuDirectSamplingTriggerOperator trigger;
        private SmuDirectSamplingEnumeration enumeration;

        public SmuDirectSamplingCommonSetting(ISetupContext context, ISmuDirectSamplingTiming timing)
        {
            this.sync = Typesafe.ThrowForNull(context);
            this.timing = Typesafe.ThrowForNull(timing);
            this.enumeration = () => new List<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>>();
        }

        /// <summary>
        /// The time from the start of a period at which sampling begins.
        /// </summary>
        public IQualifiedDouble Delay
        {
            get { return this.timing.SamplingOrigin; }
        }

        public IQualifiedDouble Duration
        {
            get { return new FullScaleQualifiedDouble(this.timing.SamplingEnd.Value - this.timing.SamplingOrigin.Value); }
        }

        public ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger)
        {
            lock (this.sync) { this.trigger = Typesafe.ThrowForNull(trigger); }
            return this;
        }

        public ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration)
        {
            lock (this.sync) { this.enumeration = Typesafe.ThrowForNull(enumeration); }
            return this;
        }

        public ISmuDirectSamplingCommonOperator Suspend()
        {
            foreach (var pair in this.Enumerate()) { pair.Value.Suspend(); }
            return this;
        }

        public ISmuDirectSamplingCommonOperator Resume()
        {
            foreach (var pair in this.Enumerate()) { pair.Value.Resume(); }
            return this;
        }

        /// <summary>
        /// Gives every driven sampler the common window and, once armed, the last arming event
        /// count of the sweep.
        /// </summary>
        public ISmuDirectSamplingCommonOperator Sync()
        {
            IQualifiedDouble delay = this.Delay, duration = this.Duration;
            foreach (var pair in this.Enumerate())
            {
                pair.Value.Setting.Delay = delay;
                pair.Value.Setting.Duration = duration;
                if (this.trigger != null) { pair.Value.Operation.ArmingEventCount = this.trigger.GetLastArmingEventCount(); }
            }
            return this;
        }

        /// <summary>
        /// Puts the samplers' time origin at the sampling origin, so sample times count from it.
        /// </summary>
        public ISmuDirectSamplingCommonOperator Index()
        {
            double origin = this.Delay.Value;
            foreach (var pair in this.Enumerate()) { pair.Value.Operation.TimeOrigin = origin; }
            return this;
        }

        public ISmuDirectSamplingCommonOperator Unindex()
        {
            foreach (var pair in this.Enumerate()) { pair.Value.Operation.TimeOrigin = 0.0; }
            return this;
        }

        private IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> Enumerate()
        {
            lock (this.sync) { return this.enumeration(); }
        }
    }
}
