/*
 * Supplies a pulse sweep variant of the 1-ch SMU sweep setting that sends no commands of its own:
 * CollectSetting queues nothing, the mode reads as LinearSingle and the step count reads as 0
 * whatever is set. Only polarity and interlacing count are stored, and each change rebuilds the
 * duplex and interlacing indexers through the base factories. Mode changes are passed on to the
 * surrogate.
 */
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{


	/// <summary>
	/// 1-ch SMU pulse sweep setting
	/// </summary>
	public class SmuPrimaryPulseSweepCommonSetting : SmuPrimarySweepCommonSetting
	{
		private SweepPolarity polarity;
		private IIndexer indexer;
		private IIndexer duplex;
		private ISmuSweepModeSurrogate surrogate;

		public SmuPrimaryPulseSweepCommonSetting
			(ISetupContext context, ISmuSweepModeSurrogate surrogate) : base(context)
		{
			this.polarity = SweepPolarity.None;
			this.indexer = CreateIndexer(InterlacingCountTraits.DefaultValue);
			this.duplex = CreateDuplex(this.polarity);
			this.surrogate = surrogate.ThrowForNull();
		}

		protected override void CollectSetting(List<ICommandCache> commands)
		{
			
		}

		protected override bool TestSettingStillness()
		{
			// Reports the setting as not still, the opposite of the staircase variant.
			return (false);
		}

		protected override SweepMode GetMode()
		{
			return (SweepMode.LinearSingle);
		}

		protected override void SetMode(SweepMode value)
		{
			// The requested mode is not kept, so GetMode stays LinearSingle; only the surrogate
			// hears of the change.
			this.surrogate.ActForSweepModeChange();
		}

		protected override SweepPolarity GetPolarity()
		{
			return (this.polarity);
		}

		protected override void SetPolarity(SweepPolarity value)
		{
			this.duplex = CreateDuplex(this.polarity = value);
			// The interlacing indexer is rebuilt at its current count, not changed in size.
			this.indexer = CreateIndexer(this.indexer.Count);
		}

		protected override int GetStepCount()
		{
			return 0;
		}

		protected override void SetStepCount(int value)
		{
			//	nothing to do
		}

		protected override IIndexer GetInterlacing()
		{
			return (this.indexer);
		}

		protected override void SetInterlacingCount(int value)
		{
			this.indexer = CreateIndexer(Clip(value,
							InterlacingCountTraits.MinValue,
							InterlacingCountTraits.MaxValue));
			this.duplex = CreateDuplex(this.polarity);
		}

		protected override IIndexer GetDuplex()
		{
			return (this.duplex);
		}

		public new class InterlacingCountTraits :
				SmuPrimarySweepCommonSetting.InterlacingCountTraits
		{
			public const int DefaultValue = 1;
			public const int DefaultStepCount = 21;
		}
	}
}
