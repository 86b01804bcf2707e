/*
 * Supplies spot settings that behave as a sweep of one point: a linear single sweep with one step
 * and one sample, no interlacing or duplex indexing, unit gain and zero hold time. The abstract
 * base leaves the stillness test to subclasses through TestSettingStillness. The pulse subclass
 * contributes no commands and never reports still.
 */
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public abstract class SmuSpotCommonSetting : InstrumentalSetting, ISweepSetting, ISweepTiming
    {
        /// <returns><c>true</c>必要条件が成立している場合。それ以外の場合は <c>false</c>。</returns>
        protected abstract bool TestSettingStillness();

        /// <summary>
        /// Initializes a new instance of the SmuSpotCommonSetting class.
        /// </summary>
        /// <param name="context">Setup context which this instance is attached to</param>
        protected SmuSpotCommonSetting(ISetupContext context)
            : base(context)
        {
        }

        #region ISmuSpotCommonSetting members

        public IQualifiedDouble HoldTime
        {
            // Hold time is fixed at zero, qualified with 0.01 s resolution, and has no setter.
            get { return Qualify(0.0, 0.01); }
        }

        #endregion
        #region ISweepSetting members

        public SweepMode Mode
        {
            get { return SweepMode.LinearSingle; }
        }

        public int StepCount
        {
            get { return 1; }
        }

        public IIndexer Interlacing
        {
            // Returns a new NullIndexer on each call; Duplex does the same.
            get { return new NullIndexer(); }
        }

        public int InterlacedStepCount
        {
            get { return 1; }
        }

        public int TotalSampleCount
        {
            get { return 1; }
        }

        public int SampleDivision
        {
            get { return 1; }
        }

        public IIndexer Duplex
        {
            get { return new NullIndexer(); }
        }

        public double Gain
        {
            get { return 1.0; }
        }

        #endregion
        #region InstrumentalSetting members

        public bool TestStillness()
        {
            // Forwards to the subclass test, so each kind of spot setting decides when it is
            // still.
            return this.TestSettingStillness();
        }

        #endregion
    }

    public class SmuPulseSpotCommonSetting : SmuSpotCommonSetting
    {
        /// <summary>
        /// Initializes a new instance of the SmuPulseSpotCommonSetting class.
        /// </summary>
        /// <param name="context">Setup context which this instance is attached to</param>
        public SmuPulseSpotCommonSetting(ISetupContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Adds nothing to the list, so this setting sends no commands of its own.
        /// </summary>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
        }

        protected override bool TestSettingStillness()
        {
            // Always false, so callers never treat this setting as still.
            return false;
        }
    }
}
