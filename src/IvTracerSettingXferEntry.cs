using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// The names of this plug-in's settings as they are written and read: every entry's ToString()
    /// gives the name of its set or element.
    /// </summary>
    public class IvTracerSettingXferEntry
    {
        public ArithmeticsEntry Arithmetics { get; } = new ArithmeticsEntry();
        public ChannelConfigurationEntry Channel { get; } = new ChannelConfigurationEntry();
        public PrimarySweepEntry Primary { get; } = new PrimarySweepEntry();
        public SecondarySweepEntry Secondary { get; } = new SecondarySweepEntry();
        public BiasEntry Bias { get; } = new BiasEntry();
        public CommonEntry Common { get; } = new CommonEntry();
        public StepCommonEntry StepCommon { get; } = new StepCommonEntry();
        public PulseCommonEntry PulseCommon { get; } = new PulseCommonEntry();
        /// <summary>
        /// Its name comes from TracerSettingXferEntry.ScopeEntry, so a change there changes what is
        /// written under this set.
        /// </summary>
        public TracerSettingXferEntry.ScopeEntry Scope { get; } = new TracerSettingXferEntry.ScopeEntry();
        public DirectSamplingEntry Sampling { get; } = new DirectSamplingEntry();

        /// <summary>
        /// The name of the set that holds all of the tracer's settings.
        /// </summary>
        public override string ToString()
        {
            // Renaming this or any entry string changes the stored names, so images written under
            // the old names would no longer match on read.
            return "IvTracer";
        }

        /// <summary>
        /// An entry named by the set it stands for.
        /// </summary>
        public abstract class Entry
        {
            private readonly string name;

            /// <summary>
            /// Names need only be unique among siblings: "Channel" is used by four entries and
            /// "Common" by three, told apart by their parent sets.
            /// </summary>
            protected Entry(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return this.name;
            }
        }

        public class ArithmeticsEntry : Entry
        {
            public ArithmeticsEntry() : base("Arithmetics") { }

            public ArithmeticBinomialEntry Binomial { get; } = new ArithmeticBinomialEntry();
        }

        public class ArithmeticBinomialEntry : Entry
        {
            public ArithmeticBinomialEntry() : base("Binomial") { }

            public UnitaryXferEntry ID { get; } = new UnitaryXferEntry("ID");
            public UnitaryXferEntry Unit { get; } = new UnitaryXferEntry("Unit");
            public UnitaryXferEntry Arithmetic { get; } = new UnitaryXferEntry("Arithmetic");
            public UnitaryXferEntry Lhs { get; } = new UnitaryXferEntry("Lhs");
            public UnitaryXferEntry Rhs { get; } = new UnitaryXferEntry("Rhs");
            public UnitaryXferEntry Enabled { get; } = new UnitaryXferEntry("Enabled");
        }

        public class ChannelConfigurationEntry : Entry
        {
            public ChannelConfigurationEntry() : base("Channel") { }

            public ChannelAssignmentEntry Assignment { get; } = new ChannelAssignmentEntry();
        }

        public class ChannelAssignmentEntry : Entry
        {
            public ChannelAssignmentEntry() : base("Assignment") { }

            public UnitaryXferEntry Unit { get; } = new UnitaryXferEntry("Unit");
            public UnitaryXferEntry VName { get; } = new UnitaryXferEntry("VName");
            public UnitaryXferEntry IName { get; } = new UnitaryXferEntry("IName");
            public UnitaryXferEntry Mode { get; } = new UnitaryXferEntry("Mode");
            public UnitaryXferEntry Function { get; } = new UnitaryXferEntry("Function");
            /// <summary>
            /// The option names come from TracerSettingXferEntry.ChannelUnitOptionEntry, shared
            /// with that type.
            /// </summary>
            public TracerSettingXferEntry.ChannelUnitOptionEntry Options { get; } = new TracerSettingXferEntry.ChannelUnitOptionEntry();
        }

        public class PrimarySweepEntry : Entry
        {
            public PrimarySweepEntry() : base("Primary") { }

            public PrimarySweepCommonEntry Common { get; } = new PrimarySweepCommonEntry();
            public PrimarySweepChannelEntry Channel { get; } = new PrimarySweepChannelEntry();
        }

        public class PrimarySweepCommonEntry : Entry
        {
            public PrimarySweepCommonEntry() : base("Common") { }

            public UnitaryXferEntry Mode { get; } = new UnitaryXferEntry("Mode");
            public UnitaryXferEntry Polarity { get; } = new UnitaryXferEntry("Polarity");
            public UnitaryXferEntry NumberOfSteps { get; } = new UnitaryXferEntry("NumberOfSteps");
            public UnitaryXferEntry Interlacing { get; } = new UnitaryXferEntry("Interlacing");
            public UnitaryXferEntry HoldTime { get; } = new UnitaryXferEntry("HoldTime");
        }

        public class PrimarySweepChannelEntry : Entry
        {
            public PrimarySweepChannelEntry() : base("Channel") { }

            /// <summary>
            /// Primary and secondary channels use the same SweepChannelEntry, so their elements
            /// carry identical names and only the parent set distinguishes them.
            /// </summary>
            public SweepChannelEntry Sweep { get; } = new SweepChannelEntry();
        }

        public class SecondarySweepEntry : Entry
        {
            public SecondarySweepEntry() : base("Secondary") { }

            public SecondarySweepCommonEntry Common { get; } = new SecondarySweepCommonEntry();
            public SecondarySweepChannelEntry Channel { get; } = new SecondarySweepChannelEntry();
        }

        public class SecondarySweepCommonEntry : Entry
        {
            public SecondarySweepCommonEntry() : base("Common") { }

            public UnitaryXferEntry NumberOfSteps { get; } = new UnitaryXferEntry("NumberOfSteps");
            public UnitaryXferEntry HoldTime { get; } = new UnitaryXferEntry("HoldTime");
        }

        public class SecondarySweepChannelEntry : Entry
        {
            public SecondarySweepChannelEntry() : base("Channel") { }

            public SweepChannelEntry Sweep { get; } = new SweepChannelEntry();
        }

        public class SweepChannelEntry : Entry
        {
            public SweepChannelEntry() : base("Sweep") { }

            public UnitaryXferEntry Start { get; } = new UnitaryXferEntry("Start");
            public UnitaryXferEntry Stop { get; } = new UnitaryXferEntry("Stop");
            public UnitaryXferEntry Compliance { get; } = new UnitaryXferEntry("Compliance");
            public UnitaryXferEntry PowerCompliance { get; } = new UnitaryXferEntry("PowerCompliance");
            public UnitaryXferEntry OutputVoltageComparison { get; } = new UnitaryXferEntry("OutputVoltageComparison");
            public UnitaryXferEntry LimitationByPolarity { get; } = new UnitaryXferEntry("LimitationByPolarity");
        }

        public class BiasEntry : Entry
        {
            public BiasEntry() : base("Bias") { }

            public BiasChannelEntry Channel { get; } = new BiasChannelEntry();
        }

        public class BiasChannelEntry : Entry
        {
            public BiasChannelEntry() : base("Channel") { }

            /// <summary>
            /// SmuBiasChannelSetting.Read requires Source and Compliance here; the other two are
            /// optional and written only when they differ from their defaults.
            /// </summary>
            public ConstantChannelEntry Constant { get; } = new ConstantChannelEntry();
        }

        public class ConstantChannelEntry : Entry
        {
            public ConstantChannelEntry() : base("Constant") { }

            public UnitaryXferEntry Source { get; } = new UnitaryXferEntry("Source");
            public UnitaryXferEntry Compliance { get; } = new UnitaryXferEntry("Compliance");
            public UnitaryXferEntry OutputVoltageComparison { get; } = new UnitaryXferEntry("OutputVoltageComparison");
            public UnitaryXferEntry LimitationByPolarity { get; } = new UnitaryXferEntry("LimitationByPolarity");
        }

        public class CommonEntry : Entry
        {
            /// <summary>
            /// This top-level Common is separate from the Common sets under Primary and Secondary,
            /// which have other elements.
            /// </summary>
            public CommonEntry() : base("Common") { }

            public UnitaryXferEntry AcquireAllData { get; } = new UnitaryXferEntry("AcquireAllData");
        }

        public class StepCommonEntry : Entry
        {
            public StepCommonEntry() : base("StepCommon") { }

            public UnitaryXferEntry MeasurementTime { get; } = new UnitaryXferEntry("MeasurementTime");
            public UnitaryXferEntry StepTime { get; } = new UnitaryXferEntry("StepTime");
        }

        public class PulseCommonEntry : Entry
        {
            public PulseCommonEntry() : base("PulseCommon") { }

            public UnitaryXferEntry MeasurementTime { get; } = new UnitaryXferEntry("MeasurementTime");
            public UnitaryXferEntry PulsePeriod { get; } = new UnitaryXferEntry("PulsePeriod");
            public UnitaryXferEntry MeasurementDelay { get; } = new UnitaryXferEntry("MeasurementDelay");
        }

        public class PulseChannelEntry : Entry
        {
            public PulseChannelEntry() : base("PulseChannel") { }

            public UnitaryXferEntry PulseBase { get; } = new UnitaryXferEntry("PulseBase");
            public UnitaryXferEntry PulseDelay { get; } = new UnitaryXferEntry("PulseDelay");
            public UnitaryXferEntry PulseWidth { get; } = new UnitaryXferEntry("PulseWidth");
        }

        public class DirectSamplingEntry : Entry
        {
            /// <summary>
            /// No child entries: DirectSamplingXferring stores the whole traits under this name as
            /// one base64 element, optional on read.
            /// </summary>
            public DirectSamplingEntry() : base("Sampling") { }
        }
    }
}
