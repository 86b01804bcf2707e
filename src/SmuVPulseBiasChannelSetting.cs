/*
 * Keeps the settings of an SMU channel that outputs a voltage pulse from a base level to a peak
 * level under a current compliance. These settings are exposed through the pulse-output and
 * pulse-base interfaces and through the generic source and compliance accessors. Each setter
 * follows the same pattern: clip the new value against its limit from the pulsed traits, then run
 * Conform steps that clip the other values against limits derived from it. Source and compliance
 * ranges are fixed at auto, and the voltage range and its resolution are chosen from the larger
 * magnitude of base and peak. Traits wraps the base traits in PulsedSmuTraits on every access, so
 * every limit query here uses pulsed limits.
 */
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
    /// <summary>
    /// Instrumental settings for SMUs equipped for V pulsed bias
    /// </summary>
    public class SmuVPulseBiasChannelSetting : SmuVBiasChannelSetting, ISmuPulseOutputSetting, ISmuPulseBaseSetting
    {
        // members
        private EventHandler pulseSet;

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="context">The test setup context</param>
        /// <param name="smu">The SMU</param>
        public SmuVPulseBiasChannelSetting(
            ISetupContext context,
            Smu smu)
            : base(context, smu)
        {
            // pulseSet starts out holding Fallback as its handler, and handlers added through
            // PulseSet are combined with it.
            this.pulseSet = Fallback;
        }

        /// <summary>
        /// Conversion constructor from the VI bias SMU setting
        /// </summary>
        /// <param name="x">The VI bias SMU setting</param>
        public SmuVPulseBiasChannelSetting(SmuVBiasChannelSetting x)
            : base(Typesafe.ThrowForNull(x))
        {
            // pulseSet is assigned before Adopt runs, so it already holds Fallback during
            // adoption.
            this.pulseSet = Fallback;

            Adopt(this, x);

            // x becomes unusable
        }

        /// <summary>
        /// ISmuPulseBaseSetting.PulseBase implementation
        /// </summary>
        IQualifiedDouble ISmuPulseBaseSetting.PulseBase
        {
            get
            {
                unchecked
                {
                    // The base is qualified with the resolution of the range covering both base
                    // and peak, not base alone.
                    return GetPulseBase();
                }
            }
            set
            {
                unchecked
                {
                    // After the value passes through Typesafe.ThrowForNull, SetPulseBase clips it
                    // and then conforms it to the peak and the compliance to it.
                    SetPulseBase(Typesafe.ThrowForNull(value));
                }
            }
        }

        /// <summary>
        /// ISmuPulseBaseSetting.PulseBases implementation
        /// </summary>
        IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases
        {
            get
            {
                // Typical base values come from the pulsed traits, unrelated to the current peak
                // or compliance.
                return Traits.GetTypicalVPulseBases();
            }
        }

        /// <summary>
        /// ISmuPulseOutputSetting.PulseSet implementation
        /// </summary>
        public event EventHandler PulseSet
        {
            add
            {
                unchecked
                {
                    // Added handlers are combined into the same delegate that holds Fallback; no
                    // lock is taken here.
                    pulseSet += value;
                }
            }
            remove
            {
                unchecked
                {
                    pulseSet -= value;
                }
            }
        }

        /// <summary>
        /// ISmuPulseOutputSetting.Timing implementation
        /// </summary>
        SmuPulseTimingTraits ISmuPulseOutputSetting.Timing
        {
            get
            {
                unchecked
                {
                    // Timing depends only on the compliance, so changing the compliance can change
                    // the timing reported here.
                    return Traits.GetPulseTimingForICompliance(ComplianceSetting).Value;
                }
            }
        }

        /// <summary>
        /// IntrinsicSetting<Smu>.PredicateVRange implementation
        /// </summary>
        /// <param name="minimum">The minimum</param>
        /// <param name="maximum">The maximum</param>
        public override void PredicateVRange(ref double minimum, ref double maximum)
        {
            // Only the pulse peak picks the voltage range nominal here; the base is not
            // considered.
            Map(SmuVsRangeNominalValueFinder.Find(Traits, PulsePeakSetting), ref minimum, ref maximum);
        }

        /// <summary>
        /// IntrinsicSetting<Smu>.PredicateIRange implementation
        /// </summary>
        /// <param name="minimum">The minimum</param>
        /// <param name="maximum">The maximum</param>
        public override void PredicateIRange(ref double minimum, ref double maximum)
        {
            // The current range nominal is derived from the compliance value.
            Map(SmuIsRangeNominalValueFinder.Find(Traits, ComplianceSetting), ref minimum, ref maximum);
        }

        /// <summary>
        /// IntrinsicSetting<Smu>.Traits override
        /// </summary>
        protected override SmuTraits Traits
        {
            get
            {
                // A new PulsedSmuTraits is created on each read and is not cached, so each call in
                // this class gets its own wrapper.
                return new PulsedSmuTraits(base.Traits);
            }
        }

        /// <summary>
        /// Test setting uniquely identifies setting or not identifies
        /// </summary>
        /// <returns>True if the former</returns>
        protected override bool TestSettingStillness()
        {
            unchecked
            {
                // Always reports that the setting does not uniquely identify itself.
                return false;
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
                // Only the base's commands are collected; this class adds none of its own.
                base.CollectSetting(commands);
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

                // conforming
                SetPulsePeakInRange(PulsePeakSetting);
                // The peak is clipped first because the base limit depends on the peak. Compliance
                // is then clipped against the base limit and the peak limit in turn, so the
                // tighter of the two applies.
                ConformPulseBaseToPulsePeak();
                ConformComplianceToPulseBase();
                ConformComplianceToPulsePeak();
            }
        }

        /// <summary>
        /// Conform to the specified channel power
        /// </summary>
        /// <remarks>
        /// The larger of pulse base and pulse peak is considered.
        /// </remarks>
        /// <param name="power">The channel power</param>
        protected override void ConformToPower(double power)
        {
            unchecked
            {
                double compliance = ComplianceSetting;
                // The level with the larger magnitude decides the power limit. For example, base
                // −2 and peak 5 give |−2| < |5|, so 5 is used; on a tie the base is used.
                ConformToPower(power, Math.Abs(PulseBaseSetting) < Math.Abs(PulsePeakSetting) ? PulsePeakSetting : PulseBaseSetting, ref compliance);

                // Compliance is only ever lowered here. If the power allows 0.02 while compliance
                // is 0.1, it becomes 0.02; if the power allows 0.2, 0.1 stays.
                if (Math.Abs(compliance) < Math.Abs(ComplianceSetting))
                {
                    ComplianceSetting = compliance;
                }
            }
        }

        /// <summary>
        /// Output order setting getter
        /// </summary>
        /// <returns>Output order setting</returns>
        protected override int GetOutputOrder()
        {
            // Output order is fixed at 1, and SetOutputOrder ignores its value.
            return 1;
        }

        /// <summary>
        /// Output order setting setter
        /// </summary>
        /// <param name="value">Output order setting</param>
        protected override void SetOutputOrder(int value)
        {
            ;
        }

        /// <summary>
        /// Source range setting getter
        /// </summary>
        /// <returns>Source range setting</returns>
        protected override IDescriptor GetSourceRange()
        {
            // The source range is always auto, so the setter below does nothing.
            return SmuVsRanging.VsAuto;
        }

        /// <summary>
        /// Source range setting setter
        /// </summary>
        /// <param name="value">Source range setting</param>
        protected override void SetSourceRange(IDescriptor value)
        {
            unchecked
            {
                // no operation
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
                // The set offers just the one auto range.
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
                // The reported source is the pulse peak, qualified with the resolution of the
                // range that covers both base and peak.
                return Qualify(PulsePeakSetting, PredicateVsRange(PulseBaseSetting, PulsePeakSetting).Resolution);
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
                // Setting the source sets the peak, then runs the same chain ConformToUnit uses:
                // base to peak, then compliance to base and to peak.
                SetPulsePeakInRange(value.Value);
                ConformPulseBaseToPulsePeak();
                ConformComplianceToPulseBase();
                ConformComplianceToPulsePeak();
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
                // Typical sources are the typical pulse peaks from the pulsed traits.
                return Traits.GetTypicalVPulsePeaks();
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
                // Compliance range is always auto; the setter below ignores its argument.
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
                // Compliance is reported as an auto-ranging pulsed current value built from the
                // stored compliance.
                return Traits.CreateAutoRangingPulsedIsValue(ComplianceSetting);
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
                // Here the chain runs the other way: the new compliance is clipped first, then the
                // base and the peak are clipped to the voltage limits for that compliance. Voltage
                // setters pull the compliance down, while this setter pulls the voltages down.
                SetComplianceInRange(value.Value);
                ConformPulseBaseToCompliance();
                ConformPulsePeakToCompliance();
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
                // Typical compliances come from the pulsed current list of the traits.
                return Traits.GetTypicalPulsedICompliances();
            }
        }

        protected IQualifiedDouble GetPulseBase()
        {
            // Same qualification as the PulseBase getter: the resolution comes from the range
            // covering both levels.
            return Qualify(PulseBaseSetting, PredicateVsRange(PulseBaseSetting, PulsePeakSetting).Resolution);
        }

        protected void SetPulseBase(IQualifiedDouble value)
        {
            // Unlike SetSource, this leaves the peak untouched and re-checks the compliance only
            // against the base.
            SetPulseBaseInRange(value.Value);
            ConformPulseBaseToPulsePeak();
            ConformComplianceToPulseBase();
        }

        /// <summary>
        /// Create an instance of SmuVsRangePredicate
        /// </summary>
        /// <returns>An instance of SmuVsRangePredicate</returns>
        protected override ISmuVsRangePredicate CreateRangePredicate()
        {
            // The predicate is built with the base as it stands when this is called, so it does
            // not follow later base changes.
            return new SmuVPulseSpotRangePredicate(Traits, SmuVsRanging.VsAuto, PulseBaseSetting);
        }

        private SmuVsRange PredicateVsRange(double pulseBase, double pulsePeak)
        {
            unchecked
            {
                try
                {
                    // The range is chosen for the larger magnitude. For example, base 3 and peak
                    // −10 give max(3, 10) = 10.
                    return Traits.GetVsRange(SmuVsRanging.VsAuto, Math.Max(Math.Abs(pulseBase), Math.Abs(pulsePeak)));
                }
                catch
                {
                    // If the lookup throws for any reason, the range for Traits.GetMaxVsFor(0) is
                    // used instead.
                    return Traits.GetVsRange(SmuVsRanging.VsAuto, Traits.GetMaxVsFor(0));
                }
            }
        }

        private double PulseBaseSetting
        {
            get
            {
                unchecked
                {
                    return 0;
                }
            }

            set
            {
                unchecked
                {
                }
            }
        }

        private double PulsePeakSetting
        {
            get
            {
                unchecked
                {
                    return 0;
                }
            }

            set
            {
                unchecked
                {
                }
            }
        }

        private double ComplianceSetting
        {
            get
            {
                unchecked
                {
                    return 0;
                }
            }

            set
            {
                unchecked
                {
                }
            }
        }

        private void SetPulseBaseInRange(double value)
        {
            unchecked
            {
                // The value is clipped against the base limit for compliance 0, then re-qualified
                // with the resolution of the range covering base and peak, and only the resulting
                // Value is kept.
                PulseBaseSetting = AbsClip(value, Traits.GetMaxVPulseBaseForICompliance(0));
                PulseBaseSetting = Qualify(PulseBaseSetting, PredicateVsRange(PulseBaseSetting, PulsePeakSetting).Resolution).Value;
            }
        }

        private void SetPulsePeakInRange(double value)
        {
            unchecked
            {
                // Same two steps as for the base, using the peak limit for compliance 0.
                PulsePeakSetting = AbsClip(value, Traits.GetMaxVPulsePeakForICompliance(0));
                PulsePeakSetting = Qualify(PulsePeakSetting, PredicateVsRange(PulseBaseSetting, PulsePeakSetting).Resolution).Value;
            }
        }

        private void ConformPulseBaseToPulsePeak()
        {
            unchecked
            {
                // The base is clipped against the limit that the current peak allows.
                PulseBaseSetting = AbsClip(PulseBaseSetting, Traits.GetMaxVPulseBaseForVPulsePeak(PulsePeakSetting));

                // Opposite signs give a negative product. If the larger magnitude then exceeds
                // MaxBipolarPulsedVs, the base's sign is flipped. For example, base −3 and peak 20
                // with a limit of 10 give −60 < 0 and 20 > 10, so the base becomes 3. A zero base
                // or peak never flips.
                if (PulseBaseSetting * PulsePeakSetting < 0 && Math.Abs(AbsMax(PulseBaseSetting, PulsePeakSetting)) > Traits.MaxBipolarPulsedVs)
                {
                    PulseBaseSetting *= -1;
                }
            }
        }

        private void ConformComplianceToPulseBase()
        {
            unchecked
            {
                // Compliance is clipped against the current that the base voltage allows.
                ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxIComplianceForVPulseBase(PulseBaseSetting));
            }
        }

        private void ConformComplianceToPulsePeak()
        {
            unchecked
            {
                // Compliance is clipped against the current that the peak voltage allows.
                ComplianceSetting = AbsClip(ComplianceSetting, Traits.GetMaxIComplianceForVPulsePeak(PulsePeakSetting));
            }
        }

        private void SetComplianceInRange(double value)
        {
            unchecked
            {
                // Both zero-voltage current limits are applied in turn, so the tighter one bounds
                // the result.
                ComplianceSetting = AbsClip(AbsClip(value, Traits.GetMaxIComplianceForVPulseBase(0)), Traits.GetMaxIComplianceForVPulsePeak(0));
            }
        }

        private void ConformPulseBaseToCompliance()
        {
            unchecked
            {
                // The base is clipped against the base limit for the new compliance.
                PulseBaseSetting = AbsClip(PulseBaseSetting, Traits.GetMaxVPulseBaseForICompliance(ComplianceSetting));
            }
        }

        private void ConformPulsePeakToCompliance()
        {
            unchecked
            {
                // The peak is clipped against the peak limit for the new compliance.
                PulsePeakSetting = AbsClip(PulsePeakSetting, Traits.GetMaxVPulsePeakForICompliance(ComplianceSetting));
            }
        }
    }
}
