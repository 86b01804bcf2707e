using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public interface IStepSetting
    {
        int StepCount { get; }
        int StepIndex { get; }
    }

    public interface ISweepTiming
    {
        IQualifiedDouble HoldTime { get; }
    }

    public interface ISmuMeasurementTiming
    {
        IQualifiedDouble HoldTime { get; set; }
    }

    public interface ISmuPulseBaseSetting
    {
        IQualifiedDouble PulseBase { get; set; }
        IQualifiedDouble[] PulseBases { get; }
    }

    public interface ISmuPulseTimingConformable
    {
        void ConformToConstraints();
    }

    public interface ISmuPulseChannelTiming
    {
        IQualifiedDouble PeakStart { get; }
        IQualifiedDouble PeakEnd { get; }
        IQualifiedDouble MinPeriod { get; }
    }

    public interface ISmuSweepModeSurrogate
    {
        void ActForSweepModeChange();
    }

    public interface ISmuOperationRangePredicate
    {
        void PredicateVRange(ref double minimum, ref double maximum);
        void PredicateIRange(ref double minimum, ref double maximum);
    }

    public interface ISmuDirectSamplerOperation
    {
        bool Operable { get; }
        int ArmingEventCount { get; set; }
        double TimeOrigin { get; set; }
        bool Flush();
        bool Feed();
    }

    public interface ISmuDirectSamplingOperator : ISmuDirectSampling
    {
        ISmuDirectSamplerOperation Operation { get; }
        ISmuDirectSamplingOperator Suspend();
        ISmuDirectSamplingOperator Resume();
    }

    public interface ISmuDirectSamplingTriggerOperator
    {
    }

    public delegate IList<KeyValuePair<ISmuDataName, ISmuDirectSamplingOperator>> SmuDirectSamplingEnumeration();

    public interface ISmuDirectSamplingCommonOperator : ISmuDirectSamplingCommonSetting
    {
        ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger);
        ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration);
        ISmuDirectSamplingCommonOperator Suspend();
        ISmuDirectSamplingCommonOperator Resume();
        ISmuDirectSamplingCommonOperator Sync();
        ISmuDirectSamplingCommonOperator Index();
        ISmuDirectSamplingCommonOperator Unindex();
    }

    public class NullSmuPulseBaseSetting : ISmuPulseBaseSetting
    {
        public IQualifiedDouble PulseBase { get; set; }
        public IQualifiedDouble[] PulseBases { get; }
    }

    public class NullSmuPulseTimingConformity : ISmuPulseTimingConformable
    {
        public void ConformToConstraints() { throw new System.NotImplementedException(); }
    }

    public class NullSmuPulseChannelTiming : ISmuPulseChannelTiming
    {
        public IQualifiedDouble PeakStart { get; }
        public IQualifiedDouble PeakEnd { get; }
        public IQualifiedDouble MinPeriod { get; }
    }

    public class SmuDirectSamplingCommonSetting : ISmuDirectSamplingCommonOperator
    {
        public SmuDirectSamplingCommonSetting(ISetupContext context, ISmuDirectSamplingTiming timing) { throw new System.NotImplementedException(); }
        public IQualifiedDouble Delay { get; }
        public IQualifiedDouble Duration { get; }
        public ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger) { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration) { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Suspend() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Resume() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Sync() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Index() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Unindex() { throw new System.NotImplementedException(); }
    }

    public class NullSmuDirectSamplingCommonSetting : ISmuDirectSamplingCommonOperator
    {
        public IQualifiedDouble Delay { get; }
        public IQualifiedDouble Duration { get; }
        public ISmuDirectSamplingCommonOperator PresetArming(ISmuDirectSamplingTriggerOperator trigger) { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Charge(SmuDirectSamplingEnumeration enumeration) { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Suspend() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Resume() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Sync() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Index() { throw new System.NotImplementedException(); }
        public ISmuDirectSamplingCommonOperator Unindex() { throw new System.NotImplementedException(); }
    }

    public class SmuVoltageSampleAccessor : ArithmeticVariableSequence<double>.IAccessor
    {
        public SmuVoltageSampleAccessor(ISmuDirectSamplerBuffer<double, double> buffer) { throw new System.NotImplementedException(); }
        public IQualifiedDouble this[double index] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    }

    public class SmuCurrentSampleAccessor : ArithmeticVariableSequence<double>.IAccessor
    {
        public SmuCurrentSampleAccessor(ISmuDirectSamplerBuffer<double, double> buffer) { throw new System.NotImplementedException(); }
        public IQualifiedDouble this[double index] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    }

    public static class DirectSamplingXferring
    {
        public static void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.DirectSamplingEntry> xfer, ref byte[] traits) { throw new System.NotImplementedException(); }
        public static void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.DirectSamplingEntry> xfer, byte[] traits) { throw new System.NotImplementedException(); }
    }

    public class IvTracerSettingXferEntry
    {
        public ArithmeticsEntry Arithmetics { get; }
        public ChannelConfigurationEntry Channel { get; }
        public PrimarySweepEntry Primary { get; }
        public SecondarySweepEntry Secondary { get; }
        public BiasEntry Bias { get; }
        public CommonEntry Common { get; }
        public StepCommonEntry StepCommon { get; }
        public PulseCommonEntry PulseCommon { get; }
        public TracerSettingXferEntry.ScopeEntry Scope { get; }
        public DirectSamplingEntry Sampling { get; }
        public class ArithmeticsEntry
        {
            public ArithmeticBinomialEntry Binomial { get; }
        }
        public class ArithmeticBinomialEntry
        {
            public UnitaryXferEntry ID { get; }
            public UnitaryXferEntry Unit { get; }
            public UnitaryXferEntry Arithmetic { get; }
            public UnitaryXferEntry Lhs { get; }
            public UnitaryXferEntry Rhs { get; }
            public UnitaryXferEntry Enabled { get; }
        }
        public class ChannelConfigurationEntry
        {
            public ChannelAssignmentEntry Assignment { get; }
        }
        public class ChannelAssignmentEntry
        {
            public UnitaryXferEntry Unit { get; }
            public UnitaryXferEntry VName { get; }
            public UnitaryXferEntry IName { get; }
            public UnitaryXferEntry Mode { get; }
            public UnitaryXferEntry Function { get; }
            public TracerSettingXferEntry.ChannelUnitOptionEntry Options { get; }
        }
        public class PrimarySweepEntry
        {
            public PrimarySweepCommonEntry Common { get; }
            public PrimarySweepChannelEntry Channel { get; }
        }
        public class PrimarySweepCommonEntry
        {
            public UnitaryXferEntry Mode { get; }
            public UnitaryXferEntry Polarity { get; }
            public UnitaryXferEntry NumberOfSteps { get; }
            public UnitaryXferEntry Interlacing { get; }
            public UnitaryXferEntry HoldTime { get; }
        }
        public class PrimarySweepChannelEntry
        {
            public SweepChannelEntry Sweep { get; }
        }
        public class SecondarySweepEntry
        {
            public SecondarySweepCommonEntry Common { get; }
            public SecondarySweepChannelEntry Channel { get; }
        }
        public class SecondarySweepCommonEntry
        {
            public UnitaryXferEntry NumberOfSteps { get; }
            public UnitaryXferEntry HoldTime { get; }
        }
        public class SecondarySweepChannelEntry
        {
            public SweepChannelEntry Sweep { get; }
        }
        public class SweepChannelEntry
        {
            public UnitaryXferEntry Start { get; }
            public UnitaryXferEntry Stop { get; }
            public UnitaryXferEntry Compliance { get; }
            public UnitaryXferEntry PowerCompliance { get; }
            public UnitaryXferEntry OutputVoltageComparison { get; }
            public UnitaryXferEntry LimitationByPolarity { get; }
        }
        public class BiasEntry
        {
            public BiasChannelEntry Channel { get; }
        }
        public class BiasChannelEntry
        {
            public ConstantChannelEntry Constant { get; }
        }
        public class ConstantChannelEntry
        {
            public UnitaryXferEntry Source { get; }
            public UnitaryXferEntry Compliance { get; }
            public UnitaryXferEntry OutputVoltageComparison { get; }
            public UnitaryXferEntry LimitationByPolarity { get; }
        }
        public class CommonEntry
        {
            public UnitaryXferEntry AcquireAllData { get; }
        }
        public class StepCommonEntry
        {
            public UnitaryXferEntry MeasurementTime { get; }
            public UnitaryXferEntry StepTime { get; }
        }
        public class PulseCommonEntry
        {
            public UnitaryXferEntry MeasurementTime { get; }
            public UnitaryXferEntry PulsePeriod { get; }
            public UnitaryXferEntry MeasurementDelay { get; }
        }
        public class PulseChannelEntry
        {
            public UnitaryXferEntry PulseBase { get; }
            public UnitaryXferEntry PulseDelay { get; }
            public UnitaryXferEntry PulseWidth { get; }
        }
        public class DirectSamplingEntry
        {
        }
    }

    public class NullArithmeticSetting : IArithmeticChannelSetting
    {
        public event EventHandler IdChanged { add { } remove { } }
        public int Count { get; }
        public ArithmeticBinomialOperation this[int index] { get { throw new System.NotImplementedException(); } }
        public int CountEnabled() { throw new System.NotImplementedException(); }
        public void Collect(StringCollection data, List<NanDataGenerator> generators) { throw new System.NotImplementedException(); }
        public void Compose(IList<KeyValuePair<string, IArithmeticOperand>> operands, IList<IList<IArithmeticOperator>> operators) { throw new System.NotImplementedException(); }
    }
}
