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
    public interface IIndexer
    {
        int Count { get; }
        int Index { get; }
        int IndexNext();
    }

    public class NullIndexer : IIndexer
    {
        public int Count { get; }
        public int Index { get; }
        public int IndexNext() { throw new System.NotImplementedException(); }
    }

    public class AliasingIndexer : IIndexer
    {
        public AliasingIndexer(int count) { throw new System.NotImplementedException(); }
        public int Count { get; }
        public int Index { get; }
        public int IndexNext() { throw new System.NotImplementedException(); }
    }

    public class LinearInterlacedSweepRangePredicate
    {
        public void Predicate(int stepCount, IIndexer interlacing, ref double start, ref double stop) { throw new System.NotImplementedException(); }
    }

    public class ExponentialInterlacedSweepRangePredicate
    {
        public void Predicate(int stepCount, IIndexer interlacing, ref double start, ref double stop) { throw new System.NotImplementedException(); }
    }
}
