// Stand-in for the maker's settings-transfer assembly (Agilent.B1500.Transport): a settings tree of named sets,
// collections and text elements, kept as an XML document (System.Xml), with the parsers and textizers the
// plug-in uses, the transfer arguments and the test-setup package.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Agilent.B1500.DataModels;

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

    /// <summary>
    /// A named set of a settings tree being read. Each <c>Get</c> gives the child of that name, or null when it
    /// is missing; the value passed in is not looked at, so a caller may reuse its variable.
    /// </summary>
    public interface ISetReader
    {
        void Get(string name, ref ISetReader value);
        void Get(string name, ref ICollectionReader value);
        void Get<T>(string name, ref IElementReader<T> value);
    }

    /// <summary>
    /// A named set of a settings tree being written. Each <c>Get</c> gives the child of that name, made when
    /// it is not there yet, so writing a set or element twice writes into the same one.
    /// </summary>
    public interface ISetWriter
    {
        void Get(string name, ref ISetWriter value);
        void Get(string name, ref ICollectionWriter value);
        void Get<T>(string name, ref IElementWriter<T> value);
    }

    /// <summary>The items (sets) of a collection, in the order they were written.</summary>
    public interface ICollectionReader
    {
        int ItemCount { get; }

        /// <summary>Gives the item at <paramref name="index"/>, or null when there is none.</summary>
        void Get(int index, ref ISetReader value);
    }

    public interface ICollectionWriter
    {
        /// <summary>Appends a new item set named <paramref name="name"/> and gives it.</summary>
        void Get(string name, ref ISetWriter value);
    }

    /// <summary>A reader or writer with the entry (whose ToString() is the name) to transfer at it.</summary>
    public class XferArgs<TIO, TEntry>
    {
        internal XferArgs(TIO io, TEntry entry)
        {
            this.IO = io;
            this.Entry = entry;
        }

        public TIO IO { get; }
        public TEntry Entry { get; }
    }

    public static class Xfer
    {
        public static XferArgs<TIO, TEntry> Argue<TIO, TEntry>(this TIO io, TEntry entry)
        {
            return new XferArgs<TIO, TEntry>(io, entry);
        }
    }

    /// <summary>The entry of one element: its ToString() is the element's name.</summary>
    public class UnitaryXferEntry
    {
        private readonly string name;

        public UnitaryXferEntry(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public override string ToString()
        {
            return this.name;
        }
    }

    /// <summary>A test-setup package: the name of the profile that made it and its package image.</summary>
    public class TracerTestSetup
    {
        public TracerTestSetup(string name, byte[] content)
        {
            this.Name = name;
            this.Content = content;
        }

        public byte[] Content { get; }
        public string Name { get; }
    }

    public class IntParser : IParser<int>
    {
        public int Parse(string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }

    public class IntTextizer : ITextizer<int>
    {
        public string Textize(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Parses "true" or "false" in any case.</summary>
    public class BoolParser : IParser<bool>
    {
        public bool Parse(string value)
        {
            return bool.Parse(value);
        }
    }

    public class BoolTextizer : ITextizer<bool>
    {
        public string Textize(bool value)
        {
            return value ? "true" : "false";
        }
    }

    /// <summary>Parses a number in the invariant culture, "NaN" and "Infinity" included.</summary>
    public class DoubleParser : IParser<double>
    {
        public double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Writes a number in the invariant culture so that it parses back to the same double.</summary>
    public class DoubleTextizer : ITextizer<double>
    {
        public string Textize(double value)
        {
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            // "R" misses the exact value for a few doubles on some runtimes; "G17" never does.
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture).Equals(value)
                ? text
                : value.ToString("G17", CultureInfo.InvariantCulture);
        }
    }

    public class StringParser : IParser<string>
    {
        public string Parse(string value)
        {
            return value;
        }
    }

    public class StringTextizer : ITextizer<string>
    {
        public string Textize(string value)
        {
            return value;
        }
    }

    /// <summary>Parses an enum member by its name, in any case.</summary>
    public class EnumParser<T> : IParser<T>
    {
        public T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }

    /// <summary>Writes an enum value as its member name.</summary>
    public class EnumTextizer<T> : ITextizer<T>
    {
        public string Textize(T value)
        {
            return value.ToString();
        }
    }

    /// <summary>Parses the value of a qualified double (NaN allowed) into a full-scale one; no text gives null.</summary>
    public class QualifiedDoubleValueParser : IParser<IQualifiedDouble>
    {
        public IQualifiedDouble Parse(string value)
        {
            return value == null ? null : new FullScaleQualifiedDouble(new DoubleParser().Parse(value));
        }
    }

    /// <summary>Writes the value of a qualified double as <see cref="DoubleTextizer"/> does; null gives no text.</summary>
    public class QualifiedDoubleValueTextizer : ITextizer<IQualifiedDouble>
    {
        public string Textize(IQualifiedDouble value)
        {
            return value == null ? null : new DoubleTextizer().Textize(value.Value);
        }
    }

    /// <summary>Makes a <see cref="Descriptor"/> of the name; no text gives null.</summary>
    public class DescriptorNameParser : IParser<IDescriptor>
    {
        public IDescriptor Parse(string value)
        {
            return value == null ? null : new Descriptor(value);
        }
    }

    public class DescriptorNameTextizer : ITextizer<IDescriptor>
    {
        public string Textize(IDescriptor value)
        {
            return value?.Name;
        }
    }

    public class PhysicalUnitParser : IParser<PhysicalUnit>
    {
        public PhysicalUnit Parse(string value)
        {
            return value == null ? null : PhysicalUnit.Parse(value);
        }
    }

    public class PhysicalUnitTextizer : ITextizer<PhysicalUnit>
    {
        public string Textize(PhysicalUnit value)
        {
            return value?.ToString();
        }
    }

    /// <summary>
    /// A set of a settings tree held in an XML document. <c>new XmlSetWriter()</c> starts a new tree (its root
    /// set); <see cref="Save"/> writes the whole tree, which <see cref="XmlSetReader"/> reads back. In the XML a
    /// set is a <c>set</c> element, a collection a <c>collection</c> element holding its item sets, and an
    /// element an <c>element</c> element whose <c>text</c> attribute holds the text (none for null text); each
    /// carries its name in a <c>name</c> attribute.
    /// </summary>
    public class XmlSetWriter : ISetWriter
    {
        private readonly XmlElement element;

        public XmlSetWriter()
        {
            var document = new XmlDocument();
            this.element = (XmlElement)document.AppendChild(document.CreateElement(XmlTree.Set));
        }

        internal XmlSetWriter(XmlElement element)
        {
            this.element = element;
        }

        public void Get(string name, ref ISetWriter value)
        {
            value = new XmlSetWriter(XmlTree.FindOrAdd(this.element, XmlTree.Set, name));
        }

        public void Get(string name, ref ICollectionWriter value)
        {
            value = new XmlCollection(XmlTree.FindOrAdd(this.element, XmlTree.Collection, name));
        }

        public void Get<T>(string name, ref IElementWriter<T> value)
        {
            value = new XmlTextElement<T>(XmlTree.FindOrAdd(this.element, XmlTree.Element, name));
        }

        /// <summary>Writes the whole tree (from its root) to <paramref name="stream"/> and leaves it open.</summary>
        public void Save(Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                this.element.OwnerDocument.Save(writer);
            }
        }
    }

    /// <summary>A set of a settings tree read from the XML that <see cref="XmlSetWriter.Save"/> writes.</summary>
    public class XmlSetReader : ISetReader
    {
        private readonly XmlElement element;

        /// <summary>Reads the tree from <paramref name="stream"/> (from its position) and leaves it open.</summary>
        public XmlSetReader(Stream stream)
        {
            var document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
            {
                document.Load(reader);
            }
            this.element = document.DocumentElement;
        }

        internal XmlSetReader(XmlElement element)
        {
            this.element = element;
        }

        public void Get(string name, ref ISetReader value)
        {
            XmlElement found = XmlTree.Find(this.element, XmlTree.Set, name);
            value = found == null ? null : new XmlSetReader(found);
        }

        public void Get(string name, ref ICollectionReader value)
        {
            XmlElement found = XmlTree.Find(this.element, XmlTree.Collection, name);
            value = found == null ? null : new XmlCollection(found);
        }

        public void Get<T>(string name, ref IElementReader<T> value)
        {
            XmlElement found = XmlTree.Find(this.element, XmlTree.Element, name);
            value = found == null ? null : new XmlTextElement<T>(found);
        }
    }

    /// <summary>A collection of the XML tree: new item sets are appended, items are read in order.</summary>
    internal sealed class XmlCollection : ICollectionWriter, ICollectionReader
    {
        private readonly XmlElement element;

        internal XmlCollection(XmlElement element)
        {
            this.element = element;
        }

        public int ItemCount
        {
            get { return this.element.SelectNodes(XmlTree.Set).Count; }
        }

        public void Get(string name, ref ISetWriter value)
        {
            value = new XmlSetWriter(XmlTree.Add(this.element, XmlTree.Set, name));
        }

        public void Get(int index, ref ISetReader value)
        {
            XmlNodeList items = this.element.SelectNodes(XmlTree.Set);
            value = index >= 0 && index < items.Count ? new XmlSetReader((XmlElement)items[index]) : null;
        }
    }

    /// <summary>An element of the XML tree: its text is the <c>text</c> attribute, absent for null text.</summary>
    internal sealed class XmlTextElement<T> : IElementWriter<T>, IElementReader<T>
    {
        private readonly XmlElement element;

        internal XmlTextElement(XmlElement element)
        {
            this.element = element;
        }

        public void Write(ITextizer<T> textizer, T value)
        {
            this.Store(textizer.Textize(value));
        }

        /// <summary>Writes a string as it is, any other value in its invariant-culture form.</summary>
        public void Write(T value)
        {
            object boxed = value;
            this.Store(boxed is IFormattable formattable
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : boxed?.ToString());
        }

        public T Read(IParser<T> parser)
        {
            return parser.Parse(this.element.HasAttribute(XmlTree.Text) ? this.element.GetAttribute(XmlTree.Text) : null);
        }

        private void Store(string text)
        {
            if (text == null)
            {
                this.element.RemoveAttribute(XmlTree.Text);
            }
            else
            {
                this.element.SetAttribute(XmlTree.Text, text);
            }
        }
    }

    /// <summary>The XML shape of the settings tree.</summary>
    internal static class XmlTree
    {
        internal const string Set = "set";
        internal const string Collection = "collection";
        internal const string Element = "element";
        internal const string Name = "name";
        internal const string Text = "text";

        internal static XmlElement Find(XmlElement parent, string kind, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement child && child.LocalName == kind && child.GetAttribute(Name) == name)
                {
                    return child;
                }
            }
            return null;
        }

        internal static XmlElement Add(XmlElement parent, string kind, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(kind);
            child.SetAttribute(Name, name);
            return (XmlElement)parent.AppendChild(child);
        }

        internal static XmlElement FindOrAdd(XmlElement parent, string kind, string name)
        {
            return Find(parent, kind, name) ?? Add(parent, kind, name);
        }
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
