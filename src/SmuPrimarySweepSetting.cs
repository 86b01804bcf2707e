/*
 * Combines the sweep timing of a primary SMU sweep with its channel setting and presents them as a
 * single sweep setting. It holds two common settings, staircase and pulse, and points `common` at
 * one of them. Setting `Pulsed` swaps between them, carries the sweep mode across and replaces the
 * spot setting to match. When the channel is null, the sweep queries, hold time, stillness test
 * and command collection use the spot setting (or, for hold time, a fixed default) in place of
 * common and channel. The object passes itself to both common settings and to the channel, and it
 * implements the predicate and surrogate interfaces they can call back through.
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuPrimarySweepSetting : InstrumentalSetting, ISmuPrimarySweepSetting, IRangePredicate<Sample<string, string>, double, double>, ISmuSweepPredicate, ISmuSweepModeSurrogate, ISweepSetting, ISweepTiming
    {
        private SmuPrimaryStaircaseSweepCommonSetting staircase;
        private SmuPrimaryPulseSweepCommonSetting pulse;
        /// <summary>
        /// Always refers to either the staircase or the pulse instance, never to a separate object,
        /// so `Pulsed` can find the mode by comparing references.
        /// </summary>
        private SmuPrimarySweepCommonSetting common;
        /// <summary>
        /// Replaced by a new object each time `Pulsed` is set; consulted in place of common and
        /// channel whenever the channel is null.
        /// </summary>
        private SmuSpotCommonSetting spot;
        private SmuIvPrimarySweepChannelSetting channel;

        /// <summary>
        /// Builds the setting over a virtual SMU descriptor.
        /// </summary>
        public SmuPrimarySweepSetting(ISetupContext context, ISmuPulseTimingConformable pulseTiming)
            : this(context, pulseTiming, SmuDescriptor.CreateVirtual())
        {
        }

        public SmuPrimarySweepSetting(ISetupContext context, ISmuPulseTimingConformable pulseTiming, SmuDescriptor unit)
            : base(context)
        {
            staircase = new SmuPrimaryStaircaseSweepCommonSetting(context, this);
            pulse = new SmuPrimaryPulseSweepCommonSetting(context, this);
            // The staircase setting starts as the active common setting; Pulsed switches to the
            // pulse setting.
            common = staircase;
            spot = new SmuStaircaseSpotCommonSetting(context);
            channel = new SmuIvPrimarySweepChannelSetting(context, Typesafe.ThrowForNull(unit), SmuOutputMode.Voltage, this, pulseTiming);
        }

        /// <summary>
        /// The interface view reads `common` under the `sync` lock; the public `Common` property
        /// below reads it without taking the lock.
        /// </summary>
        ISmuPrimarySweepCommonSetting ISmuPrimarySweepSetting.Common { get { lock (sync) return common; } }

        public SmuPrimarySweepCommonSetting Common { get { return common; } }

        ISmuChannelSetting<ISmuPrimarySweepChannelSetting> ISmuPrimarySweepSetting.Channel { get { lock (sync) return channel; } }

        public SmuIvPrimarySweepChannelSetting Channel { get { return channel; } }

        public bool Pulsed
        {
            // True exactly when `common` is the pulse instance, by reference.
            get { return common == pulse; }
            set 
            {
                // The chosen setting, pulse or staircase, takes over the current sweep mode and
                // gets a spot setting of its kind.
                common = (value ? (SmuPrimarySweepCommonSetting)pulse : staircase).CopyModeFrom(common);
                // Assigning the current value again still copies the mode onto the same instance
                // and creates a fresh spot setting.
                spot = value ? new SmuPulseSpotCommonSetting(Context) : (SmuSpotCommonSetting)new SmuStaircaseSpotCommonSetting(Context);
            }
        }

        public ISmuPulseChannelTiming PulseChannelTiming { get { return channel.PulseTiming; } }

        public IQualifiedDouble HoldTime
        {
            get
            {
                // With no channel, the hold time is a fixed default rather than a value read from
                // the spot setting.
                return this.channel.IsNull ? CreateDefaultHoldTime() : this.Sweep.HoldTime;
            }
        }
        
        private ISweepSetting Sweep
        {
            // Chooses which setting answers all sweep queries: spot when the channel is null,
            // otherwise the active common setting.
            get { return this.channel.IsNull ? this.spot : this.common; }
        }
        private static IQualifiedDouble CreateDefaultHoldTime()
        {
            // Hold time of 0 qualified with a resolution of 0.01.
            return Qualify(0d, 0.01);
        }

        /// <summary>
        /// Each of these forwards to `Sweep`, so the answer follows the channel's null state at the
        /// moment of the call.
        /// </summary>
        public SweepMode Mode { get { return Sweep.Mode; } }
        public int StepCount { get { return Sweep.StepCount; } }
        public IIndexer Interlacing { get { return Sweep.Interlacing; } }
        public int InterlacedStepCount { get { return Sweep.InterlacedStepCount; } }
        public int TotalSampleCount { get { return Sweep.TotalSampleCount; } }
        public int SampleDivision { get { return Sweep.SampleDivision; } }
        public IIndexer Duplex { get { return Sweep.Duplex; } }
        public double Gain { get { return Sweep.Gain; } }

        public void ResetInterlacing()
        {
            // Unlike the queries above, this always goes to `common`, even when the channel is
            // null.
            this.common.ResetInterlacing();
        }

        ISweepSetting ISmuSweepPredicate.PredicateSweepSetting()
        {
            return Sweep;
        }

        void ISmuSweepModeSurrogate.ActForSweepModeChange()
        {
            // Called back when the sweep mode changes, so the channel can adapt its own values to
            // the new mode.
            this.channel.ConformToSweepMode();
        }

        public bool Predicate(Sample<string, string> data, ref Range<double, double> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            return this.channel.Predicate(data, ref range, ref unit);
        }

        public bool TestStillness()
        {
            // With a channel, both parts must be still; the channel is not tested when common
            // already reports a change.
            return this.channel.IsNull ? this.spot.TestStillness() : this.common.TestStillness() && this.channel.TestStillness();
        }

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PrimarySweepEntry> xfer)
        {
            var reader = default(ISetReader);
            // Opens a sub-reader named by the entry's string form; common is read before channel,
            // matching the order `Write` uses.
            xfer.IO.Get(xfer.Entry.ToString(), ref reader);
            this.common.Read(Xfer.Argue(reader, xfer.Entry.Common));
            this.channel.Read(Xfer.Argue(reader, xfer.Entry.Channel));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PrimarySweepEntry> xfer)
        {
            var writer = default(ISetWriter);
            // Mirrors `Read`: the same sub-entry name, with common written before channel.
            xfer.IO.Get(xfer.Entry.ToString(), ref writer);
            this.common.Write(Xfer.Argue(writer, xfer.Entry.Common));
            this.channel.Write(Xfer.Argue(writer, xfer.Entry.Channel));
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // With no channel, only spot commands are collected; otherwise common commands come
            // before channel commands.
            if (channel.IsNull)
            {
                spot.Collect(commands);
                return;
            }
            common.Collect(commands);
            channel.Collect(commands);
        }
    }
}
