// Compile skeleton of Agilent.B1500.Instrumentation.Models.Spa.Functions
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

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    public class ArithmeticVariable : IArithmeticOperand
    {
        public ArithmeticVariable(string name) { throw new System.NotImplementedException(); }
    }

    public class ArithmeticSubstitution : IArithmeticOperator
    {
        public ArithmeticSubstitution(IArithmeticOperand target, IArithmeticOperand source) { throw new System.NotImplementedException(); }
    }

    public class ArithmeticAddition : IArithmeticOperator
    {
        public ArithmeticAddition(IArithmeticOperand target, IArithmeticOperand operand) { throw new System.NotImplementedException(); }
    }

    public class ArithmeticSubtraction : IArithmeticOperator
    {
        public ArithmeticSubtraction(IArithmeticOperand target, IArithmeticOperand operand) { throw new System.NotImplementedException(); }
    }

    public class ArithmeticMultiplication : IArithmeticOperator
    {
        public ArithmeticMultiplication(IArithmeticOperand target, IArithmeticOperand operand) { throw new System.NotImplementedException(); }
    }

    public class ArithmeticDivision : IArithmeticOperator
    {
        public ArithmeticDivision(IArithmeticOperand target, IArithmeticOperand operand) { throw new System.NotImplementedException(); }
    }

    public class NanDataGenerator
    {
        public NanDataGenerator(DatumDescriptor datum) { throw new System.NotImplementedException(); }
        public IDatumDescriptor DatumDscr { get; }
    }

    public class NanDataGeneratorSet
    {
        public NanDataGeneratorSet() { throw new System.NotImplementedException(); }
        public NanDataGeneratorSet(NanDataGenerator[] generators) { throw new System.NotImplementedException(); }
        public IDatumDescriptorSet DatumDscrs { get; }
        public int Read(IQualifiedDouble[][] buffer, int offset) { throw new System.NotImplementedException(); }
    }
}
