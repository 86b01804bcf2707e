/*
 * Answers direct-sampling trigger questions from the primary and secondary sweep settings. It
 * reports step indices, checks and clips arming counts into valid ranges, and maps an index into
 * interlaced sample order.
 */
using System;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {

	public sealed class SmuDirectSamplingTriggerOperator : ISmuDirectSamplingTriggerOperator {

		private SmuPrimarySweepSetting primary;
		private SmuSecondarySweepSetting secondary;

		public SmuDirectSamplingTriggerOperator(SmuPrimarySweepSetting primary, SmuSecondarySweepSetting secondary) {
			this.primary = Typesafe.ThrowForNull(primary);
			this.secondary = Typesafe.ThrowForNull(secondary);
		}

		public int StepIndex {
			get { return secondary.StepIndex; }
		}

		public int DuplexStepIndex {
			// Counts duplex passes across secondary steps; for example, a duplex count of 2, step
			// 3 and duplex index 1 give 2 * 3 + 1 = 7.
			get { return primary.Duplex.Count * secondary.StepIndex + primary.Duplex.Index; }
		}

		/// <summary>
		/// Valid counts run from 1 to the interlaced step count inclusive.
		/// </summary>
		public bool TestArmingEventCount(int value) {
			return 0 < value && value <= primary.InterlacedStepCount;
		}

		public int ClipArmingEventCount(int value) {
			// Clips into the range 1 to the interlaced step count, as TestArmingEventCount allows.
			// With no primary channel the result is always 1.
			return Math.Min(Math.Max(1, value), primary.Channel.IsNull ? 1 :  primary.InterlacedStepCount);
		}

		/// <summary>
		/// Falls back to 1 when no primary channel is set.
		/// </summary>
		public int GetLastArmingEventCount() {
			return primary.Channel.IsNull ? 1 : primary.InterlacedStepCount;
		}

		/// <summary>
		/// Clips into the range 0 to the secondary step count, or 0 to 1 when there is no secondary
		/// channel.
		/// </summary>
		public int ClipArmingStepCount(int value) {
			return Math.Min(Math.Max(0, value), secondary.Channel.IsNull ? 1 : secondary.Common.StepCount);
		}

		/// <summary>
		/// The RetrievalSetting built here has an empty range and a false flag; it is used only for
		/// its directional offset and sample-index gain.
		/// </summary>
		public int GetInterlacedIndex(int index) {
			RetrievalSetting setting = new RetrievalSetting(primary, secondary, new Range<double, double>(), false);

			return Interlace.Index
				(0, Interlace.PredicateDirectionalOffset(true, setting), setting.SampleIndexGain, index);
		}

	}

}
