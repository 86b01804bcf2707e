/*
 * Holds the settings of an SMU channel that drives the primary sweep of a tracer test and turns
 * them into instrument commands. Concrete subclasses store start, stop, compliance and ranges.
 * This base wraps them in locked interface accessors that clip start and stop to the polarity
 * limitation and, for log sweeps, bring both ends to one sign. Per-channel commands (Ssr, Fl, Cmm,
 * Aad, Ri, Rv) and the direct sampler's commands are handed out in a fixed order by
 * CollectSetting. Read and Write move the settings through a keyed set, and the Select methods
 * choose which data decoders the channel feeds.
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
 using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
	/// <remarks>
	/// Use the <see cref="SmuPrimarySweepChannelSetting" /> class to configure SMU setups.
	/// Constructor of <see cref="SmuPrimarySweepChannelSetting" /> class is protected.
	/// </remarks>
	public abstract class SmuPrimarySweepChannelSetting : ChannelSetting<Smu>, ISmuPrimarySweepChannelSetting,
			ISmuOperationRangePredicate, IOutputOrderPredicate, ISmuDirectSamplingOperator,
			ISmuDirectSampling, IPolarityFilter {
		/// <summary>
		/// Null when the unit is an AsHrSmu; otherwise it is the first command CollectSetting adds.
		/// </summary>
		private Command<Ssr> ssr;
		private Command<Fl> fl;
		/// <summary>
		/// SelectVI and ConformToUnit reset its mode to ForceValue; SelectV and SelectI change it.
		/// </summary>
		private Command<Cmm> cmm;
		/// <summary>
		/// Created with AdcType.HsAdc; CreateImDataDecoder reads this type to pick the context's
		/// Ait setting.
		/// </summary>
		private Command<Aad> aad;
		/// <summary>
		/// Starts at auto ranging, but SetIVRange replaces the ranging with a fixed one each time
		/// CollectSetting runs.
		/// </summary>
		protected Command<Ri> ri;
		protected Command<Rv> rv;
		/// <summary>
		/// Supplies the sweep setting (mode, step count, interlacing) read by the step, interlacing
		/// and sign-conforming code; copies share it.
		/// </summary>
		protected readonly ISmuSweepPredicate stepping;
		/// <summary>
		/// Pairs the factory with a switch wrapping the sampler it created for this context and
		/// unit; copies share the same switch.
		/// </summary>
		private KeyValuePair<ISmuDirectSamplerFactory, SmuDirectSamplingSwitch> sampling;
		/// <summary>
		/// Clips start and stop values to the configured LimitationByPolarity.
		/// </summary>
		private PolarityFilter polarityFilter;
		private readonly SweepModeDescriptorMap sweepModes;
		public abstract void PredicateVRange(ref Double minimum, ref Double maximum);
		public abstract void PredicateIRange(ref Double minimum, ref Double maximum);
		protected abstract void PredicateInterlacedSweepRange(out Double start, out Double stop);

		protected abstract Boolean TestSettingStillness();

		protected abstract Int32 GetOutputOrder();
		protected abstract void SetOutputOrder(Int32 value);

		protected abstract IDescriptor GetSweepRange();
		protected abstract void SetSweepRange(IDescriptor value);
		protected abstract IDescriptorSet GetSweepRanges();

		protected abstract IQualifiedDouble GetStart();
		protected abstract void SetStart(IQualifiedDouble value);
		protected abstract IQualifiedDouble[] GetStarts();

		protected abstract IQualifiedDouble GetStop();
		protected abstract void SetStop(IQualifiedDouble value);
		protected abstract IQualifiedDouble[] GetStops();

		protected abstract IQualifiedDouble CreateAutoRangingStep();
		protected abstract IQualifiedDouble CreateSource(Int32 count);

		protected abstract IDescriptor GetComplianceRange();
		protected abstract void SetComplianceRange(IDescriptor value);
		protected abstract IDescriptorSet GetComplianceRanges();

		protected abstract IQualifiedDouble GetCompliance();
		protected abstract void SetCompliance(IQualifiedDouble value);
		protected abstract IQualifiedDouble[] GetCompliances();

		protected abstract IQualifiedDouble GetPowerCompliance();
		protected abstract void SetPowerCompliance(IQualifiedDouble value);
		protected abstract IQualifiedDouble[] GetPowerCompliances();

		protected abstract ChannelDataDecoder[] CreateDecoders(
			DatumDescriptor vDatum, DatumDescriptor iDatum);
		protected abstract ChannelDataDecoder[] CreateDecoders(
			DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source);

		/// <summary>
		/// Throws on a null stepping or samplerFactory. The sampler is created once here;
		/// ConformToUnit later reassigns it rather than recreating it.
		/// </summary>
		protected SmuPrimarySweepChannelSetting(ISetupContext context, Smu smu,
				ISmuSweepPredicate stepping, ISmuDirectSamplerFactory samplerFactory)
				: base(context, smu) {
			this.ssr = ((smu as AsHrSmu) == null)
				? new Command<Ssr>(
						new Ssr(smu.Channel, Switch.Off))
				: null;
			this.fl = new Command<Fl>(
				new Fl(Switch.Off, new Channel[] { smu.Channel }));
			this.cmm = new Command<Cmm>();
			this.cmm.Buffer.Channel = smu.Channel;
			this.cmm.Buffer.Mode = Cmm.Modes.ForceValue;
			this.aad = new Command<Aad>();
			this.aad.Buffer.Channel = smu.Channel;
			this.aad.Buffer.AdcType = AdcType.HsAdc;
			this.ri = new Command<Ri>();
			this.ri.Buffer.Channel = smu.Channel;
			this.ri.Buffer.Ranging = SmuImRanging.ImAuto;
			this.rv = new Command<Rv>();
			this.rv.Buffer.Channel = smu.Channel;
			this.rv.Buffer.Ranging = SmuVmRanging.VmAuto;
			this.stepping = Typesafe.ThrowForNull(stepping);
			this.sampling = new KeyValuePair<ISmuDirectSamplerFactory, SmuDirectSamplingSwitch>(
				samplerFactory, new SmuDirectSamplingSwitch(
						Typesafe.ThrowForNull(samplerFactory).Create(context, smu)));
			this.polarityFilter = new PolarityFilter();
			this.sweepModes = new SweepModeDescriptorMap();
		}

		/// <summary>
		/// Commands are cloned so the copy can change them on its own, while stepping and sampling
		/// are shared with the source; the copy gets its own polarity filter with the same limitation.
		/// </summary>
		protected SmuPrimarySweepChannelSetting(SmuPrimarySweepChannelSetting x)
				: base(x) {
			this.ssr = (x.ssr == null) ? null : Typesafe.Clone(x.ssr);
			this.fl = Typesafe.Clone(x.fl);
			this.cmm = Typesafe.Clone(x.cmm);
			this.aad = Typesafe.Clone(x.aad);
			this.ri = Typesafe.Clone(x.ri);
			this.rv = Typesafe.Clone(x.rv);
			this.stepping = x.stepping;
			this.sampling = x.sampling;
			this.polarityFilter = new PolarityFilter { LimitationByPolarity = x.polarityFilter.LimitationByPolarity };
		}

		/// <summary>
		/// The explicit interface members below take the base's sync lock around each subclass
		/// call, and their setters reject null.
		/// </summary>
		IDescriptor ISmuPrimarySweepChannelSetting.SweepRange {
			get {
				lock (this.sync) {
					return GetSweepRange();
				}
			}
			set {
				lock (this.sync) {
					SetSweepRange(Typesafe.ThrowForNull(value));
				}
			}
		}

		IDescriptorSet ISmuPrimarySweepChannelSetting.SweepRanges {
			get {
				lock (this.sync) {
					return GetSweepRanges();
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.Start {
			get {
				lock (this.sync) {
					return GetStart();
				}
			}
			set {
				lock (this.sync) {
					// The new start is clipped first. The stop is then flipped if needed, with the
					// start as pivot, so a log sweep keeps the start's sign.
					SetStart(this.polarityFilter.Clip(Typesafe.ThrowForNull(value)));
					ConformStopToSweepMode();
				}
			}
		}

		/// <summary>
		/// Candidate starts from the subclass pass through the same polarity filter that clips
		/// assigned values.
		/// </summary>
		IQualifiedDouble[] ISmuPrimarySweepChannelSetting.Starts {
			get {
				lock (this.sync) {
					return this.polarityFilter.Clip(GetStarts());
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.Stop {
			get {
				lock (this.sync) {
					return GetStop();
				}
			}
			set {
				lock (this.sync) {
					// Mirror of the Start setter: the stop is stored first and becomes the pivot
					// that the start is brought in line with.
					SetStop(this.polarityFilter.Clip(Typesafe.ThrowForNull(value)));
					ConformStartToSweepMode();
				}
			}
		}

		IQualifiedDouble[] ISmuPrimarySweepChannelSetting.Stops {
			get {
				lock (this.sync) {
					return this.polarityFilter.Clip(GetStops());
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.Step {
			get {
				lock (this.sync) {
					return GetStep();
				}
			}
		}

		IDescriptor ISmuPrimarySweepChannelSetting.ComplianceRange {
			get {
				lock (this.sync) {
					return GetComplianceRange();
				}
			}
			set {
				lock (this.sync) {
					SetComplianceRange(Typesafe.ThrowForNull(value));
				}
			}
		}

		IDescriptorSet ISmuPrimarySweepChannelSetting.ComplianceRanges {
			get {
				lock (this.sync) {
					return GetComplianceRanges();
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.Compliance {
			get {
				lock (this.sync) {
					return GetCompliance();
				}
			}
			set {
				lock (this.sync) {
					SetCompliance(Typesafe.ThrowForNull(value));
				}
			}
		}

		IQualifiedDouble[] ISmuPrimarySweepChannelSetting.Compliances {
			get {
				lock (this.sync) {
					return GetCompliances();
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.PowerCompliance {
			get {
				lock (this.sync) {
					return GetPowerCompliance();
				}
			}
			set {
				lock (this.sync) {
					SetPowerCompliance(Typesafe.ThrowForNull(value));
					// After a power compliance change, the sweep ends are rechecked against the
					// log-sweep sign rule with no pivot, so the end with the larger magnitude
					// decides.
					ConformSweepRangeToSweepMode();
				}
			}
		}

		IQualifiedDouble[] ISmuPrimarySweepChannelSetting.PowerCompliances {
			get {
				lock (this.sync) {
					return GetPowerCompliances();
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepChannelSetting.OutputVoltageComparison {
			get {
				lock (this.sync) {
					return GetOutputVoltageComparison();
				}
			}
			set {
				lock (this.sync) {
					SetOutputVoltageComparison(Typesafe.ThrowForNull(value));
				}
			}
		}

		public IQualifiedDouble OutputVoltageComparison {
			get { return GetOutputVoltageComparison(); }
			set { SetOutputVoltageComparison(Typesafe.ThrowForNull(value)); }
		}
		IQualifiedDouble[] ISmuPrimarySweepChannelSetting.OutputVoltageComparisons {
			get {
				lock (this.sync) {
					return GetOutputVoltageComparisons();
				}
			}
		}

		public Int32 OutputOrder {
			get { return GetOutputOrder(); }
			set { SetOutputOrder(value); }
		}

		Boolean ISmuDirectSampling.Supporting {
			get {
				lock (this.sync) {
					// Reports whether the switch can operate the sampler for the current unit.
					return this.sampling.Value.Operable;
				}
			}
		}

		Boolean ISmuDirectSampling.Enabled {
			get {
				lock (this.sync) {
					return this.sampling.Value.Enabled;
				}
			}
			set {
				lock (this.sync) {
					this.sampling.Value.Enabled = value;
				}
			}
		}

		ISmuDirectSamplerSetting ISmuDirectSampling.Setting {
			get { return this.sampling.Value.Sampler; }
		}

		ISmuDirectSamplerBuffer<Double, Double> ISmuDirectSampling.Buffer {
			get { return this.sampling.Value.Sampler; }
		}

		/// <summary>
		/// Applies the log-sweep sign rule with no pivot, as the power compliance setter does.
		/// </summary>
		public void ConformToSweepMode() {
			ConformSweepRangeToSweepMode();
		}

		/// <summary>
		/// The subclass decodes both quantities and may also provide a generator for the forced
		/// values; the Cmm mode returns to ForceValue.
		/// </summary>
		public void SelectVI(DatumDescriptor vDatum, DatumDescriptor iDatum, out Channel channel,
				out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator) {
			Typesafe.ThrowForNull(vDatum);
			Typesafe.ThrowForNull(iDatum);
			channel = Unit.Channel;
			decoders = CreateDecoders(vDatum, iDatum, out generator);
			cmm.Buffer.Mode = Cmm.Modes.ForceValue;
		}

		/// <summary>
		/// Only voltage is decoded, no generator is given, and the Cmm mode becomes ForceCurrent;
		/// SelectI is the counterpart, using ForceVoltage.
		/// </summary>
		public void SelectV(DatumDescriptor vDatum, out Channel channel,
				out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator) {
			channel = Unit.Channel;
			decoders = new ChannelDataDecoder[] {
				CreateVmDataDecoder(Typesafe.ThrowForNull(vDatum)) };
			generator = null;
			cmm.Buffer.Mode = Cmm.Modes.ForceCurrent;
		}

		public void SelectI(DatumDescriptor iDatum, out Channel channel,
				out ChannelDataDecoder[] decoders, out ChannelDataGenerator generator) {
			channel = Unit.Channel;
			decoders = new ChannelDataDecoder[] {
				CreateImDataDecoder(Typesafe.ThrowForNull(iDatum)) };
			generator = null;
			cmm.Buffer.Mode = Cmm.Modes.ForceVoltage;
		}

		public Boolean TestStillness() {
			return TestSettingStillness();
		}

		/// <summary>
		/// The polarity and output voltage comparison entries are applied only when present; the
		/// other four are read unconditionally. Values go straight to the protected setters, so
		/// they skip the clipping and sign conforming the interface setters perform. Setting the
		/// polarity first still clips the start and stop already held.
		/// </summary>
		public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.SweepChannelEntry> xfer) {
			ISetReader set = null;
			xfer.IO.Get(xfer.Entry.ToString(), ref set);

			IElementReader<LimitationByPolarity> polarity = null;
			set.Get(xfer.Entry.LimitationByPolarity.ToString(), ref polarity);
			if (polarity != null) {
				SetLimitationByPolarity(polarity.Read(new EnumParser<LimitationByPolarity>()));
			}

			IElementReader<IQualifiedDouble> ovc = null;
			set.Get(xfer.Entry.OutputVoltageComparison.ToString(), ref ovc);
			if (ovc != null) {
				SetOutputVoltageComparison(ovc.Read(new QualifiedDoubleValueParser()));
			}

			IElementReader<IQualifiedDouble> powerCompliance = null;
			set.Get(xfer.Entry.PowerCompliance.ToString(), ref powerCompliance);
			// Power compliance, compliance, stop and start are applied in the same order Adopt
			// uses.
			SetPowerCompliance(powerCompliance.Read(new QualifiedDoubleValueParser()));

			IElementReader<IQualifiedDouble> compliance = null;
			set.Get(xfer.Entry.Compliance.ToString(), ref compliance);
			SetCompliance(compliance.Read(new QualifiedDoubleValueParser()));

			IElementReader<IQualifiedDouble> stop = null;
			set.Get(xfer.Entry.Stop.ToString(), ref stop);
			SetStop(stop.Read(new QualifiedDoubleValueParser()));

			IElementReader<IQualifiedDouble> start = null;
			set.Get(xfer.Entry.Start.ToString(), ref start);
			SetStart(start.Read(new QualifiedDoubleValueParser()));
		}

		/// <summary>
		/// Start, stop, compliance and power compliance are always written. The two optional
		/// entries are written only when they differ from their defaults (a comparison value of
		/// zero, polarity Off), which matches what Read treats as optional.
		/// </summary>
		public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.SweepChannelEntry> xfer) {
			ISetWriter set = null;
			xfer.IO.Get(xfer.Entry.ToString(), ref set);

			IElementWriter<IQualifiedDouble> start = null;
			set.Get(xfer.Entry.Start.ToString(), ref start);
			start.Write(new QualifiedDoubleValueTextizer(), GetStart());

			IElementWriter<IQualifiedDouble> stop = null;
			set.Get(xfer.Entry.Stop.ToString(), ref stop);
			stop.Write(new QualifiedDoubleValueTextizer(), GetStop());

			IElementWriter<IQualifiedDouble> compliance = null;
			set.Get(xfer.Entry.Compliance.ToString(), ref compliance);
			compliance.Write(new QualifiedDoubleValueTextizer(), GetCompliance());

			IElementWriter<IQualifiedDouble> powerCompliance = null;
			set.Get(xfer.Entry.PowerCompliance.ToString(), ref powerCompliance);
			powerCompliance.Write(new QualifiedDoubleValueTextizer(), GetPowerCompliance());

			if (GetOutputVoltageComparison().Value != 0.0) {
				IElementWriter<IQualifiedDouble> ovc = null;
				set.Get(xfer.Entry.OutputVoltageComparison.ToString(), ref ovc);
				ovc.Write(new QualifiedDoubleValueTextizer(), GetOutputVoltageComparison());
			}

			if (GetLimitationByPolarity() != LimitationByPolarity.Off) {
				IElementWriter<LimitationByPolarity> polarity = null;
				set.Get(xfer.Entry.LimitationByPolarity.ToString(), ref polarity);
				polarity.Write(new EnumTextizer<LimitationByPolarity>(), GetLimitationByPolarity());
			}
		}

		ISmuDirectSamplerOperation ISmuDirectSamplingOperator.Operation {
			get { return this.sampling.Value.Sampler; }
		}

		/// <summary>
		/// Returns this so calls can be chained; Resume does the same.
		/// </summary>
		ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Suspend() {
			this.sampling.Value.Suspend();
			return this;
		}

		ISmuDirectSamplingOperator ISmuDirectSamplingOperator.Resume() {
			this.sampling.Value.Resume();
			return this;
		}

		LimitationByPolarity IPolarityFilter.LimitationByPolarity {
			get {
				lock (this.sync) {
					return GetLimitationByPolarity();
				}
			}
			set {
				lock (this.sync) {
					SetLimitationByPolarity(value);
				}
			}
		}

		/// <summary>
		/// Virtual so subclasses can report traits other than the unit's own; SetIVRange reads it.
		/// </summary>
		protected virtual SmuTraits Traits {
			get { return this.unit.Traits; }
		}

		/// <summary>
		/// Commands are added in a fixed order. SetIVRange runs just before ri and rv are added, so
		/// they carry the fixed ranging for the current unit model.
		/// </summary>
		protected override void CollectSetting(List<ICommandCache> commands) {
			if (this.ssr != null) { commands.Add(this.ssr); }
			commands.Add(this.fl);
			commands.Add(this.cmm);
			commands.Add(this.aad);
			SetIVRange();
			commands.Add(this.ri);
			commands.Add(this.rv);
			this.sampling.Value.Sampler.Collect(commands);
		}

		/// <summary>
		/// Ssr and Fl are rebuilt because they take the channel at construction. The other commands
		/// only get the new channel, and the sampler switch is pointed at the new unit.
		/// </summary>
		protected override void ConformToUnit(Smu unit) {
			this.ssr = ((unit as AsHrSmu) == null)
				? new Command<Ssr>(
						new Ssr(unit.Channel, Switch.Off))
				: null;
			this.fl = new Command<Fl>(
				new Fl(Switch.Off, new Channel[] { unit.Channel }));
			this.cmm.Buffer.Channel = unit.Channel;
			this.cmm.Buffer.Mode = Cmm.Modes.ForceValue;
			this.aad.Buffer.Channel = unit.Channel;
			this.ri.Buffer.Channel = unit.Channel;
			this.rv.Buffer.Channel = unit.Channel;
			this.sampling.Value.Assign(unit);
		}

		protected IQualifiedDouble GetOutputVoltageComparison() {
			return SetupIntrinsic.CreateOutputVoltageComparisonOff();
		}

		protected void SetOutputVoltageComparison(IQualifiedDouble value) {
		}

		protected LimitationByPolarity GetLimitationByPolarity() {
			return this.polarityFilter.LimitationByPolarity;
		}

		/// <summary>
		/// Changing the limitation re-clips the current start and stop, so the held values are
		/// brought within the new polarity.
		/// </summary>
		protected void SetLimitationByPolarity(LimitationByPolarity limitationByPolarity) {
			this.polarityFilter.LimitationByPolarity = limitationByPolarity;
			SetStart(this.polarityFilter.Clip(GetStart()));
			SetStop(this.polarityFilter.Clip(GetStop()));
		}

		protected IQualifiedDouble[] GetOutputVoltageComparisons() {
			return Unit.Traits.GetTypicalOutputVoltageComparisons();
		}

		/// <summary>
		/// Only linear sweeps have a step. It is derived from the current start, the current stop
		/// and the sweep setting's step count, and is stored in an auto-ranging value from the
		/// subclass. Any other mode yields an invalid value.
		/// </summary>
		protected IQualifiedDouble GetStep() {
			ISweepSetting setting = this.stepping.PredicateSweepSetting();
			if (setting.Mode is LinearSweepMode) {
				IQualifiedDouble s = CreateAutoRangingStep();
				s.Value = InstrumentalSetting.GetLinearStep(
						GetStart().Value, GetStop().Value, setting.StepCount);
				return s;
			}
			return InstrumentalSetting.CreateInvalidQualifiedDouble();
		}

		/// <summary>
		/// Voltage data is always tagged with AdcType.HsAdc, whatever aad holds.
		/// </summary>
		protected ChannelDataDecoder CreateVmDataDecoder(DatumDescriptor vDatum) {
			return Unit.CreateVmDataDecoder(vDatum).SetAdcType(AdcType.HsAdc);
		}

		/// <summary>
		/// The Ait setting comes from the context for the ADC type in aad: HsAdcSetting for an
		/// HsAdcType, otherwise HrAdcSetting. When the context has none, the unit's default decoder
		/// is used instead of one with ImAuto ranging.
		/// </summary>
		protected ChannelDataDecoder CreateImDataDecoder(DatumDescriptor iDatum) {
			AdcType type = this.aad.Buffer.AdcType;
			Ait ait = (type is HsAdcType)
				? Context.HsAdcSetting
				: Context.HrAdcSetting;
			ChannelDataDecoder decoder = (ait == null)
				? Unit.CreateImDataDecoder(iDatum)
				: Unit.CreateImDataDecoder(iDatum, SmuImRanging.ImAuto, ait);
			return decoder.SetAdcType(type);
		}

		/// <summary>
		/// Narrows start and stop in place for interlaced sweeps, using the exponential predicate
		/// in log mode and the linear one in any other mode.
		/// </summary>
		protected void PredicateInterlacedRange(ref Double start, ref Double stop) {
			ISweepSetting setting = this.stepping.PredicateSweepSetting();
			if (setting.Mode is LogSweepMode) {			// Log sweeping
				new ExponentialInterlacedSweepRangePredicate().Predicate(
						setting.StepCount, setting.Interlacing, ref start, ref stop);
			}
			else {										// Linear sweeping
				new LinearInterlacedSweepRangePredicate().Predicate(
						setting.StepCount, setting.Interlacing, ref start, ref stop);
			}
		}

		/// <summary>
		/// Copies settings from adoptee to adopter through the protected setters, so no clipping or
		/// sign conforming occurs. Compliances go before stop and start, and sweep range and output
		/// order come last.
		/// </summary>
		protected static void Adopt(SmuPrimarySweepChannelSetting adopter, SmuPrimarySweepChannelSetting adoptee) {
			adopter.SetPowerCompliance(adoptee.GetPowerCompliance());
			adopter.SetCompliance(adoptee.GetCompliance());
			adopter.SetStop(adoptee.GetStop());
			adopter.SetStart(adoptee.GetStart());
			adopter.SetSweepRange(adoptee.GetSweepRange());
			adopter.SetOutputOrder(adoptee.GetOutputOrder());
		}

		private void ConformStartToSweepMode() {
			ConformSweepRangeToSweepMode(GetStop());
		}

		private void ConformStopToSweepMode() {
			ConformSweepRangeToSweepMode(GetStart());
		}

		private void ConformSweepRangeToSweepMode() {
			ConformSweepRangeToSweepMode(null);
		}

		/// <summary>
		/// In log mode, when start and stop do not share a strict sign, both are forced to one
		/// sign. That sign comes from the pivot if one is given, otherwise from the end with the
		/// larger magnitude (the start on a tie), and 1 is used when it comes out 0. Example with
		/// no pivot: start -1 and stop 2 give sign +1, so start becomes 1 and stop stays 2.
		/// </summary>
		private void ConformSweepRangeToSweepMode(IQualifiedDouble pivot) {
			ISweepSetting setting = this.stepping.PredicateSweepSetting();
			if (setting.Mode is LogSweepMode == false) {
				return;
			}
			IQualifiedDouble start = GetStart();
			IQualifiedDouble stop = GetStop();
			// A product above zero means both ends are non-zero with the same sign, which log mode
			// accepts as is.
			if ((start.Value * stop.Value) > 0.0) {
				return;
			}
			Int32 sign = (pivot == null)
				? (Math.Abs(start.Value) < Math.Abs(stop.Value))
					? Math.Sign(stop.Value)
					: Math.Sign(start.Value)
				: Math.Sign(pivot.Value);
			// The pivot is rebuilt by the subclass so its value has the chosen sign; a zero end
			// takes this value in AlterSign.
			pivot = CreateSource((sign == 0) ? 1 : sign);
			// AlterSign changes the object in place, and it is passed back through the setter so
			// the subclass records it.
			if (AlterSign(start, pivot)) {
				SetStart(start);
			}
			if (AlterSign(stop, pivot)) {
				SetStop(stop);
			}
		}

		/// <summary>
		/// Returns false when the value already has the pivot's sign. Otherwise it negates the
		/// value, or copies the pivot's value when the value is zero, and returns true.
		/// </summary>
		private static Boolean AlterSign(IQualifiedDouble value, IQualifiedDouble pivot) {
			if ((value.Value * pivot.Value) > 0.0) {
				return false;
			}
			if (value.Value == 0.0) {
				value.Value = pivot.Value;
			}
			else {
				value.Value *= (-1.0);
			}
			return true;
		}

		protected void SetIVRange() {
			if (Traits.Qualifier.Name.CompareTo("HPSMU")==0) {
				rv.Buffer.Ranging = Traits.GetVmFixedRanging(200);
				ri.Buffer.Ranging = Traits.GetImFixedRanging(1.0);
			} else if (Traits.Qualifier.Name.CompareTo("MPSMU")==0) {
				rv.Buffer.Ranging = Traits.GetVmFixedRanging(100);
				ri.Buffer.Ranging = Traits.GetImFixedRanging(0.2);
			} else {				
				rv.Buffer.Ranging = Traits.GetVmFixedRanging(100);
				ri.Buffer.Ranging = Traits.GetImFixedRanging(0.1);
			}
		}

		private IQualifiedDouble[] GetStepCounts() {
			return new IQualifiedDouble[] {
				new IntegralQualifiedDouble(1),
				new IntegralQualifiedDouble(11),
				new IntegralQualifiedDouble(21),
				new IntegralQualifiedDouble(51),
				new IntegralQualifiedDouble(101),
				new IntegralQualifiedDouble(201),
				new IntegralQualifiedDouble(501),
				new IntegralQualifiedDouble(1001)
			};
		}
	}
}
