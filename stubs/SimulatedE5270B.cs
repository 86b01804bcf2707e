// The stand-in for the device: a plain simulated E5270B whose SMU outputs each drive a resistor to ground, and the
// setup contexts that a host makes at start-up (online with the simulator, or offline).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Simulation
{
    /// <summary>
    /// A setup context on the given instrument, with an HPSMU in slot 1 and MPSMUs in slots 2 to 4: units SMU1 to
    /// SMU4, data names V1/I1 to V4/I4.
    /// </summary>
    public class SetupContext : ISetupContext
    {
        public SetupContext(IControlUnitIO cuio)
        {
            this.Cuio = cuio ?? throw new ArgumentNullException(nameof(cuio));
            string[] models = { "HPSMU", "MPSMU", "MPSMU", "MPSMU" };
            List<KeyValuePair<SmuDescriptor, Smu>> units = new List<KeyValuePair<SmuDescriptor, Smu>>();
            for (int i = 0; i < models.Length; i++)
            {
                SmuQualifier qualifier = new SmuQualifier(models[i]);
                units.Add(new KeyValuePair<SmuDescriptor, Smu>(
                    new SmuDescriptor("SMU" + (i + 1), qualifier), new Smu(new Channel(i + 1), qualifier)));
            }

            this.Configuration = new SetupConfiguration(new SmuMap(units));
            this.HsAdcSetting = new AitHs();
            this.HrAdcSetting = new Ait();
        }

        public IControlUnitIO Cuio { get; }
        public SetupConfiguration Configuration { get; }
        public Ait HsAdcSetting { get; set; }
        public Ait HrAdcSetting { get; }
    }

    /// <summary>
    /// A plain simulated E5270B. It takes the command objects the settings write and keeps what a staircase sweep
    /// needs: outputs on or off (the port setup), the reporting channels in order (Mm16), what each reports (Cmm), the
    /// primary sweep (Wv/Wi) and the constant sources (Dv/Di, and Wnx at its start value, voltage or current as the
    /// channel's last Dv/Di). Other commands are accepted and ignored. On Xe it runs the sweep through its device
    /// under test, each output driving its own resistor to ground (1 kOhm unless set): a forced voltage V gives
    /// I = V / R, a forced current I gives V = I * R, each clamped at the compliance. It queues one item per
    /// reporting channel per point, rows in sweep order, e.g. "NAI+1.000000E-03": status (N, or C at compliance),
    /// channel letter (A for channel 1), V or I, value. An output that is off reads 0.
    /// </summary>
    public class SimulatedE5270B : IControlUnitIO, ICommandWriter
    {
        private const double DefaultResistance = 1000;

        private readonly object sync = new object();
        private readonly Queue<string> output = new Queue<string>();
        private readonly List<int> errors = new List<int>();
        private readonly HashSet<int> outputsOn = new HashSet<int>();
        private readonly Dictionary<int, Source> sources = new Dictionary<int, Source>();
        private readonly Dictionary<int, Cmm.Modes> reports = new Dictionary<int, Cmm.Modes>();
        private readonly Dictionary<int, double> resistances = new Dictionary<int, double>();
        private Channel[] reporting = new Channel[0];
        private int sweepChannel;
        private Source sweepSource;
        private double[] sweepPoints = { 0 };

        public event EventHandler ErrorOccurred;
        public event EventHandler InterlockOpened;

        /// <summary>Sets the resistance (ohms) that the output of a channel (1 for the first) drives.</summary>
        public void SetResistance(int channel, double ohms)
        {
            lock (this.sync)
            {
                this.resistances[channel] = ohms;
            }
        }

        /// <summary>Makes the instrument hold an error and raise <see cref="ErrorOccurred"/>.</summary>
        public void RaiseError(int code)
        {
            lock (this.sync)
            {
                this.errors.Add(code);
            }

            this.ErrorOccurred?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the interlock circuit, as the instrument sees it: every output goes off, and it raises
        /// <see cref="InterlockOpened"/> and then <see cref="ErrorOccurred"/>, which ends a running measurement.
        /// </summary>
        public void OpenInterlock()
        {
            lock (this.sync)
            {
                this.outputsOn.Clear();
            }

            this.InterlockOpened?.Invoke(this, EventArgs.Empty);
            this.ErrorOccurred?.Invoke(this, EventArgs.Empty);
        }

        public void AssertOnline()
        {
        }

        /// <summary>Empties the output queue (BC).</summary>
        public void ClearBuffer()
        {
            lock (this.sync)
            {
                this.output.Clear();
            }
        }

        /// <summary>Aborts (AB): the sweep ran at once, so this only empties the output queue.</summary>
        public void WriteAb()
        {
            this.ClearBuffer();
        }

        public void ClearError()
        {
            lock (this.sync)
            {
                this.errors.Clear();
            }
        }

        // Every command takes effect as it is written and every call is atomic, so the command modes, the queue
        // and the context hold have nothing to do.
        public void EnterExtendedCommandMode()
        {
        }

        public void ExitExtendedCommandMode()
        {
        }

        public void OpenQueue()
        {
        }

        public void FlushQueue()
        {
        }

        public IDisposable LockContext()
        {
            return new NoHold();
        }

        public void Write(ICommand command)
        {
            lock (this.sync)
            {
                switch (command)
                {
                    case OutputSwitch port:
                        foreach (Channel channel in port.Channels)
                        {
                            if (port.On)
                            {
                                this.outputsOn.Add(channel.Number);
                            }
                            else
                            {
                                this.outputsOn.Remove(channel.Number);
                            }
                        }

                        break;
                    case Mm16 mm16:
                        this.reporting = mm16.Channels == null ? new Channel[0] : (Channel[])mm16.Channels.Channels.Clone();
                        break;
                    case Cmm cmm:
                        this.reports[cmm.Channel.Number] = cmm.Mode;
                        break;
                    case StaircaseSweepCommand sweep:
                        this.SetSweep(sweep.Channel, sweep is Wv, sweep.Mode, sweep.Start, sweep.Stop, sweep.Step, sweep.Compliance);
                        break;
                    case Dv dv:
                        this.sources[dv.Channel.Number] = new Source(true, dv.Source, dv.Compliance);
                        break;
                    case Di di:
                        this.sources[di.Channel.Number] = new Source(false, di.Source, di.Compliance);
                        break;
                    case Wnx wnx:
                        this.sources[wnx.Channel.Number] = new Source(this.GetSource(wnx.Channel.Number).Voltage, wnx.Start, wnx.Compliance);
                        break;
                    case Xe _:
                        this.Run();
                        break;
                    case ErrorQuery _:
                        this.errors.ForEach(x => this.output.Enqueue(x.ToString(CultureInfo.InvariantCulture)));
                        this.output.Enqueue("0");
                        this.errors.Clear();
                        break;
                }

                Monitor.PulseAll(this.sync);
            }
        }

        public string ReadItem(int timeout)
        {
            lock (this.sync)
            {
                int end = Environment.TickCount + timeout;
                while (this.output.Count == 0)
                {
                    int left = end - Environment.TickCount;
                    if (left <= 0 || !Monitor.Wait(this.sync, left))
                    {
                        throw new TimeoutException("No data from the instrument within " + timeout + " ms.");
                    }
                }

                return this.output.Dequeue();
            }
        }

        private void SetSweep(Channel channel, bool voltage, SweepMode mode, double start, double stop, int steps, double compliance)
        {
            this.sweepChannel = channel.Number;
            this.sweepSource = new Source(voltage, start, compliance);
            this.sweepPoints = Staircase.Points(mode is LogSweepMode, mode is LinearDoubleSweepMode || mode is LogDoubleSweepMode, start, stop, steps);
        }

        /// <summary>The constant source of a channel: 0 V until one is set.</summary>
        private Source GetSource(int channel)
        {
            return this.sources.TryGetValue(channel, out Source source) ? source : new Source(true, 0, 0);
        }

        /// <summary>Runs the sweep (one point when none is set) and queues the readings of every point.</summary>
        private void Run()
        {
            foreach (double point in this.sweepPoints)
            {
                foreach (Channel channel in this.reporting)
                {
                    int number = channel.Number;
                    Source source = number == this.sweepChannel
                        ? new Source(this.sweepSource.Voltage, point, this.sweepSource.Compliance)
                        : this.GetSource(number);
                    double forced = 0;
                    double other = 0;
                    bool limited = false;
                    if (this.outputsOn.Contains(number))
                    {
                        double r = this.resistances.TryGetValue(number, out double ohms) ? ohms : DefaultResistance;
                        forced = source.Value;
                        other = source.Voltage ? forced / r : forced * r;
                        limited = Math.Abs(other) > Math.Abs(source.Compliance);
                        if (limited)
                        {
                            other = Math.Sign(other) * Math.Abs(source.Compliance);
                            forced = source.Voltage ? other * r : other / r;
                        }
                    }

                    this.reports.TryGetValue(number, out Cmm.Modes mode);
                    bool voltage = mode == Cmm.Modes.Voltage || mode == Cmm.Modes.ForceCurrent ? true
                        : mode == Cmm.Modes.Current || mode == Cmm.Modes.ForceVoltage ? false
                        : !source.Voltage;
                    double value = voltage == source.Voltage ? forced : other;
                    string text = value.ToString("+0.000000E+00;-0.000000E+00", CultureInfo.InvariantCulture);
                    this.output.Enqueue((limited ? "C" : "N") + channel.Letter + (voltage ? "V" : "I") + text);
                }
            }
        }

        /// <summary>A source: voltage or current, its value and its compliance.</summary>
        private struct Source
        {
            public Source(bool voltage, double value, double compliance)
            {
                this.Voltage = voltage;
                this.Value = value;
                this.Compliance = compliance;
            }

            public bool Voltage { get; }
            public double Value { get; }
            public double Compliance { get; }
        }
    }

    /// <summary>
    /// An instrument that is not there: <see cref="AssertOnline"/> and <see cref="ReadItem"/> throw
    /// <see cref="OfflineOperationException"/>, and whatever is written is dropped, so an offline setup sends nothing.
    /// </summary>
    public class OfflineControlUnit : IControlUnitIO, ICommandWriter
    {
        public event EventHandler ErrorOccurred
        {
            add { }
            remove { }
        }

        public event EventHandler InterlockOpened
        {
            add { }
            remove { }
        }

        public void AssertOnline()
        {
            throw new OfflineOperationException();
        }

        public string ReadItem(int timeout)
        {
            throw new OfflineOperationException();
        }

        public void ClearBuffer()
        {
        }

        public void ClearError()
        {
        }

        public void EnterExtendedCommandMode()
        {
        }

        public void ExitExtendedCommandMode()
        {
        }

        public void OpenQueue()
        {
        }

        public void FlushQueue()
        {
        }

        public IDisposable LockContext()
        {
            return new NoHold();
        }

        public void Write(ICommand command)
        {
        }

        public void WriteAb()
        {
        }
    }

    /// <summary>The hold on an instrument that needs none.</summary>
    internal sealed class NoHold : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
