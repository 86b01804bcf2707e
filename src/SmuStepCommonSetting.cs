/*
 * Holds the common settings of a stepped SMU measurement as cached instrument commands: the
 * monitor channel list, source and monitor WAT entries, sweep options, a high-speed ADC
 * coefficient, and hold and step timing. The aperture time is the ADC coefficient in 50 µs units.
 * The step time must leave room for that span plus the minimum measurement delay, and each setter
 * adjusts the other value to keep that rule. Interface accessors lock on sync around these
 * updates. Read and Write persist aperture time and step time in that order.
 */
using System.Threading;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    #region Name spaces

    using System.Collections.Generic;

    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.DataModels;


    using Agilent.B1500.Transport;
    using ServiceInterface;

    #endregion


    public class SmuStepCommonSetting : InstrumentalSetting, ISmuStepCommonSetting, ISmuMeasurementCommonSetting
    {    
        // constructor ///////////////////////////////////////////////////////

        public SmuStepCommonSetting(ISetupContext context) : base(context)
        {
            this.mm16 = new Command<Mm16>();

            this.watSource = new Command<Wat>();
            // The two WAT commands differ only in type: one is for the source and one is for the
            // monitor.
            this.watSource.Buffer.Type = Wat.Types.Source;
            
            this.watMonitor = new Command<Wat>();
            this.watMonitor.Buffer.Type = Wat.Types.Monitor;

            this.wm = new Command<Wm>();
            // Sweeps start with automatic abort off and the output returning to the start value
            // afterwards.
            this.wm.Buffer.AutoSweepAbort = AutoSweepAbortSwitch.Off;
            this.wm.Buffer.PostSweepOutput = PostSweepOutput.StartValue;


            this.ait = new Command<AitHsManual>();


            this.wt = new Command<Wt>();
            
            // This must follow the creation of wt, because the property writes into its buffer;
            // the default is 5 ms.
            this.StepTimeSetting = Mct.PeriodTraits.DefaultValue;

            // A null-object direct sampler serves both the monitor and the measurement interface.
            this.directSampling = new NullSmuDirectSamplingCommonSetting();
        }
        

        #region ISmuMonitorCommonSetting + ISmuMeasurementCommonSetting メンバ

        // ISmuMonitorCommonSetting メンバ
        Agilent.B1500.DataModels.IQualifiedDouble Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.ApertureTime
        {
            // Reads and writes here lock sync, so a set and its follow-up conform step are not
            // interleaved with another accessor using the same lock.
            get { lock (this.sync) return this.GetApertureTime(); }
            set { lock (this.sync) this.SetApertureTime(Typesafe.ThrowForNull(value)); }
        }

        // ISmuMonitorCommonSetting メンバ
        Agilent.B1500.DataModels.IQualifiedDouble[] Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.ApertureTimes
        {
            get { lock (this.sync) return GetApertureTimes(); }
        }


        Agilent.B1500.DataModels.IQualifiedDouble Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.ActualApertureDelay
        {
            // Aperture delay is not supported here: it reads as NaN, writes are ignored, and the
            // list of choices is empty.
            get { lock (this.sync) return new Agilent.B1500.DataModels.FullScaleQualifiedDouble(double.NaN); }
        }

        Agilent.B1500.DataModels.IQualifiedDouble Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.ApertureDelay
        {
            get { lock (this.sync) return new Agilent.B1500.DataModels.FullScaleQualifiedDouble(double.NaN); }
            set { }
        }

        Agilent.B1500.DataModels.IQualifiedDouble[] Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.ApertureDelays
        {
            get { return new Agilent.B1500.DataModels.IQualifiedDouble[0]; }
        }


        ISmuDirectSamplingCommonSetting Agilent.B1500.Test.Methods.TracerTest.ServiceInterface.ISmuMonitorCommonSetting.DirectSampling
        {
            get { return this.directSampling; }
        }

        // ISmuStepCommonSetting メンバ
        Agilent.B1500.DataModels.IQualifiedDouble ISmuStepCommonSetting.StepTime
        {
            get { lock (this.sync) return this.GetStepTime(); }
            set { lock (this.sync) this.SetStepTime(Typesafe.ThrowForNull(value)); }
        }

        // ISmuStepCommonSetting メンバ
        Agilent.B1500.DataModels.IQualifiedDouble[] ISmuStepCommonSetting.StepTimes
        {
            get { lock (this.sync) return GetStepTimes(); }
        }


        public IQualifiedDouble HoldTime
        {
            get { return GetHoldTime(); }
            // A null value throws; otherwise the value is clipped and rounded by
            // SetHoldTimeInRange.
            set { this.SetHoldTime(Typesafe.ThrowForNull(value)); }
        }

        public bool AutoSweepAborting
        {
            get
            {
                // Only On counts as aborting; any other switch value reads as false.
                return this.wm.Buffer.AutoSweepAbort.Equals(AutoSweepAbortSwitch.On);
            }
            set
            {
                this.wm.Buffer.AutoSweepAbort = value ? AutoSweepAbortSwitch.On : AutoSweepAbortSwitch.Off;
            }
        }


        public double Interval
        {
            // Returns the bare step time value without its qualification.
            get { return this.GetStepTime().Value; }
        }




        // ISmuMeasurementCommonSetting メンバ
        ISmuDirectSamplingCommonOperator ISmuMeasurementCommonSetting.DirectSampling
        {
            get { return this.directSampling; }
        }

        public bool TestStillness()
        {
            // The setting counts as still only when mm16, both WAT commands, wm and ait all report
            // cached.
            return this.mm16.Cached && this.watSource.Cached && this.watMonitor.Cached && this.wm.Cached && this.ait.Cached;
        }

        public void PresetAdcSetting()
        {
            // Hands the context the result of Typesafe.Clone on the ait buffer as its high-speed
            // ADC setting.
            this.Context.HsAdcSetting = Typesafe.Clone(this.ait.Buffer);
        }


        public void PresetMonitorChannels(Channel[] channels)
        {
            // A null array throws, and an empty one leaves the existing mm16 channel list
            // untouched.
            if (Typesafe.ThrowForNull(channels).Length > 0)
                this.mm16.Buffer.Channels = new ChannelCollection(channels);
        }

        #endregion
        #region メンバ

        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.StepCommonEntry> xfer)
        {
            ISetReader reader = null;

            xfer.IO.Get(xfer.Entry.ToString(), ref reader);

            // A missing entry leaves the settings as they are.
            if (reader == null) return;

            IElementReader<IQualifiedDouble> measureTime = null;
            reader.Get<IQualifiedDouble>(
                xfer.Entry.MeasurementTime.ToString(), ref measureTime);

            // Aperture time is applied before step time. The first call may raise the step time;
            // the second then sets the stored step time and lowers the coefficient if it no longer
            // fits, so the stored step time wins.
            this.SetApertureTime(measureTime.Read(new QualifiedDoubleValueParser()));

            IElementReader<IQualifiedDouble> stepTime = null;
            reader.Get<IQualifiedDouble>(
                xfer.Entry.StepTime.ToString(), ref stepTime);

            this.SetStepTime(stepTime.Read(new QualifiedDoubleValueParser()));
        }

        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.StepCommonEntry> xfer)
        {
            ISetWriter writer = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref writer);

            // Values are written under the same entry names Read uses, aperture time first and
            // step time second.
            IElementWriter<IQualifiedDouble> measureTime = null;
            writer.Get<IQualifiedDouble>(
                xfer.Entry.MeasurementTime.ToString(), ref measureTime);

            measureTime.Write(new QualifiedDoubleValueTextizer(), this.GetApertureTime());
            
            IElementWriter<IQualifiedDouble> stepTime = null;
            writer.Get<IQualifiedDouble>(
                xfer.Entry.StepTime.ToString(), ref stepTime);

            stepTime.Write(new QualifiedDoubleValueTextizer(), this.GetStepTime());
        }
        #endregion


        // implementation (ISmuCommonSetting) ////////////////////////////////

        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // All six commands are added, in a fixed order.
            commands.Add(this.mm16);
            commands.Add(this.watSource);
            commands.Add(this.watMonitor);
            commands.Add(this.wm);
            commands.Add(this.ait);
            commands.Add(this.wt);
        }


        // operation /////////////////////////////////////////////////////////

        private int ApertureTimeSetting
        {
            // The aperture time is stored only as the ADC coefficient.
            get { return this.ait.Buffer.Coeff; }
            set { this.ait.Buffer.Coeff = value; }
        }


        private double HoldTimeSetting
        {
            get { return this.wt.Buffer.HoldTimeValue; }
            set { this.wt.Buffer.HoldTimeValue = value; }
        }


        private double StepTimeSetting
        {
            get { return this.wt.Buffer.StepDelayTimeValue; }
            set { this.wt.Buffer.StepDelayTimeValue = value; }
        }


        private IQualifiedDouble GetApertureTime()
        {
            // Returned as the bare coefficient with resolution 1, not as a time.
            return InstrumentalSetting.Qualify(this.ApertureTimeSetting, 1.0);
        }


        private void SetApertureTime(IQualifiedDouble value)
        {
            // The step time is conformed after the new coefficient is stored, because that check
            // reads ApertureTimeSetting.
            this.SetApertureTimeInRange(value.Value);
            this.ConformStepTimeToApertureTime();
        }


        private IQualifiedDouble GetHoldTime()
        {
            return InstrumentalSetting.Qualify(this.HoldTimeSetting, 0.01);
        }


        private void SetHoldTime(IQualifiedDouble value)
        {
            this.SetHoldTimeInRange(value.Value);
        }


        private IQualifiedDouble GetStepTime()
        {
           // Qualified at the 0.1 ms period resolution.
           return InstrumentalSetting.Qualify(this.StepTimeSetting, Mct.PeriodTraits.Resolution);
        }


        private void SetStepTime(IQualifiedDouble value)
        {
            this.SetStepTimeInRange(value.Value);
            // Mirrors SetApertureTime: the coefficient is reduced only after the new step time is
            // stored.
            this.ConformApertureTimeToStepTime();
        }


        private void SetApertureTimeInRange(double value)
        {
            // The cast truncates before clipping, so 10.7 becomes 10. Zero or any negative value
            // becomes 1, and 2000 becomes 1023.
            this.ApertureTimeSetting = InstrumentalSetting.Clip((int)value, 1, 1023);
        }


        private void ConformStepTimeToApertureTime()
        {
            // This is the lower bound for the step time: coefficient × 50 µs plus the 32 µs
            // minimum delay, rounded to 2 µs. A coefficient of 100 gives 5.032 ms.
            double lower = InstrumentalSetting.Round(
                this.ApertureTimeSetting * 0.00005 + Mct.MeasurementDelayTraits.MinValue, Mct.MeasurementDelayTraits.Resolution);

            if (InstrumentalSetting.Round(this.StepTimeSetting, Mct.PeriodTraits.Resolution) < lower)
            {
                // Rounding to the 0.1 ms period grid can land below the bound. If 5.032 ms rounds
                // to 5.0 ms, the second check adds one grid step and stores 5.1 ms.
                this.StepTimeSetting = InstrumentalSetting.Round(lower, Mct.PeriodTraits.Resolution);

                if (InstrumentalSetting.Round(this.StepTimeSetting, Mct.PeriodTraits.Resolution) < lower)
                    this.StepTimeSetting = InstrumentalSetting.Round(lower + Mct.PeriodTraits.Resolution, Mct.PeriodTraits.Resolution);
            }
        }


        private void SetHoldTimeInRange(double value)
        {
            // Example: 700 clips to 655.35 and -1 clips to 0; the result is then rounded to 0.01.
            this.HoldTimeSetting = InstrumentalSetting.Round(
                InstrumentalSetting.Clip(
                value, 0.0, 655.35), 0.01);
        }


        private void SetStepTimeInRange(double value)
        {
            // The value is clipped to the period range of 0 to 1 and then placed on the 0.0001
            // grid.
            this.StepTimeSetting = InstrumentalSetting.Round(
                InstrumentalSetting.Clip(
                value, Mct.PeriodTraits.MinValue, Mct.PeriodTraits.MaxValue), Mct.PeriodTraits.Resolution);
        }


        private void ConformApertureTimeToStepTime()
        {
            // This is the upper bound for the aperture span: the step time less the 32 µs minimum
            // delay, rounded to 2 µs.
            double upper = InstrumentalSetting.Round(
                this.StepTimeSetting - Mct.MeasurementDelayTraits.MinValue, Mct.MeasurementDelayTraits.Resolution);

            // For a step time of 5 ms the bound is 4.968 ms, so a coefficient of 100 (5 ms)
            // triggers the reduction and 99 (4.95 ms) does not.
            if (this.ApertureTimeSetting * 0.00005 > upper)
            {
                // Truncation keeps the span within the limit; for example 4.968 ms / 50 µs gives
                // 99. The coefficient stays at least 1, even for a step time under 82 µs.
                this.ApertureTimeSetting = System.Math.Max(1, (int)(upper / 0.00005));
            }
        }


        private static IQualifiedDouble[] GetApertureTimes()
        {
            // The typical choices are coefficients, not times, ranging from 1 to 500.
            IQualifiedDouble[] result =
            {
                new FullScaleQualifiedDouble(1),
                new FullScaleQualifiedDouble(10),
                new FullScaleQualifiedDouble(50),
                new FullScaleQualifiedDouble(100),
                new FullScaleQualifiedDouble(500),
            };

            return result;
        }


        private static IQualifiedDouble[] GetStepTimes()
        {
            // Typical step times run from 0.5 ms to 20 ms.
            IQualifiedDouble[] result =
            {
                new FullScaleQualifiedDouble(0.0005),
                new FullScaleQualifiedDouble(0.001),
                new FullScaleQualifiedDouble(0.002),
                new FullScaleQualifiedDouble(0.005),
                new FullScaleQualifiedDouble(0.01),
                new FullScaleQualifiedDouble(0.02),
            };

            return result;
        }


        // data member ///////////////////////////////////////////////////////

        private Command<Mm16> mm16;

        /// <summary>
        /// The source and monitor WAT commands, each fixed in type at construction.
        /// </summary>
        private Command<Wat> watSource;
        private Command<Wat> watMonitor;
        private Command<Wm> wm;

        private Command<AitHsManual> ait;
        private Command<Wt> wt;

        /// <summary>
        /// Serves as the direct-sampling object for both the monitor and the measurement interface.
        /// </summary>
        private ISmuDirectSamplingCommonOperator directSampling;
        
        /// <summary>
        /// Fixed limits in seconds. Period bounds the step time, and MeasurementDelay supplies the
        /// 32 µs minimum delay and the 2 µs grid used when aperture time and step time are
        /// reconciled.
        /// </summary>
        class Mct
        {
            public class PeriodTraits
            {
                public const double MinValue = 0.000000;
                public const double MaxValue = 1.000000;
                public const double Resolution = 0.0001;
                public const double DefaultValue = 0.005000;
            }

            public class MeasurementDelayTraits
            {
                public const double MinValue = 0.000032;
                public const double MaxValue = 5.000000;
                public const double Resolution = 0.000002;
                public const double DefaultValue = 0.000032;
            }
        }
    }
}
