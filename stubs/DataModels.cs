// Compile skeleton of Agilent.B1500.DataModels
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

namespace Agilent.B1500.DataModels
{
    public interface IQualifiedDouble
    {
        double Value { get; set; }
        double Resolution { get; }
    }

    public abstract class QualifiedDoubleBase : IQualifiedDouble
    {
        public double Value { get; set; }
        public double Resolution { get; }
    }

    public class QualifiedDouble : QualifiedDoubleBase
    {
        public QualifiedDouble(double value, int significance, double resolution, ValidValidityQualifier validity) { throw new System.NotImplementedException(); }
    }

    public class FullScaleQualifiedDouble : QualifiedDoubleBase
    {
        public FullScaleQualifiedDouble(double value) { throw new System.NotImplementedException(); }
        public static IQualifiedDouble Create(double value, bool valid) { throw new System.NotImplementedException(); }
    }

    public class IntegralQualifiedDouble : QualifiedDoubleBase
    {
        public IntegralQualifiedDouble(int value) { throw new System.NotImplementedException(); }
    }

    public class ValidValidityQualifier
    {
    }

    public interface IDescriptor
    {
        string Name { get; }
    }

    public class Descriptor : IDescriptor
    {
        public Descriptor(string name) { throw new System.NotImplementedException(); }
        public string Name { get; }
    }

    public interface IDescriptorSet
    {
        int Count { get; }
        IDescriptor this[int index] { get; }
        bool Contains(IDescriptor item);
    }

    public class DescriptorSet : IDescriptorSet
    {
        public int Count { get; }
        public IDescriptor this[int index] { get { throw new System.NotImplementedException(); } }
        public bool Contains(IDescriptor item) { throw new System.NotImplementedException(); }
        public void Add(IDescriptor item) { throw new System.NotImplementedException(); }
        public IDescriptor[] ToArray() { throw new System.NotImplementedException(); }
    }

    public class PhysicalUnit
    {
        public static readonly PhysicalUnit None = null;
        public static readonly PhysicalUnit Voltage = null;
        public static readonly PhysicalUnit Current = null;
        public static PhysicalUnit Parse(string value) { throw new System.NotImplementedException(); }
    }

    public interface IDatumDescriptor
    {
        string Name { get; }
        PhysicalUnit Unit { get; }
    }

    public class DatumDescriptor : IDatumDescriptor
    {
        public DatumDescriptor(string name) { throw new System.NotImplementedException(); }
        public DatumDescriptor(string name, PhysicalUnit unit) { throw new System.NotImplementedException(); }
        public string Name { get; }
        public PhysicalUnit Unit { get; }
    }

    public interface IDatumDescriptorSet
    {
        int Count { get; }
        IDatumDescriptor this[int index] { get; }
    }

    public struct QuotientInt32
    {
    }

    public static class DirectionalSegmentMapping
    {
        public static void Map(double absMax, ref double dstMin, ref double dstMax) { throw new System.NotImplementedException(); }
        public static void Map(double srcMin, double srcMax, ref double dstMin, ref double dstMax) { throw new System.NotImplementedException(); }
    }
}
