/*
 * Abstract base for an SMU channel that holds a constant bias. Subclasses store the source,
 * compliance, ranges and output order, and this class wraps that storage in locked interface
 * properties, builds the channel's instrument commands and moves the setting to and from a stored
 * set. CollectSetting emits the ssr (when present), fl, cmm, aad, ri and rv commands and then the
 * direct sampler's commands, fixing the measurement ranges just before ri and rv are added.
 * SelectVI, SelectV and SelectI choose what the channel measures by switching the cmm mode and
 * returning matching decoders. A polarity filter clips sources written through the interface, and
 * the current source is clipped again whenever the limitation changes.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.Extension;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Explicit interface members lock on sync and reject null with ThrowForNull. The public
    /// Source, Compliance, OutputVoltageComparison and OutputOrder properties neither lock nor pass
    /// values through the polarity filter, so callers that need either must go through the
    /// interface.
    /// </summary>
    public abstract class SmuBiasChannelSetting : ChannelSetting<Smu>, ISmuBiasChannelSetting, 
        ISmuOperationRangePredicate,  IOutputOrderPredicate, ISmuDirectSamplingOperator, ISmuDirectSampling, IPolarityFilter
    {
        /// <summary>
        /// Null when the unit is an AsHrSmu, so every use must check for null first, as
        /// CollectSetting does.
        /// </summary>
        private Command<Ssr> ssr;
        private Command<Fl> fl;
        private Command<Cmm> cmm;
        private Command<Aad> aad;
        protected Command<Ri> ri;
        protected Command<Rv> rv;
        /// <summary>
        /// The value is the switch wrapping the sampler that the factory created for this context
        /// and unit. Sampling state, suspend and resume, and the sampler's own commands all go
        /// through it.
        /// </summary>
        private KeyValuePair<ISmuDirectSamplerFactory, SmuDirectSamplingSwitch> sampling;
        /// <summary>
        /// Holds the LimitationByPolarity value that the interface Source setter, the Sources list
        /// and SetLimitationByPolarity use to clip source values.
        /// </summary>
        private PolarityFilter polarityFilter;

        #region Operation range predicates
        /// <summary> 
        /// Detects settings of bias electric power ranging extracting interdepend relation 
        /// of operation range on voltage smu. Change argument according to the detection. 
        /// </summary>
        /// <param name="minimum">The lower limit of operation range.</param>
        /// <param name="maximum">The upper limit of operation range.</param>
        public abstract void PredicateVRange(ref double minimum, ref double maximum);

        /// <summary> 
        /// Detects settings of bias electric power ranging extracting interdepend relation 
        /// of operation range on current smu. Change argument according to the detection. 
        /// </summary>
        /// <param name="minimum">The lower limit of operation range.</param>
        /// <param name="maximum">The upper limit of operation range.</param>
        public abstract void PredicateIRange(ref double minimum, ref double maximum);
        #endregion


        /// <summary>
        /// TestStillness returns whatever the subclass reports here.
        /// </summary>
        protected abstract bool TestSettingStillness();

        /// <summary>
        /// Read by OutputOrder and by Adopt, which copies it between settings.
        /// </summary>
        protected abstract int GetOutputOrder();

        protected abstract void SetOutputOrder(int value);

        protected abstract IDescriptor GetSourceRange();

        protected abstract void SetSourceRange(IDescriptor value);

        protected abstract IDescriptorSet GetSourceRanges();

        protected abstract IQualifiedDouble GetSource();

        protected abstract void SetSource(IQualifiedDouble value);

        /// <summary>
        /// Interface callers receive this array only after it has passed through the polarity
        /// filter.
        /// </summary>
        protected abstract IQualifiedDouble[] GetSources();

        protected abstract IDescriptor GetComplianceRange();

        protected abstract void SetComplianceRange(IDescriptor value);

        protected abstract IDescriptorSet GetComplianceRanges();

        protected abstract IQualifiedDouble GetCompliance();

        protected abstract void SetCompliance(IQualifiedDouble value);

        protected abstract IQualifiedDouble[] GetCompliances();

        protected abstract ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum);

        /// <summary>
        /// SelectVI uses this overload, so the subclass supplies both the decoders and the source
        /// data generator.
        /// </summary>
        protected abstract ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source);


        /// <summary>
        /// samplerFactory must not be null: ThrowForNull throws before any sampler is created. The
        /// sampler is built from the context and the unit the base constructor received.
        /// </summary>
        protected SmuBiasChannelSetting(ISetupContext context, Smu smu, ISmuDirectSamplerFactory samplerFactory)
            : base(context, smu)
        {
            // These commands start out aimed at the constructor's unit, with no ssr for an AsHrSmu
            // unit; ConformToUnit rebuilds or retargets them when the unit changes.
            ssr = smu is AsHrSmu ? null : new Command<Ssr>(new Ssr(smu.Channel, Switch.Off));
            // Switch.Off applied to this channel alone; ConformToUnit rebuilds this command
            // because its channel is passed in at construction.
            fl = new Command<Fl>(new Fl(Switch.Off, new[] { smu.Channel }));
            cmm = new Command<Cmm>();
            cmm.Buffer.Channel = smu.Channel;
            // Force is the default measurement mode; SelectV and SelectI switch it, and SelectVI
            // and ConformToUnit restore it.
            cmm.Buffer.Mode = Cmm.Modes.Force;
            aad = new Command<Aad>();
            aad.Buffer.Channel = smu.Channel;
            // CreateImDataDecoder reads this ADC type to choose between the context's high-speed
            // and high-resolution ADC settings.
            aad.Buffer.AdcType = AdcType.HsAdc;
            // ri and rv keep auto ranging only until SetIVRange runs in CollectSetting and
            // replaces it with fixed ranges.
            ri = new Command<Ri>();
            ri.Buffer.Channel = smu.Channel;
            ri.Buffer.Ranging = SmuImRanging.ImAuto;
            rv = new Command<Rv>();
            rv.Buffer.Channel = smu.Channel;
            rv.Buffer.Ranging = SmuVmRanging.VmAuto;
            sampling = new KeyValuePair<ISmuDirectSamplerFactory, SmuDirectSamplingSwitch>(samplerFactory, new SmuDirectSamplingSwitch(
                samplerFactory.ThrowForNull().Create(context, unit)));
            polarityFilter = new PolarityFilter();
        }


        protected SmuBiasChannelSetting(SmuBiasChannelSetting x)
            : base(x)
        {
            // ssr may be null for AsHrSmu units, so it is cloned only when present. The sampling
            // pair is assigned by reference, so the copy shares it with the original; the copy
            // gets its own polarity filter with the same limitation.
            ssr = x.ssr == null ? null : x.ssr.Clone();
            fl = x.fl.Clone();
            cmm = x.cmm.Clone();
            aad = x.aad.Clone();
            ri = x.ri.Clone();
            rv = x.rv.Clone();
            sampling = x.sampling;
            polarityFilter = new PolarityFilter { LimitationByPolarity = x.polarityFilter.LimitationByPolarity };
        }


        /// <summary>
        /// Getter and setter both run under sync, so a read never sees a range that is halfway
        /// through a change by another thread.
        /// </summary>
        IDescriptor ISmuBiasChannelSetting.SourceRange
        {
            get
            {
                lock (sync)
                {
                    return GetSourceRange();
                }
            }
            set
            {
                lock (sync)
                {
                    SetSourceRange(value.ThrowForNull());
                }
            }
        }

        IDescriptorSet ISmuBiasChannelSetting.SourceRanges
        {
            get
            {
                lock (sync)
                {
                    return GetSourceRanges();
                }
            }
        }

        IQualifiedDouble ISmuBiasChannelSetting.Source
        {
            get
            {
                lock (sync)
                {
                    return GetSource();
                }
            }
            set
            {
                lock (sync)
                {
                    // The value is clipped by the polarity filter before it is stored, so a source
                    // written here always respects the current LimitationByPolarity.
                    SetSource(polarityFilter.Clip(value.ThrowForNull()));
                }
            }
        }

        /// <summary>
        /// Stores the value without locking and without polarity clipping, unlike the interface
        /// Source setter.
        /// </summary>
        public IQualifiedDouble Source
        {
            get { return GetSource(); }
            set { SetSource(value.ThrowForNull()); }
        }

        IQualifiedDouble[] ISmuBiasChannelSetting.Sources
        {
            get
            {
                lock (sync)
                {
                    // Offered source choices are clipped the same way as written values, so a
                    // listed choice stays within the current polarity limitation.
                    return polarityFilter.Clip(GetSources());
                }
            }
        }

        IDescriptor ISmuBiasChannelSetting.ComplianceRange
        {
            get
            {
                lock (sync)
                {
                    return GetComplianceRange();
                }
            }
            set
            {
                lock (sync)
                {
                    SetComplianceRange(value.ThrowForNull());
                }
            }
        }

        IDescriptorSet ISmuBiasChannelSetting.ComplianceRanges
        {
            get
            {
                lock (sync)
                {
                    return GetComplianceRanges();
                }
            }
        }

        IQualifiedDouble ISmuBiasChannelSetting.Compliance
        {
            get
            {
                lock (sync)
                {
                    return GetCompliance();
                }
            }
            set
            {
                lock (sync)
                {
                    SetCompliance(value.ThrowForNull());
                }
            }
        }

        public IQualifiedDouble Compliance
        {
            get { return GetCompliance(); }
            set { SetCompliance(value.ThrowForNull()); }
        }

        IQualifiedDouble[] ISmuBiasChannelSetting.Compliances
        {
            get
            {
                lock (sync)
                {
                    return GetCompliances();
                }
            }
        }

        /// <summary>
        /// Reads return the value from SetupIntrinsic.CreateOutputVoltageComparisonOff, and
        /// SetOutputVoltageComparison keeps no state.
        /// </summary>
        IQualifiedDouble ISmuBiasChannelSetting.OutputVoltageComparison
        {
            get
            {
                lock (sync)
                {
                    return GetOutputVoltageComparison();
                }
            }
            set
            {
                lock (sync)
                {
                    SetOutputVoltageComparison(value.ThrowForNull());
                }
            }
        }

        public IQualifiedDouble OutputVoltageComparison
        {
            get { return GetOutputVoltageComparison(); }
            set { SetOutputVoltageComparison(value.ThrowForNull()); }
        }

        IQualifiedDouble[] ISmuBiasChannelSetting.OutputVoltageComparisons
        {
            get
            {
                lock (sync)
                {
                    return GetOutputVoltageComparisons();
                }
            }
        }

        /// <summary>
        /// Delegates straight to the subclass without locking.
        /// </summary>
        public int OutputOrder
        {
            get { return GetOutputOrder(); }
            set { SetOutputOrder(value); }
        }

        bool ISmuDirectSampling.Supporting
        {
            get
            {
                lock (sync)
                {
                    // Reports whether the sampling switch is operable for the current unit, which
                    // ConformToUnit can change through Assign.
                    return sampling.Value.Operable;
                }
            }
        }

        bool ISmuDirectSampling.Enabled
        {
            get
            {
                lock (sync)
                {
                    return sampling.Value.Enabled;
                }
            }
            set
            {
                lock (sync)
                {
                    sampling.Value.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Setting, Buffer and Operation all return the same sampler object, read without taking
        /// the lock.
        /// </summary>
        ISmuDirectSamplerSetting ISmuDirectSampling.Setting
        {
            get { return sampling.Value.Sampler; }
        }

        ISmuDirectSamplerBuffer<double, double> ISmuDirectSampling.Buffer
        {
            get { return sampling.Value.Sampler; }
        }

        public bool TestStillness()
        {
            return TestSettingStillness();
        }


        /// <summary>
        /// Both datum descriptors are checked before anything changes. The mode goes back to Force
        /// only after the subclass has built the decoders, so if CreateDecoders throws, cmm keeps
        /// its previous mode.
        /// </summary>
        public void SelectVI(DatumDescriptor vDatum, DatumDescriptor iDatum, 
            out Channel channel, out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator)
        {
            vDatum.ThrowForNull();
            iDatum.ThrowForNull();
            channel = Unit.Channel;
            decoders = CreateDecoders(vDatum, iDatum, out generator);
            cmm.Buffer.Mode = Cmm.Modes.Force;
        }

        /// <summary>
        /// A single voltage decoder is returned with no generator, and cmm moves to Voltage mode so
        /// only voltage is measured on this channel.
        /// </summary>
        public void SelectV(DatumDescriptor vDatum,
            out Channel channel, out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator)
        {
            channel = Unit.Channel;
            decoders = new[] { CreateVmDataDecoder(vDatum.ThrowForNull()) };
            generator = null;
            cmm.Buffer.Mode = Cmm.Modes.Voltage;
        }

        /// <summary>
        /// The current decoder's ADC follows the aad command's ADC type, unlike the voltage
        /// decoder, which is always set to the high-speed ADC.
        /// </summary>
        public void SelectI(DatumDescriptor iDatum, 
            out Channel channel, out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator)
        {
            channel = Unit.Channel;
            decoders = new[] { CreateImDataDecoder(iDatum.ThrowForNull()) };
            generator = null;
            cmm.Buffer.Mode = Cmm.Modes.Current;
        }

        /// <summary>
        /// Only the magnitude of power is used, so -0.5 and 0.5 behave alike. A power of zero
        /// leaves the compliance untouched.
        /// </summary>
        public void ComplyToPower(double power)
        {
            power = Math.Abs(power);
            if (power > 0.0)
            {
                ConformToPower(power);
            }
        }

        #region Reading and writing the stored setting

        /// <summary>
        /// Source and compliance entries are read without null checks, so they must be present in
        /// the stored set. Comparison and polarity entries are optional. The source is loaded
        /// before the polarity limitation, so SetLimitationByPolarity then clips the loaded source
        /// to the loaded limitation.
        /// </summary>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.ConstantChannelEntry> xfer)
        {
            ISetReader setReader = null;
            xfer.IO.Get(xfer.Entry.ToString(), out setReader);

            IElementReader<IQualifiedDouble> sourceReader = null;
            setReader.Get(xfer.Entry.Source.ToString(), out sourceReader);
            SetSource(sourceReader.Read(new QualifiedDoubleValueParser()));

            IElementReader<IQualifiedDouble> complianceReader = null;
            setReader.Get(xfer.Entry.Compliance.ToString(), out complianceReader);
            SetCompliance(complianceReader.Read(new QualifiedDoubleValueParser()));

            IElementReader<IQualifiedDouble> comparisonReader = null;
            setReader.Get(xfer.Entry.OutputVoltageComparison.ToString(), out comparisonReader);
            if (comparisonReader != null)
                SetOutputVoltageComparison(comparisonReader.Read(new QualifiedDoubleValueParser()));

            IElementReader<LimitationByPolarity> polarityReader = null;
            setReader.Get(xfer.Entry.LimitationByPolarity.ToString(), out polarityReader);
            if (polarityReader != null)
                SetLimitationByPolarity(polarityReader.Read(new EnumParser<LimitationByPolarity>()));
        }

        /// <summary>
        /// Source and compliance are always written. The comparison and polarity entries are
        /// written only when they differ from their defaults, which matches Read treating them as
        /// optional.
        /// </summary>
        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.ConstantChannelEntry> xfer)
        {
            ISetWriter setWriter = null;
            xfer.IO.Get(xfer.Entry.ToString(), out setWriter);

            IElementWriter<IQualifiedDouble> sourceWriter = null;
            setWriter.Get(xfer.Entry.Source.ToString(), out sourceWriter);
            sourceWriter.Write(new QualifiedDoubleValueTextizer(), GetSource());

            IElementWriter<IQualifiedDouble> complianceWriter = null;
            setWriter.Get(xfer.Entry.Compliance.ToString(), out complianceWriter);
            complianceWriter.Write(new QualifiedDoubleValueTextizer(), GetCompliance());

            if (GetOutputVoltageComparison().Value != 0.0)
            {
                IElementWriter<IQualifiedDouble> comparisonWriter = null;
                setWriter.Get(xfer.Entry.OutputVoltageComparison.ToString(), out comparisonWriter);
                comparisonWriter.Write(new QualifiedDoubleValueTextizer(), GetOutputVoltageComparison());
            }

            if (GetLimitationByPolarity() != LimitationByPolarity.NoLimit)
            {
                IElementWriter<LimitationByPolarity> polarityWriter = null;
                setWriter.Get(xfer.Entry.LimitationByPolarity.ToString(), out polarityWriter);
                polarityWriter.Write(new EnumTextizer<LimitationByPolarity>(), GetLimitationByPolarity());
            }
        }

        #endregion Reading and writing the stored setting


        #region Implementation interface ISmuDirectSamplingOperator

        ISmuDirectSamplerOperation ISmuDirectSamplingOperator.Operation
        {
            get { return sampling.Value.Sampler; }
        }

        /// <summary>
        /// Returns this so calls can be chained, for example Suspend() followed later by Resume()
        /// on the same operator.
        /// </summary>
        ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Suspend()
        {
            sampling.Value.Suspend();
            return this;
        }

        ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Resume()
        {
            sampling.Value.Resume();
            return this;
        }

        #endregion Implementation interface ISmuDirectSamplingOperator


        #region Implementation interface IPolarityFilter

        LimitationByPolarity IPolarityFilter.LimitationByPolarity
        {
            get
            {
                lock (sync)
                {
                    return GetLimitationByPolarity();
                }
            }
            set
            {
                lock (sync)
                {
                    SetLimitationByPolarity(value);
                }
            }
        }

        #endregion Implementation interface IPolarityFilter


        #region protected members.

        /// <summary>
        /// Virtual so a subclass can supply traits other than the unit's; SetIVRange reads its
        /// range choices from here.
        /// </summary>
        protected virtual SmuTraits Traits
        {
            get { return Unit.Traits; }
        }

        /// <summary>
        /// The order of commands added here is the order the cache list receives them. SetIVRange
        /// runs on every collection and overwrites the auto ranging in ri and rv with fixed ranges
        /// before they are added.
        /// </summary>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
            if (ssr != null)
                commands.Add(ssr);
            commands.Add(fl);
            commands.Add(cmm);
            commands.Add(aad);
            SetIVRange();
            commands.Add(ri);
            commands.Add(rv);
            sampling.Value.Sampler.Collect(commands);
        }

        /// <summary>
        /// ssr and fl are rebuilt because their channel is fixed when they are constructed, while
        /// cmm, aad, ri and rv are retargeted in place. Their ADC type and ranging stay as they
        /// were, but cmm's mode is reset to Force. The sampler is reassigned to the new unit.
        /// </summary>
        protected override void ConformToUnit(Smu unit)
        {
            ssr = unit is AsHrSmu ? null : new Command<Ssr>(new Ssr(unit.Channel, Switch.Off));
            fl = new Command<Fl>(new Fl(Switch.Off, new[] { unit.Channel }));
            cmm.Buffer.Channel = unit.Channel;
            cmm.Buffer.Mode = Cmm.Modes.Force;
            aad.Buffer.Channel = unit.Channel;
            ri.Buffer.Channel = unit.Channel;
            rv.Buffer.Channel = unit.Channel;
            sampling.Value.Assign(unit);
        }


        /// <summary>
        /// Only tightens the compliance: the limit |power / source| replaces it only when its
        /// magnitude is smaller. Example: power 0.2, source 10 and compliance 0.1 give 0.02, which
        /// is stored; compliance 0.01 would stay. The stored result is non-negative. A zero source
        /// leaves value equal to the compliance, so nothing changes.
        /// </summary>
        protected virtual void ConformToPower(double power)
        {
            IQualifiedDouble compliance = GetCompliance();
            double value = compliance.Value;
            ConformToPower(power, GetSource().Value, ref value);
            if (Math.Abs(value) < Math.Abs(compliance.Value))
            {
                compliance.Value = value;
                SetCompliance(compliance);
            }
        }

        protected ChannelDataDecoder CreateVmDataDecoder(DatumDescriptor vDatum)
        {
            ChannelDataDecoder decoder = Unit.CreateVmDataDecoder(vDatum);
            // The voltage decoder is always set to the high-speed ADC, whatever the aad command
            // holds.
            return decoder.SetAdcType(AdcType.HsAdc);
        }

        protected ChannelDataDecoder CreateImDataDecoder(DatumDescriptor iDatum)
        {
            AdcType adcType = aad.Buffer.AdcType;
            // A high-speed ADC type selects the context's HsAdcSetting, and any other type selects
            // HrAdcSetting. When the chosen setting is null, the decoder is built without an ADC
            // setting or ranging.
            Ait ait = adcType is HsAdcType ? base.Context.HsAdcSetting : base.Context.HrAdcSetting;
            ChannelDataDecoder decoder = ait == null
                ? Unit.CreateImDataDecoder(iDatum)
                : Unit.CreateImDataDecoder(iDatum, SmuImRanging.ImAuto, ait);
            return decoder.SetAdcType(adcType);
        }

        /// <summary>
        /// Leaves compliance unchanged when source is exactly zero, which avoids dividing by zero.
        /// Otherwise it writes the magnitude of power / source, for example 0.5 / -5 gives 0.1.
        /// </summary>
        protected void ConformToPower(double power, double source, ref double compliance)
        {
            if (source != 0.0)
            {
                compliance = Math.Abs(power / source);
            }
        }


        /// <summary>
        /// Gets output voltage comparison setting.
        /// </summary>
        /// <returns>The output voltage comparison setting.</returns>
        protected IQualifiedDouble GetOutputVoltageComparison()
        {
            // Returns a newly created value from SetupIntrinsic on every call, so changes made to
            // the returned object are not kept.
            return SetupIntrinsic.CreateOutputVoltageComparisonOff();
        }

        /// <summary>
        /// Sets output voltage comparison setting.
        /// </summary>
        /// <param name="value">The output voltage comparison setting.</param>
        protected void SetOutputVoltageComparison(IQualifiedDouble value)
        {
        }


        /// <summary>
        /// Gets limitation filter by allowable polarity.
        /// </summary>
        /// <returns>The limitation filter by allowable polarity.</returns>
        protected LimitationByPolarity GetLimitationByPolarity()
        {
            return polarityFilter.LimitationByPolarity;
        }

        /// <summary>
        /// Sets limitation filter by allowable polarity.
        /// </summary>
        /// <param name="limitationByPolarity">The limitation filter by allowable polarity.</param>
        protected void SetLimitationByPolarity(LimitationByPolarity limitationByPolarity)
        {
            // The limitation is stored before the current source is clipped, so the clip uses the
            // new limitation. This keeps the stored source consistent with the filter.
            polarityFilter.LimitationByPolarity = limitationByPolarity;
            SetSource(polarityFilter.Clip(GetSource()));
        }


        protected IQualifiedDouble[] GetOutputVoltageComparisons()
        {
            // Uses the unit's traits directly instead of the overridable Traits property.
            return Unit.Traits.GetTypicalOutputVoltageComparisons();
        }
        #endregion protected members.


        #region static functions

        /// <summary>
        /// Copies compliance, source, source range and output order through the subclass accessors
        /// in that order. The polarity limitation, the sampler state and the commands are not
        /// copied, and the source is stored without polarity clipping.
        /// </summary>
        protected static void Adopt(SmuBiasChannelSetting adopter, SmuBiasChannelSetting adoptee)
        {
            adopter.SetCompliance(adoptee.GetCompliance());
            adopter.SetSource(adoptee.GetSource());
            adopter.SetSourceRange(adoptee.GetSourceRange());
            adopter.SetOutputOrder(adoptee.GetOutputOrder());
        }

        #endregion static functions.

        /// <summary>
        /// Chooses fixed measurement ranges by exact match on the traits qualifier name. HPSMU gets
        /// Vm 200.0 and Im 1.0, MPSMU gets Vm 100.0 and Im 0.2, and every other name gets Vm 100.0
        /// and Im 0.1.
        /// </summary>
        protected void SetIVRange()
        {
            if (this.Traits.Qualifier.Name.CompareTo("HPSMU") == 0)
            {
                rv.Buffer.Ranging = Traits.GetVmFixedRanging(200.0);
                ri.Buffer.Ranging = Traits.GetImFixedRanging(1.0);
            }
            else if (this.Traits.Qualifier.Name.CompareTo("MPSMU") == 0)
            {
                rv.Buffer.Ranging = Traits.GetVmFixedRanging(100.0);
                ri.Buffer.Ranging = Traits.GetImFixedRanging(0.2);
            } 
            else
            {
                rv.Buffer.Ranging = Traits.GetVmFixedRanging(100.0);
                ri.Buffer.Ranging = Traits.GetImFixedRanging(0.1);
            }
        }

    }
}
