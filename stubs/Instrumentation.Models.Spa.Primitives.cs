// Stand-in for the maker's SPA instrument-model assembly (Agilent.B1500.Instrumentation.Models.Spa.Primitives):
// the SMU data names and the arithmetic engine that computes a column from other columns, row by row.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    /// <summary>An SMU descriptor with the names of its voltage and current data.</summary>
    public class SpaSmuDescriptor
    {
        /// <summary>Name of the voltage datum, e.g. "V1".</summary>
        public string VName { get; set; }

        /// <summary>Name of the current datum, e.g. "I1".</summary>
        public string IName { get; set; }
    }

    /// <summary>A value an arithmetic operator reads or writes.</summary>
    public interface IArithmeticOperand
    {
        /// <summary>The value at the current index; null when there is none.</summary>
        IQualifiedDouble Value { get; set; }
    }

    /// <summary>One step of an arithmetic expression.</summary>
    public interface IArithmeticOperator
    {
        /// <summary>Applies the step to its target at the current index.</summary>
        void Operate();
    }

    /// <summary>Runs binomial expressions: each operator list in order, each list's operators in order.</summary>
    public static class ArithmeticBinomial
    {
        public static void Operate(IList<IList<IArithmeticOperator>> operators)
        {
            foreach (var expression in operators)
            {
                foreach (var step in expression)
                {
                    step.Operate();
                }
            }
        }

        /// <summary>
        /// Sets target = function(target, operand): NaN when a value is missing; valid only when both
        /// values are valid and the result is not NaN.
        /// </summary>
        internal static void Apply(IArithmeticOperand target, IArithmeticOperand operand, Func<double, double, double> function)
        {
            IQualifiedDouble lhs = target.Value;
            IQualifiedDouble rhs = operand.Value;
            double result = (lhs == null || rhs == null) ? double.NaN : function(lhs.Value, rhs.Value);
            Assign(target, result, IsValid(lhs) && IsValid(rhs));
        }

        /// <summary>Sets target = source, as a copy; NaN when the source has no value.</summary>
        internal static void Substitute(IArithmeticOperand target, IArithmeticOperand source)
        {
            IQualifiedDouble value = source.Value;
            Assign(target, value == null ? double.NaN : value.Value, IsValid(value));
        }

        private static void Assign(IArithmeticOperand target, double result, bool valid)
        {
            target.Value = FullScaleQualifiedDouble.Create(result, valid && !double.IsNaN(result));
        }

        private static bool IsValid(IQualifiedDouble value)
        {
            return value != null && (!(value is QualifiedDoubleBase qualified) || qualified.Valid);
        }
    }

    /// <summary>The index shared by the sequences of one expression set (a row, or a time).</summary>
    public class ArithmeticVariableIndexer<T>
    {
        public ArithmeticVariableIndexer(T index)
        {
            this.Index = index;
        }

        public T Index { get; set; }
    }

    /// <summary>An operand reading and writing a data sequence at the index of its indexer.</summary>
    public class ArithmeticVariableSequence<T> : IArithmeticOperand
    {
        private readonly ArithmeticVariableIndexer<T> indexer;
        private readonly IAccessor accessor;

        public ArithmeticVariableSequence(ArithmeticVariableIndexer<T> indexer, IAccessor accessor)
        {
            this.indexer = indexer ?? throw new ArgumentNullException(nameof(indexer));
            this.accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        }

        public IQualifiedDouble Value
        {
            get { return this.accessor[this.indexer.Index]; }
            set { this.accessor[this.indexer.Index] = value; }
        }

        /// <summary>Gives access to the values of a sequence by index.</summary>
        public interface IAccessor
        {
            IQualifiedDouble this[T index] { get; set; }
        }
    }
}
