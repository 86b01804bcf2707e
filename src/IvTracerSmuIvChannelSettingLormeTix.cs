/*
 * Two SMU channel settings for an IV tracer test, one for the primary sweep and one for the
 * secondary sweep. Each holds a staircase sweep object in `function` and a pulse setting in
 * `pulse`, built for voltage or current output mode. The base-class hooks (command collection,
 * output order, operation range, data selection) and the settings reads and writes are all
 * forwarded to `function`. A change of output mode rebuilds both held objects through the same
 * static create helpers the constructor uses. A change of unit reassigns the resolved SMU to both.
 * A nullified channel skips reading, writing, confining and command collection, and reports itself
 * as still.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Primary-sweep channel. `function` and `pulse` are only ever replaced together, through the
    /// out parameters of the create helpers, so they always refer to the same SMU at the time of
    /// creation.
    /// </summary>
    public class SmuIvPrimarySweepChannelSetting : SmuChannelSetting<ISmuPrimarySweepChannelSetting>
    {
        /// <summary>
        /// Serves as sweep setting, operation range and direct-sampling operator at once. Because
        /// it is replaced on every mode switch, callers must read it through the getters rather
        /// than cache it.
        /// </summary>
        private SmuPrimarySweepChannelSetting function;
        private SmuPulseChannelSetting pulse;
        /// <summary>
        /// Kept after construction because every later mode switch passes it to the new staircase
        /// setting.
        /// </summary>
        private ISmuSweepPredicate stepping;
        /// <summary>
        /// Never null after construction: a null argument is replaced by a
        /// NullSmuPulseTimingConformity.
        /// </summary>
        private ISmuPulseTimingConformable pulseTiming;

        /// <summary>
        /// Starts on a virtual SMU descriptor in voltage mode.
        /// </summary>
        public SmuIvPrimarySweepChannelSetting(ISetupContext context, ISmuSweepPredicate stepping, ISmuPulseTimingConformable pulseTiming) :
            this(context, SmuDescriptor.CreateVirtual(), SmuOutputMode.V, stepping, pulseTiming)
        { }

        public SmuIvPrimarySweepChannelSetting(ISetupContext context, SmuDescriptor unit, SmuOutputMode mode, ISmuSweepPredicate stepping, ISmuPulseTimingConformable pulseTiming)
            : base(context, unit, mode)
        {
            this.stepping = Typesafe.ThrowForNull(stepping);
            this.pulseTiming = pulseTiming == null ? new NullSmuPulseTimingConformity() : pulseTiming;

            CreateFor(mode, context, InstrumentalSetting.SecureSmu(context, unit), this.stepping, this.pulseTiming, out function, out pulse);
        }

        /// <summary>
        /// Returns a new NullSmuPulseChannelTiming on every read.
        /// </summary>
        public ISmuPulseChannelTiming PulseTiming
        {
            get { return new NullSmuPulseChannelTiming(); }
        }

        public bool OutputVoltageComparisonApplicable
        {
            // Any nonzero comparison value counts, negative ones included. Exactly 0 means not
            // applicable.
            get { return function.OutputVoltageComparison.Value != 0d; }
        }

        public void ConformToSweepMode()
        {
            function.ConformToSweepMode();
        }

        public bool TestStillness()
        {
            // A nullified channel has no output of its own, so it is reported as still without
            // asking `function`.
            if (Nullified) return true;

            return function.TestStillness();
        }

        /// <summary>
        /// The entry's string form names the section fetched from `xfer.IO`. The entry's Sweep part
        /// then tells `function` where to read inside it.
        /// </summary>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PrimarySweepChannelEntry> xfer)
        {
            if (Nullified) return;

            ISetReader reader = null;
            // `reader` starts as null and is passed by ref so that Get can fill it.
            xfer.IO.Get(xfer.Entry.ToString(), ref reader);

            function.Read(Xfer.Argue(reader, xfer.Entry.Sweep));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PrimarySweepChannelEntry> xfer)
        {
            if (Nullified) return;

            // Mirrors Read: the same entry string selects the section, so a setting written here
            // is found again by Read.
            ISetWriter writer = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref writer);

            function.Write(Xfer.Argue(writer, xfer.Entry.Sweep));
        }

        #region SmuChannelSetting

        protected override ISmuOperationRangePredicate OperationRange
        {
            get { return function; }
        }

        protected override void CollectSetting(System.Collections.Generic.List<ICommandCache> commands)
        {
            // A nullified channel adds no commands to the list.
            if (Nullified) return;

            function.Collect(commands);
        }

        /// <summary>
        /// The order is stored on `function`. Because of that, a rebuilt `function` carries its own
        /// OutputOrder, not this object's.
        /// </summary>
        protected override int PredicateOutputOrder()
        {
            return function.OutputOrder;
        }

        protected override SmuOutputFunction PredicateOutputFunction()
        {
            return SmuOutputFunction.PrimarySweep;
        }

        protected override ISmuPrimarySweepChannelSetting GetFunction()
        {
            return function;
        }

        protected override ISmuPulseChannelSetting GetPulse()
        {
            return pulse;
        }

        protected override ISmuDirectSamplingOperator GetDirectSampling()
        {
            return function;
        }

        /// <summary>
        /// Both held objects get the same SMU, resolved once through SecureSmu. Unlike the
        /// secondary channel, `pulse` adjustment is not suspended around `function.Assign`.
        /// </summary>
        protected override void ConformToUnit(SmuDescriptor unit)
        {
            var smu = InstrumentalSetting.SecureSmu(Context, unit);
            function.Assign(smu);
            pulse.Assign(smu);
        }

        protected override void ConformToOutputOrder(int value)
        {
            function.OutputOrder = value;
        }

        /// <summary>
        /// SwitchTo replaces `function` first. ConformToSweepMode then runs on the new object, not
        /// on the one it replaced.
        /// </summary>
        protected override void ConformToOutputMode(SmuOutputMode mode)
        {
            SwitchTo(mode);
            function.ConformToSweepMode();
        }

        /// <summary>
        /// A decoder entry is added only when `function` returns a non-empty decoder array. A
        /// generator is added only when non-null. One call may therefore add nothing, one item, or
        /// one of each.
        /// </summary>
        protected override void CollectVI(DatumDescriptor vDatum, DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectVI(vDatum, iDatum, out channel, out decoders, out generator);
            // An empty array is treated like null, so no channel is registered without decoders.
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel,ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        /// <summary>
        /// Same collection rule as CollectVI, for the voltage datum alone.
        /// </summary>
        protected override void CollectV(DatumDescriptor vDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectV(vDatum, out channel, out decoders, out generator);
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        /// <summary>
        /// Same collection rule as CollectVI, for the current datum alone.
        /// </summary>
        protected override void CollectI(DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectI(iDatum, out channel, out decoders, out generator);
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        #endregion

        #region Inner connections

        private void SwitchTo(SmuOutputMode mode)
        {
            switch (mode)
            {
                case SmuOutputMode.V:
                    SwitchToV();
                    return;
                case SmuOutputMode.I:
                    SwitchToI();
                    return;
                default:
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        private void SwitchToV()
        {
            // The `as` cast yields null when the current `function` is not a voltage sweep
            // setting, for example right after current mode. In that case a fresh V staircase is
            // made from context, SMU and `stepping`. Otherwise the new V staircase is constructed
            // from the existing one. `pulse` is always replaced with a new setting.
            CreateForVStaircase(Context, InstrumentalSetting.SecureSmu(Context, Unit), stepping, function as SmuPrimaryVSweepChannelSetting, out function, out pulse);
        }

        private void SwitchToI()
        {
            // Same as SwitchToV for current mode: the existing setting is passed on only when it
            // is already a current sweep setting.
            CreateForIStaircase(Context, InstrumentalSetting.SecureSmu(Context, Unit), stepping, function as SmuPrimaryISweepChannelSetting, out function, out pulse);
        }

        /// <summary>
        /// Passes null as the existing setting, so construction always starts from a fresh
        /// staircase for the given mode.
        /// </summary>
        private static void CreateFor(SmuOutputMode mode, ISetupContext context, Smu smu, ISmuSweepPredicate stepping, ISmuPulseTimingConformable pulseTiming, out SmuPrimarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            switch (mode)
            {
                case SmuOutputMode.V:
                    CreateForVStaircase(context, smu, stepping, null, out function, out pulse);
                    return;
                case SmuOutputMode.I:
                    CreateForIStaircase(context, smu, stepping, null, out function, out pulse);
                    return;
                default:
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        /// <summary>
        /// Chooses between the two staircase constructors by whether `vSetting` is null. The pulse
        /// setting is created for the same `smu` in both cases.
        /// </summary>
        private static void CreateForVStaircase(ISetupContext context, Smu smu, ISmuSweepPredicate stepping, SmuPrimaryVSweepChannelSetting vSetting, out SmuPrimarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            function = vSetting == null ? new SmuPrimaryVStaircaseSweepChannelSetting(context, smu, stepping) : new SmuPrimaryVStaircaseSweepChannelSetting(vSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }

        /// <summary>
        /// Current-mode counterpart of CreateForVStaircase, with the same null test on `iSetting`.
        /// </summary>
        private static void CreateForIStaircase(ISetupContext context, Smu smu, ISmuSweepPredicate stepping, SmuPrimaryISweepChannelSetting iSetting, out SmuPrimarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            function = iSetting == null ? new SmuPrimaryIStaircaseSweepChannelSetting(context, smu, stepping) : new SmuPrimaryIStaircaseSweepChannelSetting(iSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }

        #endregion
    }

    /// <summary>
    /// Secondary-sweep channel. It has the same structure as the primary one, with three
    /// differences: `stepping` is an IStepSetting, a Confine step is added, and pulse adjustment is
    /// suspended while the unit changes.
    /// </summary>
    public class SmuIvSecondarySweepChannelSetting : SmuChannelSetting<ISmuSecondarySweepChannelSetting>, IRangePredicate<Sample<string, string>, double, double>
    {
        private SmuSecondarySweepChannelSetting function;
        private SmuPulseChannelSetting pulse;
        /// <summary>
        /// Passed to every secondary staircase setting built on construction or on a mode switch.
        /// </summary>
        private IStepSetting stepping;
        private ISmuPulseTimingConformable pulseTiming;

        /// <summary>
        /// Starts on a virtual SMU descriptor in voltage mode, like the primary channel.
        /// </summary>
        public SmuIvSecondarySweepChannelSetting(ISetupContext context, IStepSetting stepping, ISmuPulseTimingConformable pulseTiming) :
            this(context, SmuDescriptor.CreateVirtual(), SmuOutputMode.V, stepping, pulseTiming)
        { }

        public SmuIvSecondarySweepChannelSetting(ISetupContext context, SmuDescriptor unit, SmuOutputMode mode, IStepSetting stepping, ISmuPulseTimingConformable pulseTiming)
            : base(context, unit, mode)
        {
            this.stepping = Typesafe.ThrowForNull(stepping);
            this.pulseTiming = pulseTiming == null ? new NullSmuPulseTimingConformity() : pulseTiming;

            CreateFor(mode, context, InstrumentalSetting.SecureSmu(context, unit), this.stepping, this.pulseTiming, out function, out pulse);
        }

        public ISmuPulseChannelTiming PulseTiming
        {
            get { return new NullSmuPulseChannelTiming(); }
        }

        public bool OutputVoltageComparisonApplicable
        {
            // True when the voltage comparison value is nonzero, or when `function` reports power
            // comparison as applicable. Either condition alone is enough.
            get { return function.OutputVoltageComparison.Value != 0d || function.OutputPowerComparisonApplicable; }
        }

        /// <summary>
        /// Forwarded to `function`. A nullified channel skips it.
        /// </summary>
        public void Confine()
        {
            if (Nullified) return;

            function.Confine();
        }

        public bool TestStillness()
        {
            if (Nullified) return true;

            return function.TestStillness();
        }

        /// <summary>
        /// Reads the section named by the entry's string form, as in the primary channel.
        /// </summary>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.SecondarySweepChannelEntry> xfer)
        {
            if (Nullified) return;

            ISetReader reader = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref reader);

            function.Read(Xfer.Argue(reader, xfer.Entry.Sweep));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.SecondarySweepChannelEntry> xfer)
        {
            if (Nullified) return;

            ISetWriter writer = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref writer);

            function.Write(Xfer.Argue(writer, xfer.Entry.Sweep));
        }

        #region SmuChannelSetting

        protected override ISmuOperationRangePredicate OperationRange
        {
            get { return function; }
        }

        protected override void CollectSetting(System.Collections.Generic.List<ICommandCache> commands)
        {
            if (Nullified) return;

            function.Collect(commands);
        }

        protected override int PredicateOutputOrder()
        {
            return function.OutputOrder;
        }

        protected override SmuOutputFunction PredicateOutputFunction()
        {
            return SmuOutputFunction.SecondarySweep;
        }

        protected override ISmuSecondarySweepChannelSetting GetFunction()
        {
            return function;
        }

        protected override ISmuPulseChannelSetting GetPulse()
        {
            return pulse;
        }

        protected override ISmuDirectSamplingOperator GetDirectSampling()
        {
            return function;
        }

        /// <summary>
        /// `pulse` adjustment is suspended while `function` takes the new SMU. The finally block
        /// resumes it even if Assign throws. Only after that does `pulse` get the SMU, so its own
        /// assignment runs with adjustment active.
        /// </summary>
        protected override void ConformToUnit(SmuDescriptor unit)
        {
            var smu = InstrumentalSetting.SecureSmu(Context, unit);
            pulse.SuspendAdjustment();
            try { function.Assign(smu); }
            finally { pulse.ResumeAdjustment(); }

            pulse.Assign(smu);
        }

        protected override void ConformToOutputOrder(int value)
        {
            function.OutputOrder = value;
        }

        /// <summary>
        /// Only rebuilds the held objects. Unlike the primary channel, no ConformToSweepMode call
        /// follows.
        /// </summary>
        protected override void ConformToOutputMode(SmuOutputMode mode)
        {
            SwitchTo(mode);
        }

        /// <summary>
        /// A decoder entry is added only for a non-empty array and a generator only when non-null,
        /// as in the primary channel.
        /// </summary>
        protected override void CollectVI(DatumDescriptor vDatum, DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectVI(vDatum, iDatum, out channel, out decoders, out generator);
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        protected override void CollectV(DatumDescriptor vDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectV(vDatum, out channel, out decoders, out generator);
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        protected override void CollectI(DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            var channel = Channel.Null;
            ChannelDataDecoder[] decoders = null;
            ChannelDataGenerator generator = null;

            function.SelectI(iDatum, out channel, out decoders, out generator);
            if (decoders != null && decoders.Length > 0)
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, decoders));
            if (generator != null)
                generators.Add(generator);
        }

        #endregion
        #region Inner connections

        private void SwitchTo(SmuOutputMode mode)
        {
            switch (mode)
            {
                case SmuOutputMode.V:
                    SwitchToV();
                    return;
                case SmuOutputMode.I:
                    SwitchToI();
                    return;
                default:
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        private void SwitchToV()
        {
            // The new V staircase is built from the current `function` only when the cast
            // succeeds. Otherwise it is built fresh from `stepping`. `pulse` is always recreated.
            CreateForVStaircase(Context, InstrumentalSetting.SecureSmu(Context, Unit), stepping, function as SmuSecondaryVSweepChannelSetting, out function, out pulse);
        }

        private void SwitchToI()
        {
            // Current-mode counterpart of SwitchToV: the cast decides between constructing from
            // the existing setting and starting fresh.
            CreateForIStaircase(Context, InstrumentalSetting.SecureSmu(Context, Unit), stepping, function as SmuSecondaryISweepChannelSetting, out function, out pulse);
        }

        /// <summary>
        /// Always passes null as the existing setting, so the constructor gets a fresh staircase
        /// for the chosen mode.
        /// </summary>
        private static void CreateFor(SmuOutputMode mode, ISetupContext context, Smu smu, IStepSetting stepping, ISmuPulseTimingConformable pulseTiming, out SmuSecondarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            switch (mode)
            {
                case SmuOutputMode.V:
                    CreateForVStaircase(context, smu, stepping, null, out function, out pulse);
                    return;
                case SmuOutputMode.I:
                    CreateForIStaircase(context, smu, stepping, null, out function, out pulse);
                    return;
                default:
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        /// <summary>
        /// Chooses the constructor by whether `vSetting` is null and pairs the result with a new
        /// pulse setting on the same `smu`.
        /// </summary>
        private static void CreateForVStaircase(ISetupContext context, Smu smu, IStepSetting stepping, SmuSecondaryVSweepChannelSetting vSetting, out SmuSecondarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            function = vSetting == null ? new SmuSecondaryVStaircaseSweepChannelSetting(context, smu, stepping) : new SmuSecondaryVStaircaseSweepChannelSetting(vSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }

        /// <summary>
        /// Current-mode counterpart of CreateForVStaircase, with the same null test on `iSetting`.
        /// </summary>
        private static void CreateForIStaircase(ISetupContext context, Smu smu, IStepSetting stepping, SmuSecondaryISweepChannelSetting iSetting, out SmuSecondarySweepChannelSetting function, out SmuPulseChannelSetting pulse)
        {
            function = iSetting == null ? new SmuSecondaryIStaircaseSweepChannelSetting(context, smu, stepping) : new SmuSecondaryIStaircaseSweepChannelSetting(iSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }

        #endregion
    }
}
