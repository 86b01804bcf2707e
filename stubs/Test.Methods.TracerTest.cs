// Compile skeleton of Agilent.B1500.Test.Methods.TracerTest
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

namespace Agilent.B1500.Test.Methods.TracerTest
{
    public abstract class TracerTestSetup
    {
        protected TracerTestSetup(TracerTestSetupProfile profile) { throw new System.NotImplementedException(); }
        protected TracerTestSetup(TracerTestSetup x) { throw new System.NotImplementedException(); }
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
        protected void CompleteTracing(object sender, ExceptionEventArgs args) { throw new System.NotImplementedException(); }
        public void Import(string name, Agilent.B1500.Transport.TracerTestSetup package) { throw new System.NotImplementedException(); }
        public void WritePackageImage(Stream stream) { throw new System.NotImplementedException(); }
        public void ReadPackageImage(Stream stream) { throw new System.NotImplementedException(); }
    }

    public abstract class TracerTestSetupProfile
    {
        protected TracerTestSetupProfile(TracerTestProfile profile) { throw new System.NotImplementedException(); }
        protected TracerTestSetupProfile(TracerTestSetupProfile x) { throw new System.NotImplementedException(); }
        public abstract object Clone();
    }

    public abstract class TracerTestProfile
    {
        protected abstract string GetName();
        protected abstract string GetDescription();
        protected abstract System.Drawing.Image GetIcon();
    }

    public abstract class TracerTestProvider
    {
        protected TracerTestProvider(TracerTestProfile profile) { throw new System.NotImplementedException(); }
        public abstract object Clone();
        public abstract TracerTestSetup CreateSetup();
        public abstract TracerTestSetup CreateSetup(string name, Agilent.B1500.Transport.TracerTestSetup package);
    }

    public class ChannelUnitOption
    {
        public ChannelUnitOption() { throw new System.NotImplementedException(); }
        public ChannelUnitOption(XferArgs<ISetReader, TracerSettingXferEntry.ChannelUnitOptionEntry> xfer) { throw new System.NotImplementedException(); }
        public int Order { get; }
        public IList<string> Models { get; }
    }

    public class TracerSettingXferEntry
    {
        public class ChannelUnitOptionEntry
        {
        }
        public class ScopeEntry
        {
            public DataEntry XData { get; }
            public DataEntry YData { get; }
            public AxisEntry XAxis { get; }
            public AxisEntry YAxis { get; }
            public UnitaryXferEntry AutoRanging { get; }
            public class DataEntry
            {
                public UnitaryXferEntry Identifier { get; }
                public UnitaryXferEntry Unit { get; }
            }
            public class AxisEntry
            {
                public UnitaryXferEntry Scale { get; }
                public RangeEntry Range { get; }
            }
            public class RangeEntry
            {
                public UnitaryXferEntry InitialPoint { get; }
                public UnitaryXferEntry TerminalPoint { get; }
            }
        }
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
}
