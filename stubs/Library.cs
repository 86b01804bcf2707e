// Stand-in for the maker's library assembly (Agilent.B1500.Library): the function-module attribute and module
// markers, the exception event of a finished run, and the counters that preset how many runs a tracer makes.
using System;

namespace Agilent.B1500.Library
{
    /// <summary>Names the code module, data module and profile that a function-module class belongs to.</summary>
    public class FunctionModuleAttribute : Attribute
    {
        public FunctionModuleAttribute(Type codeModule, Type dataModule, Type profile)
        {
        }

        public bool ModificationControl { get; set; }
    }

    /// <summary>A binding of a module; bindable unless a derived binding says otherwise.</summary>
    public abstract class ModuleBinding
    {
        public virtual bool IsBindable
        {
            get { return true; }
        }
    }

    /// <summary>Marks a code module in a <see cref="FunctionModuleAttribute"/>.</summary>
    public class CodeModule
    {
    }

    /// <summary>Marks a data module in a <see cref="FunctionModuleAttribute"/>.</summary>
    public class DataModule
    {
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs args);

    /// <summary>The exception that ended an operation; <see cref="Empty"/> (no exception) when it ended normally.</summary>
    public class ExceptionEventArgs : EventArgs
    {
        public static new readonly ExceptionEventArgs Empty = new ExceptionEventArgs(null);

        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        /// <summary>The exception, or null for none.</summary>
        public Exception Exception { get; }
    }

    /// <summary>Counts passes; a clone is a fresh counter with the same preset.</summary>
    public interface ICounter : ICloneable
    {
        /// <summary>Counts one pass and gives this counter.</summary>
        ICounter Count();

        bool Completed { get; }
    }

    /// <summary>A counter that never completes.</summary>
    public class InfiniteCounter : ICounter
    {
        public ICounter Count()
        {
            return this;
        }

        public bool Completed
        {
            get { return false; }
        }

        public object Clone()
        {
            return new InfiniteCounter();
        }
    }

    /// <summary>A counter that completes once <see cref="Count"/> was called the preset number of times.</summary>
    public class FiniteCounter : ICounter
    {
        private readonly int preset;
        private int counted;

        public FiniteCounter(int count)
        {
            this.preset = count;
        }

        public ICounter Count()
        {
            this.counted++;
            return this;
        }

        public bool Completed
        {
            get { return this.counted >= this.preset; }
        }

        public object Clone()
        {
            return new FiniteCounter(this.preset);
        }
    }
}
