/*
 * Holds the settings shared by a secondary sweep: the hold time, the step count, and the cursor
 * used to walk through the steps. StepNext advances a step index and a step counter, both wrapping
 * modulo the step count. ResetStep returns both to 0. Collecting records the step count as issued
 * without adding any command. Until the next collect, TestStillness reports whether the step count
 * still equals that issued value. Read and Write move the hold time and step count through a named
 * set. The interface accessors lock the shared sync object; the public ones do not.
 */
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public class SmuSecondarySweepCommonSetting : InstrumentalSetting
                                                 , ISmuSecondarySweepCommonSetting
                                                 , IStepSetting
    {
        /// <summary>
        /// Stored as a value clipped to 0 to 655.35 and qualified to a resolution of 0.01.
        /// </summary>
        private IQualifiedDouble holdTime;
        private int stepCount;
        /// <summary>
        /// Holds -1 until the first collect, so TestStillness stays false before any command
        /// collection.
        /// </summary>
        private int issuedCount;
        /// <summary>
        /// Kept within 0 to stepCount - 1 by SetStepCount and SetNextStepIndex.
        /// </summary>
        private int stepIndex;
        private int stepCounter;

        public SmuSecondarySweepCommonSetting(ISetupContext context)
            : base(context)
        {
            this.holdTime = CreateDefaultHoldTime();
            this.stepCount = StepCountTraits.DefaultValue;
            this.issuedCount = -1;
            this.stepIndex = 0;
            this.stepCounter = 0;
        }

        IQualifiedDouble ISmuSecondarySweepCommonSetting.HoldTime
        {
            get { lock (this.sync) return this.GetHoldTime(); }
            set { lock (this.sync) this.SetHoldTime(value.ThrowForNull()); }
        }

        public IQualifiedDouble HoldTime
        {
            get { return this.GetHoldTime(); }
        }

        IQualifiedDouble[] ISmuSecondarySweepCommonSetting.HoldTimes
        {
            get { lock (this.sync) return SmuSecondarySweepCommonSetting.GetHoldTimes(); }
        }

        IQualifiedDouble ISmuSecondarySweepCommonSetting.StepCount
        {
            get { lock (this.sync) return new IntegralQualifiedDouble(this.GetStepCount()); }
            // The double is cast to int, so 5.9 becomes 5 before clipping to 1 to 101.
            set { lock (this.sync) this.SetStepCount((int)value.ThrowForNull().Value); }
        }

        public int StepCount
        {
            get { return this.GetStepCount(); }
            set { this.SetStepCount(value); }
        }

        IQualifiedDouble[] ISmuSecondarySweepCommonSetting.StepCounts
        {
            get { lock (this.sync) return SmuSecondarySweepCommonSetting.GetStepCounts(); }
        }

        public int StepIndex
        {
            get { return this.stepIndex; }
        }

        public int StepCounter
        {
            get { return this.stepCounter; }
        }

        public bool TestStillness()
        {
            // Changing the step count after a collect makes this false until the next collect,
            // even if it is later set back.
            return this.issuedCount == this.stepCount;
        }

        public int ResetStep()
        {
            return this.ResetStepIndex();
        }

        public int StepNext()
        {
            return this.SetNextStepIndex();
        }

        public void ResetStepCounter()
        {
            this.stepCounter = 0;
        }

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.SecondarySweepCommonEntry> xfer)
        {
            ISetReader set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);

            IElementReader<int> count = null;
            // The step-count element is used without a null check, while the hold time is
            // optional.
            set.Get<int>(xfer.Entry.NumberOfSteps.ToString(), ref count);
            // The parsed count is clipped and also resets the step counter, like any other
            // step-count change.
            this.SetStepCount(count.Read(new IntParser()));

            IElementReader<IQualifiedDouble> hold = null;
            set.Get<IQualifiedDouble>(xfer.Entry.HoldTime.ToString(), ref hold);
            // A missing hold-time element leaves the current hold time unchanged.
            if (hold != null)
            {
                this.SetHoldTime(hold.Read(new QualifiedDoubleValueParser()));
            }
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.SecondarySweepCommonEntry> xfer)
        {
            ISetWriter set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);

            IElementWriter<IQualifiedDouble> hold = null;
            set.Get<IQualifiedDouble>(xfer.Entry.HoldTime.ToString(), ref hold);
            // Hold time is written before step count; Read looks elements up by name, so the order
            // is not needed for reading back.
            hold.Write(new QualifiedDoubleValueTextizer(), this.GetHoldTime());

            IElementWriter<int> count = null;
            set.Get<int>(xfer.Entry.NumberOfSteps.ToString(), ref count);
            count.Write(new IntTextizer(), this.GetStepCount());
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // No command is added; only the issued count is recorded for TestStillness.
            this.issuedCount = this.stepCount;
        }

        private IQualifiedDouble GetHoldTime()
        {
            return this.holdTime;
        }

        private void SetHoldTime(IQualifiedDouble value)
        {
            // For example, 700.0 is clipped to 655.35 and -1.0 to 0.0, and the result is qualified
            // to a resolution of 0.01.
            this.holdTime = InstrumentalSetting.Qualify(InstrumentalSetting.Clip(value.Value, 0.0, 655.35), 0.01);
        }

        private int GetStepCount()
        {
            return this.stepCount;
        }

        private void SetStepCount(int value)
        {
            this.stepCount = InstrumentalSetting.Clip(value, StepCountTraits.MinValue, StepCountTraits.MaxValue);
            // With index 4 and a new count of 3, the index returns to 0; with index 1 it is kept.
            if (this.stepIndex >= this.stepCount)
            {
                this.stepIndex = 0;
            }
            // The counter always restarts, even when the index survives the change.
            this.stepCounter = 0;
        }

        private int ResetStepIndex()
        {
            this.stepCounter = 0;
            return this.stepIndex = 0;
        }

        private int SetNextStepIndex()
        {
            // Counter and index wrap together: with a count of 3, calls from 0 yield 1, 2, then 0.
            // With a count of 1 they stay at 0.
            ++this.stepCounter;
            this.stepCounter %= this.stepCount;
            ++this.stepIndex;
            return this.stepIndex = this.stepIndex % this.stepCount;
        }

        private static IQualifiedDouble[] GetHoldTimes()
        {
            // A new array is built per call; the last entry equals the upper clip limit of
            // SetHoldTime.
            IQualifiedDouble[] times = new IQualifiedDouble[] {
                new FullScaleQualifiedDouble(0.0),
                new FullScaleQualifiedDouble(0.01),
                new FullScaleQualifiedDouble(0.02),
                new FullScaleQualifiedDouble(0.05),
                new FullScaleQualifiedDouble(0.1),
                new FullScaleQualifiedDouble(0.2),
                new FullScaleQualifiedDouble(0.5),
                new FullScaleQualifiedDouble(1.0),
                new FullScaleQualifiedDouble(2.0),
                new FullScaleQualifiedDouble(5.0),
                new FullScaleQualifiedDouble(10.0),
                new FullScaleQualifiedDouble(20.0),
                new FullScaleQualifiedDouble(50.0),
                new FullScaleQualifiedDouble(100.0),
                new FullScaleQualifiedDouble(200.0),
                new FullScaleQualifiedDouble(500.0),
                new FullScaleQualifiedDouble(655.35)
            };
            return times;
        }

        private static IQualifiedDouble[] GetStepCounts()
        {
            // All offered counts lie inside StepCountTraits.MinValue to MaxValue.
            IQualifiedDouble[] counts = new IQualifiedDouble[] {
                new IntegralQualifiedDouble(1),
                new IntegralQualifiedDouble(2),
                new IntegralQualifiedDouble(5),
                new IntegralQualifiedDouble(11),
                new IntegralQualifiedDouble(21),
                new IntegralQualifiedDouble(51),
                new IntegralQualifiedDouble(101)
            };
            return counts;
        }

        private static IQualifiedDouble CreateDefaultHoldTime()
        {
            return InstrumentalSetting.Qualify(0.0, 0.01);
        }

        /// <summary>
        /// These limits bound SetStepCount and supply the constructor's default of 5 steps.
        /// </summary>
        public class StepCountTraits
        {
            public const int MinValue = 1;
            public const int MaxValue = 101;
            public const int DefaultValue = 5;
        }
    }
}
