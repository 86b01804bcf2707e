/*
 * Holds a 1-ch SMU staircase sweep whose mode and step count live in one MCWS command, plus a
 * second command used for interlaced passes. CollectSetting picks which command to queue from the
 * interlacing indexer: the full-step one on pass 0, and a copy shortened by one step on later
 * passes. Changing polarity or interlacing count rebuilds the indexers, clears the main command's
 * cache and rebuilds the copy from it.
 */
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{


	/// <summary>
	/// 1-ch SMU staircase sweep setting
	/// </summary>
	public class SmuPrimaryStaircaseSweepCommonSetting : SmuPrimarySweepCommonSetting
	{
		private Command<McwsParams> mcwsParams;
		/// <summary>
		/// Copy of mcwsParams whose NumOfStep is lowered by one for interlaced passes after the
		/// first.
		/// </summary>
		private Command<McwsParams> interlaced;
		private SweepPolarity polarity;
		private IIndexer indexer;
		private IIndexer duplex;
		private ISmuSweepModeSurrogate surrogate;

		public SmuPrimaryStaircaseSweepCommonSetting
			(ISetupContext context, ISmuSweepModeSurrogate surrogate) : base(context)
		{
			this.mcwsParams = new Command<McwsParams>();
			this.mcwsParams.Buffer.Mode = SweepMode.LinearSingle;
			this.mcwsParams.Buffer.NumOfStep = InterlacingCountTraits.DefaultStepCount;
			this.interlaced = new Command<McwsParams>(this.mcwsParams);
			this.polarity = SweepPolarity.None;
			this.indexer = CreateIndexer(InterlacingCountTraits.DefaultValue);
			this.duplex = CreateDuplex(this.polarity);
			this.surrogate = surrogate.ThrowForNull();
		}

		protected override void CollectSetting(List<ICommandCache> commands)
		{
			// With no interlacing, or nothing cached, the full-step command is queued; the
			// interlaced copy is only resynced from a cleared cache.
			if ((this.indexer.Count < 2) || !this.mcwsParams.Cached) {
				// The copy is rebuilt only when its buffer differs, e.g. after a later pass set
				// its NumOfStep to one less.
				if (!this.mcwsParams.BufferEquals(this.interlaced)) {
					this.interlaced = new Command<McwsParams>(this.mcwsParams.ClearCache());
				}
				commands.Add(this.mcwsParams);
			}
			else {
				// Pass 0 sends the full step count; the copy is rebuilt if an earlier pass
				// shortened it.
				if (this.indexer.Index == 0) {
					commands.Add(!this.interlaced.BufferEquals(this.mcwsParams) ?
							(this.interlaced = new Command<McwsParams>(this.mcwsParams)) :
							(this.interlaced));
				}
				else {
					// Later passes run one step fewer: with 101 steps and interlacing 2, pass 1
					// sends 100, matching GetInterlacedStepCount.
					this.interlaced.Buffer.NumOfStep = this.mcwsParams.Buffer.NumOfStep - 1;
					commands.Add(this.interlaced);
				}
			}
		}

		protected override bool TestSettingStillness()
		{
			return (true);
		}

		protected override SweepMode GetMode()
		{
			return (this.mcwsParams.Buffer.Mode);
		}

		protected override void SetMode(SweepMode value)
		{
			this.mcwsParams.Buffer.Mode = value;
			this.surrogate.ActForSweepModeChange();
		}

		protected override SweepPolarity GetPolarity()
		{
			return (this.polarity);
		}

		protected override void SetPolarity(SweepPolarity value)
		{
			this.duplex = CreateDuplex(this.polarity = value);
			this.indexer = CreateIndexer(this.indexer.Count);
			this.interlaced = new Command<McwsParams>(this.mcwsParams.ClearCache());
		}

		protected override int GetStepCount()
		{
			return (this.mcwsParams.Buffer.NumOfStep);
		}

		protected override void SetStepCount(int value)
		{
			// Step count is clipped to 1..10001, e.g. 0 becomes 1 and 20000 becomes 10001; the
			// default is 101.
			this.mcwsParams.Buffer.NumOfStep = Clip(value, 1, 10001);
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
			// The main command's cache is cleared and the copy rebuilt from it, as SetPolarity
			// also does.
			this.interlaced = new Command<McwsParams>(this.mcwsParams.ClearCache());
		}

		protected override IIndexer GetDuplex()
		{
			return (this.duplex);
		}

		public new class InterlacingCountTraits :
				SmuPrimarySweepCommonSetting.InterlacingCountTraits
		{
			public const int DefaultValue = 1;
			public const int DefaultStepCount = 101;
		}
	}
}
