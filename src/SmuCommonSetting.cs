namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using Agilent.B1500.Transport;

    /// <summary>
    /// Instrumental setting associated with the measurements through the <see cref="SimultaneousSmuChannelSetting"/>.
    /// </summary>
    public class SmuCommonSetting : InstrumentalSetting, ISmuCommonSetting, ISmuMeasurementTiming
    {
        /// <summary>
        /// Specifies data format of response.
        /// </summary>
        private Command<Fmt> fmt;

        /// <summary>
        /// Enable/disable timestamp.
        /// </summary>
        private Command<Tsc> tsc;

        /// <summary>
        /// Step-time-scale setting.
        /// </summary>
        private SmuStepCommonSetting step;

        /// <summary>
        /// Pulse-time-scale setting.
        /// </summary>
        private SmuPulseCommonSetting pulse;

        /// <summary>
        /// Currently selected measurement setting.
        /// </summary>
        private ISmuMeasurementCommonSetting measurement;

        /// <summary>
        /// Monitored data.
        /// </summary>
        private DataFmtAscH13DReader monitor;

        /// <summary>
        /// Forced data.
        /// </summary>
        private ChannelDataGeneratorSet source;

        /// <summary>
        /// Arithmetic data generated locally.
        /// </summary>
        private NanDataGeneratorSet arithmetic;

        /// <summary>
        /// Expression of user-defined channel.
        /// </summary>
        private IArithmeticChannelSetting arithmetics;

        /// <summary>
        /// Index table for post-process converting data sample order.
        /// </summary>
        private Sample<int, int> indexing;

        /// <summary>
        /// Timeout of the monitor and source reads.
        /// </summary>
        private TimeSpan timeout;

        /// <summary>
        /// Enable/disable acquisition of all data contrary to user setting.
        /// </summary>
        private bool? acquireAllData;

        /// <summary>
        /// Supported options.
        /// </summary>
        private static ITracerTestOptions options;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmuCommonSetting"/> class.
        /// </summary>
        /// <param name="context">Context of drivers.</param>
        public SmuCommonSetting(ISetupContext context)
            : base(context)
        {
            this.fmt = new Command<Fmt>(new Fmt());
            this.fmt.Buffer.Format = Fmt.Formats.ASCII5E14;
            this.fmt.Buffer.Mode = Fmt.Modes.Monitored;

            this.tsc = new Command<Tsc>();
            this.tsc.Buffer.TimeStamp = Switch.Off;

            this.step = new SmuStepCommonSetting(context);
            this.pulse = new SmuPulseCommonSetting(context);
            // Step timing is the default. Pulsed switches the selection, and Write archives only
            // the setting that is currently selected.
            this.measurement = this.step;

            // An empty decoder set makes the initial monitor read no columns until
            // PresetDataReaders runs.
            this.monitor = new DataFmtAscH13DReader(context.Cuio, new ChannelDataDecoder[0]);
            this.source = new ChannelDataGeneratorSet();
            this.arithmetic = new NanDataGeneratorSet();
            this.arithmetics = new NullArithmeticSetting();
            // The indexing starts at X = 0 and Y = 0, so a Read before any preset does not fail
            // the negative-index check.
            this.indexing = new Sample<int, int>(0, 0);
            // This timeout is passed to the monitor and source reads in milliseconds, 1500 here.
            this.timeout = TimeSpan.FromMilliseconds(1500);
            // A null value means not set by the user. GetAcquireAllData then falls back to the
            // static options, or false when none are set.
            this.acquireAllData = null;
        }

        #region ISmuCommonSetting members

        /// <summary>
        /// Gets a value indicating whether the current measurement is based on "<see cref="IPulseXferEntry"/>" or not based on
        /// "<see cref="IStepXferEntry"/>".
        /// </summary>
        /// <value>
        /// <value>true</value> if the current measurement is based on "IPulseXferEntry"; otherwise, <value>false</value>.
        /// </value>
        bool ISmuCommonSetting.Pulsed
        {
            get
            {
                // The interface accessors take the lock, but the public Pulsed, Pulse and
                // Measurement accessors do not.
                lock (this.sync)
                {
                    return object.ReferenceEquals(this.measurement, this.pulse);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current measurement is based on "<see cref="IPulseXferEntry"/>" or not
        /// based on "<see cref="IStepXferEntry"/>".
        /// </summary>
        /// <value>
        /// <value>true</value> if the current measurement is based on "IPulseXferEntry"; otherwise, <value>false</value>.
        /// </value>
        public bool Pulsed
        {
            get
            {
                return object.ReferenceEquals(this.measurement, this.pulse);
            }

            set
            {
                // Selection is by reference. Pulsed reads true only when the current measurement
                // is this same pulse instance.
                this.measurement = value ? (ISmuMeasurementCommonSetting)this.pulse : this.step;
            }
        }

        /// <summary>
        /// Gets the step setting.
        /// </summary>
        ISmuStepCommonSetting ISmuCommonSetting.Step
        {
            get
            {
                lock (this.sync)
                {
                    return this.step;
                }
            }
        }

        /// <summary>
        /// Gets the pulse setting.
        /// </summary>
        ISmuPulseCommonSetting ISmuCommonSetting.Pulse
        {
            get
            {
                lock (this.sync)
                {
                    return this.pulse;
                }
            }
        }

        /// <summary>
        /// Gets the pulse setting.
        /// </summary>
        public SmuPulseCommonSetting Pulse
        {
            get
            {
                return this.pulse;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to acquire all of data or not.
        /// </summary>
        /// <value>
        /// <value>true</value> if it is acquire all data; otherwise, <value>false</value>.
        /// </value>
        bool? ISmuCommonSetting.AcquireAllData
        {
            get
            {
                lock (this.sync)
                {
                    return this.acquireAllData;
                }
            }

            set
            {
                lock (this.sync)
                {
                    this.acquireAllData = value;
                }
            }
        }

        /// <summary>
        /// Sets the supported option.
        /// </summary>
        /// <value>
        /// The supported option.
        /// </value>
        public static ITracerTestOptions Options
        {
            set
            {
                options = value;
            }
        }

        #endregion

        #region ISmuMeasurementCommonSetting members

        /// <summary>
        /// Gets the currently selected measurement setting.
        /// </summary>
        public ISmuMeasurementCommonSetting Measurement
        {
            get
            {
                return this.measurement;
            }
        }

        /// <summary>
        /// Gets or sets the hold time.
        /// </summary>
        /// <value>
        /// The hold time.
        /// </value>
        IQualifiedDouble ISmuMeasurementTiming.HoldTime
        {
            get
            {
                return this.measurement.HoldTime;
            }

            set
            {
                this.measurement.HoldTime = value;
            }
        }

        /// <summary>
        /// Determines whether the instrument is sufficiently quiescent or not.
        /// </summary>
        /// <returns>
        /// <value>true</value> if it is not; otherwise, <value>false</value>.
        /// </returns>
        public bool TestStillness()
        {
            return this.measurement.TestStillness();
        }

        #endregion

        #region Additional members

        /// <summary>
        /// Prepares the data readers that parse received response.
        /// </summary>
        /// <param name="datum">The datum which labels data returned by <see cref="Read(int, out List{ExtendedSample{IQualifiedDouble}})"/>.</param>
        /// <param name="channels">The channels.</param>
        /// <returns>
        /// <value>true</value> if the data readers were changed; otherwise,
        /// <value>false</value>.
        /// </returns>
        public bool PresetDataReaders(Sample<IDescriptor, IDescriptor> datum, List<ISmuChannelUnitSetting> channels)
        {
            Typesafe.ThrowForNull(datum);
            Typesafe.ThrowForNull(channels);

            // This overload has no arithmetic channels. The expression setting is reset to the
            // null setting so a previous one is not applied in Read, and Align empties the NaN
            // reader of an earlier arithmetic preset.
            this.arithmetics = new NullArithmeticSetting();
            bool updated = false;

            // Preset of the ADC setting
            this.measurement.PresetAdcSetting();

            // Alignment
            this.measurement.PresetMonitorChannels(this.Align(datum, channels, ref updated));

            return updated;
        }

        /// <summary>
        /// Prepares the data readers that parses received response.
        /// </summary>
        /// <param name="datum">The datum which labels data returned by <see cref="Read(int, out List{ExtendedSample{IQualifiedDouble}})"/>.</param>
        /// <param name="channels">The channels returning physical data.</param>
        /// <param name="arithmetics">The channels returning arithmetic data.</param>
        /// <returns>
        /// <value>true</value> if the data readers were changed; otherwise,
        /// <value>false</value>.
        /// </returns>
        public bool PresetDataReaders(Sample<IDescriptor, IDescriptor> datum, List<ISmuChannelUnitSetting> channels, IArithmeticChannelSetting arithmetics)
        {
            Typesafe.ThrowForNull(datum);
            Typesafe.ThrowForNull(channels);

            // The arithmetic setting is stored before alignment, because Align and Read both use
            // it.
            this.arithmetics = Typesafe.ThrowForNull(arithmetics);
            bool updated = false;

            // Preset of the ADC setting
            this.measurement.PresetAdcSetting();

            // Alignment
            this.measurement.PresetMonitorChannels(this.Align(datum, channels, this.arithmetics, ref updated));

            return updated;
        }

        /// <summary>
        /// Reads back measured data.
        /// </summary>
        /// <param name="nos">Number of samples.</param>
        /// <param name="samples">Received samples.</param>
        /// <returns>
        /// <value>true</value> if acquisition succeeded; otherwise, <value>false</value>.
        /// </returns>
        public bool Read(int nos, out List<ExtendedSample<IQualifiedDouble>> samples)
        {
            return this.Read(nos, out samples, new NullExtendedSampleFinder<IQualifiedDouble>(), new TraceTrackKey());
        }

        /// <summary>
        /// Reads back measured data.
        /// </summary>
        /// <param name="nos">Number of samples.</param>
        /// <param name="samples">Received samples.</param>
        /// <param name="finder">Finder applied to each received sample.</param>
        /// <param name="key">Key receiving the names of the data in sample order.</param>
        /// <returns>
        /// <value>true</value> if acquisition succeeded; otherwise, <value>false</value>.
        /// </returns>
        public bool Read(int nos, out List<ExtendedSample<IQualifiedDouble>> samples, IExtendedSampleFinder<IQualifiedDouble> finder, TraceTrackKey key)
        {
            // A count of zero is allowed. It returns true with no samples, provided X and Y are
            // both indexed.
            if (nos < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            Typesafe.ThrowForNull(finder);
            samples = new List<ExtendedSample<IQualifiedDouble>>(nos);
            // Index leaves X or Y at -1 when no decoder, generator or NaN generator carries that
            // name. Reading then reports failure instead of indexing out of range. Samples is
            // still an empty list on this path.
            if (this.indexing.X < 0 || this.indexing.Y < 0)
            {
                return false;
            }

            StringCollection enumeration = this.EnumerateData();
            // Each row has one column per name in the enumeration. Monitored columns come first,
            // then forced, then arithmetic. This is the same order Index used to compute the X and
            // Y positions, so the order of these reads must stay the same.
            IQualifiedDouble[][] buffer = CreateBuffer(nos, enumeration.Count);
            int transmitted;
            int received = 0;

            // The data-ended state is cleared on both readers before each read, so a stop from the
            // previous acquisition does not end this one early.
            this.monitor.ClearDataEnded();
            this.source.ClearDataEnded();

            // Step 1: Acquire monitored data.
            if ((transmitted = this.monitor.Read((int)this.timeout.TotalMilliseconds, buffer, received)) < 0)
            {
                return false;
            }

            received += transmitted;

            // Step 2: Acquire forced data.
            if ((transmitted = this.source.Read((int)this.timeout.TotalMilliseconds, buffer, received)) < 0)
            {
                return false;
            }

            received += transmitted;

            // Step 3: Acquire arithmetic data.
            if ((transmitted = this.arithmetic.Read(buffer, received)) < 0)
            {
                return false;
            }

            // Step 4: Arithmetics
            if (this.arithmetics.CountEnabled() > 0)
            {
                // Arithmetic runs after all three reads because its expressions can refer to
                // measured and forced columns in the same row. The NaN columns reserved in step 3
                // are the targets it overwrites.
                ApplyArithmetics(buffer, this.EnumerateData(), nos, this.arithmetics);
            }

            // Step 5: Indexing
            for (int index = 0; index < nos; index++)
            {
                samples.Add(finder.Find(this.CreateSample(buffer[index])));
            }

            // Keys follow the order CreateSample produces: X name, Y name, then the remaining
            // names in received order. When X equals Y, the same name is added twice, matching the
            // duplicated slot in each sample.
            key.Keys.Add(enumeration[this.indexing.X]);
            key.Keys.Add(enumeration[this.indexing.Y]);
            for (int index = 0; index < enumeration.Count; index++)
            {
                if (index != this.indexing.X && index != this.indexing.Y)
                {
                    key.Keys.Add(enumeration[index]);
                }
            }

            return true;
        }

        /// <summary>
        /// Recalls the common setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.CommonEntry> xfer)
        {
            ISetReader set = null;
            xfer.IO.Get(xfer.Entry.ToString(), ref set);
            // A missing set or element leaves the current value untouched, so recall does not
            // reset acquire-all to null.
            if (set == null)
            {
                return;
            }

            IElementReader<bool> element = null;
            set.Get(xfer.Entry.AcquireAllData.ToString(), ref element);
            if (element != null)
            {
                this.acquireAllData = element.Read(new BoolParser());
            }
        }

        /// <summary>
        /// Recalls the step-time-scale setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.StepCommonEntry> xfer)
        {
            this.step.Read(xfer);
        }

        /// <summary>
        /// Recalls the pulse-time-scale setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.PulseCommonEntry> xfer)
        {
            this.pulse.Read(xfer);
        }

        /// <summary>
        /// Archives the common setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.CommonEntry> xfer)
        {
            // Only an explicitly set value is archived. Leaving the default unset keeps the option
            // fallback on recall.
            if (this.acquireAllData.HasValue)
            {
                ISetWriter set = null;
                xfer.IO.Get(xfer.Entry.ToString(), ref set);
                IElementWriter<bool> element = null;
                set.Get(xfer.Entry.AcquireAllData.ToString(), ref element);
                // With a value present, GetAcquireAllData returns exactly that value.
                element.Write(new BoolTextizer(), this.GetAcquireAllData());
            }
        }

        /// <summary>
        /// Archives the step-time-scale setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.StepCommonEntry> xfer)
        {
            // Step and pulse settings are mutually exclusive in the archive. Only the one selected
            // when writing is saved.
            if (object.ReferenceEquals(this.measurement, this.pulse))
            {
                return;
            }

            this.step.Write(xfer);
        }

        /// <summary>
        /// Archives the pulse-time-scale setting.
        /// </summary>
        /// <param name="xfer">Transfer argument.</param>
        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.PulseCommonEntry> xfer)
        {
            if (!object.ReferenceEquals(this.measurement, this.pulse))
            {
                return;
            }

            this.pulse.Write(xfer);
        }

        #endregion

        /// <summary>
        /// Collects the setting.
        /// </summary>
        /// <param name="commands">Buffer where the commands are stored.</param>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
            commands.Add(this.fmt);
            commands.Add(this.tsc);
            this.measurement.Collect(commands);
        }

        /// <summary>
        /// Aligns source and monitor channels by datum.
        /// </summary>
        /// <param name="datum">The X-Y plot datum.</param>
        /// <param name="channels">Source SMU channels.</param>
        /// <param name="updated">Set to <value>true</value> if the data readers were changed; otherwise left as it is.</param>
        /// <returns>Target channel units.</returns>
        private Channel[] Align(Sample<IDescriptor, IDescriptor> datum, List<ISmuChannelUnitSetting> channels, ref bool updated)
        {
            StringCollection names = new StringCollection();
            names.AddRange(new string[] { datum.X.Name, datum.Y.Name });
            List<KeyValuePair<Channel, ChannelDataDecoder[]>> channelDecoders = new List<KeyValuePair<Channel, ChannelDataDecoder[]>>();
            List<ChannelDataGenerator> generators = new List<ChannelDataGenerator>();

            for (int index = 0; index < channels.Count && names.Count > 0; index++)
            {
                channels[index].Collect(names, channelDecoders, generators);
            }

            List<Channel> units = new List<Channel>();
            List<ChannelDataDecoder> decoders = new List<ChannelDataDecoder>();

            for (int index = 0; index < channelDecoders.Count; index++)
            {
                units.Add(channelDecoders[index].Key);
                decoders.AddRange(channelDecoders[index].Value);
            }

            // The old descriptor sets and indexing are captured before the readers are replaced,
            // so the change check compares against the previous layout.
            var previousMonitor = this.monitor.DatumDscrs;
            var previousSource = this.source.DatumDscrs;
            var previousArithmetic = this.arithmetic.DatumDscrs;
            var previousIndexing = this.indexing;
            this.monitor = new DataFmtAscH13DReader(this.cuio, decoders.ToArray());
            this.source = new ChannelDataGeneratorSet(generators.ToArray());
            this.arithmetic = new NanDataGeneratorSet();
            // The indexing is passed by reference, so a copy is taken first. Index overwrites X
            // and Y in place.
            Index(datum, decoders, generators, ref this.indexing);
            // Updated is only ever raised, never cleared. The caller starts it false and learns
            // whether the column layout or the X/Y positions differ from before. Descriptors are
            // compared by name and unit, not by reference, because new reader objects are always
            // built.
            updated |= !IsIdentical(this.monitor.DatumDscrs, previousMonitor) || !IsIdentical(this.source.DatumDscrs, previousSource) || !IsIdentical(this.arithmetic.DatumDscrs, previousArithmetic) || !this.indexing.Equals(previousIndexing);

            return units.ToArray();
        }

        /// <summary>
        /// Aligns source, monitor and arithmetic channels by datum.
        /// </summary>
        /// <param name="datum">The X-Y plot datum.</param>
        /// <param name="channels">Source SMU channels.</param>
        /// <param name="arithmetics">Arithmetic operations.</param>
        /// <param name="updated">Set to <value>true</value> if the data readers were changed; otherwise left as it is.</param>
        /// <returns>Target channel units.</returns>
        private Channel[] Align(Sample<IDescriptor, IDescriptor> datum, List<ISmuChannelUnitSetting> channels, IArithmeticChannelSetting arithmetics, ref bool updated)
        {
            // With acquire-all on, every SMU voltage and current name and every arithmetic ID is
            // requested besides the X and Y datum. Duplicates are skipped, so a datum that is also
            // a channel voltage is requested once.
            StringCollection names = this.GetMonitorData(datum, channels, arithmetics);
            List<NanDataGenerator> nans = new List<NanDataGenerator>();
            List<KeyValuePair<Channel, ChannelDataDecoder[]>> channelDecoders = new List<KeyValuePair<Channel, ChannelDataDecoder[]>>();
            List<ChannelDataGenerator> generators = new List<ChannelDataGenerator>();

            // The arithmetic setting collects its names first and adds NaN generators for them.
            // The channel loop below stops early once the names collection is empty, which
            // suggests each collector consumes the names it claims.
            arithmetics.Collect(names, nans);
            for (int index = 0; index < channels.Count && names.Count > 0; index++)
            {
                channels[index].Collect(names, channelDecoders, generators);
            }

            List<Channel> units = new List<Channel>();
            List<ChannelDataDecoder> decoders = new List<ChannelDataDecoder>();

            for (int index = 0; index < channelDecoders.Count; index++)
            {
                units.Add(channelDecoders[index].Key);
                decoders.AddRange(channelDecoders[index].Value);
            }

            var previousMonitor = this.monitor.DatumDscrs;
            var previousSource = this.source.DatumDscrs;
            var previousArithmetic = this.arithmetic.DatumDscrs;
            var previousIndexing = this.indexing;
            // The NaN generators were filled by arithmetics.Collect before the channels ran. Their
            // columns still come last, after monitored and forced data, matching EnumerateData.
            this.monitor = new DataFmtAscH13DReader(this.cuio, decoders.ToArray());
            this.source = new ChannelDataGeneratorSet(generators.ToArray());
            this.arithmetic = new NanDataGeneratorSet(nans.ToArray());
            Index(datum, decoders, generators, nans, ref this.indexing);
            updated |= !IsIdentical(this.monitor.DatumDscrs, previousMonitor) || !IsIdentical(this.source.DatumDscrs, previousSource) || !IsIdentical(this.arithmetic.DatumDscrs, previousArithmetic) || !this.indexing.Equals(previousIndexing);

            return units.ToArray();
        }

        /// <summary>
        /// Gets the names of data to be acquired: the datum and, when all data are acquired, every SMU voltage and current and every arithmetic channel.
        /// </summary>
        /// <param name="datum">The X-Y plot datum.</param>
        /// <param name="channels">Source SMU channels.</param>
        /// <param name="arithmetics">Arithmetic operations.</param>
        /// <returns>Collection of data names.</returns>
        private StringCollection GetMonitorData(Sample<IDescriptor, IDescriptor> datum, List<ISmuChannelUnitSetting> channels, IArithmeticChannelSetting arithmetics)
        {
            StringCollection names = new StringCollection();
            names.AddRange(new string[] { datum.X.Name, datum.Y.Name });
            if (this.GetAcquireAllData())
            {
                for (int index = 0; index < channels.Count; index++)
                {
                    // Each unit is cast directly to SpaSmuDescriptor. A unit of any other
                    // descriptor type throws InvalidCastException here.
                    if (!names.Contains((((SpaSmuDescriptor)channels[index].Unit).VName)))
                    {
                        names.Add((((SpaSmuDescriptor)channels[index].Unit).VName));
                    }

                    if (!names.Contains((((SpaSmuDescriptor)channels[index].Unit).IName)))
                    {
                        names.Add((((SpaSmuDescriptor)channels[index].Unit).IName));
                    }
                }

                for (int index = 0; index < arithmetics.Count; index++)
                {
                    if (!names.Contains(arithmetics[index].ID))
                    {
                        names.Add(arithmetics[index].ID);
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Enumerates data expected to receive, where source data are appended to <see cref="monitor"/>, and arithmetic data are collected using <see cref="arithmetics"/>.
        /// </summary>
        /// <returns>Collection of data names.</returns>
        private StringCollection EnumerateData()
        {
            StringCollection enumeration = new StringCollection();
            Append(enumeration, this.monitor.DatumDscrs);
            Append(enumeration, this.source.DatumDscrs);
            Append(enumeration, this.arithmetic.DatumDscrs);
            return enumeration;
        }

        /// <summary>
        /// Creates an index table for post-process converting data sample order.
        /// </summary>
        /// <param name="datum">The datum labeling a row returned by <see cref="Read(int, out List{ExtendedSample{IQualifiedDouble}})"/>.</param>
        /// <param name="decoders">The data decoders that extract monitored channels of <see cref="monitor"/>.</param>
        /// <param name="generators">The data generators that extract forced channels of <see cref="source"/>.</param>
        /// <param name="indexing">The index table.</param>
        private static void Index(Sample<IDescriptor, IDescriptor> datum, List<ChannelDataDecoder> decoders, List<ChannelDataGenerator> generators, ref Sample<int, int> indexing)
        {
            // Both positions start at -1, meaning not found. Read treats that as a failed
            // acquisition.
            indexing.X = -1;
            indexing.Y = -1;

            // Positions are global column numbers. The decoder position is as found, generators
            // are offset by the decoder count, and NaN generators by decoders plus generators. If
            // a name appears in more than one group, the last match wins.
            int start = 0;
            for (int index = 0; index < decoders.Count; index++)
            {
                if (decoders[index].DatumDscr.Name == datum.X.Name)
                {
                    indexing.X = start + index;
                }

                if (decoders[index].DatumDscr.Name == datum.Y.Name)
                {
                    indexing.Y = start + index;
                }
            }

            start += decoders.Count;
            for (int index = 0; index < generators.Count; index++)
            {
                if (generators[index].DatumDscr.Name == datum.X.Name)
                {
                    indexing.X = start + index;
                }

                if (generators[index].DatumDscr.Name == datum.Y.Name)
                {
                    indexing.Y = start + index;
                }
            }
        }

        /// <summary>
        /// Creates an index table for post-process converting data sample order.
        /// </summary>
        /// <param name="datum">The datum labeling a row returned by <see cref="Read(int, out List{ExtendedSample{IQualifiedDouble}})"/>.</param>
        /// <param name="decoders">The data decoders that extract monitored channels of <see cref="monitor"/>.</param>
        /// <param name="generators">The data generators that extract forced channels of <see cref="source"/>.</param>
        /// <param name="nans">NaN generators.</param>
        /// <param name="indexing">The index table.</param>
        private static void Index(Sample<IDescriptor, IDescriptor> datum, List<ChannelDataDecoder> decoders, List<ChannelDataGenerator> generators, List<NanDataGenerator> nans, ref Sample<int, int> indexing)
        {
            indexing.X = -1;
            indexing.Y = -1;

            int start = 0;
            for (int index = 0; index < decoders.Count; index++)
            {
                if (decoders[index].DatumDscr.Name == datum.X.Name)
                {
                    indexing.X = start + index;
                }

                if (decoders[index].DatumDscr.Name == datum.Y.Name)
                {
                    indexing.Y = start + index;
                }
            }

            start += decoders.Count;
            for (int index = 0; index < generators.Count; index++)
            {
                if (generators[index].DatumDscr.Name == datum.X.Name)
                {
                    indexing.X = start + index;
                }

                if (generators[index].DatumDscr.Name == datum.Y.Name)
                {
                    indexing.Y = start + index;
                }
            }

            // For example, with 2 decoders and 1 generator, the first NaN generator sits at column
            // 3.
            start += generators.Count;
            for (int index = 0; index < nans.Count; index++)
            {
                if (nans[index].DatumDscr.Name == datum.X.Name)
                {
                    indexing.X = start + index;
                }

                if (nans[index].DatumDscr.Name == datum.Y.Name)
                {
                    indexing.Y = start + index;
                }
            }
        }

        /// <summary>
        /// Creates buffer that enables the receiver to receive data in serial mode.
        /// </summary>
        /// <param name="rows">Number of rows, one per sample.</param>
        /// <param name="columns">Number of columns, one per datum of a sample.</param>
        /// <returns>Allocated buffer.</returns>
        private static IQualifiedDouble[][] CreateBuffer(int rows, int columns)
        {
            IQualifiedDouble[][] buffer = new IQualifiedDouble[rows][];
            for (int index = 0; index < buffer.Length; index++)
            {
                buffer[index] = new IQualifiedDouble[columns];
            }

            return buffer;
        }

        /// <summary>
        /// Judges whether two set of data descriptor are identical or not, where names are compared as well as unit names.
        /// </summary>
        /// <param name="a">Sample of <see cref="monitor"/>.</param>
        /// <param name="b">Sample of <see cref="monitor"/>.</param>
        /// <returns><value>true</value> if monitors are identical; otherwise, <value>false</value>.</returns>
        private static bool IsIdentical(IDatumDescriptorSet a, IDatumDescriptorSet b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            // Order matters. The same descriptors in a different order count as a change, because
            // column positions shift.
            for (int index = 0, n = a.Count; index < n; index++)
            {
                IDatumDescriptor x = a[index];
                IDatumDescriptor y = b[index];
                if (x.Name != y.Name || x.Unit.ToString() != y.Unit.ToString())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads channels from given data descriptor to the enumeration.
        /// </summary>
        /// <param name="enumeration">The enumeration to be appended.</param>
        /// <param name="data">Source data.</param>
        private static void Append(StringCollection enumeration, IDatumDescriptorSet data)
        {
            for (int index = 0; index < data.Count; index++)
            {
                enumeration.Add(data[index].Name);
            }
        }

        /// <summary>
        /// Applies the arithmetic expressions to every sample in the buffer.
        /// </summary>
        /// <param name="buffer">Shared buffer. (nos * data.Count)</param>
        /// <param name="data">A collection of channel names.</param>
        /// <param name="nos">A number of samples.</param>
        /// <param name="arithmetics">Arithmetic expression.</param>
        private static void ApplyArithmetics(IQualifiedDouble[][] buffer, StringCollection data, int nos, IArithmeticChannelSetting arithmetics)
        {
            ArithmeticVariableIndexer<int> indexer = new ArithmeticVariableIndexer<int>(0);
            IList<KeyValuePair<string, IArithmeticOperand>> dictionary = new List<KeyValuePair<string, IArithmeticOperand>>();

            for (int index = 0; index < data.Count; index++)
            {
                // Each name maps to one buffer column by its position in the enumeration. All
                // variables share one indexer, so setting its Index selects the row that every
                // expression reads and writes.
                dictionary.Add(new KeyValuePair<string, IArithmeticOperand>(data[index], new ArithmeticVariableSequence<int>(indexer, new BufferAccessor(buffer, index))));
            }

            IList<IList<IArithmeticOperator>> expressions = new List<IList<IArithmeticOperator>>();
            arithmetics.Compose(dictionary, expressions);
            for (int index = 0; index < nos; index++)
            {
                // Expressions are composed once and then evaluated row by row over the first nos
                // rows.
                indexer.Index = index;
                ArithmeticBinomial.Operate(expressions);
            }
        }

        /// <summary>
        /// Creates a sample.
        /// </summary>
        /// <param name="buffer">Received data.</param>
        /// <returns>Qualified sample.</returns>
        private ExtendedSample<IQualifiedDouble> CreateSample(IQualifiedDouble[] buffer)
        {
            // When X and Y name the same datum, that value fills both slot 0 and slot 1, so the
            // sample is one element longer than the row. For example, a row of 4 with X = Y = 2
            // gives 5 elements: [2, 2, 0, 1, 3]. Otherwise it gives 4, with X first, Y second and
            // the rest after in received order.
            int n = this.indexing.X == this.indexing.Y ? buffer.Length + 1 : buffer.Length;
            IQualifiedDouble[] sample = new IQualifiedDouble[n];
            // The variable log counts only the columns that are neither X nor Y, so those columns
            // pack from slot 2 upward with no gaps.
            for (int index = 0, log = 0; index < buffer.Length; index++)
            {
                if (index == this.indexing.X)
                {
                    sample[0] = buffer[this.indexing.X];
                }

                if (index == this.indexing.Y)
                {
                    sample[1] = buffer[this.indexing.Y];
                }

                if (index != this.indexing.X && index != this.indexing.Y)
                {
                    sample[log + 2] = buffer[index];
                    log++;
                }
            }

            return new ExtendedSample<IQualifiedDouble>(sample);
        }

        /// <summary>
        /// Gets a value indicating whether to acquire all of data, falling back to the supported options when not set.
        /// </summary>
        /// <returns><value>true</value> if all data are acquired; otherwise <value>false</value>.</returns>
        private bool GetAcquireAllData()
        {
            if (!this.acquireAllData.HasValue)
            {
                // Options is static, so this default is shared by every instance.
                if (options == null)
                {
                    return false;
                }

                return options.AcquireAllDataAsDefault;
            }

            return this.acquireAllData.Value;
        }

        /// <summary>
        /// Provides the raw data according to data index.
        /// </summary>
        private class BufferAccessor : ArithmeticVariableSequence<int>.IAccessor
        {
            /// <summary>
            /// The shared buffer.
            /// </summary>
            private readonly IQualifiedDouble[][] buffer;

            /// <summary>
            /// The memory order linked to data index.
            /// </summary>
            private readonly int order;

            /// <summary>
            /// Initializes a new instance of the <see cref="SmuCommonSetting.BufferAccessor"/> class.
            /// </summary>
            /// <param name="buffer">Shared buffer. (nos * data.Count).</param>
            /// <param name="order">The memory order corresponding to data index.</param>
            public BufferAccessor(IQualifiedDouble[][] buffer, int order)
            {
                this.buffer = Typesafe.ThrowForNull(buffer);
                this.order = order;
            }

            #region IAccessor

            /// <summary>
            /// Gets or sets the <see cref="IQualifiedDouble"/> at the specified index.
            /// </summary>
            /// <value>
            /// The <see cref="IQualifiedDouble"/>.
            /// </value>
            /// <param name="index">The index of variable.</param>
            IQualifiedDouble ArithmeticVariableSequence<int>.IAccessor.this[int index]
            {
                get
                {
                    // The first index is the sample row and the order field is the column, so one
                    // accessor reads and writes a single column across all rows.
                    return this.buffer[index][this.order];
                }

                set
                {
                    this.buffer[index][this.order] = value;
                }
            }

            #endregion
        }
    }

    /// <summary>
    /// SMU descriptor parser.
    /// </summary>
    public class SmuDescriptorParser : IParser<SmuDescriptor>
    {
        #region IParser<SmuDescriptor>

        /// <summary>
        /// Processes the text into an instance of <see cref="SmuDescriptor"/>.
        /// </summary>
        /// <param name="value">Serialized description.</param>
        /// <returns>
        /// Deserialized data.
        /// </returns>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is <value>null</value> or empty.</exception>
        /// <exception cref="System.FormatException"><paramref name="value"/> not in the correct format.</exception>
        public SmuDescriptor Parse(string value)
        {
            return SmuDescriptor.Parse(value);
        }

        #endregion
    }

    /// <summary>
    /// SMU descriptor textizer.
    /// </summary>
    public class SmuDescriptorTextizer : ITextizer<SmuDescriptor>
    {
        #region ITextizer<SmuDescriptor>

        /// <summary>
        /// Gets text equivalent to the current value.
        /// </summary>
        /// <param name="value">Current value.</param>
        /// <returns>
        /// Text equivalent to the current value.
        /// </returns>
        /// <exception cref="System.FormatException"><paramref name="value"/> failed to be serialized.</exception>
        public string Textize(SmuDescriptor value)
        {
            return value.ToString();
        }

        #endregion
    }
}
