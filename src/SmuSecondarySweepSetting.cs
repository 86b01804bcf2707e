/*
 * Defines a secondary sweep as one common setting (hold time, step count, step cursor) plus one
 * voltage-mode channel that steps through that common setting. The channel also receives the pulse
 * timing. Step queries fall back to a single step at index 0 when the channel is null. Stepping
 * also updates the measurement hold time: at step 0 it uses the larger of the sweep's and the
 * secondary's hold times, and on other steps the sweep's. Reading, writing and collecting handle
 * the common part before the channel.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuSecondarySweepSetting : InstrumentalSetting, ISmuSecondarySweepSetting
                                          , IRangePredicate<Sample<string, string>, double, double>
                                          , IStepSetting
    {
        private SmuSecondarySweepCommonSetting common;
        private SmuIvSecondarySweepChannelSetting channel;
        private ISweepTiming sweeping;
        private ISmuMeasurementTiming measuring;

        /// <summary>
        /// Without an explicit unit, the sweep is built on a virtual SMU descriptor.
        /// </summary>
        public SmuSecondarySweepSetting(ISetupContext context, ISmuPulseTimingConformable pulseTiming, ISweepTiming sweepTiming, ISmuMeasurementTiming measurementTiming)
            : this(context, pulseTiming, sweepTiming, measurementTiming, SmuDescriptor.CreateVirtual())
        {}

        public SmuSecondarySweepSetting(ISetupContext context, ISmuPulseTimingConformable pulseTiming, ISweepTiming sweepTiming, ISmuMeasurementTiming measurementTiming, SmuDescriptor unit)
            : base(context)
        {
            this.common = new SmuSecondarySweepCommonSetting(context);
            // The channel starts in voltage output mode and uses this instance's common setting
            // for its stepping.
            this.channel = new SmuIvSecondarySweepChannelSetting(context, unit.ThrowForNull(), SmuOutputMode.Voltage, this.common, pulseTiming);
            this.sweeping = sweepTiming.ThrowForNull();
            this.measuring = measurementTiming.ThrowForNull();
        }

        ISmuSecondarySweepCommonSetting ISmuSecondarySweepSetting.Common
        {
            get { lock (this.sync) return this.common; }
        }

        public SmuSecondarySweepCommonSetting Common
        {
            get { return this.common; }
        }

        ISmuChannelSetting<ISmuSecondarySweepChannelSetting> ISmuSecondarySweepSetting.Channel
        {
            get { lock (this.sync) return this.channel; }
        }

        public SmuIvSecondarySweepChannelSetting Channel
        {
            get { return this.channel; }
        }

        public int StepCount
        {
            // A null channel means no secondary sweep, so the count reads as 1 whatever the common
            // setting holds.
            get { return this.channel.IsNull == false ? this.common.StepCount : 1; }
        }

        public int StepIndex
        {
            get { return this.channel.IsNull == false ? this.common.StepIndex : 0; }
        }

        public int StepCounter
        {
            get { return this.channel.IsNull == false ? this.common.StepCounter : 0; }
        }

        public ISmuPulseChannelTiming PulseChannelTiming
        {
            get { return this.channel.PulseTiming; }
        }

        public int StepNext()
        {
            // With a null channel, the common cursor is not advanced and the step always reads as
            // 0.
            int step = this.channel.IsNull == false ? this.common.StepNext() : 0;
            // Sweep hold 0.1 and secondary hold 0.5 give a hold of 0.5 at step 0 and 0.1 at steps
            // 1 and later. When the two are equal, the secondary's object is used.
            this.measuring.HoldTime = step == 0
                                    ? this.channel.IsNull == true || this.sweeping.HoldTime.Value > this.common.HoldTime.Value
                                      ? this.sweeping.HoldTime
                                      : this.common.HoldTime
                                    : this.sweeping.HoldTime;
            return step;
        }

        public int ResetStep()
        {
            // The hold-time choice for step 0 is applied here as well.
            this.measuring.HoldTime = this.channel.IsNull == true || this.sweeping.HoldTime.Value > this.common.HoldTime.Value
                                    ? this.sweeping.HoldTime
                                    : this.common.HoldTime;
            // Unlike StepNext, the common cursor is reset even when the channel is null.
            return this.common.ResetStep();
        }

        public void ResetStepCounter()
        {
            this.common.ResetStepCounter();
        }

        public bool Predicate(Sample<string, string> data, ref Range<double, double> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            return this.channel.Predicate(data, ref range, ref unit);
        }

        public void Confine()
        {
            this.channel.Confine();
        }

        public bool TestStillness()
        {
            // Both parts must be unchanged since their last collect.
            return this.common.TestStillness() && this.channel.TestStillness();
        }

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.SecondarySweepEntry> xfer)
        {
            ISetReader set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);

            // The common part is read before the channel.
            this.common.Read(set.Argue<ISetReader, IvTracerSettingXferEntry.SecondarySweepCommonEntry>(xfer.Entry.Common));
            this.channel.Read(set.Argue<ISetReader, IvTracerSettingXferEntry.SecondarySweepChannelEntry>(xfer.Entry.Channel));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.SecondarySweepEntry> xfer)
        {
            ISetWriter set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);

            this.common.Write(set.Argue<ISetWriter, IvTracerSettingXferEntry.SecondarySweepCommonEntry>(xfer.Entry.Common));
            this.channel.Write(set.Argue<ISetWriter, IvTracerSettingXferEntry.SecondarySweepChannelEntry>(xfer.Entry.Channel));
        }

        protected override void ApplySetting()
        {
            // The channel is confined after the base settings are applied.
            base.ApplySetting();
            this.channel.Confine();
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // Collecting the common part first records its issued step count before the channel
            // adds its commands.
            this.common.Collect(commands);
            this.channel.Collect(commands);
        }
    }
}
