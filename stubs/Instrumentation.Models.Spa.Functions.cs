// Stand-in for the maker's SPA function assembly (Agilent.B1500.Instrumentation.Models.Spa.Functions):
// free arithmetic variables, the binomial arithmetic operators, and the generators of NaN placeholder columns.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// A free variable: a name bound to no data sequence. It holds one value, none until an operator
    /// assigns it, so reading it before then gives a missing value (NaN in the result).
    /// </summary>
    public class ArithmeticVariable : IArithmeticOperand
    {
        /// <exception cref="ArgumentException">The name is null or blank.</exception>
        public ArithmeticVariable(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A variable needs a name.", nameof(name));
            }
        }

        public IQualifiedDouble Value { get; set; }
    }

    /// <summary>target = source.</summary>
    public class ArithmeticSubstitution : IArithmeticOperator
    {
        private readonly IArithmeticOperand target;
        private readonly IArithmeticOperand source;

        public ArithmeticSubstitution(IArithmeticOperand target, IArithmeticOperand source)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public void Operate()
        {
            ArithmeticBinomial.Substitute(this.target, this.source);
        }
    }

    /// <summary>target = target + operand.</summary>
    public class ArithmeticAddition : IArithmeticOperator
    {
        private readonly IArithmeticOperand target;
        private readonly IArithmeticOperand operand;

        public ArithmeticAddition(IArithmeticOperand target, IArithmeticOperand operand)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        public void Operate()
        {
            ArithmeticBinomial.Apply(this.target, this.operand, (lhs, rhs) => lhs + rhs);
        }
    }

    /// <summary>target = target - operand.</summary>
    public class ArithmeticSubtraction : IArithmeticOperator
    {
        private readonly IArithmeticOperand target;
        private readonly IArithmeticOperand operand;

        public ArithmeticSubtraction(IArithmeticOperand target, IArithmeticOperand operand)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        public void Operate()
        {
            ArithmeticBinomial.Apply(this.target, this.operand, (lhs, rhs) => lhs - rhs);
        }
    }

    /// <summary>target = target * operand.</summary>
    public class ArithmeticMultiplication : IArithmeticOperator
    {
        private readonly IArithmeticOperand target;
        private readonly IArithmeticOperand operand;

        public ArithmeticMultiplication(IArithmeticOperand target, IArithmeticOperand operand)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        public void Operate()
        {
            ArithmeticBinomial.Apply(this.target, this.operand, (lhs, rhs) => lhs * rhs);
        }
    }

    /// <summary>target = target / operand; a zero divisor gives NaN.</summary>
    public class ArithmeticDivision : IArithmeticOperator
    {
        private readonly IArithmeticOperand target;
        private readonly IArithmeticOperand operand;

        public ArithmeticDivision(IArithmeticOperand target, IArithmeticOperand operand)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        public void Operate()
        {
            ArithmeticBinomial.Apply(this.target, this.operand, (lhs, rhs) => rhs == 0.0 ? double.NaN : lhs / rhs);
        }
    }

    /// <summary>Reserves one column, filled with NaN, for data computed later (an arithmetic result).</summary>
    public class NanDataGenerator
    {
        public NanDataGenerator(DatumDescriptor datum)
        {
            this.DatumDscr = datum ?? throw new ArgumentNullException(nameof(datum));
        }

        public IDatumDescriptor DatumDscr { get; }
    }

    /// <summary>The NaN columns of a data buffer, one per generator, in generator order.</summary>
    public class NanDataGeneratorSet
    {
        private readonly NanDataGenerator[] generators;

        public NanDataGeneratorSet()
            : this(new NanDataGenerator[0])
        {
        }

        public NanDataGeneratorSet(NanDataGenerator[] generators)
        {
            this.generators = generators ?? throw new ArgumentNullException(nameof(generators));
            var data = new List<IDatumDescriptor>();
            foreach (var generator in generators)
            {
                data.Add(generator.DatumDscr);
            }

            this.DatumDscrs = new DatumDescriptorSet(data);
        }

        public IDatumDescriptorSet DatumDscrs { get; }

        /// <summary>
        /// Sets column offset + k of every row of the buffer to an invalid NaN for generator k.
        /// </summary>
        /// <returns>The number of columns filled.</returns>
        public int Read(IQualifiedDouble[][] buffer, int offset)
        {
            foreach (var row in buffer)
            {
                for (int k = 0; k < this.generators.Length; k++)
                {
                    row[offset + k] = FullScaleQualifiedDouble.Create(double.NaN, false);
                }
            }

            return this.generators.Length;
        }
    }
}
