// Stand-in for the maker's tracer-test base classes (Agilent.B1500.Test.Methods.TracerTest): test profile,
// provider and setup bases (with the setup's package image), the channel unit option and the shared setting names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest
{
    /// <summary>
    /// The base of a test setup: its name, its profile, the end of tracing passed on to the host, and its
    /// package image, which is the XML of a settings tree holding what <see cref="Write"/> writes and the
    /// tracked traces (set "Track": collection "Keys" of "Key" sets with element "Name", collection
    /// "Traces" of "Trace" sets with element "Samples" = samples separated by ';', values by ',').
    /// </summary>
    public abstract class TracerTestSetup
    {
        private const string TrackName = "Track", KeysName = "Keys", KeyName = "Key", NameName = "Name";
        private const string TracesName = "Traces", TraceName = "Trace", SamplesName = "Samples";

        private readonly TracerTestSetupProfile profile;

        protected TracerTestSetup(TracerTestSetupProfile profile)
        {
            this.profile = profile ?? throw new ArgumentNullException(nameof(profile));
            this.Name = string.Empty;
        }

        protected TracerTestSetup(TracerTestSetup x)
        {
            this.profile = (TracerTestSetupProfile)x.profile.Clone();
            this.Name = x.Name;
        }

        /// <summary>Raised at the end of each scan (or at its abort or failure) with what ended it.</summary>
        public event ExceptionEventHandler TracingCompleted;

        /// <summary>The name the setup was imported under (empty otherwise).</summary>
        public string Name { get; private set; }

        public abstract object Clone();
        protected abstract void AbortTracing();
        protected abstract TracerTestSetupProfile CreateProfile();
        protected abstract void Read(ISetReader reader);
        protected abstract void Write(ISetWriter writer);
        protected abstract IScopeSetting<double, double> GetScoping();
        protected abstract KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> GetTracked();
        protected abstract void Track(KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track);
        protected abstract TraceTracking QueryTracking();
        protected abstract void ApplyTracking(TraceTracking tracking);

        /// <summary>Passes the end of a scan on to <see cref="TracingCompleted"/>, with the setup as sender.</summary>
        protected void CompleteTracing(object sender, ExceptionEventArgs args)
        {
            this.TracingCompleted?.Invoke(this, args);
        }

        /// <summary>Names the setup and reads the package's content as a package image.</summary>
        public void Import(string name, Agilent.B1500.Transport.TracerTestSetup package)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            using (var stream = new MemoryStream(package.Content))
            {
                this.ReadPackageImage(stream);
            }
        }

        public void WritePackageImage(Stream stream)
        {
            var writer = new XmlSetWriter();
            this.Write(writer);
            KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track = this.GetTracked();
            if (track.Value.Length > 0)
            {
                WriteTrack(writer, track);
            }

            writer.Save(stream);
        }

        public void ReadPackageImage(Stream stream)
        {
            var reader = new XmlSetReader(stream);
            this.Read(reader);
            ISetReader set = null;
            reader.Get(TrackName, ref set);
            if (set != null)
            {
                this.Track(ReadTrack(set));
            }
        }

        private static void WriteTrack(ISetWriter writer, KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> track)
        {
            ISetWriter set = null;
            writer.Get(TrackName, ref set);
            ICollectionWriter keys = null, traces = null;
            set.Get(KeysName, ref keys);
            foreach (string key in track.Key.Keys)
            {
                ISetWriter item = null;
                keys.Get(KeyName, ref item);
                WriteText(item, NameName, key);
            }

            set.Get(TracesName, ref traces);
            foreach (ExtendedSample<IQualifiedDouble>[] trace in track.Value)
            {
                ISetWriter item = null;
                traces.Get(TraceName, ref item);
                WriteText(item, SamplesName, string.Join(";", trace.Select(sample => string.Join(",", sample.Values.Select(value => value.Value.ToString("R", CultureInfo.InvariantCulture))))));
            }
        }

        private static KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]> ReadTrack(ISetReader set)
        {
            var key = new TraceTrackKey();
            ICollectionReader keys = null, traces = null;
            set.Get(KeysName, ref keys);
            for (int index = 0; keys != null && index < keys.ItemCount; index++)
            {
                ISetReader item = null;
                keys.Get(index, ref item);
                key.Keys.Add(ReadText(item, NameName));
            }

            set.Get(TracesName, ref traces);
            var rows = new ExtendedSample<IQualifiedDouble>[traces == null ? 0 : traces.ItemCount][];
            for (int index = 0; index < rows.Length; index++)
            {
                ISetReader item = null;
                traces.Get(index, ref item);
                string text = ReadText(item, SamplesName);
                rows[index] = string.IsNullOrEmpty(text) ? new ExtendedSample<IQualifiedDouble>[0] : text.Split(';').Select(sample => new ExtendedSample<IQualifiedDouble>(
                    sample.Split(',').Select(value => (IQualifiedDouble)new FullScaleQualifiedDouble(double.Parse(value, CultureInfo.InvariantCulture))).ToArray())).ToArray();
            }

            return new KeyValuePair<TraceTrackKey, ExtendedSample<IQualifiedDouble>[][]>(key, rows);
        }

        private static void WriteText(ISetWriter set, string name, string text)
        {
            IElementWriter<string> element = null;
            set.Get(name, ref element);
            element.Write(new StringTextizer(), text);
        }

        private static string ReadText(ISetReader set, string name)
        {
            IElementReader<string> element = null;
            set.Get(name, ref element);
            return element.Read(new StringParser());
        }
    }

    /// <summary>The profile of a setup: the profile of its test method.</summary>
    public abstract class TracerTestSetupProfile
    {
        private readonly TracerTestProfile profile;

        protected TracerTestSetupProfile(TracerTestProfile profile)
        {
            this.profile = profile ?? throw new ArgumentNullException(nameof(profile));
        }

        protected TracerTestSetupProfile(TracerTestSetupProfile x)
        {
            this.profile = x.profile;
        }

        public abstract object Clone();
    }

    /// <summary>What a host shows of a test method: its name, description and icon.</summary>
    public abstract class TracerTestProfile
    {
        /// <summary>The name of the test method; a package of its setups carries it as its name.</summary>
        public string DisplayName { get { return this.GetName(); } }

        public string Description { get { return this.GetDescription(); } }

        public System.Drawing.Image Icon { get { return this.GetIcon(); } }

        protected abstract string GetName();
        protected abstract string GetDescription();
        protected abstract System.Drawing.Image GetIcon();
    }

    /// <summary>What a host loads: the test method's profile, and its setups.</summary>
    public abstract class TracerTestProvider
    {
        protected TracerTestProvider(TracerTestProfile profile)
        {
            this.Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        }

        public TracerTestProfile Profile { get; }

        public abstract object Clone();
        public abstract TracerTestSetup CreateSetup();

        /// <summary>A setup read from the package, or null for a package of another test method.</summary>
        public abstract TracerTestSetup CreateSetup(string name, Agilent.B1500.Transport.TracerTestSetup package);
    }

    /// <summary>
    /// Which SMU models a channel row takes when options are applied on load, in preference order, and
    /// when its turn comes (ascending <see cref="Order"/>; a negative order, the default, takes none).
    /// </summary>
    public class ChannelUnitOption
    {
        public ChannelUnitOption()
        {
            this.Order = -1;
            this.Models = new List<string>();
        }

        /// <summary>Reads the option set: element Order (int) and element Models (model names separated by ',').</summary>
        public ChannelUnitOption(XferArgs<ISetReader, TracerSettingXferEntry.ChannelUnitOptionEntry> xfer) : this()
        {
            IElementReader<int> order = null;
            xfer.IO.Get(xfer.Entry.Order.ToString(), ref order);
            if (order != null)
            {
                this.Order = order.Read(new IntParser());
            }

            IElementReader<string> models = null;
            xfer.IO.Get(xfer.Entry.Models.ToString(), ref models);
            foreach (string model in models == null ? new string[0] : (models.Read(new StringParser()) ?? string.Empty).Split(','))
            {
                if (model.Trim().Length > 0)
                {
                    this.Models.Add(model.Trim());
                }
            }
        }

        /// <summary>Writes the option set that the reading constructor takes.</summary>
        public void Write(XferArgs<ISetWriter, TracerSettingXferEntry.ChannelUnitOptionEntry> xfer)
        {
            IElementWriter<int> order = null;
            xfer.IO.Get(xfer.Entry.Order.ToString(), ref order);
            order.Write(new IntTextizer(), this.Order);

            IElementWriter<string> models = null;
            xfer.IO.Get(xfer.Entry.Models.ToString(), ref models);
            models.Write(string.Join(",", this.Models));
        }

        public int Order { get; }
        public IList<string> Models { get; }
    }

    /// <summary>The set and element names of the settings shared by tracer tests (each entry's ToString).</summary>
    public class TracerSettingXferEntry
    {
        public override string ToString()
        {
            return "TracerSetting";
        }

        public class ChannelUnitOptionEntry
        {
            public UnitaryXferEntry Order { get; } = new UnitaryXferEntry("Order");
            public UnitaryXferEntry Models { get; } = new UnitaryXferEntry("Models");

            public override string ToString()
            {
                return "Options";
            }
        }

        public class ScopeEntry
        {
            public DataEntry XData { get; } = new DataEntry("XData");
            public DataEntry YData { get; } = new DataEntry("YData");
            public AxisEntry XAxis { get; } = new AxisEntry("XAxis");
            public AxisEntry YAxis { get; } = new AxisEntry("YAxis");
            public UnitaryXferEntry AutoRanging { get; } = new UnitaryXferEntry("AutoRanging");

            public override string ToString()
            {
                return "Scope";
            }

            public class DataEntry
            {
                private readonly string name;

                internal DataEntry(string name)
                {
                    this.name = name;
                }

                public UnitaryXferEntry Identifier { get; } = new UnitaryXferEntry("Identifier");
                public UnitaryXferEntry Unit { get; } = new UnitaryXferEntry("Unit");

                public override string ToString()
                {
                    return this.name;
                }
            }

            public class AxisEntry
            {
                private readonly string name;

                internal AxisEntry(string name)
                {
                    this.name = name;
                }

                public UnitaryXferEntry Scale { get; } = new UnitaryXferEntry("Scale");
                public RangeEntry Range { get; } = new RangeEntry();

                public override string ToString()
                {
                    return this.name;
                }
            }

            public class RangeEntry
            {
                internal RangeEntry()
                {
                }

                public UnitaryXferEntry InitialPoint { get; } = new UnitaryXferEntry("InitialPoint");
                public UnitaryXferEntry TerminalPoint { get; } = new UnitaryXferEntry("TerminalPoint");

                public override string ToString()
                {
                    return "Range";
                }
            }
        }
    }
}
