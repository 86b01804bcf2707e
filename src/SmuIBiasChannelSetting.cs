/*
 * Current-forcing SMU bias settings. The abstract base wires the SMU to the VI direct-sampler
 * factory and builds data decoders, either measuring both voltage and current or generating
 * current from the source setting. The pulsed subclass keeps pulse base, pulse peak and voltage
 * compliance mutually bounded: each setter clips its own value, then clips the dependent values in
 * a fixed order. Source and compliance ranges are fixed to auto, and the output order is fixed to
 * 1.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.TestServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
	public abstract class SmuIBiasChannelSetting : SmuBiasChannelSetting {

		protected abstract ISmuIsRangePredicate CreateRangePredicate();

		protected SmuIBiasChannelSetting(ISetupContext context, Smu smu)
			: base(context, smu, new SmuVIDirectSamplerFactory()) { }

		protected SmuIBiasChannelSetting(SmuIBiasChannelSetting x)
			: base(x) { }

		/// <summary>
		/// Both voltage and current are decoded from measured data.
		/// </summary>
		protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum) {
			ChannelDataDecoder[] decoders = new ChannelDataDecoder[]
				{ CreateVmDataDecoder(vDatum), CreateImDataDecoder(iDatum) };

			return decoders;
		}

		/// <summary>
		/// In this variant only voltage is decoded. The current comes from a generator built from
		/// the source setting and is returned through the out parameter.
		/// </summary>
		protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source) {
			source = CreateIsDataGenerator(iDatum);
			ChannelDataDecoder[] decoders = new ChannelDataDecoder[]
				{ CreateVmDataDecoder(vDatum) };

			return decoders;
		}

		/// <summary>
		/// Uses the Traits override, a fresh range predicate and the current source value.
		/// </summary>
		private ChannelDataGenerator CreateIsDataGenerator(DatumDescriptor iDatum) {
			return new SmuIBiasDataGenerator(iDatum, Traits, CreateRangePredicate(), GetSource().Value);
		}

	}

	public class SmuIPulseBiasChannelSetting : SmuIBiasChannelSetting, ISmuPulseOutputSetting, ISmuPulseBaseSetting {

		/// <summary>
		/// Starts as InstrumentalSetting.Fallback rather than null, so the delegate is not null
		/// before any handler is added.
		/// </summary>
		private EventHandler pulseSet;

		public SmuIPulseBiasChannelSetting(ISetupContext context, Smu smu)
			: base(context, smu) {
			pulseSet = InstrumentalSetting.Fallback;
		}

		/// <summary>
		/// ThrowForNull runs before the base copy constructor, so a null source throws first. Adopt
		/// runs after the handler field is set.
		/// </summary>
		public SmuIPulseBiasChannelSetting(SmuIBiasChannelSetting x)
			: base(Typesafe.ThrowForNull(x)) {
			pulseSet = InstrumentalSetting.Fallback;

			Adopt(this, x);
		}

		IQualifiedDouble ISmuPulseBaseSetting.PulseBase {
			get { return GetPulseBase(); }
			set { SetPulseBase(Typesafe.ThrowForNull(value)); }
		}

		IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases {
			get { return Traits.GetTypicalIPulseBases(); }
		}

		public event EventHandler PulseSet {
			add { pulseSet += value; }
			remove { pulseSet -= value; }
		}

		SmuPulseTimingTraits ISmuPulseOutputSetting.Timing {
			get { return Traits.GetPulseTimingForIPulsePeak(PulsePeakSetting).Value; }
		}

		/// <summary>
		/// The voltage range follows the compliance, while the current range follows the pulse
		/// peak.
		/// </summary>
		public override void PredicateVRange(ref double minimum, ref double maximum) {
			InstrumentalSetting.Map(SmuVsRangeNominalValueFinder.Find(Traits, ComplianceSetting), ref minimum, ref maximum);
		}

		public override void PredicateIRange(ref double minimum, ref double maximum) {
			InstrumentalSetting.Map(SmuIsRangeNominalValueFinder.Find(Traits, PulsePeakSetting), ref minimum, ref maximum);
		}

		/// <summary>
		/// Wraps the base traits in a new PulsedSmuTraits on each access. Every trait query in this
		/// class therefore goes through the pulsed wrapper.
		/// </summary>
		protected override SmuTraits Traits {
			get { return new PulsedSmuTraits(base.Traits); }
		}

		protected override bool TestSettingStillness() {
			return false;
		}

		protected override void CollectSetting(List<ICommandCache> commands) {
			base.CollectSetting(commands);
		}

		/// <summary>
		/// Clips the peak first, then bounds the base by the peak, and finally bounds the
		/// compliance by the base and then by the peak. The compliance is thus clipped against both
		/// pulse levels.
		/// </summary>
		protected override void ConformToUnit(Smu unit) {
			base.ConformToUnit(unit);

			SetPulsePeakInRange(PulsePeakSetting);
			ConformPulseBaseToPulsePeak();
			ConformComplianceToPulseBase();
			ConformComplianceToPulsePeak();
		}

		/// <summary>
		/// Uses the larger-magnitude level and only ever lowers the compliance. For example, with
		/// base 1 mA and peak 10 mA, the 10 mA level is used; a computed 5 V replaces 10 V, but a
		/// computed 20 V leaves 10 V.
		/// </summary>
		protected override void ConformToPower(double power) {
			double compliance = ComplianceSetting;
			ConformToPower(power, Math.Abs(PulseBaseSetting) < Math.Abs(PulsePeakSetting) ? PulsePeakSetting : PulseBaseSetting, ref compliance);

			if(Math.Abs(compliance) < Math.Abs(ComplianceSetting))
				ComplianceSetting = compliance;
		}

		/// <summary>
		/// Output order is fixed at 1, and the setter ignores its value.
		/// </summary>
		protected override int GetOutputOrder() {
			return 1;
		}

		protected override void SetOutputOrder(int value) {
			// Nop
		}

		/// <summary>
		/// The source range is always auto; the setter ignores its value, and the range set holds
		/// only that one entry.
		/// </summary>
		protected override IDescriptor GetSourceRange() {
			return SmuIsRanging.IsAuto;
		}

		protected override void SetSourceRange(IDescriptor value) {
			// Nop
		}

		protected override IDescriptorSet GetSourceRanges() {
			return InstrumentalSetting.CreateDescriptorSet(SmuIsRanging.IsAuto.Name);
		}

		/// <summary>
		/// Reports the peak at the resolution of the range chosen for both base and peak.
		/// </summary>
		protected override IQualifiedDouble GetSource() {
			return InstrumentalSetting.Qualify
				(PulsePeakSetting, PredicateIsRange(PulseBaseSetting, PulsePeakSetting).Resolution);
		}

		/// <summary>
		/// Follows the same order as ConformToUnit, starting from the requested peak.
		/// </summary>
		protected override void SetSource(IQualifiedDouble value) {
			SetPulsePeakInRange(value.Value);
			ConformPulseBaseToPulsePeak();
			ConformComplianceToPulseBase();
			ConformComplianceToPulsePeak();
		}

		protected override IQualifiedDouble[] GetSources() {
			return Traits.GetTypicalIPulsePeaks();
		}

		/// <summary>
		/// The compliance range is always VmAuto, with a single-entry range set.
		/// </summary>
		protected override IDescriptor GetComplianceRange() {
			return SmuVmRanging.VmAuto;
		}

		protected override void SetComplianceRange(IDescriptor value) {
			// Nop
		}

		protected override IDescriptorSet GetComplianceRanges() {
			return InstrumentalSetting.CreateDescriptorSet(SmuVmRanging.VmAuto.Name);
		}

		protected override IQualifiedDouble GetCompliance() {
			return Traits.CreateAutoRangingVsValue(ComplianceSetting);
		}

		/// <summary>
		/// Works in the opposite direction from SetSource: the compliance is clipped first, then
		/// base and peak are bounded by what the compliance allows.
		/// </summary>
		protected override void SetCompliance(IQualifiedDouble value) {
			SetComplianceInRange(value.Value);
			ConformPulseBaseToCompliance();
			ConformPulsePeakToCompliance();
		}

		protected override IQualifiedDouble[] GetCompliances() {
			return Traits.GetTypicalPulsedVCompliances();
		}

		protected IQualifiedDouble GetPulseBase() {
			return InstrumentalSetting.Qualify
				(PulseBaseSetting, PredicateIsRange(PulseBaseSetting, PulsePeakSetting).Resolution);
		}

		/// <summary>
		/// Bounds the base by the peak and the compliance by the base; the peak itself is left
		/// unchanged.
		/// </summary>
		protected void SetPulseBase(IQualifiedDouble value) {
			SetPulseBaseInRange(value.Value);
			ConformPulseBaseToPulsePeak();
			ConformComplianceToPulseBase();
		}

		/// <summary>
		/// The predicate is built from the pulse base as it is at call time.
		/// </summary>
		protected override ISmuIsRangePredicate CreateRangePredicate() {
			return new SmuIPulseSpotRangePredicate(Traits, SmuIsRanging.IsAuto, PulseBaseSetting);
		}

		/// <summary>
		/// Chooses the range from the larger magnitude; for example, base -2 mA with peak 1 mA uses
		/// 2 mA. If any exception is raised, it falls back to the range for the largest peak
		/// allowed at zero compliance.
		/// </summary>
		private SmuIsRange PredicateIsRange(double pulseBase, double pulsePeak) {
			try {
				return Traits.GetPulsedIsRange(SmuIsRanging.IsAuto, Math.Max(Math.Abs(pulseBase), Math.Abs(pulsePeak)));
			} catch {
				return Traits.GetPulsedIsRange(SmuIsRanging.IsAuto, Traits.GetMaxIPulsePeakForVCompliance(0));
			}
		}

		private double PulseBaseSetting { get { return 0; } set {} }
		private double PulsePeakSetting { get { return 0; } set {} }
		private double ComplianceSetting { get { return 0; } set {} }

		/// <summary>
		/// Clips against the largest base allowed at zero compliance, then re-qualifies at the
		/// resolution of the range covering base and peak.
		/// </summary>
		private void SetPulseBaseInRange(double value) {
			PulseBaseSetting =
				InstrumentalSetting.AbsClip(value, Traits.GetMaxIPulseBaseForVCompliance(0));
			PulseBaseSetting =
				InstrumentalSetting.Qualify(PulseBaseSetting, PredicateIsRange(PulseBaseSetting, PulsePeakSetting).Resolution).Value;
		}

		private void SetPulsePeakInRange(double value) {
			PulsePeakSetting =
				InstrumentalSetting.AbsClip(value, Traits.GetMaxIPulsePeakForVCompliance(0));
			PulsePeakSetting =
				InstrumentalSetting.Qualify(PulsePeakSetting, PredicateIsRange(PulseBaseSetting, PulsePeakSetting).Resolution).Value;
		}

		/// <summary>
		/// After AbsClip against the peak's limit, the base's sign is flipped when it opposes the
		/// peak; for example, base 2 mA with peak -5 mA becomes -2 mA. A zero product causes no
		/// flip.
		/// </summary>
		private void ConformPulseBaseToPulsePeak() {
			PulseBaseSetting =
				InstrumentalSetting.AbsClip(PulseBaseSetting, Traits.GetMaxIPulseBaseForIPulsePeak(PulsePeakSetting));

			if(PulseBaseSetting * PulsePeakSetting < 0)
				PulseBaseSetting *= -1;
		}

		private void ConformComplianceToPulseBase() {
			ComplianceSetting =
				InstrumentalSetting.AbsClip(ComplianceSetting, Traits.GetMaxVComplianceForIPulseBase(PulseBaseSetting));
		}

		private void ConformComplianceToPulsePeak() {
			ComplianceSetting =
				InstrumentalSetting.AbsClip(ComplianceSetting, Traits.GetMaxVComplianceForIPulsePeak(PulsePeakSetting));
		}

		/// <summary>
		/// Clips against both zero-current limits, so the result fits whichever limit is tighter.
		/// </summary>
		private void SetComplianceInRange(double value) {
			ComplianceSetting =
				InstrumentalSetting.AbsClip(InstrumentalSetting.AbsClip(value, Traits.GetMaxVComplianceForIPulseBase(0)), Traits.GetMaxVComplianceForIPulsePeak(0));
		}

		/// <summary>
		/// AbsClip bounds the base by the largest value the current compliance allows; the peak is
		/// bounded the same way below.
		/// </summary>
		private void ConformPulseBaseToCompliance() {
			PulseBaseSetting =
				InstrumentalSetting.AbsClip(PulseBaseSetting, Traits.GetMaxIPulseBaseForVCompliance(ComplianceSetting));
		}

		private void ConformPulsePeakToCompliance() {
			PulsePeakSetting =
				InstrumentalSetting.AbsClip(PulsePeakSetting, Traits.GetMaxIPulsePeakForVCompliance(ComplianceSetting));
		}

	}

}
