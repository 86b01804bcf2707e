/*
 * Defines the shared state and rules of a 1-ch SMU sweep: hold time and the mode descriptor map
 * live here, while mode, polarity, step count and the interlacing and duplex indexers are reached
 * through abstract getters and setters that each variant implements. Interface members lock on
 * sync and convert between descriptors or qualified doubles and plain values; public properties
 * call the same accessors without the lock. Derived counts such as interlaced steps, samples and
 * gain are computed from those accessors. Read and Write move the settings to and from a named
 * bulk entry, and ApplySetting renews interlacing before the base apply.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
	using ICommandCache = Instrumentation.Models.Generic.Primitives.ServiceInterface.ICommandCache<ISetupContext>;

	using SweepMode = Instrumentation.Models.LormeTix.Intrinsics.SweepMode;


	/// <summary>
	/// 1-ch SMU sweep setting
	/// </summary>
	public abstract class SmuPrimarySweepCommonSetting : InstrumentalSetting, ISmuPrimarySweepCommonSetting, ISweepSetting, ISweepTiming
	{
		/// <summary>
		/// Bounds used when clipping interlacing counts; variants hide this class to add their
		/// defaults.
		/// </summary>
		public class InterlacingCountTraits
		{
			public const int MinValue = 1;
			public const int MaxValue = 100;
		}

		/// <summary>
		/// Starts at 0 and is otherwise set only through SetHoldTime, which clips to 0..655.35.
		/// </summary>
		private IQualifiedDouble holdTime;
		private readonly SweepModeDescriptorMap sweepModes;

		/// <summary>
		/// Interface access takes the lock; the public properties below go without it.
		/// </summary>
		IQualifiedDouble ISmuPrimarySweepCommonSetting.HoldTime
		{
			get {
				lock (sync) {
					return GetHoldTime();
				}
			}
			set {
				lock (sync) {
					SetHoldTime(value.ThrowForNull());
				}
			}
		}

		public IQualifiedDouble HoldTime
		{
			get { return (GetHoldTime()); }
		}

		IQualifiedDouble[] ISmuPrimarySweepCommonSetting.HoldTimes
		{
			get
			{
				lock (sync) {
					return (GetHoldTimes());
				}
			}
		}

		IDescriptor ISmuPrimarySweepCommonSetting.Mode
		{
			get
			{
				lock (sync) {
					return (sweepModes.Map(GetMode()));
				}
			}
			set
			{
				lock (sync) {
					SetMode(sweepModes.Map(value.ThrowForNull()));
				}
			}
		}

		public SweepMode Mode
		{
				get { return (GetMode()); }
		}

		IDescriptorSet ISmuPrimarySweepCommonSetting.Modes
		{
			get
			{
				lock (sync) {
					return (sweepModes.Describe());
				}
			}
		}

		IDescriptor ISmuPrimarySweepCommonSetting.Polarity
		{
			get
			{
				lock (sync) {
					// Polarity is shown as its enum name in upper case; the setter below parses
					// names case-insensitively.
					return (new Descriptor((GetPolarity()).ToString().ToUpper()));
				}
			}
			set
			{
				lock (sync) {
					SweepPolarity polarity = GetPolarity();
					// Starting from the current polarity, the parsed name is written into it;
					// SetPolarity runs either way and rebuilds the indexers.
					value.ThrowForNull().Name.ParseAsCaseInsensitiveEnum(ref polarity);
					SetPolarity(polarity);
				}
			}
		}

		IDescriptorSet ISmuPrimarySweepCommonSetting.Polarities
		{
			get
			{
				lock (sync) {
					return (GetPolarity().EnumerateEnumInUppercase());
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepCommonSetting.StepCount
		{
			get
			{
				lock (sync) {
					return (new IntegralQualifiedDouble(GetStepCount()));
				}
			}
			set
			{
				lock (sync) {
					// The cast truncates, e.g. 20.9 becomes 20, before the variant applies its own
					// range.
					SetStepCount((int) (value.ThrowForNull().Value));
				}
			}
		}

		public int StepCount
		{
			get { return (GetStepCount()); }
			set { SetStepCount(value); }
		}

		IQualifiedDouble[] ISmuPrimarySweepCommonSetting.StepCounts
		{
			get
			{
				lock (sync) {
					return (GetStepCounts());
				}
			}
		}

		IQualifiedDouble ISmuPrimarySweepCommonSetting.InterlacingCount
		{
			get
			{
				lock (sync) {
					return (new IntegralQualifiedDouble(GetInterlacing().Count));
				}
			}
			set
			{
				lock (sync) {
					// Truncated like StepCount, then clipped to 1..100 by the variants.
					SetInterlacingCount((int) (value.ThrowForNull().Value));
				}
			}
		}

		IQualifiedDouble[] ISmuPrimarySweepCommonSetting.InterlacingCounts
		{
			get
			{
				lock (sync) {
					int[] counts = GetInterlacingCounts();
					var qualified = new IQualifiedDouble[counts.Length];
					for (int i = 0; i < counts.Length; i++) { qualified[i] = new IntegralQualifiedDouble(counts[i]); }
					return (qualified);
				}
			}
		}

		public IIndexer Interlacing
		{
			get { return (GetInterlacing()); }
		}

		public int InterlacedStepCount
		{
			get { return (GetInterlacedStepCount()); }
		}

		public int TotalSampleCount
		{
			// E.g. 101 steps on interlacing pass 1 give 100, doubled to 200 for a double sweep
			// mode.
			get { return (GetInterlacedStepCount() * GetSampleDivision()); }
		}

		public int SampleDivision
		{
			get { return (GetSampleDivision()); }
		}

		public IIndexer Duplex
		{
			get { return (GetDuplex()); }
		}

		public double Gain
		{
			get { return (GetGain()); }
		}

		public SmuPrimarySweepCommonSetting CopyModeFrom(SmuPrimarySweepCommonSetting x)
		{
			// Only the mode is copied; returns this so calls can chain.
			SetMode(x.ThrowForNull().GetMode());
			return (this);
		}

		public bool TestStillness()
		{
			return (TestSettingStillness());
		}

		public void ResetInterlacing()
		{
			RenewInterlacing();
		}

		public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PrimarySweepCommonEntry> xfer)
		{	//	at first, read entire bulk containing sweep common settings
			ISetReader entire = null;
			// Every element below is looked up by entry name inside this bulk.
			xfer.IO.Get(xfer.Entry.ToString(), out entire);

			//	restore: SCT
			IElementReader<SweepMode> mode = null;
			entire.Get(xfer.Entry.Mode.ToString(), out mode);
			// Mode, step count and interlacing readers are used without a null check; only
			// polarity and hold time may be absent.
			this.SetMode(mode.Read(new SweepModeParser()));

			//	restore: SCP
			IElementReader<SweepPolarity> polarity = null;
			entire.Get(xfer.Entry.Polarity.ToString(), out polarity);
			// Polarity is set before the interlacing count because SetInterlacingCount rebuilds
			// the duplex from the current polarity; an absent entry means None.
			this.SetPolarity((polarity == null) ? (SweepPolarity.None) :
					polarity.Read(new EnumParser<SweepPolarity>()));

			//	restore: SNP
			IElementReader<int> stepCount = null;
			entire.Get(xfer.Entry.NumberOfSteps.ToString(), out stepCount);
			this.SetStepCount(stepCount.Read(new IntParser()));

			//	restore: SMP
			IElementReader<int> interlacing = null;
			entire.Get(xfer.Entry.Interlacing.ToString(), out interlacing);
			this.SetInterlacingCount(interlacing.Read(new IntParser()));

			//	restore: SPT
			IElementReader<IQualifiedDouble> holdTime = null;
			entire.Get(xfer.Entry.HoldTime.ToString(), out holdTime);
			// A missing hold time leaves the current value.
			if (holdTime != null) {
				this.SetHoldTime(holdTime.Read(new QualifiedDoubleValueParser()));
			}
		}

		public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PrimarySweepCommonEntry> xfer)
		{	//	at first, get bulk to contain sweep common settings
			ISetWriter entire = null;
			xfer.IO.Get(xfer.Entry.ToString(), out entire);

			//	store: SPT
			IElementWriter<IQualifiedDouble> holdTime = null;
			entire.Get(xfer.Entry.HoldTime.ToString(), out holdTime);
			// Hold time is written first here, while Read restores it last, after the other
			// entries.
			holdTime.Write(new QualifiedDoubleValueTextizer(), this.GetHoldTime());

			//	store: SCT
			IElementWriter<SweepMode> mode = null;
			entire.Get(xfer.Entry.Mode.ToString(), out mode);
			mode.Write(new SweepModeTextizer(), this.GetMode());

			//	store: SCP
			IElementWriter<SweepPolarity> polarity = null;
			entire.Get(xfer.Entry.Polarity.ToString(), out polarity);
			polarity.Write(new EnumTextizer<SweepPolarity>(), this.GetPolarity());

			//	store: SNP
			IElementWriter<int> stepCount = null;
			entire.Get(xfer.Entry.NumberOfSteps.ToString(), out stepCount);
			stepCount.Write(new IntTextizer(), this.GetStepCount());

			//	store: SMP
			IElementWriter<int> interlacing = null;
			entire.Get(xfer.Entry.Interlacing.ToString(), out interlacing);
			interlacing.Write(new IntTextizer(), this.GetInterlacing().Count);
		}

		protected override void ApplySetting()
		{
			// Indexers are replaced at the same count before the base apply; in the staircase
			// variant this also clears the command cache.
			RenewInterlacing();
			base.ApplySetting();
		}

		protected int[] GetInterlacingCounts()
		{
			// Offered choices, all within InterlacingCountTraits 1..100.
			int[] counts = { 1, 2, 5, 10, 20, 50, 100 };
			return (counts);
		}

		protected int GetInterlacedStepCount()
		{
			int nstep = GetStepCount();
			// Fewer than 2 steps are returned as is; otherwise passes other than 0 drop one step,
			// e.g. 21 steps on pass 1 give 20.
			return ((nstep < 2) ? (nstep)
					: ((GetInterlacing().Index != 0) ? (nstep - 1) : (nstep)));
		}

		protected int GetSampleDivision()
		{
			SweepMode mode = GetMode();
			// Double sweep modes yield 2 samples per step, all others 1; the test is on the mode's
			// type.
			return (((mode is LinearDoubleSweepMode) ||
					(mode is LogDoubleSweepMode)) ? (2) : (1));
		}

		protected double GetGain()
		{
			SweepPolarity polarity = GetPolarity();
			// Only NegToPos with duplex index 1 inverts the sign; any other polarity gives gain 1
			// regardless of the duplex.
			return ((polarity == SweepPolarity.NegToPos) ?
					((GetDuplex().Index == 1) ? (-1.0) : (1.0)) : (1.0));
		}

		protected static IIndexer CreateIndexer(int count)
		{
			// Count 1 means no interlacing and gets a NullIndexer; any other count, already
			// clipped or kept by callers, gets an AliasingIndexer.
			switch (count) {
				case 1: return (new NullIndexer());
				default: return (new AliasingIndexer(count));
			}
		}

		protected static IIndexer CreateDuplex
				 (SweepPolarity polarity)
		{
			switch (polarity) {
				// NegToPos gets a two-position duplex that GetGain reads; other polarities get a
				// NullIndexer.
				case SweepPolarity.NegToPos: return (new AliasingIndexer(2));
				default: return (new NullIndexer());
			}
		}

		private IQualifiedDouble GetHoldTime()
		{
			return (this.holdTime);
		}

		private void SetHoldTime(IQualifiedDouble value)
		{
			// E.g. 700 becomes 655.35 and -1 becomes 0; 0.010 is passed to Qualify as in the
			// default.
			this.holdTime = Qualify(Clip(value.Value,
					0.0, 655.35), 0.010);
		}

		private static IQualifiedDouble[] GetHoldTimes()
		{
			// Offered choices from 0 to 655.35, the same bounds SetHoldTime clips to.
			return new IQualifiedDouble[] {
					new FullScaleQualifiedDouble(0.000),
					new FullScaleQualifiedDouble(0.010),
					new FullScaleQualifiedDouble(0.020),
					new FullScaleQualifiedDouble(0.050),
					new FullScaleQualifiedDouble(0.100),
					new FullScaleQualifiedDouble(0.200),
					new FullScaleQualifiedDouble(0.500),
					new FullScaleQualifiedDouble(1.000),
					new FullScaleQualifiedDouble(2.000),
					new FullScaleQualifiedDouble(5.000),
					new FullScaleQualifiedDouble(10.00),
					new FullScaleQualifiedDouble(20.00),
					new FullScaleQualifiedDouble(50.00),
					new FullScaleQualifiedDouble(100.0),
					new FullScaleQualifiedDouble(200.0),
					new FullScaleQualifiedDouble(500.0),
					new FullScaleQualifiedDouble(655.35), };
		}

		private IQualifiedDouble[] GetStepCounts()
		{
			// Offered choices only; the staircase setter accepts any count in 1..10001.
			return new IQualifiedDouble[] {
					new IntegralQualifiedDouble(1),
					new IntegralQualifiedDouble(11),
					new IntegralQualifiedDouble(21),
					new IntegralQualifiedDouble(51),
					new IntegralQualifiedDouble(101),
					new IntegralQualifiedDouble(201),
					new IntegralQualifiedDouble(501),
					new IntegralQualifiedDouble(1001), };
		}

		private void RenewInterlacing()
		{
			// Re-setting the current count replaces the indexer and duplex without changing their
			// size.
			SetInterlacingCount(GetInterlacing().Count);
		}


		protected abstract bool TestSettingStillness();
		protected abstract SweepMode GetMode();
		protected abstract void SetMode(SweepMode value);
		protected abstract SweepPolarity GetPolarity();
		protected abstract void SetPolarity(SweepPolarity value);
		protected abstract int GetStepCount();
		protected abstract void SetStepCount(int value);
		protected abstract IIndexer GetInterlacing();
		protected abstract void SetInterlacingCount(int value);
		protected abstract IIndexer GetDuplex();


		protected SmuPrimarySweepCommonSetting(ISetupContext context) : base(context)
		{
			this.holdTime = CreateDefaultHoldTime();
			this.sweepModes = new SweepModeDescriptorMap();
		}

		private static IQualifiedDouble CreateDefaultHoldTime()
		{
			return (Qualify(0.000, 0.010));
		}
	}
}
