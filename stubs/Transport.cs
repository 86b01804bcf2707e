// Compile skeleton of Agilent.B1500.Transport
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

namespace Agilent.B1500.Transport
{
    public interface IParser<T>
    {
        T Parse(string value);
    }

    public interface ITextizer<T>
    {
        string Textize(T value);
    }

    public interface IElementReader<T>
    {
        T Read(IParser<T> parser);
    }

    public interface IElementWriter<T>
    {
        void Write(ITextizer<T> textizer, T value);
        void Write(T value);
    }

    public interface ISetReader
    {
        void Get(string name, ref ISetReader value);
        void Get(string name, ref ICollectionReader value);
        void Get<T>(string name, ref IElementReader<T> value);
    }

    public interface ISetWriter
    {
        void Get(string name, ref ISetWriter value);
        void Get(string name, ref ICollectionWriter value);
        void Get<T>(string name, ref IElementWriter<T> value);
    }

    public interface ICollectionReader
    {
        int ItemCount { get; }
        void Get(int index, ref ISetReader value);
    }

    public interface ICollectionWriter
    {
        void Get(string name, ref ISetWriter value);
    }

    public class XferArgs<TIO, TEntry>
    {
        public TIO IO { get; }
        public TEntry Entry { get; }
    }

    public static class Xfer
    {
        public static XferArgs<TIO, TEntry> Argue<TIO, TEntry>(this TIO io, TEntry entry) { throw new System.NotImplementedException(); }
    }

    public class UnitaryXferEntry
    {
        public UnitaryXferEntry(string name) { throw new System.NotImplementedException(); }
        public override string ToString() { throw new System.NotImplementedException(); }
    }

    public class TracerTestSetup
    {
        public TracerTestSetup(string name, byte[] content) { throw new System.NotImplementedException(); }
        public byte[] Content { get; }
        public string Name { get; }
    }

    public class IntParser : IParser<int>
    {
        public int Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class IntTextizer : ITextizer<int>
    {
        public string Textize(int value) { throw new System.NotImplementedException(); }
    }

    public class BoolParser : IParser<bool>
    {
        public bool Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class BoolTextizer : ITextizer<bool>
    {
        public string Textize(bool value) { throw new System.NotImplementedException(); }
    }

    public class DoubleParser : IParser<double>
    {
        public double Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class DoubleTextizer : ITextizer<double>
    {
        public string Textize(double value) { throw new System.NotImplementedException(); }
    }

    public class StringParser : IParser<string>
    {
        public string Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class StringTextizer : ITextizer<string>
    {
        public string Textize(string value) { throw new System.NotImplementedException(); }
    }

    public class EnumParser<T> : IParser<T>
    {
        public T Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class EnumTextizer<T> : ITextizer<T>
    {
        public string Textize(T value) { throw new System.NotImplementedException(); }
    }

    public class QualifiedDoubleValueParser : IParser<IQualifiedDouble>
    {
        public IQualifiedDouble Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class QualifiedDoubleValueTextizer : ITextizer<IQualifiedDouble>
    {
        public string Textize(IQualifiedDouble value) { throw new System.NotImplementedException(); }
    }

    public class DescriptorNameParser : IParser<IDescriptor>
    {
        public IDescriptor Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class DescriptorNameTextizer : ITextizer<IDescriptor>
    {
        public string Textize(IDescriptor value) { throw new System.NotImplementedException(); }
    }

    public class PhysicalUnitParser : IParser<PhysicalUnit>
    {
        public PhysicalUnit Parse(string value) { throw new System.NotImplementedException(); }
    }

    public class PhysicalUnitTextizer : ITextizer<PhysicalUnit>
    {
        public string Textize(PhysicalUnit value) { throw new System.NotImplementedException(); }
    }
    public class XmlSetWriter : ISetWriter
    {
        public XmlSetWriter() { throw new System.NotImplementedException(); }
        public void Get(string name, ref ISetWriter value) { throw new System.NotImplementedException(); }
        public void Get(string name, ref ICollectionWriter value) { throw new System.NotImplementedException(); }
        public void Get<T>(string name, ref IElementWriter<T> value) { throw new System.NotImplementedException(); }
        public void Save(Stream stream) { throw new System.NotImplementedException(); }
    }

    public class XmlSetReader : ISetReader
    {
        public XmlSetReader(Stream stream) { throw new System.NotImplementedException(); }
        public void Get(string name, ref ISetReader value) { throw new System.NotImplementedException(); }
        public void Get(string name, ref ICollectionReader value) { throw new System.NotImplementedException(); }
        public void Get<T>(string name, ref IElementReader<T> value) { throw new System.NotImplementedException(); }
    }

    /// <summary>
    /// The <c>out</c> forms of the readers' and writers' <c>Get</c>: each hands on to the <c>ref</c> form
    /// with a null start, so a missing set or element comes back as null.
    /// </summary>
    public static class XferOutExtensions
    {
        public static void Get(this ISetReader reader, string name, out ISetReader value) { value = null; reader.Get(name, ref value); }
        public static void Get(this ISetReader reader, string name, out ICollectionReader value) { value = null; reader.Get(name, ref value); }
        public static void Get<T>(this ISetReader reader, string name, out IElementReader<T> value) { value = null; reader.Get(name, ref value); }
        public static void Get(this ISetWriter writer, string name, out ISetWriter value) { value = null; writer.Get(name, ref value); }
        public static void Get(this ISetWriter writer, string name, out ICollectionWriter value) { value = null; writer.Get(name, ref value); }
        public static void Get<T>(this ISetWriter writer, string name, out IElementWriter<T> value) { value = null; writer.Get(name, ref value); }
        public static void Get(this ICollectionReader reader, int index, out ISetReader value) { value = null; reader.Get(index, ref value); }
        public static void Get(this ICollectionWriter writer, string name, out ISetWriter value) { value = null; writer.Get(name, ref value); }
    }
}
