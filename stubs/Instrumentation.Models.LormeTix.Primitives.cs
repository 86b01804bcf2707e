// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.LormeTix.Primitives assembly: the setup context
// and its SMU map, the setup base class, channels and SMUs, SMU descriptors, the reader of the instrument's ASCII
// data with its decoders, the generators of forced data and the output port setup.
using System;
using System.Collections.Generic;
using System.Globalization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    /// <summary>
    /// What the settings work on: the instrument, its installed SMUs and its ADC settings. The context object is also
    /// the lock that every setting takes.
    /// </summary>
    public interface ISetupContext
    {
        IControlUnitIO Cuio { get; }
        SetupConfiguration Configuration { get; }
        Ait HsAdcSetting { get; set; }
        Ait HrAdcSetting { get; }
    }

    /// <summary>The configuration of the instrument: the SMUs installed.</summary>
    public class SetupConfiguration
    {
        internal SetupConfiguration(SmuMap map)
        {
            this.Map = map;
        }

        public SmuMap Map { get; }
    }

    /// <summary>The installed SMUs, by unit name.</summary>
    public class SmuMap
    {
        private readonly List<KeyValuePair<SmuDescriptor, Smu>> units;

        internal SmuMap(IEnumerable<KeyValuePair<SmuDescriptor, Smu>> units)
        {
            this.units = new List<KeyValuePair<SmuDescriptor, Smu>>(units);
        }

        /// <summary>Copies of the descriptors of the installed SMUs, in slot order.</summary>
        public SmuDescriptorSet GetSmuDescriptors()
        {
            List<SmuDescriptor> descriptors = new List<SmuDescriptor>();
            foreach (KeyValuePair<SmuDescriptor, Smu> unit in this.units)
            {
                descriptors.Add((SmuDescriptor)unit.Key.Clone());
            }

            return new SmuDescriptorSet(descriptors);
        }

        /// <summary>Gets the SMU of the unit's name; <see cref="ArgumentOutOfRangeException"/> when none is installed.</summary>
        public Smu this[ISmuDescriptor unit]
        {
            get
            {
                foreach (KeyValuePair<SmuDescriptor, Smu> entry in this.units)
                {
                    if (entry.Key.Name == unit.Name)
                    {
                        return entry.Value;
                    }
                }

                throw new ArgumentOutOfRangeException(nameof(unit), unit.Name, "No such SMU is installed.");
            }
        }
    }

    /// <summary>A setting bound to a setup context.</summary>
    public abstract class Setup
    {
        private const int ErrorQueryTimeout = 1500;

        protected Setup(ISetupContext context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        protected Setup(Setup x)
        {
            this.Context = x.Context;
        }

        /// <summary>Gets or sets the context that the host made at start-up.</summary>
        public static ISetupContext GlobalContext { get; set; }

        /// <summary>Creates an SMU for a unit that is not in the map: no slot, the traits of its model.</summary>
        public static Smu CreateSmu(SmuQualifier qualifier)
        {
            return new Smu(Channel.Null, qualifier);
        }

        /// <summary>
        /// Asks the instrument for the errors it holds (which clears them) and throws
        /// <see cref="System.Runtime.InteropServices.ExternalException"/>, whose ErrorCode is the code, for the first
        /// one that is not in the mask.
        /// </summary>
        public static void ThrowOnError(ISetupContext context, ErrorCode[] mask)
        {
            IControlUnitIO cuio = context.Cuio;
            cuio.Write(new ErrorQuery());
            int first = 0;
            for (int code; (code = int.Parse(cuio.ReadItem(ErrorQueryTimeout), CultureInfo.InvariantCulture)) != 0;)
            {
                if (first == 0 && !Array.Exists(mask, x => x.Code == code))
                {
                    first = code;
                }
            }

            if (first != 0)
            {
                throw new System.Runtime.InteropServices.ExternalException("Instrument error " + first + ".", first);
            }
        }

        public ISetupContext Context { get; private set; }

        /// <summary>Gets the descriptors of the SMUs installed in the context.</summary>
        protected DescriptorSet SmuDscrsInCtxt
        {
            get
            {
                DescriptorSet set = new DescriptorSet();
                SmuDescriptorSet units = this.Context.Configuration.Map.GetSmuDescriptors();
                for (int i = 0; i < units.Count; i++)
                {
                    set.Add(units[i]);
                }

                return set;
            }
        }

        /// <summary>Binds the setting to another context.</summary>
        public virtual void Preset(ISetupContext context)
        {
            this.Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>Sends the setting to the instrument; the base has nothing to send.</summary>
        public virtual void SetUp()
        {
        }
    }

    /// <summary>An instrument error number.</summary>
    public class ErrorCode
    {
        public ErrorCode(int code)
        {
            this.Code = code;
        }

        internal int Code { get; }
    }

    /// <summary>The control-unit I/O of the instrument.</summary>
    public interface IControlUnitIO
    {
        event EventHandler ErrorOccurred;
        event EventHandler InterlockOpened;
        void AssertOnline();
        void ClearBuffer();
        void ClearError();
        void EnterExtendedCommandMode();
        void ExitExtendedCommandMode();
        void OpenQueue();
        void FlushQueue();
        IDisposable LockContext();
        void Write(ICommand command);
        void WriteAb();

        /// <summary>
        /// Reads the next item of the instrument's ASCII output (the text between two separators), waiting at most
        /// <paramref name="timeout"/> milliseconds; throws <see cref="TimeoutException"/> when none comes.
        /// </summary>
        string ReadItem(int timeout);
    }

    public interface ICommandWriter
    {
        void Write(ICommand command);
    }

    /// <summary>An instrument slot, by number (1 for the first); channels are equal when their numbers are.</summary>
    public class Channel
    {
        /// <summary>A channel that is no slot (number 0).</summary>
        public static readonly Channel Null = new Channel(0);

        public Channel(int number)
        {
            this.Number = number;
        }

        public int Number { get; }

        /// <summary>Gets the letter of the channel in the data header: A for channel 1.</summary>
        internal char Letter
        {
            get { return (char)('A' + this.Number - 1); }
        }

        public override bool Equals(object obj)
        {
            return obj is Channel other && other.Number == this.Number;
        }

        public override int GetHashCode()
        {
            return this.Number;
        }
    }

    public class ChannelCollection
    {
        public ChannelCollection(Channel[] channels)
        {
            this.Channels = channels;
        }

        public Channel[] Channels { get; }
    }

    /// <summary>A unit in a slot of the instrument.</summary>
    public class ChannelUnit
    {
        protected ChannelUnit(Channel channel)
        {
            this.Channel = channel;
        }

        public Channel Channel { get; }
    }

    /// <summary>An SMU: its channel, the traits of its model and the decoders of its readings.</summary>
    public class Smu : ChannelUnit
    {
        internal Smu(Channel channel, SmuQualifier qualifier)
            : base(channel)
        {
            this.Traits = new SmuTraits(qualifier);
        }

        public SmuTraits Traits { get; }

        /// <summary>Creates a decoder of the SMU's voltage readings, datum "V" and the channel number.</summary>
        public ChannelDataDecoder CreateVmDataDecoder()
        {
            return this.CreateVmDataDecoder(new DatumDescriptor("V" + this.Channel.Number, PhysicalUnit.Voltage));
        }

        public ChannelDataDecoder CreateVmDataDecoder(DatumDescriptor datum)
        {
            return new ChannelDataDecoder(this.Channel, 'V', datum);
        }

        /// <summary>Creates a decoder of the SMU's current readings, datum "I" and the channel number.</summary>
        public ChannelDataDecoder CreateImDataDecoder()
        {
            return this.CreateImDataDecoder(new DatumDescriptor("I" + this.Channel.Number, PhysicalUnit.Current));
        }

        public ChannelDataDecoder CreateImDataDecoder(DatumDescriptor datum)
        {
            return new ChannelDataDecoder(this.Channel, 'I', datum);
        }

        /// <summary>As <see cref="CreateImDataDecoder(DatumDescriptor)"/>: the readings carry their values whatever the ranging and ADC.</summary>
        public ChannelDataDecoder CreateImDataDecoder(DatumDescriptor datum, SmuImRanging ranging, Ait ait)
        {
            return this.CreateImDataDecoder(datum);
        }
    }

    /// <summary>An SMU attached to an atto-sense unit.</summary>
    public class AsHrSmu : Smu
    {
        internal AsHrSmu(Channel channel, SmuQualifier qualifier)
            : base(channel, qualifier)
        {
        }
    }

    /// <summary>
    /// Names an SMU unit ("SMU1") with its model and the names of its voltage and current data ("V1", "I1": the
    /// digits the unit name ends with). Descriptors are equal when their unit names are. Text form: "SMU1:HPSMU".
    /// </summary>
    public class SmuDescriptor : SpaSmuDescriptor, ISmuDescriptor, ICloneable
    {
        internal SmuDescriptor(string name, SmuQualifier qualifier)
        {
            this.Name = name;
            this.Qualifier = qualifier;
            string digits = name.Substring(name.TrimEnd("0123456789".ToCharArray()).Length);
            this.VName = "V" + digits;
            this.IName = "I" + digits;
        }

        /// <summary>Creates the descriptor of no unit, "None", whose qualifier is a <see cref="VirtualSmuQualifier"/>.</summary>
        public static SmuDescriptor CreateVirtual()
        {
            return new SmuDescriptor("None", new VirtualSmuQualifier());
        }

        /// <summary>Parses the text form "name:model"; the data names are the defaults of the name.</summary>
        public static SmuDescriptor Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("An SMU descriptor needs a text.", nameof(value));
            }

            string[] parts = value.Split(':');
            if (parts.Length != 2 || parts[0].Length == 0)
            {
                throw new FormatException("Not an SMU descriptor: " + value);
            }

            SmuQualifier none = new VirtualSmuQualifier();
            return new SmuDescriptor(parts[0], parts[1] == none.Name ? none : new SmuQualifier(parts[1]));
        }

        public string Name { get; }
        public SmuQualifier Qualifier { get; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is SmuDescriptor other && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name + ":" + this.Qualifier.Name;
        }
    }

    public class SmuDescriptorSet
    {
        private readonly List<SmuDescriptor> items;

        internal SmuDescriptorSet(IEnumerable<SmuDescriptor> items)
        {
            this.items = new List<SmuDescriptor>(items);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public SmuDescriptor this[int index]
        {
            get { return this.items[index]; }
        }
    }

    /// <summary>
    /// Decodes a reading of one channel from the instrument's ASCII data with header, e.g. "NAI+1.000000E-03":
    /// status (N, or C at compliance), channel letter, V or I, value.
    /// </summary>
    public class ChannelDataDecoder
    {
        private readonly Channel channel;
        private readonly char quantity;

        internal ChannelDataDecoder(Channel channel, char quantity, IDatumDescriptor datum)
        {
            this.channel = channel;
            this.quantity = quantity;
            this.DatumDscr = datum;
        }

        public IDatumDescriptor DatumDscr { get; }

        /// <summary>Selects the ADC of the readings; they decode alike from every ADC, so this returns the decoder.</summary>
        public ChannelDataDecoder SetAdcType(AdcType type)
        {
            return this;
        }

        /// <summary>Decodes an item; <see cref="FormatException"/> when it is not a reading of this channel and quantity.</summary>
        internal IQualifiedDouble Decode(string item)
        {
            if (item.Length < 4 || item[1] != this.channel.Letter || item[2] != this.quantity)
            {
                throw new FormatException("Expected " + this.quantity + " of channel " + this.channel.Letter + ", read " + item);
            }

            return new FullScaleQualifiedDouble(double.Parse(item.Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Computes on this side the data of a forced quantity, one value per row (a constant repeats its value). The
    /// instrument forces the values as given, so the traits and ranging that the generators take do not change them.
    /// </summary>
    public abstract class ChannelDataGenerator
    {
        private readonly double[] values;

        internal ChannelDataGenerator(IDatumDescriptor datum, double[] values)
        {
            this.DatumDscr = datum;
            this.values = values;
        }

        public IDatumDescriptor DatumDscr { get; }

        internal IQualifiedDouble Generate(int row)
        {
            return new FullScaleQualifiedDouble(this.values[this.values.Length == 1 ? 0 : row]);
        }
    }

    public class ChannelDataGeneratorSet
    {
        private readonly ChannelDataGenerator[] generators;

        public ChannelDataGeneratorSet()
            : this(new ChannelDataGenerator[0])
        {
        }

        public ChannelDataGeneratorSet(ChannelDataGenerator[] generators)
        {
            this.generators = generators;
            this.DatumDscrs = new DatumDescriptorSet(Array.ConvertAll<ChannelDataGenerator, IDatumDescriptor>(generators, x => x.DatumDscr));
        }

        public IDatumDescriptorSet DatumDscrs { get; }

        /// <summary>Generated data never end early, so there is nothing to clear.</summary>
        public void ClearDataEnded()
        {
        }

        /// <summary>
        /// Fills <c>buffer[row][offset + k]</c> with generator k's value of each row and returns the number of columns
        /// filled. Nothing is waited for, so the timeout is not used.
        /// </summary>
        public int Read(int timeout, IQualifiedDouble[][] buffer, int offset)
        {
            for (int row = 0; row < buffer.Length; row++)
            {
                for (int k = 0; k < this.generators.Length; k++)
                {
                    buffer[row][offset + k] = this.generators[k].Generate(row);
                }
            }

            return this.generators.Length;
        }
    }

    /// <summary>Reads the instrument's ASCII data with header: one item per decoder per row, rows in sweep order.</summary>
    public class DataFmtAscH13DReader
    {
        private readonly IControlUnitIO cuio;
        private readonly ChannelDataDecoder[] decoders;

        public DataFmtAscH13DReader(IControlUnitIO cuio, ChannelDataDecoder[] decoders)
        {
            this.cuio = cuio;
            this.decoders = decoders;
            this.DatumDscrs = new DatumDescriptorSet(Array.ConvertAll<ChannelDataDecoder, IDatumDescriptor>(decoders, x => x.DatumDscr));
        }

        public IDatumDescriptorSet DatumDscrs { get; }

        /// <summary>The instrument never ends a sweep early (it does not abort by itself), so there is nothing to clear.</summary>
        public void ClearDataEnded()
        {
        }

        /// <summary>
        /// Fills <c>buffer[row][offset + k]</c> through decoder k for every row, each item read within
        /// <paramref name="timeout"/> ms (<see cref="TimeoutException"/> otherwise); returns the number of columns filled.
        /// </summary>
        public int Read(int timeout, IQualifiedDouble[][] buffer, int offset)
        {
            for (int row = 0; row < buffer.Length; row++)
            {
                for (int k = 0; k < this.decoders.Length; k++)
                {
                    buffer[row][offset + k] = this.decoders[k].Decode(this.cuio.ReadItem(timeout));
                }
            }

            return this.decoders.Length;
        }
    }

    /// <summary>A constant forced voltage.</summary>
    public class SmuVBiasDataGenerator : ChannelDataGenerator
    {
        public SmuVBiasDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuVsRangePredicate ranging, double source)
            : base(datum, new[] { source })
        {
        }
    }

    /// <summary>A constant forced current.</summary>
    public class SmuIBiasDataGenerator : ChannelDataGenerator
    {
        public SmuIBiasDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuIsRangePredicate ranging, double source)
            : base(datum, new[] { source })
        {
        }
    }

    /// <summary>A staircase voltage sweep (see <see cref="Staircase.Points"/>).</summary>
    public class SmuVSweepDataGenerator : ChannelDataGenerator
    {
        public SmuVSweepDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuVsRangePredicate ranging, bool log, bool dual, double start, double stop, int count)
            : base(datum, Staircase.Points(log, dual, start, stop, count))
        {
        }
    }

    /// <summary>A staircase current sweep (see <see cref="Staircase.Points"/>).</summary>
    public class SmuISweepDataGenerator : ChannelDataGenerator
    {
        public SmuISweepDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuIsRangePredicate ranging, bool log, bool dual, double start, double stop, int count)
            : base(datum, Staircase.Points(log, dual, start, stop, count))
        {
        }
    }

    /// <summary>The outputs of a staircase sweep, in the order they are forced (shared by the instrument and the generators).</summary>
    internal static class Staircase
    {
        /// <summary>
        /// Count points (at least one) from start to stop, evenly spaced or, when log, at a constant ratio; a double
        /// (dual) sweep then comes back from stop to start.
        /// </summary>
        internal static double[] Points(bool log, bool dual, double start, double stop, int count)
        {
            count = Math.Max(1, count);
            double[] points = new double[dual ? 2 * count : count];
            for (int i = 0; i < count; i++)
            {
                double value = count == 1 ? start
                    : log ? start * Math.Pow(stop / start, (double)i / (count - 1))
                    : start + (stop - start) * i / (count - 1);
                points[i] = value;
                if (dual)
                {
                    points[points.Length - 1 - i] = value;
                }
            }

            return points;
        }
    }

    /// <summary>The SMU outputs a measurement uses: <see cref="SetUp"/> turns them on at the instrument, <see cref="SetDown"/> off.</summary>
    public class MultiChannelPortSetup
    {
        private readonly ISetupContext context;

        public MultiChannelPortSetup(ISetupContext context)
        {
            this.context = context;
            this.Sequence = new List<Entry>();
        }

        public IList<Entry> Sequence { get; }

        public void Add(SmuDescriptor unit)
        {
            this.Sequence.Add(new Entry(unit));
        }

        public void Clear()
        {
            this.Sequence.Clear();
        }

        public void SetUp()
        {
            this.Switch(true);
        }

        public void SetDown()
        {
            this.Switch(false);
        }

        /// <summary>Writes the switch of the listed units' outputs; a unit not in the map throws <see cref="ArgumentOutOfRangeException"/>.</summary>
        private void Switch(bool on)
        {
            Channel[] channels = new Channel[this.Sequence.Count];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = this.context.Configuration.Map[this.Sequence[i].Unit].Channel;
            }

            this.context.Cuio.Write(new OutputSwitch(on, channels));
        }

        public class Entry
        {
            internal Entry(SmuDescriptor unit)
            {
                this.Unit = unit;
            }

            public IDescriptor ResDscr
            {
                get { return this.Unit; }
            }

            internal SmuDescriptor Unit { get; }
        }
    }

    /// <summary>Turns SMU outputs on or off (what CN and CL do).</summary>
    internal sealed class OutputSwitch : ICommand
    {
        internal OutputSwitch(bool on, Channel[] channels)
        {
            this.On = on;
            this.Channels = channels;
        }

        internal bool On { get; }
        internal Channel[] Channels { get; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>Asks the instrument for the errors it holds: it answers with their codes, then 0, and clears them.</summary>
    internal sealed class ErrorQuery : ICommand
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
