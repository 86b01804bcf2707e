using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Writes a sweep mode as its integer code, the inverse of SweepModeParser.
    /// </summary>
    public class SweepModeTextizer : ITextizer<SweepMode>
    {
        /// <summary>
        /// Textize a SweepMode value
        /// </summary>
        /// <param name="value">A value</param>
        /// <returns>A string as the result of textizing</returns>
        public string Textize(SweepMode value)
        {
            // The mode's integer command code is written as plain text.
            return new IntTextizer().Textize(value.Code);
        }
    }
}
