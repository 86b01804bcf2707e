using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Parses a sweep mode from its integer code.
    /// </summary>
    public class SweepModeParser : IParser<SweepMode>
    {
        /// <summary>
        /// Parse a SweepMode value
        /// </summary>
        /// <remarks>
        /// A value shall be pre-trimmed.
        /// </remarks>
        /// <param name="value">A string to be parsed</param>
        /// <returns>An object as the result of parsing</returns>
        public SweepMode Parse(string value)
        {
            // The value must already be trimmed, and a non-integer fails in IntParser. The
            // resulting code is then passed to SweepMode.Decode.
            return SweepMode.Decode(new IntParser().Parse(value));
        }
    }
}
