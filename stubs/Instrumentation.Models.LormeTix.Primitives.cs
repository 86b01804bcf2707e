// Compile skeleton of Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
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

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    public interface ISetupContext
    {
        IControlUnitIO Cuio { get; }
        SetupConfiguration Configuration { get; }   // type name not in code
        Ait HsAdcSetting { get; set; }
        Ait HrAdcSetting { get; }
    }

    public class SetupConfiguration
    {
        public SmuMap Map { get; }
    }

    public class SmuMap
    {
        public SmuDescriptorSet GetSmuDescriptors() { throw new System.NotImplementedException(); }
        public Smu this[ISmuDescriptor unit] { get { throw new System.NotImplementedException(); } }
    }

    public abstract class Setup
    {
        protected Setup(ISetupContext context) { throw new System.NotImplementedException(); }
        protected Setup(Setup x) { throw new System.NotImplementedException(); }
        public static ISetupContext GlobalContext { get; }
        public static Smu CreateSmu(SmuQualifier qualifier) { throw new System.NotImplementedException(); }
        public static void ThrowOnError(ISetupContext context, ErrorCode[] mask) { throw new System.NotImplementedException(); }
        public ISetupContext Context { get; }
        protected DescriptorSet SmuDscrsInCtxt { get; }
        public virtual void Preset(ISetupContext context) { throw new System.NotImplementedException(); }
        public virtual void SetUp() { throw new System.NotImplementedException(); }
    }

    public class ErrorCode
    {
        public ErrorCode(int code) { throw new System.NotImplementedException(); }
    }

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
    }

    public interface ICommandWriter
    {
        void Write(ICommand command);
    }

    public class Channel
    {
        public Channel(int number) { throw new System.NotImplementedException(); }
        public int Number { get; }
        public static readonly Channel Null = null;
    }

    public class ChannelCollection
    {
        public ChannelCollection(Channel[] channels) { throw new System.NotImplementedException(); }
    }

    public class ChannelUnit
    {
        public Channel Channel { get; }
    }

    public class Smu : ChannelUnit
    {
        public SmuTraits Traits { get; }
        public ChannelDataDecoder CreateVmDataDecoder() { throw new System.NotImplementedException(); }
        public ChannelDataDecoder CreateVmDataDecoder(DatumDescriptor datum) { throw new System.NotImplementedException(); }
        public ChannelDataDecoder CreateImDataDecoder() { throw new System.NotImplementedException(); }
        public ChannelDataDecoder CreateImDataDecoder(DatumDescriptor datum) { throw new System.NotImplementedException(); }
        public ChannelDataDecoder CreateImDataDecoder(DatumDescriptor datum, SmuImRanging ranging, Ait ait) { throw new System.NotImplementedException(); }
    }

    public class AsHrSmu : Smu
    {
    }

    public class SmuDescriptor : SpaSmuDescriptor, ISmuDescriptor, ICloneable
    {
        public static SmuDescriptor CreateVirtual() { throw new System.NotImplementedException(); }
        public static SmuDescriptor Parse(string value) { throw new System.NotImplementedException(); }
        public string Name { get; }
        public SmuQualifier Qualifier { get; }
        public object Clone() { throw new System.NotImplementedException(); }
    }

    public class SmuDescriptorSet
    {
        public int Count { get; }
        public SmuDescriptor this[int index] { get { throw new System.NotImplementedException(); } }
    }

    public class ChannelDataDecoder
    {
        public IDatumDescriptor DatumDscr { get; }
        public ChannelDataDecoder SetAdcType(AdcType type) { throw new System.NotImplementedException(); }
    }

    public abstract class ChannelDataGenerator
    {
        public IDatumDescriptor DatumDscr { get; }
    }

    public class ChannelDataGeneratorSet
    {
        public ChannelDataGeneratorSet() { throw new System.NotImplementedException(); }
        public ChannelDataGeneratorSet(ChannelDataGenerator[] generators) { throw new System.NotImplementedException(); }
        public IDatumDescriptorSet DatumDscrs { get; }
        public void ClearDataEnded() { throw new System.NotImplementedException(); }
        public int Read(int timeout, IQualifiedDouble[][] buffer, int offset) { throw new System.NotImplementedException(); }
    }

    public class DataFmtAscH13DReader
    {
        public DataFmtAscH13DReader(IControlUnitIO cuio, ChannelDataDecoder[] decoders) { throw new System.NotImplementedException(); }
        public IDatumDescriptorSet DatumDscrs { get; }
        public void ClearDataEnded() { throw new System.NotImplementedException(); }
        public int Read(int timeout, IQualifiedDouble[][] buffer, int offset) { throw new System.NotImplementedException(); }
    }

    public class SmuVBiasDataGenerator : ChannelDataGenerator
    {
        public SmuVBiasDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuVsRangePredicate ranging, double source) { throw new System.NotImplementedException(); }
    }

    public class SmuIBiasDataGenerator : ChannelDataGenerator
    {
        public SmuIBiasDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuIsRangePredicate ranging, double source) { throw new System.NotImplementedException(); }
    }

    public class SmuVSweepDataGenerator : ChannelDataGenerator
    {
        public SmuVSweepDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuVsRangePredicate ranging, bool log, bool dual, double start, double stop, int count) { throw new System.NotImplementedException(); }
    }

    public class SmuISweepDataGenerator : ChannelDataGenerator
    {
        public SmuISweepDataGenerator(DatumDescriptor datum, SmuTraits traits, ISmuIsRangePredicate ranging, bool log, bool dual, double start, double stop, int count) { throw new System.NotImplementedException(); }
    }

    public class MultiChannelPortSetup
    {
        public MultiChannelPortSetup(ISetupContext context) { throw new System.NotImplementedException(); }
        public IList<Entry> Sequence { get; }
        public void Add(SmuDescriptor unit) { throw new System.NotImplementedException(); }
        public void Clear() { throw new System.NotImplementedException(); }
        public void SetUp() { throw new System.NotImplementedException(); }
        public void SetDown() { throw new System.NotImplementedException(); }
        public class Entry
        {
            public IDescriptor ResDscr { get; }
        }
    }
}
