// Compile skeleton of Agilent.B1500.Library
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

namespace Agilent.B1500.Library
{
    public class FunctionModuleAttribute : Attribute
    {
        public FunctionModuleAttribute(Type codeModule, Type dataModule, Type profile) { throw new System.NotImplementedException(); }
        public bool ModificationControl { get; set; }
    }

    public abstract class ModuleBinding
    {
        public bool IsBindable { get; }
    }

    public class CodeModule
    {
    }

    public class DataModule
    {
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs args);

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception) { throw new System.NotImplementedException(); }
        public static new readonly ExceptionEventArgs Empty = null;
    }

    public interface ICounter : ICloneable
    {
        ICounter Count();
        bool Completed { get; }
    }

    public class InfiniteCounter : ICounter
    {
        public ICounter Count() { throw new System.NotImplementedException(); }
        public bool Completed { get; }
        public object Clone() { throw new System.NotImplementedException(); }
    }

    public class FiniteCounter : ICounter
    {
        public FiniteCounter(int count) { throw new System.NotImplementedException(); }
        public ICounter Count() { throw new System.NotImplementedException(); }
        public bool Completed { get; }
        public object Clone() { throw new System.NotImplementedException(); }
    }
}
