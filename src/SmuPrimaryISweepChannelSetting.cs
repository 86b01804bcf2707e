/*
 * Builds the setting of a source-measure channel that sweeps or pulses current as the primary
 * sweep, and derives the voltage and current ranges the rest of the setup uses. The abstract class
 * turns start, stop and compliance values into range bounds and into the generator and decoders
 * that produce channel data. The pulsed subclass supplies those values and keeps pulse base,
 * peaks, voltage compliance and power compliance consistent. Each setter clips its own value
 * first, then runs a fixed chain of Conform steps that clip the values tied to it.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
	/// <summary>
	/// Subclasses supply start, stop, compliance and an Is range predicate through the abstract
	/// getters; range prediction and data generation here read only those, so the rules are the
	/// same for every current-sweep channel.
	/// </summary>
	public abstract class SmuPrimaryISweepChannelSetting : SmuPrimarySweepChannelSetting
	{
		protected SmuPrimaryISweepChannelSetting([NotNull] ISetupContext context, [NotNull] Smu smu, [NotNull] ISmuSweepPredicate stepping)
			: base(context, smu, stepping, new SmuVIDirectSamplerFactory())
		{
		}

		protected SmuPrimaryISweepChannelSetting([NotNull] SmuPrimaryISweepChannelSetting x)
			: base(x)
		{
		}

		protected abstract double GetStartSetting();

		protected abstract double GetStopSetting();

		protected abstract double GetComplianceSetting();

		protected abstract ISmuIsRangePredicate CreateRangePredicate();

		/// <summary>
		/// The voltage span comes only from the compliance: it is the nominal Vs range that holds
		/// the compliance value, passed to Map.
		/// </summary>
		public override void PredicateVRange([NotNull] ref double minimum, [NotNull] ref double maximum)
		{
			InstrumentalSetting.Map(SmuVsRangeNominalValueFinder.Find(Traits, GetComplianceSetting()), ref minimum, ref maximum);
		}

		/// <summary>
		/// Picks one of four span shapes. Equal start and stop use one nominal range. Log sweeps
		/// run from the smaller-magnitude end to the signed nominal of the larger end. Same-sign
		/// linear sweeps run from 0 to the signed nominal. Opposite signs span both polarities with
		/// one nominal.
		/// </summary>
		public override void PredicateIRange([NotNull] ref double minimum, [NotNull] ref double maximum)
		{
			double start = GetStartSetting();
			double stop = GetStopSetting();
			if (start == stop)
				InstrumentalSetting.Map(SmuIsRangeNominalValueFinder.Find(Traits, start), ref minimum, ref maximum);
			else if (stepping.PredicateSweepSetting().Mode is LogSweepMode)
			{
				// The end with the larger magnitude sets both the nominal range and, through
				// Math.Sign, which side of zero it lies on.
				double peak = InstrumentalSetting.AbsMax(start, stop);
				InstrumentalSetting.Map
				(
					InstrumentalSetting.AbsMin(start, stop),
					Math.Sign(peak) * SmuIsRangeNominalValueFinder.Find(Traits, peak),
					ref minimum,
					ref maximum
				);
			}
			else if (start * stop >= 0)
			{
				// Here start*stop >= 0, so zero lies at or beyond one end. For example, start 0
				// and stop -1 mA give peak -1 mA, and the span runs from 0 to minus the nominal
				// range that holds 1 mA.
				double peak = InstrumentalSetting.AbsMax(start, stop);
				InstrumentalSetting.Map(0, Math.Sign(peak) * SmuIsRangeNominalValueFinder.Find(Traits, peak), ref minimum, ref maximum);
			}
			else
			{
				// Opposite signs, for example start -2 mA and stop 5 mA. The nominal for 5 mA is
				// used on both sides, giving -nominal to +nominal, so both polarities share one
				// range.
				double minAbs = InstrumentalSetting.AbsMin(start, stop);
				double maxAbs = InstrumentalSetting.AbsMax(start, stop);
				double nominal = SmuIsRangeNominalValueFinder.Find(Traits, maxAbs);
				InstrumentalSetting.Map
				(
					Math.Sign(minAbs) * nominal,
					Math.Sign(maxAbs) * nominal,
					ref minimum,
					ref maximum
				);
			}
		}

		/// <summary>
		/// With no generator requested, both voltage and current are decoded from measured data.
		/// </summary>
		protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum)
		{
			return new ChannelDataDecoder[]
			{
				CreateVmDataDecoder(vDatum),
				CreateImDataDecoder(iDatum)
			};
		}

		/// <summary>
		/// When current is produced by a generator, only the voltage still needs decoding, so the
		/// array holds the Vm decoder alone.
		/// </summary>
		protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source)
		{
			source = CreateIsDataGenerator(iDatum);
			return new ChannelDataDecoder[]
			{
				CreateVmDataDecoder(vDatum)
			};
		}

		/// <summary>
		/// Fewer than 2 interlaced steps means a constant output, so a bias generator at start is
		/// used. Otherwise a sweep generator gets the log flag and the double-sweep flag, which is
		/// set for both linear and log double modes.
		/// </summary>
		private ChannelDataGenerator CreateIsDataGenerator(DatumDescriptor iDatum)
		{
			double start, stop;
			PredicateInterlacedSweepRange(out start, out stop);
			var setting = stepping.PredicateSweepSetting();
			return setting.InterlacedStepCount < 2
				? (ChannelDataGenerator)new SmuIBiasDataGenerator(iDatum, Traits, CreateRangePredicate(), start)
				: new SmuISweepDataGenerator
				(
					iDatum,
					Traits,
					CreateRangePredicate(),
					setting.Mode is LogSweepMode,
					setting.Mode is LinearDoubleSweepMode || setting.Mode is LogDoubleSweepMode,
					start,
					stop,
					setting.InterlacedStepCount
				);
		}

		/// <summary>
		/// Defaults for the start, stop, compliance and power compliance settings. The pulsed
		/// subclass returns them directly from its setting properties.
		/// </summary>
		public class Default
		{
			public const double Start = 0.0d;
			public const double Stop = 0.0d;
			public const double Compliance = 1;
			public const double PowerCompliance = 0.0d;
		}
	}

	/// <summary>
	/// The pulsed variant has fixed auto ranging and fixed output order, so the range and order
	/// setters accept nothing. Start, stop and pulse base are tied together by polarity and
	/// magnitude limits taken from the pulsed traits.
	/// </summary>
	public class SmuPrimaryIPulseSweepChannelSetting : SmuPrimaryISweepChannelSetting, ISmuPulseOutputSetting, ISmuPulseBaseSetting
	{
		private EventHandler pulseSet;

		public SmuPrimaryIPulseSweepChannelSetting([NotNull] ISetupContext context, [NotNull] Smu smu, [NotNull] ISmuSweepPredicate stepping)
			: base(context, smu, stepping)
		{
			// Starts from InstrumentalSetting.Fallback, so the delegate is non-null before any
			// subscriber is added.
			pulseSet = InstrumentalSetting.Fallback;
		}

		public SmuPrimaryIPulseSweepChannelSetting([NotNull] SmuPrimaryISweepChannelSetting x)
			: base(Typesafe.ThrowForNull(x))
		{
			pulseSet = InstrumentalSetting.Fallback;
			// Adopt runs after the base copy and after pulseSet is initialised, so copied values
			// pass through this class's overrides.
			SmuPrimarySweepChannelSetting.Adopt(this, x);
		}

		IQualifiedDouble ISmuPulseBaseSetting.PulseBase
		{
			get { return GetPulseBase(); }
			set { SetPulseBase(Typesafe.ThrowForNull(value)); }
		}

		IQualifiedDouble[] ISmuPulseBaseSetting.PulseBases
		{
			get { return Traits.GetTypicalIPulseBases(); }
		}

		public event EventHandler PulseSet
		{
			add { pulseSet += value; }
			remove { pulseSet -= value; }
		}

		SmuPulseTimingTraits ISmuPulseOutputSetting.Timing
		{
			get
			{
				// Timing depends only on the larger-magnitude pulse peak. For example, start 1 mA
				// and stop -4 mA select the timing for -4 mA.
				var start = StartSetting;
				var stop = StopSetting;
				var peak = InstrumentalSetting.AbsMax(start, stop);
				return Traits.GetPulseTimingForIPulsePeak(peak).Value;
			}
		}

		public class Default : SmuPrimaryISweepChannelSetting.Default
		{
			public const double PulseBase = 0.0d;
		}

		/// <summary>
		/// Each read wraps base.Traits in PulsedSmuTraits, so every limit and range lookup in this
		/// class uses the pulsed limits.
		/// </summary>
		protected override SmuTraits Traits
		{
			get { return new PulsedSmuTraits(base.Traits); }
		}

		protected override void CollectSetting(List<ICommandCache> commands)
		{
			base.CollectSetting(commands);
		}

		protected override void PredicateInterlacedSweepRange(out double start, out double stop)
		{
			// Start and stop stay 0 unless interlacing has a positive index; only then is the
			// interlaced range filled in.
			var setting = stepping.PredicateSweepSetting();
			var gain = setting.Gain;
			start = 0;
			stop = 0;
			if (setting.Interlacing.Index > 0)
				PredicateInterlacedRange(ref start, ref stop);
		}

		protected override bool TestSettingStillness()
		{
			return false;
		}

		/// <summary>
		/// Power compliance is set first, because the compliance-to-peak conforming is skipped when
		/// power compliance is non-zero. Values are then clipped to the unit, peak polarity is
		/// fixed, and pulse base and compliance are conformed to the final peaks.
		/// </summary>
		protected override void ConformToUnit(Smu unit)
		{
			base.ConformToUnit(unit);
			SetPowerComplianceInRange(PowerComplianceSetting);
			SetComplianceInRange(ComplianceSetting);
			SetStartInRange(StartSetting);
			SetStopInRange(StopSetting);
			ArrangePulsePeakPolarity();
			ConformPulseBaseToStart();
			ConformPulseBaseToStop();
			ConformComplianceToStart();
			ConformComplianceToStop();
		}

		protected override int GetOutputOrder()
		{
			return 1;
		}

		protected override void SetOutputOrder(int value)
		{
		}

		protected override IDescriptor GetSweepRange()
		{
			return SmuIsRanging.IsAuto;
		}

		protected override void SetSweepRange(IDescriptor value)
		{
		}

		protected override IDescriptorSet GetSweepRanges()
		{
			return InstrumentalSetting.CreateDescriptorSet(new string[]
			{
				SmuIsRanging.IsAuto.Name,
			});
		}

		protected override IQualifiedDouble GetStart()
		{
			var start = StartSetting;
			// Resolution comes from the Is range that covers both the pulse base and this peak.
			return InstrumentalSetting.Qualify(start, PredicateIsRange(PulseBaseSetting, start).Resolution);
		}

		/// <summary>
		/// Order matters. Polarity is fixed before the pulse base takes the sign of start, and
		/// compliance is clipped by the base before the start-based clip.
		/// </summary>
		protected override void SetStart(IQualifiedDouble value)
		{
			SetStartInRange(value.Value);
			ArrangePulsePeakPolarity();
			ConformPulseBaseToStart();
			ConformComplianceToPulseBase();
			ConformComplianceToStart();
		}

		protected override IQualifiedDouble[] GetStarts()
		{
			return Traits.GetTypicalIPulsePeaks();
		}

		protected override IQualifiedDouble GetStop()
		{
			var stop = StopSetting;
			return InstrumentalSetting.Qualify(stop, PredicateIsRange(PulseBaseSetting, stop).Resolution);
		}

		protected override void SetStop(IQualifiedDouble value)
		{
			SetStopInRange(value.Value);
			ArrangePulsePeakPolarity();
			ConformPulseBaseToStop();
			ConformComplianceToPulseBase();
			ConformComplianceToStop();
		}

		protected override IQualifiedDouble[] GetStops()
		{
			return Traits.GetTypicalIPulsePeaks();
		}

		protected override IQualifiedDouble CreateAutoRangingStep()
		{
			return Traits.CreateAutoRangingPulsedIsValue(0);
		}

		/// <summary>
		/// Returns count steps of the resolution at the current base, for example count 3 gives 3 ×
		/// resolution, qualified to that resolution.
		/// </summary>
		protected override IQualifiedDouble CreateSource(int count)
		{
			var resolution = PredicateIsRange(PulseBaseSetting, 0).Resolution;
			return InstrumentalSetting.Qualify(resolution * count, resolution);
		}

		protected override IDescriptor GetComplianceRange()
		{
			return SmuVmRanging.VmAuto;
		}

		protected override void SetComplianceRange(IDescriptor value)
		{
		}

		protected override IDescriptorSet GetComplianceRanges()
		{
			return InstrumentalSetting.CreateDescriptorSet(new[]
			{
				SmuVmRanging.VmAuto.Name,
			});
		}

		protected override IQualifiedDouble GetCompliance()
		{
			return Traits.CreateAutoRangingVsValue(ComplianceSetting);
		}

		/// <summary>
		/// A new compliance can lower the allowed base and peak magnitudes, so all three are
		/// re-clipped afterwards.
		/// </summary>
		protected override void SetCompliance(IQualifiedDouble value)
		{
			SetComplianceInRange(value.Value);
			ConformPulseBaseToCompliance();
			ConformStartToCompliance();
			ConformStopToCompliance();
		}

		protected override IQualifiedDouble[] GetCompliances()
		{
			return Traits.GetTypicalPulsedVCompliances();
		}

		protected override IQualifiedDouble GetPowerCompliance()
		{
			return SetupIntrinsic.CreatePwrCmp(Unit, PowerComplianceSetting);
		}

		protected override void SetPowerCompliance(IQualifiedDouble value)
		{
			SetPowerComplianceInRange(value.Value);
			ConformComplianceToStart();
			ConformComplianceToStop();
		}

		protected override IQualifiedDouble[] GetPowerCompliances()
		{
			return Traits.GetTypicalPulsedPowerCompliances();
		}

		/// <summary>
		/// Qualified with the range that must hold both the base and the larger of |start| and
		/// |stop|.
		/// </summary>
		protected IQualifiedDouble GetPulseBase()
		{
			var pulseBase = PulseBaseSetting;
			var max = Math.Max(Math.Abs(StartSetting), Math.Abs(StopSetting));
			return InstrumentalSetting.Qualify(pulseBase, PredicateIsRange(pulseBase, max).Resolution);
		}

		protected void SetPulseBase(IQualifiedDouble value)
		{
			SetPulseBaseInRange(value.Value);
			ConformPulseBaseToStart();
			ConformPulseBaseToStop();
			ConformComplianceToPulseBase();
		}

		protected override double GetStartSetting()
		{
			return StartSetting;
		}

		protected override double GetStopSetting()
		{
			return StopSetting;
		}

		protected override double GetComplianceSetting()
		{
			return ComplianceSetting;
		}

		/// <summary>
		/// A non-zero power compliance or a log sweep gives a spot predicate that depends only on
		/// the base. Otherwise a sweep predicate also gets start and stop, so one range covers the
		/// whole sweep.
		/// </summary>
		protected override ISmuIsRangePredicate CreateRangePredicate()
		{
			return PowerComplianceSetting != 0.0d || stepping.PredicateSweepSetting().Mode is LogSweepMode
				? (ISmuIsRangePredicate)new SmuIPulseSpotRangePredicate(Traits, SmuIsRanging.IsAuto, PulseBaseSetting)
				: new SmuIPulseSweepRangePredicate
				(
					Traits,
					SmuIsRanging.IsAuto,
					PulseBaseSetting,
					StartSetting,
					StopSetting
				);
		}

		/// <summary>
		/// Reads always return the Default constant; the setter body is empty.
		/// </summary>
		private double PulseBaseSetting
		{
			get { return Default.PulseBase; }
			set { }
		}

		private double StartSetting
		{
			get { return Default.Start; }
			set { }
		}

		private double StopSetting
		{
			get { return Default.Stop; }
			set { }
		}

		/// <summary>
		/// Reads always return 0.0.
		/// </summary>
		private double ComplianceSetting
		{
			get { return 0.0d; }
			set { }
		}

		private double PowerComplianceSetting
		{
			get { return Default.PowerCompliance; }
			set { }
		}

		/// <summary>
		/// Uses the same spot-or-sweep rule as CreateRangePredicate. In sweep mode the range covers
		/// the largest of |base|, |start| and |stop|, whatever the arguments are. Any exception
		/// falls back to the range for the largest peak allowed at zero compliance.
		/// </summary>
		private SmuIsRange PredicateIsRange(double pulseBase, double pulsePeak)
		{
			try
			{
				return PowerComplianceSetting != 0.0d || stepping.PredicateSweepSetting().Mode is LogSweepMode
					? Traits.GetPulsedIsRange(SmuIsRanging.IsAuto, Math.Max(Math.Abs(pulseBase), Math.Abs(pulsePeak)))
					: Traits.GetPulsedIsRange
					(
						SmuIsRanging.IsAuto,
						Math.Max
						(
							Math.Abs(PulseBaseSetting),
							Math.Max
							(
								Math.Abs(StartSetting),
								Math.Abs(StopSetting)
							)
						)
					);
			}
			catch
			{
				return Traits.GetPulsedIsRange
				(
					SmuIsRanging.IsAuto,
					Traits.GetMaxIPulsePeakForVCompliance(0.0d)
				);
			}
		}

		private void SetPulseBaseInRange(double value)
		{
			// The first step clips the magnitude to the base limit at zero compliance; the second
			// snaps the result to the resolution of the range holding the base and the larger
			// peak.
			PulseBaseSetting = InstrumentalSetting.AbsClip(value, Traits.GetMaxIPulseBaseForVCompliance(0.0d));
			PulseBaseSetting = InstrumentalSetting.Qualify
			(
				PulseBaseSetting,
				PredicateIsRange(PulseBaseSetting, Math.Max(Math.Abs(StartSetting), Math.Abs(StopSetting))).Resolution
			).Value;
		}

		/// <summary>
		/// Clips the base magnitude to the limit for this peak, then flips its sign if it opposes
		/// the peak. For example, base 1 mA and peak -5 mA give -1 mA.
		/// </summary>
		private void ConformPulseBaseTo(double pulsePeak)
		{
			PulseBaseSetting = InstrumentalSetting.AbsClip(PulseBaseSetting, Traits.GetMaxIPulseBaseForIPulsePeak(pulsePeak));
			if (PulseBaseSetting * pulsePeak < 0.0d)
				PulseBaseSetting *= -1;
		}

		private void ConformComplianceTo(double pulsePeak)
		{
			ComplianceSetting = InstrumentalSetting.AbsClip(ComplianceSetting, Traits.GetMaxVComplianceForIPulsePeak(pulsePeak));
		}

		private void SetStartInRange(double value)
		{
			StartSetting = InstrumentalSetting.AbsClip(value, Traits.GetMaxIPulsePeakForVCompliance(0));
			StartSetting = InstrumentalSetting.Qualify
			(
				StartSetting,
				PredicateIsRange(PulseBaseSetting, StartSetting).Resolution
			).Value;
		}

		private void ConformPulseBaseToStart()
		{
			ConformPulseBaseTo(StartSetting);
		}

		/// <summary>
		/// With a power compliance in force the voltage compliance is not clipped by the peak.
		/// </summary>
		private void ConformComplianceToStart()
		{
			if (PowerComplianceSetting == 0.0d)
				ConformComplianceTo(StartSetting);
		}

		private void SetStopInRange(double value)
		{
			StopSetting = InstrumentalSetting.AbsClip(value, Traits.GetMaxIPulsePeakForVCompliance(0.0d));
			StopSetting = InstrumentalSetting.Qualify
			(
				StopSetting,
				PredicateIsRange(PulseBaseSetting, StopSetting).Resolution
			).Value;
		}

		private void ConformPulseBaseToStop()
		{
			ConformPulseBaseTo(StopSetting);
		}

		private void ConformComplianceToStop()
		{
			if (PowerComplianceSetting == 0.0d)
				ConformComplianceTo(StopSetting);
		}

		private void ConformComplianceToPulseBase()
		{
			ComplianceSetting = InstrumentalSetting.AbsClip(ComplianceSetting, Traits.GetMaxVComplianceForIPulseBase(PulseBaseSetting));
		}

		private void SetComplianceInRange(double value)
		{
			// The value must fit both the limit for the pulse base and the limit for the pulse
			// peak, each taken at zero current.
			ComplianceSetting = InstrumentalSetting.AbsClip
			(
				InstrumentalSetting.AbsClip(value, Traits.GetMaxVComplianceForIPulseBase(0.0d)),
				Traits.GetMaxVComplianceForIPulsePeak(0.0d)
			);
		}

		private void ConformPulseBaseToCompliance()
		{
			PulseBaseSetting = InstrumentalSetting.AbsClip
			(
				PulseBaseSetting,
				Traits.GetMaxIPulseBaseForVCompliance(ComplianceSetting)
			);
		}

		private void ConformStartToCompliance()
		{
			if (PowerComplianceSetting == 0.0d)
				StartSetting = InstrumentalSetting.AbsClip
				(
					StartSetting,
					Traits.GetMaxIPulsePeakForVCompliance(ComplianceSetting)
				);
		}

		private void ConformStopToCompliance()
		{
			if (PowerComplianceSetting == 0.0d)
				StopSetting = InstrumentalSetting.AbsClip
				(
					StopSetting,
					Traits.GetMaxIPulsePeakForVCompliance(ComplianceSetting)
				);
		}

		/// <summary>
		/// Stored as a magnitude in [0, MaxPulsedPower], or forced to 0 when the traits say power
		/// compliance does not apply.
		/// </summary>
		private void SetPowerComplianceInRange(double value)
		{
			PowerComplianceSetting = InstrumentalSetting.Clip
			(
				Math.Abs(value),
				0.0d,
				(Traits.PowerComplianceApplicable) ? Traits.MaxPulsedPower : 0.0d
			);
		}

		/// <summary>
		/// Start and stop must not straddle zero. The smaller-magnitude end is set to 0, for
		/// example start -1 mA and stop 3 mA become 0 and 3 mA. Same-sign or zero ends are left as
		/// they are.
		/// </summary>
		private void ArrangePulsePeakPolarity()
		{
			if (StartSetting * StopSetting >= 0.0d)
				return;
			if (Math.Abs(StartSetting) < Math.Abs(StopSetting))
				StartSetting = 0.0d;
			else
				StopSetting = 0.0d;
		}
	}
}
