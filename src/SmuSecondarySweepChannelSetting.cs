/*
 * Base classes for an SMU channel that runs a secondary sweep, one source level per step of an
 * outer stepping setting. Four bias settings (Start, Stop, Step and Zero) are supplied by
 * subclasses and hold the sweep's state. Interface setters take the sync lock and clip values by
 * polarity. They then bring Step's source and the compliance handling back in line with the start
 * and stop values. Per step, StepOn turns the start and stop values into one bias setting. Read
 * and Write move the settings to and from a setting store.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.Spa;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Explicit interface members take the sync lock and work through the abstract bias settings.
    /// The public members forward straight to Step and take no lock.
    /// </summary>
    public abstract class SmuSecondarySweepChannelSetting: ChannelSetting<Smu>, ISmuSecondarySweepChannelSetting
                                                                     , ISmuOperationRangePredicate
                                                                     , IOutputOrderPredicate
                                                                     , ISmuDirectSamplingOperator
                                                                     , ISmuDirectSampling
                                                                     , IPolarityFilter
        {
       	#region Constructors
            /// <summary>
            /// The stepping argument is required and supplies the step count and the current step
            /// index. A new channel starts with a default polarity filter.
            /// </summary>
            protected SmuSecondarySweepChannelSetting(ISetupContext context, Smu smu, IStepSetting stepping)
                :base(context, smu)
            {
                this.stepping = Typesafe.ThrowForNull(stepping);
                polarityFilter = new PolarityFilter();
            }
            protected SmuSecondarySweepChannelSetting(SmuSecondarySweepChannelSetting x)
                :base(x)
            {
                stepping = x.stepping;
                // The copy shares the source's stepping object; it gets its own polarity filter
                // with the same limitation.
                polarityFilter = new PolarityFilter { LimitationByPolarity = x.polarityFilter.LimitationByPolarity };
            }
        #endregion
    	#region Implementation of ISmuSecondarySweepChannelSetting
            /// <summary>
            /// Ranges and the comparison value are stored on the Step bias setting, not on Start or
            /// Stop.
            /// </summary>
            IDescriptor ISmuSecondarySweepChannelSetting.SweepRange
            {
                get
                {
                    lock(sync)
                    {
                        return AbstractStep.SourceRange;
                    }
                }
                set
                {
                    lock(sync)
                    {
                        AbstractStep.SourceRange = value;
                    }
                }
            }
            IDescriptorSet ISmuSecondarySweepChannelSetting.SweepRanges
            {
                get
                {
                    lock(sync)
                    {
                        return AbstractStep.SourceRanges;
                    }
                }
            }
            /// <summary>
            /// Start and Stop are read unclipped, but every assignment through this setter is
            /// clipped by the current polarity limitation before it is stored.
            /// </summary>
            IQualifiedDouble ISmuSecondarySweepChannelSetting.Start
            {
                get { lock(sync) return AbstractStart.Source; }
                set
                {
                    lock(sync)
                    {
                        // Clipping happens first, so the dependent steps below always see the
                        // value that was actually stored.
                        AbstractStart.Source = polarityFilter.Clip(value);
                        // Order matters: Step's source must track the new extreme before
                        // compliance is brought in line, and both run again on every Start or Stop
                        // change.
                        ConformStepSourceToSweepRange();
                        ConformComplianceToSweepRange();
                    }
                }
            }
            IQualifiedDouble[] ISmuSecondarySweepChannelSetting.Starts
            {
                // The candidate list is clipped on each read, so callers are offered only values
                // that the current polarity limitation allows.
                get { lock(sync) return polarityFilter.Clip(AbstractStart.Sources); }
            }
            IQualifiedDouble ISmuSecondarySweepChannelSetting.Stop
            {
                get { lock(sync) return AbstractStop.Source; }
                set
                {
                    lock(sync)
                    {
                        AbstractStop.Source = polarityFilter.Clip(value);
                        ConformStepSourceToSweepRange();
                        ConformComplianceToSweepRange();
                    }
                }
            }
            IQualifiedDouble[] ISmuSecondarySweepChannelSetting.Stops
            {
                get { lock(sync) return polarityFilter.Clip(AbstractStop.Sources); }
            }
            /// <summary>
            /// Not stored anywhere; it is worked out on each read from the current start, stop and
            /// step count by GetStep.
            /// </summary>
            IQualifiedDouble ISmuSecondarySweepChannelSetting.Step
            {
                get
                {
                    lock(sync)
                    {
                        return GetStep();
                    }
                }
            }
            IDescriptor ISmuSecondarySweepChannelSetting.ComplianceRange
            {
                get
                {
                    lock(sync)
                    {
                        return AbstractStep.ComplianceRange;
                    }
                }
                set
                {
                    lock(sync)
                    {
                        AbstractStep.ComplianceRange = value;
                    }
                }
            }
            IDescriptorSet ISmuSecondarySweepChannelSetting.ComplianceRanges
            {
                get
                {
                    lock(sync)
                    {
                        return AbstractStep.ComplianceRanges;
                    }
                }
            }
            /// <summary>
            /// Compliance lives on Zero; SetCompliance decides whether it is copied on to the other
            /// bias settings.
            /// </summary>
            IQualifiedDouble ISmuSecondarySweepChannelSetting.Compliance
            {
                get { lock(sync) return GetCompliance(); }
                set
                {
                    lock(sync)
                    {
                        SetCompliance(Typesafe.ThrowForNull(value));
                    }
                }
            }
            IQualifiedDouble[] ISmuSecondarySweepChannelSetting.Compliances
            {
                get { lock(sync) return AbstractStep.Compliances; }
            }
            /// <summary>
            /// After a power compliance change, ConformComplianceToSweepRange runs again, because
            /// it acts only while power compliance is zero.
            /// </summary>
            IQualifiedDouble ISmuSecondarySweepChannelSetting.PowerCompliance
            {
                get { lock(sync) return GetPowerCompliance(); }
                set
                {
                    lock(sync)
                    {
                        SetPowerCompliance(Typesafe.ThrowForNull(value));
                        ConformComplianceToSweepRange();
                    }
                }
            }
            IQualifiedDouble[] ISmuSecondarySweepChannelSetting.PowerCompliances
            {
                get { lock(sync) return GetPowerCompliances(); }
            }
            IQualifiedDouble ISmuSecondarySweepChannelSetting.OutputVoltageComparison
            {
                get { lock(sync) return AbstractStep.OutputVoltageComparison; }
                set
                {
                    lock(sync) 
                    {
                        AbstractStep.OutputVoltageComparison = value;
                    }
                }
            }
            /// <summary>
            /// Forwards to Step without the sync lock, unlike the explicit interface version above.
            /// </summary>
            public IQualifiedDouble OutputVoltageComparison
            {
                get { return Step.OutputVoltageComparison; }
                set { Step.OutputVoltageComparison = value; }
            }
            IQualifiedDouble[] ISmuSecondarySweepChannelSetting.OutputVoltageComparisons
            {
                get { lock(sync) return AbstractStep.OutputVoltageComparisons; }
            }
            /// <summary>
            /// True only if the unit's traits allow voltage comparison and a nonzero power
            /// compliance is set; a zero power compliance means power limiting is off.
            /// </summary>
            public bool OutputPowerComparisonApplicable
            {
                get { return Traits.OutputVoltageComparisonApplicable  && GetPowerCompliance().Value != 0; }
            }
            public int OutputOrder
            {
                get { return Step.OutputOrder; }
                set { Step.OutputOrder = value; }
            }
            /// <summary>
            /// Direct sampling is handled entirely by Step, which must implement both
            /// ISmuDirectSampling and ISmuDirectSamplingOperator for these casts to succeed.
            /// </summary>
            bool ISmuDirectSampling.Supporting
            {
                get { return ((ISmuDirectSampling)DirectSampling).Supporting; }
            }
            bool ISmuDirectSampling.Enabled
            {
                get { return ((ISmuDirectSampling)DirectSampling).Enabled; }
                set { ((ISmuDirectSampling)DirectSampling).Enabled = value; }
            }
            ISmuDirectSamplerSetting ISmuDirectSampling.Setting
            {
                get { return ((ISmuDirectSampling)DirectSampling).Setting; }
            }
            ISmuDirectSamplerBuffer<double, double> ISmuDirectSampling.Buffer
            {
                get { return ((ISmuDirectSampling)DirectSampling).Buffer; }
            }
        #endregion
    	#region Implementation of ISmuOperation
            public void SelectVI(DatumDescriptor vDatum, DatumDescriptor iDatum,
                                 out Channel channel, out ChannelDataDecoder[] decoders,
                                 out ChannelDataGenerator generator)
            {
                Step.SelectVI(Typesafe.ThrowForNull(vDatum), Typesafe.ThrowForNull(iDatum),
                              out channel, out decoders, out generator);
            }
            public void SelectV(DatumDescriptor vDatum, out Channel channel, out ChannelDataDecoder[] decoders,
                                out ChannelDataGenerator generator)
            {
                Step.SelectV(Typesafe.ThrowForNull(vDatum), out channel, out decoders, out generator);
            }
            public void SelectI(DatumDescriptor iDatum, out Channel channel, out ChannelDataDecoder[] decoders,
                                out ChannelDataGenerator generator)
            {
                Step.SelectI(Typesafe.ThrowForNull(iDatum), out channel, out decoders, out generator);
            }
            /// <summary>
            /// Gathers the command caches of the Start and Stop settings into one list and tells
            /// each to cache. Step and Zero are not included.
            /// </summary>
            public void Confine()
            {
                List<ICommandCache> caches = new List<ICommandCache>();
                Start.Collect(caches);
                Stop.Collect(caches);
                for(int i = 0; i < caches.Count; ++i) caches[i].Cache();
            }
        #endregion
    		#region Implementation of ISmuOperationRangePredicate
                public abstract void PredicateVRange(ref double minimum, ref double maximum);
                public abstract void PredicateIRange(ref double minimum, ref double maximum);
            #endregion
    		#region Implementation of ISmuStillnessSensible
                /// <summary>
                /// Each CollectUpdates call gets a fresh list and only its returned count is used.
                /// The channel counts as still only when neither Start nor Stop has a pending
                /// update.
                /// </summary>
                public bool TestStillness()
                {
                    return Start.CollectUpdates(new List<ICommandCache>()) == 0
                            &&  Stop.CollectUpdates(new List<ICommandCache>()) == 0;
                }
    		#endregion
    		#region Implementation of ISettingReader
                /// <summary>
                /// Polarity and voltage comparison are optional entries and are null-checked. Power
                /// compliance, start, stop and compliance are read unconditionally, so a missing
                /// entry among those fails here.
                /// </summary>
                public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.SweepChannelEntry> xfer)
                {
                    ISetReader set = null;
                    xfer.IO.Get(xfer.Entry.ToString(), ref set);
                    IElementReader<LimitationByPolarity> polarity = null;
                    set.Get(xfer.Entry.LimitationByPolarity.ToString(), ref polarity);
                    // Polarity is applied first, and applying it clips the start and stop that are
                    // currently stored. The start and stop read below are then assigned directly,
                    // without clipping.
                    if(polarity != null) SetLimitationByPolarity(polarity.Read(new EnumParser<LimitationByPolarity>()));
                    IElementReader<IQualifiedDouble> comparison = null;
                    set.Get(xfer.Entry.OutputVoltageComparison.ToString(), ref comparison);
                    if(comparison != null) Step.OutputVoltageComparison = comparison.Read(new QualifiedDoubleValueParser());
                    IElementReader<IQualifiedDouble> powerCompliance = null;
                    set.Get(xfer.Entry.PowerCompliance.ToString(), ref powerCompliance);
                        // Power compliance is loaded before compliance because SetCompliance
                        // copies compliance to Start, Stop and Step only when power compliance is
                        // zero.
                        SetPowerCompliance(powerCompliance.Read(new QualifiedDoubleValueParser()));
                    IElementReader<IQualifiedDouble> start = null;
                    set.Get(xfer.Entry.Start.ToString(), ref start);
                    // These direct assignments skip the polarity clip and the conform steps that
                    // the interface setters run.
                    AbstractStart.Source = start.Read(new QualifiedDoubleValueParser());
                    IElementReader<IQualifiedDouble> stop = null;
                    set.Get(xfer.Entry.Stop.ToString(), ref stop);
                    AbstractStop.Source = stop.Read(new QualifiedDoubleValueParser());
                    IElementReader<IQualifiedDouble> compliance = null;
                    set.Get(xfer.Entry.Compliance.ToString(), ref compliance);
                        SetCompliance(compliance.Read(new QualifiedDoubleValueParser()));
                }
        #endregion
    		#region Implementation of ISettingWriter
                /// <summary>
                /// Start, stop, compliance and power compliance are always written. Comparison and
                /// polarity are written only when they differ from their defaults, which is why
                /// Read treats them as optional.
                /// </summary>
                public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.SweepChannelEntry> xfer)
                {
                    ISetWriter set = null;
                    xfer.IO.Get(xfer.Entry.ToString(), ref set);
                    IElementWriter<IQualifiedDouble> start = null;
                    set.Get(xfer.Entry.Start.ToString(), ref start);
                    start.Write(new QualifiedDoubleValueTextizer(), AbstractStart.Source);
                    IElementWriter<IQualifiedDouble> stop = null;
                    set.Get(xfer.Entry.Stop.ToString(), ref stop);
                    stop.Write(new QualifiedDoubleValueTextizer(), AbstractStop.Source);
                    IElementWriter<IQualifiedDouble> compliance = null;
                    set.Get(xfer.Entry.Compliance.ToString(), ref compliance);
                        compliance.Write(new QualifiedDoubleValueTextizer(), GetCompliance());
                    IElementWriter<IQualifiedDouble> powerCompliance = null;
                    set.Get(xfer.Entry.PowerCompliance.ToString(), ref powerCompliance);
                        powerCompliance.Write(new QualifiedDoubleValueTextizer(), GetPowerCompliance());
                    // A zero comparison value is treated as unset and is left out of the store.
                    if(Step.OutputVoltageComparison.Value != 0)
                    {
                        IElementWriter<IQualifiedDouble> comparison = null;
                        set.Get(xfer.Entry.OutputVoltageComparison.ToString(), ref comparison);
                        comparison.Write(new QualifiedDoubleValueTextizer(), Step.OutputVoltageComparison);
                    }
                    // None is the default limitation, so it is not written.
                    if(GetLimitationByPolarity() != LimitationByPolarity.None)
                    {
                        IElementWriter<LimitationByPolarity> polarity = null;
                        set.Get(xfer.Entry.LimitationByPolarity.ToString(), ref polarity);
                        polarity.Write(new EnumTextizer<LimitationByPolarity>(), GetLimitationByPolarity());
                    }
                }
        #endregion
    		#region Implementation of ISmuDirectSamplingOperator
                ISmuDirectSamplerOperation ISmuDirectSamplingOperator.Operation
                {
                    get
                    {
                        return DirectSampling.Operation;
                    }
                }
                ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Suspend()
                {
                    return DirectSampling.Suspend();
                }
                ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Resume()
                {
                    return DirectSampling.Resume();
                }
        #endregion
        #region Implementation of IPolarityFilter
            /// <summary>
            /// Setting the limitation also clips the stored start and stop right away.
            /// </summary>
            LimitationByPolarity IPolarityFilter.LimitationByPolarity
            {
                get
                {
                    lock(sync)
                    {
                        return GetLimitationByPolarity();
                    }
                }
                set
                {
                    lock(sync)
                    {
                        SetLimitationByPolarity(value);
                    }
                }
            }
        #endregion
    	#region Protected Members
            /// <summary>
            /// Virtual so that subclasses can supply traits other than the unit's own.
            /// PredicateIRange and OutputPowerComparisonApplicable read it.
            /// </summary>
            protected virtual SmuTraits Traits
            {
                get { return unit.Traits; }
            }
            /// <summary>
            /// Returns a fresh auto-ranging value whose magnitude is the linear step from Start's
            /// source to Stop's source over the stepping's step count.
            /// </summary>
            protected IQualifiedDouble GetStep()
            {
                IQualifiedDouble result = CreateAutoRangingStep();
                result.Value = InstrumentalSetting.GetLinearStep(Start.Source.Value, Stop.Source.Value,
                                                                 stepping.StepCount);
                return result;
            }
            /// <summary>
            /// Configures the given bias setting for the current step and returns that same object.
            /// Compliance and power compliance are copied in both branches; only the source
            /// differs.
            /// </summary>
            protected SmuBiasChannelSetting StepOn(SmuBiasChannelSetting bias)
            {
                int count = stepping.StepCount;
                int index = stepping.StepIndex;
                // With one step there is nothing to interpolate, so Start's source object itself
                // is used as the source.
                if(count == 1)
                {
                    bias.Compliance = GetCompliance();
                    bias.Source = Start.Source;
                    bias.ComplyToPower(GetPowerCompliance().Value);
                }
                else
                {
                    IQualifiedDouble source = CreateAutoRangingStep();
                    // Otherwise a new auto-ranging value takes the linear-series sample at the
                    // current step index between start and stop.
                    source.Value = LinearSeries.Sample(Start.Source.Value, Stop.Source.Value, count, index);
                    bias.Compliance = GetCompliance();
                    bias.Source = source;
                    bias.ComplyToPower(GetPowerCompliance().Value);
                }
                return bias;
            }
            /// <summary>
            /// Step's source holds whichever of start and stop has the larger magnitude. For start
            /// -2 and stop 1 it becomes -2, so Step's setting follows the sweep's extreme.
            /// </summary>
            protected void ConformStepSourceToSweepRange()
            {
                Step.Source = InstrumentalSetting.AbsMax(Start.Source, Stop.Source);
            }

            /// <summary>
            /// Subclasses own the four bias settings. Zero holds the authoritative compliance, and
            /// Step holds ranges, comparison, output order and direct sampling.
            /// </summary>
            protected abstract SmuBiasChannelSetting Start { get; }
            protected abstract SmuBiasChannelSetting Stop { get; }
            protected abstract SmuBiasChannelSetting Step { get; }
            protected abstract SmuBiasChannelSetting Zero { get; }
            /// <summary>
            /// Each call must return a new object; GetStep and StepOn overwrite its Value at once.
            /// </summary>
            protected abstract IQualifiedDouble CreateAutoRangingStep();
            protected abstract IQualifiedDouble GetPowerCompliance();
            protected abstract void SetPowerCompliance(IQualifiedDouble value);
            protected abstract IQualifiedDouble[] GetPowerCompliances();
            /// <summary>
            /// Copies only the power compliance from one instance to another. Compliance and sweep
            /// values are not transferred here.
            /// </summary>
            protected static void Adopt(SmuSecondarySweepChannelSetting adopter
                                      , SmuSecondarySweepChannelSetting adoptee)
            {
                adopter.SetPowerCompliance(adoptee.GetPowerCompliance());
            }
        #endregion
    	#region Private Members
            /// <summary>
            /// These typed views let the class reach members through the ISmuBiasChannelSetting
            /// interface rather than the concrete class.
            /// </summary>
            private ISmuBiasChannelSetting AbstractStart
            {
                get { return Start; }
            }
            private ISmuBiasChannelSetting AbstractStop
            {
                get { return Stop; }
            }
            private ISmuBiasChannelSetting AbstractStep
            {
                get { return Step; }
            }
            /// <summary>
            /// Direct sampling is served by Step; see the casts in the ISmuDirectSampling members
            /// above.
            /// </summary>
            private ISmuDirectSamplingOperator DirectSampling
            {
                get { return Step; }
            }
            /// <summary>
            /// Compliance is always read from Zero, so Start, Stop and Step may hold different
            /// values while power compliance is nonzero.
            /// </summary>
            private IQualifiedDouble GetCompliance()
            {
                return Zero.Compliance;
            }
            /// <summary>
            /// Zero always receives the new compliance. The other three settings receive it only
            /// when power compliance is zero, so power-limited compliance handling is left to them.
            /// </summary>
            private void SetCompliance(IQualifiedDouble value)
            {
                Zero.Compliance = value;
                if(GetPowerCompliance().Value == 0)
                {
                    // The value is read back from Zero so the others get what Zero stored, not the
                    // raw argument.
                    value = Zero.Compliance;
                    Start.Compliance = value;
                    Stop.Compliance = value;
                    // Step's source is brought to the sweep extreme before its compliance is set.
                    ConformStepSourceToSweepRange();
                    Step.Compliance = value;
                }
            }
            /// <summary>
            /// Acts only when power compliance is zero. Zero's source is set to the
            /// larger-magnitude end of the sweep and then set back to full-scale zero.
            /// </summary>
            private void ConformComplianceToSweepRange()
            {
                if(GetPowerCompliance().Value == 0)
                {
                    try
                    {
                            Zero.Source = InstrumentalSetting.AbsMax(Start.Source, Stop.Source);
                    }
                    finally
                    {
                            // In finally, so Zero's source ends at zero even if the first
                            // assignment throws.
                            Zero.Source = new FullScaleQualifiedDouble(0);
                    }
                }
            }
            private LimitationByPolarity GetLimitationByPolarity()
            {
                return polarityFilter.LimitationByPolarity;
            }
            /// <summary>
            /// Stores the limitation, then re-clips both stored sweep ends with it. Callers must
            /// hold the sync lock or be in Read.
            /// </summary>
            private void SetLimitationByPolarity(LimitationByPolarity limitationPolarity)
            {
                polarityFilter.LimitationByPolarity = limitationPolarity;
                AbstractStart.Source = polarityFilter.Clip(AbstractStart.Source);
                AbstractStop.Source = polarityFilter.Clip(AbstractStop.Source);
            }
        #endregion

        /// <summary>
        /// Shared with copies made by the copy constructor; it supplies the step count and the
        /// current index for GetStep and StepOn.
        /// </summary>
        protected readonly IStepSetting stepping;
        /// <summary>
        /// Each instance has its own filter; the copy constructor creates a new one carrying the
        /// same limitation.
        /// </summary>
        private PolarityFilter polarityFilter;
    }
    /// <summary>
    /// Current-sweep variant: the current range comes from the start and stop settings, and the
    /// voltage range comes from Zero.
    /// </summary>
    public abstract class SmuSecondaryISweepChannelSetting: SmuSecondarySweepChannelSetting
    {
    	#region Constructors
            protected SmuSecondaryISweepChannelSetting(ISetupContext context, Smu smu, IStepSetting stepping)
                :base(context, smu, stepping)
            {
            }
            protected SmuSecondaryISweepChannelSetting(SmuSecondaryISweepChannelSetting x)
                :base(x)
            {
            }
        #endregion
    	#region Overrides of SmuSecondarySweepChannelSetting
            /// <summary>
            /// The voltage range is delegated entirely to the Zero bias setting.
            /// </summary>
            public override void PredicateVRange(ref double minimum, ref double maximum)
            {
                Zero.PredicateVRange(ref minimum, ref maximum);
            }
            /// <summary>
            /// The current range depends on whether start and stop share a sign. A sweep from 1 mA
            /// to 2 mA maps from 0 to the nominal range for 2 mA. A sweep from -1 mA to 2 mA maps
            /// from -limit to +limit, with limit being that same nominal range.
            /// </summary>
            public override void PredicateIRange(ref double minimum, ref double maximum)
            {
                double start = GetStartSetting();
                double stop = GetStopSetting();
                // A product of zero or more means one sign or a zero endpoint, so one side of the
                // range is pinned at 0. When both ends are 0, the sign is 0 and the range maps 0
                // to 0.
                if(start*stop >= 0)
                {
                    double largest = InstrumentalSetting.AbsMax(start, stop);
                    InstrumentalSetting.Map(0
                        , Math.Sign(largest)
                          *SmuIsRangeNominalValueFinder.Find(Traits, largest), ref minimum, ref maximum);
                }
                else
                {
                    // Opposite signs: the limit comes from the larger magnitude and is applied
                    // with each end's sign, giving a span that is symmetric about 0.
                    double smallest = InstrumentalSetting.AbsMin(start, stop);
                    double largest = InstrumentalSetting.AbsMax(start, stop);
                    double symmetricLimit = SmuIsRangeNominalValueFinder.Find(Traits, largest);
                    InstrumentalSetting.Map(Math.Sign(smallest)*symmetricLimit,
                                            Math.Sign(largest)*symmetricLimit,
                                            ref minimum, ref maximum
                        );
                }
            }
        #endregion
    	#region Protected Members
            /// <summary>
            /// C# lets a derived class reach protected instance members only through its own type.
            /// These static helpers let subclasses read them from any instance of this type.
            /// </summary>
            protected static SmuIBiasChannelSetting GetIStart(SmuSecondaryISweepChannelSetting x)
            {
                return x.IStart;
            }
            protected static SmuIBiasChannelSetting GetIStop(SmuSecondaryISweepChannelSetting x)
            {
                return x.IStop;
            }
            protected static SmuIBiasChannelSetting GetIStep(SmuSecondaryISweepChannelSetting x)
            {
                return x.IStep;
            }
            protected static SmuIBiasChannelSetting GetIZero(SmuSecondaryISweepChannelSetting x)
            {
                return x.IZero;
            }
            /// <summary>
            /// Unwraps the power compliance to its plain number, with 0 meaning power limiting is
            /// off.
            /// </summary>
            protected static double GetPowerCompliance(SmuSecondaryISweepChannelSetting x)
            {
                return x.GetPowerCompliance().Value;
            }

            protected abstract SmuIBiasChannelSetting IStart { get; }
            protected abstract SmuIBiasChannelSetting IStop { get; }
            protected abstract SmuIBiasChannelSetting IStep { get; }
            protected abstract SmuIBiasChannelSetting IZero { get; }
            /// <summary>
            /// Plain numeric start and stop, used only by PredicateIRange.
            /// </summary>
            protected abstract double GetStartSetting();
            protected abstract double GetStopSetting();
        #endregion
    }
}
