/*
 * Holds a current-forcing bias setting for one SMU channel as two cached commands, a Wnx and a Di,
 * and keeps their fields in step. The source current is written to Wnx start and stop and to Di
 * source, and the voltage compliance is written to both compliance fields. Setting the source
 * clips it to the largest current allowed at zero voltage, then clips the compliance to what that
 * source permits; setting the compliance does the mirror image. Source and compliance ranges are
 * fixed to auto, and the base class decides when the two commands are collected.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System;
    using System.Collections.Generic;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Transport;

    public class SmuIStepBiasChannelSetting : SmuIBiasChannelSetting
    {
        /// <summary>
        /// Start and Stop are only ever written together, by the constructors and SourceSetting, so
        /// this command holds one level rather than a sweep.
        /// </summary>
        private Command<Wnx> wnx;
        private Command<Di> di;

        /// <summary>
        /// Both commands point at the given SMU's channel and start at source 0, compliance 1 and
        /// auto current ranging. SetIVRange from the base class runs only after both buffers are
        /// filled.
        /// </summary>
        public SmuIStepBiasChannelSetting(ISetupContext context, Smu smu)
            : base(context, smu)
        {
            this.wnx = new Command<Wnx>();
            this.wnx.Buffer.Channel = smu.Channel;
            this.wnx.Buffer.OutputMode = Wnx.OutputModes.Constant;
            this.wnx.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            this.wnx.Buffer.Start = 0;
            // Stop copies Start so both start equal, which every later write through SourceSetting
            // keeps.
            this.wnx.Buffer.Stop = this.wnx.Buffer.Start;
            this.wnx.Buffer.Compliance = 1;
            this.wnx.Buffer.PowerCompliance = 0;

            this.di = new Command<Di>();
            this.di.Buffer.Channel = smu.Channel;
            this.di.Buffer.Ranging = SmuIsRanging.IsAuto;
            this.di.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            this.di.Buffer.Source = 0;
            this.di.Buffer.Compliance = 1;

            this.SetIVRange();
        }

        /// <summary>
        /// Builds the same default commands on the channel of x's unit, then lets Adopt copy
        /// settings from x into this object. SetIVRange runs last, so it sees the adopted values
        /// rather than the defaults.
        /// </summary>
        public SmuIStepBiasChannelSetting(SmuIBiasChannelSetting x)
            : base(Typesafe.ThrowForNull(x))
        {
            this.wnx = new Command<Wnx>();
            this.wnx.Buffer.Channel = GetUnit(x).Channel;
            this.wnx.Buffer.OutputMode = Wnx.OutputModes.Constant;
            this.wnx.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            this.wnx.Buffer.Start = 0;
            this.wnx.Buffer.Stop = this.wnx.Buffer.Start;
            this.wnx.Buffer.Compliance = 1;
            this.wnx.Buffer.PowerCompliance = 0;

            this.di = new Command<Di>();
            this.di.Buffer.Channel = GetUnit(x).Channel;
            this.di.Buffer.Ranging = SmuIsRanging.IsAuto;
            this.di.Buffer.RangingCode = SmuIsRanging.IsAuto.Code;
            this.di.Buffer.Source = 0;
            this.di.Buffer.Compliance = 1;

            SmuBiasChannelSetting.Adopt(this, x);

            this.SetIVRange();
        }

        /// <summary>
        /// This channel forces current, so its voltage range follows the compliance: the nominal
        /// voltage range for the compliance value is mapped into minimum and maximum.
        /// </summary>
        public override void PredicateVRange(ref double minimum, ref double maximum)
        {
            InstrumentalSetting.Map(SmuVsRangeNominalValueFinder.Find(this.Traits, this.ComplianceSetting),
                                    ref minimum,
                                    ref maximum);
        }

        /// <summary>
        /// The current range follows the source value, found through SmuIsRangeNominalValueFinder.
        /// </summary>
        public override void PredicateIRange(ref double minimum, ref double maximum)
        {
            InstrumentalSetting.Map(SmuIsRangeNominalValueFinder.Find(this.Traits, this.SourceSetting),
                                    ref minimum,
                                    ref maximum);
        }

        /// <summary>
        /// Stillness is judged from Wnx's cache state alone; Di is not consulted.
        /// </summary>
        protected override bool TestSettingStillness()
        {
            return this.wnx.Cached;
        }

        /// <summary>
        /// The base class's commands go first, then Di, then Wnx.
        /// </summary>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
            base.CollectSetting(commands);

            commands.Add(this.di);
            commands.Add(this.wnx);
        }

        /// <summary>
        /// After the base class moves to the new unit, both commands are retargeted to its channel.
        /// Source and compliance are then clipped again, in that order, against the limits Traits
        /// now reports.
        /// </summary>
        protected override void ConformToUnit(Smu unit)
        {
            base.ConformToUnit(unit);

            this.wnx.Buffer.Channel = unit.Channel;
            this.di.Buffer.Channel = unit.Channel;

            this.SetSourceInRange(this.SourceSetting);
            this.ConformComplianceToSource();
        }

        protected override int GetOutputOrder()
        {
            // The output order is stored in Wnx's OutputNumber, and Di carries none.
            return this.wnx.Buffer.OutputNumber;
        }

        protected override void SetOutputOrder(int value)
        {
            this.wnx.Buffer.OutputNumber = value;
        }

        /// <summary>
        /// The source range is always auto; SetSourceRange below ignores its argument, and the
        /// offered set holds only that one name.
        /// </summary>
        protected override IDescriptor GetSourceRange()
        {
            return SmuIsRanging.IsAuto;
        }

        protected override void SetSourceRange(IDescriptor value)
        {
        }

        protected override IDescriptorSet GetSourceRanges()
        {
            return InstrumentalSetting.CreateDescriptorSet(SmuIsRanging.IsAuto.Name);
        }

        /// <summary>
        /// One current value feeds three command fields, so reading Start alone gives the whole
        /// source.
        /// </summary>
        private double SourceSetting
        {
            get
            {
                return this.wnx.Buffer.Start;
            }

            set
            {
                this.wnx.Buffer.Start = value;
                this.wnx.Buffer.Stop = value;

                this.di.Buffer.Source = value;
            }
        }

        protected override IQualifiedDouble GetSource()
        {
            return this.Traits.CreateAutoRangingIsValue(this.SourceSetting);
        }

        /// <summary>
        /// Order matters: the source is clipped first, then the compliance is bounded by the
        /// maximum voltage allowed for that new source.
        /// </summary>
        protected override void SetSource(IQualifiedDouble value)
        {
            this.SetSourceInRange(value.Value);
            this.ConformComplianceToSource();
        }

        protected override IQualifiedDouble[] GetSources()
        {
            return this.Traits.GetTypicalISources();
        }

        protected override IDescriptor GetComplianceRange()
        {
            // The compliance range is likewise fixed to auto voltage and cannot be changed.
            return SmuVmRanging.VmAuto;
        }

        protected override void SetComplianceRange(IDescriptor value)
        {
        }

        protected override IDescriptorSet GetComplianceRanges()
        {
            return InstrumentalSetting.CreateDescriptorSet(SmuVmRanging.VmAuto.Name);
        }

        /// <summary>
        /// One voltage value feeds the compliance of both commands.
        /// </summary>
        private double ComplianceSetting
        {
            get
            {
                return this.wnx.Buffer.Compliance;
            }

            set
            {
                this.wnx.Buffer.Compliance = value;
                this.di.Buffer.Compliance = value;
            }
        }

        protected override IQualifiedDouble GetCompliance()
        {
            return this.Traits.CreateAutoRangingVsValue(this.ComplianceSetting);
        }

        /// <summary>
        /// Mirror of SetSource: the compliance is clipped first, then the source is bounded by the
        /// maximum current allowed at that compliance.
        /// </summary>
        protected override void SetCompliance(IQualifiedDouble value)
        {
            this.SetComplianceInRange(value.Value);
            this.ConformSourceToCompliance();
        }

        protected override IQualifiedDouble[] GetCompliances()
        {
            return this.Traits.GetTypicalVCompliances();
        }

        protected override ISmuIsRangePredicate CreateRangePredicate()
        {
            return new SmuISpotRangePredicate(this.Traits, SmuIsRanging.IsAuto);
        }

        /// <summary>
        /// The source limit is taken from GetMaxIsFor(0), so it does not depend on the present
        /// compliance.
        /// </summary>
        private void SetSourceInRange(double value)
        {
            this.SourceSetting = InstrumentalSetting.AbsClip(value,
                                                             this.Traits.GetMaxIsFor(0));
        }

        /// <summary>
        /// Uses the source just set; for example, after SetSource the compliance is clipped against
        /// GetMaxVsFor of that new current.
        /// </summary>
        private void ConformComplianceToSource()
        {
            this.ComplianceSetting = InstrumentalSetting.AbsClip(this.ComplianceSetting,
                                                                 this.Traits.GetMaxVsFor(this.SourceSetting));
        }

        private void SetComplianceInRange(double value)
        {
            this.ComplianceSetting = InstrumentalSetting.AbsClip(value,
                                                                 this.Traits.GetMaxVsFor(0));
        }

        /// <summary>
        /// Uses the compliance just set to bound the current.
        /// </summary>
        private void ConformSourceToCompliance()
        {
            this.SourceSetting = InstrumentalSetting.AbsClip(this.SourceSetting,
                                                             this.Traits.GetMaxIsFor(this.ComplianceSetting));
        }
    }
}
