// Stand-in for the maker's data-model assembly (Agilent.B1500.DataModels): qualified values, descriptors
// and descriptor sets, physical units and datum descriptors, as the plug-in calls them.
using System;
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
    /// <summary>A number with the resolution it is known to.</summary>
    public interface IQualifiedDouble
    {
        double Value { get; set; }
        double Resolution { get; }
    }

    public abstract class QualifiedDoubleBase : IQualifiedDouble
    {
        protected QualifiedDoubleBase(double value, double resolution, bool valid)
        {
            this.Value = value;
            this.Resolution = resolution;
            this.Valid = valid;
        }

        public double Value { get; set; }
        public double Resolution { get; }
        public bool Valid { get; }

        public override string ToString()
        {
            return this.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A value rounded to the nearest multiple of its resolution (none when the resolution is 0).</summary>
    public class QualifiedDouble : QualifiedDoubleBase
    {
        public QualifiedDouble(double value, int significance, double resolution, ValidValidityQualifier validity)
            : base(Round(value, resolution), resolution, validity != null)
        {
        }

        private static double Round(double value, double resolution)
        {
            if (!(resolution > 0) || double.IsNaN(value) || double.IsInfinity(value)) return value;
            // The multiple is cut to 15 significant digits, so 3 * 0.1 gives 0.3 and 3 * 0.00025 gives 0.00075.
            double multiple = Math.Round(value / resolution) * resolution;
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            return double.Parse(multiple.ToString("G15", invariant), invariant);
        }
    }

    /// <summary>A value known to full double precision.</summary>
    public class FullScaleQualifiedDouble : QualifiedDoubleBase
    {
        public FullScaleQualifiedDouble(double value) : this(value, true) { }

        private FullScaleQualifiedDouble(double value, bool valid) : base(value, 0.0, valid) { }

        public static IQualifiedDouble Create(double value, bool valid)
        {
            return new FullScaleQualifiedDouble(value, valid);
        }
    }

    /// <summary>A whole number (resolution 1).</summary>
    public class IntegralQualifiedDouble : QualifiedDoubleBase
    {
        public IntegralQualifiedDouble(int value) : base(value, 1.0, true) { }
    }

    public class ValidValidityQualifier
    {
    }

    public interface IDescriptor
    {
        string Name { get; }
    }

    /// <summary>A name; two descriptors are equal when their names are.</summary>
    public class Descriptor : IDescriptor
    {
        public Descriptor(string name)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public override bool Equals(object obj)
        {
            return obj is IDescriptor other && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public interface IDescriptorSet
    {
        int Count { get; }
        IDescriptor this[int index] { get; }
        bool Contains(IDescriptor item);
    }

    /// <summary>An ordered set of descriptors that keeps each name once.</summary>
    public class DescriptorSet : IDescriptorSet
    {
        private readonly List<IDescriptor> items = new List<IDescriptor>();

        public int Count { get { return this.items.Count; } }
        public IDescriptor this[int index] { get { return this.items[index]; } }

        public bool Contains(IDescriptor item)
        {
            return item != null && this.items.Exists(x => x.Name == item.Name);
        }

        public void Add(IDescriptor item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (!Contains(item)) this.items.Add(item);
        }

        public IDescriptor[] ToArray()
        {
            return this.items.ToArray();
        }
    }

    /// <summary>The unit of a physical quantity, by its symbol ("" for none).</summary>
    public class PhysicalUnit
    {
        public static readonly PhysicalUnit None = new PhysicalUnit("");
        public static readonly PhysicalUnit Voltage = new PhysicalUnit("V");
        public static readonly PhysicalUnit Current = new PhysicalUnit("A");

        private readonly string symbol;

        private PhysicalUnit(string symbol)
        {
            this.symbol = symbol;
        }

        public static PhysicalUnit Parse(string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            value = value.Trim();
            if (value == None.symbol) return None;
            if (value == Voltage.symbol) return Voltage;
            if (value == Current.symbol) return Current;
            return new PhysicalUnit(value);
        }

        public override bool Equals(object obj)
        {
            return obj is PhysicalUnit other && other.symbol == this.symbol;
        }

        public override int GetHashCode()
        {
            return this.symbol.GetHashCode();
        }

        public override string ToString()
        {
            return this.symbol;
        }
    }

    public interface IDatumDescriptor
    {
        string Name { get; }
        PhysicalUnit Unit { get; }
    }

    /// <summary>The name and unit of one column of measured or computed data.</summary>
    public class DatumDescriptor : IDatumDescriptor
    {
        public DatumDescriptor(string name) : this(name, PhysicalUnit.None) { }

        public DatumDescriptor(string name, PhysicalUnit unit)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Unit = unit ?? PhysicalUnit.None;
        }

        public string Name { get; }
        public PhysicalUnit Unit { get; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public interface IDatumDescriptorSet
    {
        int Count { get; }
        IDatumDescriptor this[int index] { get; }
    }

    /// <summary>An ordered list of datum descriptors.</summary>
    public class DatumDescriptorSet : IDatumDescriptorSet
    {
        private readonly IDatumDescriptor[] items;

        public DatumDescriptorSet(IEnumerable<IDatumDescriptor> items)
        {
            this.items = new List<IDatumDescriptor>(items).ToArray();
        }

        public int Count { get { return this.items.Length; } }
        public IDatumDescriptor this[int index] { get { return this.items[index]; } }
    }

    /// <summary>A ratio of two integers.</summary>
    public struct QuotientInt32
    {
    }

    /// <summary>
    /// Maps a segment onto a destination range, keeping the destination's direction: an ascending
    /// destination (min &lt;= max) gets the segment's lower end as its minimum, a descending one its
    /// upper end.
    /// </summary>
    public static class DirectionalSegmentMapping
    {
        /// <summary>The segment from -|absMax| to +|absMax|.</summary>
        public static void Map(double absMax, ref double dstMin, ref double dstMax)
        {
            Map(-Math.Abs(absMax), Math.Abs(absMax), ref dstMin, ref dstMax);
        }

        public static void Map(double srcMin, double srcMax, ref double dstMin, ref double dstMax)
        {
            double lower = Math.Min(srcMin, srcMax);
            double upper = Math.Max(srcMin, srcMax);
            if (dstMin > dstMax)
            {
                dstMin = upper;
                dstMax = lower;
            }
            else
            {
                dstMin = lower;
                dstMax = upper;
            }
        }
    }
}
