/*
 * Wraps one SMU bias channel for the I-V tracer. It owns a bias setting and a pulse setting, which
 * are created together for the output mode and replaced together when the mode changes. Output
 * order, operating range, direct sampling, stillness and persisted reading and writing are handed
 * to the bias setting. While Nullified is set, Read, Write and CollectSetting do nothing. For data
 * collection, the bias setting picks the channel, decoders and generator for a requested datum,
 * and only the parts that come back non-empty are added to the caller's lists.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System;
    using System.Collections.Generic;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Library;
    using Agilent.B1500.Transport;
    using ServiceInterface = Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

    public class SmuIvBiasChannelSetting :
        SmuChannelSetting<ServiceInterface.ISmuBiasChannelSetting>,
        ServiceInterface.ISmuChannelSetting<ServiceInterface.ISmuBiasChannelSetting>,
        ServiceInterface.ISmuDataName
    {
        /// <summary>
        /// Holds either a SmuVStepBiasChannelSetting or a SmuIStepBiasChannelSetting, depending on
        /// the output mode; pulse is rebuilt whenever this is.
        /// </summary>
        private SmuBiasChannelSetting function;
        private SmuPulseChannelSetting pulse;

        /// <summary>
        /// Kept non-null by the constructor.
        /// </summary>
        private ISmuPulseTimingConformable pulseTiming;

        /// <summary>
        /// Defaults to a virtual SMU, voltage output and a null pulse-timing object.
        /// </summary>
        public SmuIvBiasChannelSetting(ISetupContext context)
            : this(context,
                   SmuDescriptor.CreateVirtual(),
                   ServiceInterface.SmuOutputMode.Voltage,
                   new NullSmuPulseTimingConformity())
        {
        }

        public SmuIvBiasChannelSetting(ISetupContext context,
                                       SmuDescriptor unit,
                                       ServiceInterface.SmuOutputMode mode,
                                       ISmuPulseTimingConformable pulseTiming)
            : base(context, unit, mode)
        {
            this.pulseTiming = pulseTiming ?? new NullSmuPulseTimingConformity();

            // The out parameters write straight into the function and pulse fields.
            CreateFor(mode, context, InstrumentalSetting.SecureSmu(context, unit), this.pulseTiming, out this.function, out this.pulse);
        }

        public ISmuPulseChannelTiming PulseTiming
        {
            get
            {
                // Returns a fresh null timing object on each call, regardless of the pulseTiming
                // field.
                return new NullSmuPulseChannelTiming();
            }
        }

        public bool OutputVoltageComparisonApplicable
        {
            get
            {
                // True when the bias setting's OutputVoltageComparison value is nonzero.
                return !(0 == this.function.OutputVoltageComparison.Value);
            }
        }

        public bool TestStillness()
        {
            return this.function.TestStillness();
        }

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.BiasChannelEntry> xfer)
        {
            if (this.Nullified)
            {
                return;
            }

            ISetReader io = null;

            // The sub-reader is looked up under the entry's ToString text, and the entry's
            // Constant is passed on with it.
            xfer.IO.Get(xfer.Entry.ToString(), ref io);

            this.function.Read(Xfer.Argue(io, xfer.Entry.Constant));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.BiasChannelEntry> xfer)
        {
            if (this.Nullified)
            {
                return;
            }

            ISetWriter io = null;

            // Same lookup as Read, for writing.
            xfer.IO.Get(xfer.Entry.ToString(), ref io);

            this.function.Write(Xfer.Argue(io, xfer.Entry.Constant));
        }

        protected override ISmuOperationRangePredicate OperationRange
        {
            get
            {
                return this.function;
            }
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            if (this.Nullified)
            {
                return;
            }

            // Only the bias setting's commands are collected here; pulse adds none.
            this.function.Collect(commands);
        }

        #region Implementation of the ISmuChannelSetting<ISmuBiasChannelSetting>
        protected override int PredicateOutputOrder()
        {
            return this.function.OutputOrder;
        }

        protected override ServiceInterface.ISmuBiasChannelSetting GetFunction()
        {
            return this.function;
        }

        protected override ServiceInterface.ISmuPulseChannelSetting GetPulse()
        {
            return this.pulse;
        }

        protected override ISmuDirectSamplingOperator GetDirectSampling()
        {
            return this.function;
        }
        #endregion

        /// <summary>
        /// Both settings are reassigned to the SMU secured for the new descriptor, so they stay on
        /// the same unit.
        /// </summary>
        protected override void ConformToUnit(SmuDescriptor unit)
        {
            Smu smu = InstrumentalSetting.SecureSmu(this.Context, unit);

            this.function.Assign(smu);
            this.pulse.Assign(smu);
        }

        protected override void ConformToOutputOrder(int value)
        {
            this.function.OutputOrder = value;
        }

        protected override ServiceInterface.SmuOutputFunction PredicateOutputFunction()
        {
            return ServiceInterface.SmuOutputFunction.Bias;
        }

        protected override void ConformToOutputMode(ServiceInterface.SmuOutputMode mode)
        {
            // A mode change replaces both settings.
            this.SwitchTo(mode);
        }

        protected override void CollectVI(DatumDescriptor vDatum,
                                          DatumDescriptor iDatum,
                                          List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries,
                                          List<ChannelDataGenerator> generators)
        {
            Channel channel = Channel.Null;
            ChannelDataDecoder[] dataDecoders = null;
            ChannelDataGenerator generator = null;

            // channel, dataDecoders and generator keep their defaults unless SelectVI assigns
            // them.
            this.function.SelectVI(vDatum, iDatum, out channel, out dataDecoders, out generator);

            // An empty or null decoder array adds no entry. For example, decoders with a null
            // generator add one decoder entry and no generator.
            if (dataDecoders != null && dataDecoders.Length > 0)
            {
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, dataDecoders));
            }

            if (generator != null)
            {
                generators.Add(generator);
            }
        }

        protected override void CollectV(DatumDescriptor vDatum,
                                         List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries,
                                         List<ChannelDataGenerator> generators)
        {
            Channel channel = Channel.Null;
            ChannelDataDecoder[] dataDecoders = null;
            ChannelDataGenerator generator = null;

            // Same pattern as CollectVI for a voltage datum alone.
            this.function.SelectV(vDatum, out channel, out dataDecoders, out generator);

            if (dataDecoders != null && dataDecoders.Length > 0)
            {
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, dataDecoders));
            }

            if (generator != null)
            {
                generators.Add(generator);
            }
        }

        protected override void CollectI(DatumDescriptor iDatum,
                                         List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries,
                                         List<ChannelDataGenerator> generators)
        {
            Channel channel = Channel.Null;
            ChannelDataDecoder[] dataDecoders = null;
            ChannelDataGenerator generator = null;

            // Same pattern for a current datum alone.
            this.function.SelectI(iDatum, out channel, out dataDecoders, out generator);

            if (dataDecoders != null && dataDecoders.Length > 0)
            {
                decoderEntries.Add(new KeyValuePair<Channel, ChannelDataDecoder[]>(channel, dataDecoders));
            }

            if (generator != null)
            {
                generators.Add(generator);
            }
        }

        private void SwitchTo(ServiceInterface.SmuOutputMode mode)
        {
            switch (mode)
            {
                case ServiceInterface.SmuOutputMode.Voltage:
                    this.SwitchToV();
                    return;
                case ServiceInterface.SmuOutputMode.Current:
                    this.SwitchToI();
                    return;
                default:
                    // Any mode other than voltage or current throws, naming the mode.
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        private void SwitchToV()
        {
            // The "as" cast passes the current setting only when it already forces voltage.
            // Otherwise it passes null and a default setting is built. Either way a new step
            // setting and a new pulse setting replace the old ones.
            CreateForVStep(this.Context, InstrumentalSetting.SecureSmu(this.Context, this.Unit), this.function as SmuVBiasChannelSetting, out this.function, out this.pulse);
        }

        private void SwitchToI()
        {
            // Current counterpart of SwitchToV: the existing setting is carried over only when it
            // is already a SmuIBiasChannelSetting.
            CreateForIStep(this.Context, InstrumentalSetting.SecureSmu(this.Context, this.Unit), this.function as SmuIBiasChannelSetting, out this.function, out this.pulse);
        }

        private static void CreateFor(ServiceInterface.SmuOutputMode mode,
                                      ISetupContext context,
                                      Smu smu,
                                      ISmuPulseTimingConformable pulseTiming,
                                      out SmuBiasChannelSetting function,
                                      out SmuPulseChannelSetting pulse)
        {
            switch (mode)
            {
                case ServiceInterface.SmuOutputMode.Voltage:
                    // A null previous setting makes the new one start from defaults.
                    CreateForVStep(context, smu, null, out function, out pulse);
                    return;
                case ServiceInterface.SmuOutputMode.Current:
                    CreateForIStep(context, smu, null, out function, out pulse);
                    return;
                default:
                    throw new NotSupportedException("SmuOutputMode: " + mode.ToString());
            }
        }

        private static void CreateForVStep(ISetupContext context,
                                           Smu smu,
                                           SmuVBiasChannelSetting vSetting,
                                           out SmuBiasChannelSetting function,
                                           out SmuPulseChannelSetting pulse)
        {
            // With no previous voltage setting, defaults come from context and smu; otherwise the
            // new setting is built from vSetting. The pulse setting is always new for the same
            // smu.
            function = (vSetting == null) ? new SmuVStepBiasChannelSetting(context, smu) : new SmuVStepBiasChannelSetting(vSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }

        private static void CreateForIStep(ISetupContext context,
                                           Smu smu,
                                           SmuIBiasChannelSetting iSetting,
                                           out SmuBiasChannelSetting function,
                                           out SmuPulseChannelSetting pulse)
        {
            // Same as CreateForVStep, building from iSetting when one is given.
            function = (iSetting == null) ? new SmuIStepBiasChannelSetting(context, smu) : new SmuIStepBiasChannelSetting(iSetting);
            pulse = new SmuPulseChannelSetting(context, smu);
        }
    }
}
