using System;
using System.Collections.Generic;
using System.ServiceModel;

using Rational = Agilent.B1500.DataModels.QuotientInt32;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using InstrumentIntrinsics = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using WnxOutputMode = InstrumentIntrinsics.Wnx.OutputModes;

    /// <summary>
    /// Instrumental settings for SMUs equipped for V step bias
    /// </summary>
    public class SmuVStepBiasChannelSetting : SmuVBiasChannelSetting
    {
        // members
        private Command<InstrumentIntrinsics.Dv> dv;
        /// <summary>
        /// wnx and dv carry the same source and compliance. The property setters below keep them
        /// equal.
        /// </summary>
        private Command<InstrumentIntrinsics.Wnx> wnx;

        // properties
        private double SourceSetting
        {
            get
            {
                // Start stands for the source value; Start and Stop are always written together.
                return wnx.Buffer.Start;
            }

            set
            {
                // Start and Stop are kept equal so the step output is a single flat level. dv
                // mirrors the same value.
                wnx.Buffer.Start = value;
                wnx.Buffer.Stop = value;
                dv.Buffer.Source = value;
            }
        }

        private double ComplianceSetting
        {
            get
            {
                return wnx.Buffer.Compliance;
            }

            set
            {
                // Compliance is written to both commands so they never differ.
                wnx.Buffer.Compliance = value;
                dv.Buffer.Compliance = value;
            }
        }

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="context">The setup context</param>
        /// <param name="smu">The SMU</param>
        public SmuVStepBiasChannelSetting(
            ISetupContext context,
            Smu smu)
            : base(context, smu)
        {
            wnx = new Command<InstrumentIntrinsics.Wnx>();
            wnx.Buffer.Channel = smu.Channel;
            wnx.Buffer.OutputMode = WnxOutputMode.Step;
            wnx.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
            wnx.Buffer.Start = 0;
            wnx.Buffer.Stop = wnx.Buffer.Start;
            // Initial compliance is 0.0001 with source 0. These match the dv defaults below.
            wnx.Buffer.Compliance = 0.0001;
            wnx.Buffer.PowerCompliance = 0;

            dv = new Command<InstrumentIntrinsics.Dv>();
            dv.Buffer.Channel = smu.Channel;
            dv.Buffer.Ranging = SmuVsRanging.VsAuto;
            dv.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
            dv.Buffer.Source = 0;
            dv.Buffer.Compliance = 0.0001;

            // Replaces the auto measurement ranging set up by the base with fixed ranges for the
            // unit's model.
            SetIVRange();
        }

        /// <summary>
        /// Conversion constructor from the VI bias SMU setting
        /// </summary>
        /// <param name="x">The VI bias SMU setting</param>
        public SmuVStepBiasChannelSetting(SmuVBiasChannelSetting x)
            : base(Typesafe.ThrowForNull(x))
        {
            wnx = new Command<InstrumentIntrinsics.Wnx>();
            wnx.Buffer.Channel = GetUnit(x).Channel;
            wnx.Buffer.OutputMode = WnxOutputMode.Step;
            wnx.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
            wnx.Buffer.Start = 0;
            wnx.Buffer.Stop = wnx.Buffer.Start;
            wnx.Buffer.Compliance = 0.0001;
            wnx.Buffer.PowerCompliance = 0;

            dv = new Command<InstrumentIntrinsics.Dv>();
            dv.Buffer.Channel = GetUnit(x).Channel;
            dv.Buffer.Ranging = SmuVsRanging.VsAuto;
            dv.Buffer.RangingCode = SmuVsRanging.VsAuto.Code;
            dv.Buffer.Source = 0;
            dv.Buffer.Compliance = 0.0001;

            // Adopt runs before SetIVRange so that ranges are derived from x's state. After this,
            // x must not be used.
            Adopt(this, x);

            SetIVRange();

            // x becomes unusable
        }

        /// <summary>
        /// IntrinsicSetting<Smu>.PredicateVRange implementation
        /// </summary>
        /// <param name="minimum">The minimum</param>
        /// <param name="maximum">The maximum</param>
        public override void PredicateVRange(ref double minimum, ref double maximum)
        {
            Map(SmuVsRangeNominalValueFinder.Find(Traits, SourceSetting), ref minimum, ref maximum);
        }

        /// <summary>
        /// IntrinsicSetting<Smu>.PredicateIRange implementation
        /// </summary>
        /// <param name="minimum">The minimum</param>
        /// <param name="maximum">The maximum</param>
        public override void PredicateIRange(ref double minimum, ref double maximum)
        {
            Map(SmuIsRangeNominalValueFinder.Find(Traits, ComplianceSetting), ref minimum, ref maximum);
        }

        /// <summary>
        /// Test setting uniquely identifies setting or not identifies
        /// </summary>
        /// <returns>True if the former</returns>
        protected override bool TestSettingStillness()
        {
            unchecked
            {
                // The setting counts as still only while the wnx command is cached.
                return wnx.Cached;
            }
        }

        /// <summary>
        /// Command collecting handler
        /// </summary>
        /// <param name="commands">Command container</param>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
            unchecked
            {
                base.CollectSetting(commands);

                // dv is queued before wnx, after the base commands. The emitted order follows this
                // list.
                commands.Add(dv);
                commands.Add(wnx);
            }
        }

        /// <summary>
        /// Unit conforming
        /// </summary>
        /// <param name="unit">The present unit</param>
        protected override void ConformToUnit(Smu unit)
        {
            unchecked
            {
                base.ConformToUnit(unit);

                // Both commands must follow the new unit's channel before the values are
                // re-clipped.
                wnx.Buffer.Channel = unit.Channel;
                dv.Buffer.Channel = unit.Channel;

                    // conforming
                    SetSourceInRange(SourceSetting);
                // Compliance is conformed after the source, because its limit depends on the
                // source.
                ConformComplianceToSource();
            }
        }

        /// <summary>
        /// Output order setting getter
        /// </summary>
        /// <returns>Output order setting</returns>
        protected override int GetOutputOrder()
        {
            return wnx.Buffer.OutputNumber;
        }

        /// <summary>
        /// Output order setting setter
        /// </summary>
        /// <param name="value">Output order setting</param>
        protected override void SetOutputOrder(int value)
        {
            wnx.Buffer.OutputNumber = value;
        }

        /// <summary>
        /// Source range setting getter
        /// </summary>
        /// <returns>Source range setting</returns>
        protected override IDescriptor GetSourceRange()
        {
            unchecked
            {
                return SmuVsRanging.VsAuto;
            }
        }

        /// <summary>
        /// Source range setting setter
        /// </summary>
        /// <param name="value">Source range setting</param>
        protected override void SetSourceRange(IDescriptor value)
        {
            unchecked
            {
                ;
            }
        }

        /// <summary>
        /// Source ranges getter
        /// </summary>
        /// <returns>Range descriptor set</returns>
        protected override IDescriptorSet GetSourceRanges()
        {
            unchecked
            {
                return InstrumentalSetting.CreateDescriptorSet(SmuVsRanging.VsAuto.Name);
            }
        }

        /// <summary>
        /// Source setting getter
        /// </summary>
        /// <returns>Source setting</returns>
        protected override IQualifiedDouble GetSource()
        {
            unchecked
            {
                return Traits.CreateAutoRangingVsValue(SourceSetting);
            }
        }

        /// <summary>
        /// Source setting setter
        /// </summary>
        /// <param name="value">Source setting</param>
        protected override void SetSource(IQualifiedDouble value)
        {
            unchecked
            {
                SetSourceInRange(value.Value);
                // The source is clipped to the zero-compliance maximum, then the compliance is
                // limited by that source.
                ConformComplianceToSource();
            }
        }

        /// <summary>
        /// Source setting enumerator
        /// </summary>
        /// <returns>Source setting container</returns>
        protected override IQualifiedDouble[] GetSources()
        {
            unchecked
            {
                return Traits.GetTypicalVSources();
            }
        }

        /// <summary>
        /// Compliance range setting getter
        /// </summary>
        /// <returns>Compliance range setting</returns>
        protected override IDescriptor GetComplianceRange()
        {
            unchecked
            {
                return SmuImRanging.ImAuto;
            }
        }

        /// <summary>
        /// Compliance range setting setter
        /// </summary>
        /// <param name="value">Compliance range setting</param>
        protected override void SetComplianceRange(IDescriptor value)
        {
            unchecked
            {
                ;
            }
        }

        /// <summary>
        /// Compliance ranges getter
        /// </summary>
        /// <returns>Range descriptor set</returns>
        protected override IDescriptorSet GetComplianceRanges()
        {
            unchecked
            {
                return InstrumentalSetting.CreateDescriptorSet(SmuImRanging.ImAuto.Name);
            }
        }

        /// <summary>
        /// Compliance setting getter
        /// </summary>
        /// <returns>Compliance setting</returns>
        protected override IQualifiedDouble GetCompliance()
        {
            unchecked
            {
                return Traits.CreateAutoRangingIsValue(ComplianceSetting);
            }
        }

        /// <summary>
        /// Compliance setting setter
        /// </summary>
        /// <param name="value">Compliance setting</param>
        protected override void SetCompliance(IQualifiedDouble value)
        {
            unchecked
            {
                SetComplianceInRange(value.Value);
                // The compliance is clipped first, then the source is reduced to what it allows.
                ConformSourceToCompliance();
            }
        }

        /// <summary>
        /// Compliance setting enumerator
        /// </summary>
        /// <returns>Compliance setting container</returns>
        protected override IQualifiedDouble[] GetCompliances()
        {
            unchecked
            {
                return Traits.GetTypicalICompliances();
            }
        }

        /// <summary>
        /// Create an instance of SmuVsRangePredicate
        /// </summary>
        /// <returns>An instance of SmuVsRangePredicate</returns>
        protected override ISmuVsRangePredicate CreateRangePredicate()
        {
            // The spot predicate covers auto ranging only.
            return new SmuVSpotRangePredicate(Traits, SmuVsRanging.VsAuto);
        }

        private void SetSourceInRange(double value)
        {
            unchecked
            {
                // Uses the zero-compliance maximum, the widest source bound.
                SourceSetting = AbsClip(value, Traits.GetMaxVsFor(0));
            }
        }

        private void ConformComplianceToSource()
        {
            unchecked
            {
                // A higher source magnitude lowers the allowed compliance.
                ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxIsFor(SourceSetting));
            }
        }

        private void SetComplianceInRange(double value)
        {
            unchecked
            {
                // Uses the maximum at zero source, the widest compliance bound.
                ComplianceSetting = AbsClip(value, Traits.GetMaxIsFor(0));
            }
        }

        private void ConformSourceToCompliance()
        {
            unchecked
            {
                // A higher compliance lowers the allowed source magnitude.
                SourceSetting = AbsClip(SourceSetting, Traits.GetMaxVsFor(ComplianceSetting));
            }
        }
    }
}
