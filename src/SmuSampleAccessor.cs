using System;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Reads the voltage of a direct sampler buffer at a time, for an arithmetic operand. Measured
    /// samples are not written.
    /// </summary>
    public class SmuVoltageSampleAccessor : ArithmeticVariableSequence<double>.IAccessor
    {
        private readonly ISmuDirectSamplerBuffer<double, double> buffer;

        public SmuVoltageSampleAccessor(ISmuDirectSamplerBuffer<double, double> buffer)
        {
            this.buffer = Typesafe.ThrowForNull(buffer);
        }

        public IQualifiedDouble this[double index]
        {
            get { return this.buffer.QualifyVoltageAt(index); }
            set { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// Reads the current of a direct sampler buffer at a time, for an arithmetic operand. Measured
    /// samples are not written.
    /// </summary>
    public class SmuCurrentSampleAccessor : ArithmeticVariableSequence<double>.IAccessor
    {
        private readonly ISmuDirectSamplerBuffer<double, double> buffer;

        public SmuCurrentSampleAccessor(ISmuDirectSamplerBuffer<double, double> buffer)
        {
            this.buffer = Typesafe.ThrowForNull(buffer);
        }

        public IQualifiedDouble this[double index]
        {
            get { return this.buffer.QualifyCurrentAt(index); }
            set { throw new NotSupportedException(); }
        }
    }
}
