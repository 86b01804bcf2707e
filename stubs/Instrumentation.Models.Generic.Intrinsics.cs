// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.Generic.Intrinsics assembly: the base of the
// command parameters that go out as an integer code.
namespace Agilent.B1500.Instrumentation.Models.Generic.Intrinsics
{
    /// <summary>
    /// A command parameter sent as an integer code; two parameters are equal when they have the same
    /// type and code.
    /// </summary>
    public class MbrIntegralAsciiCommandParameter
    {
        protected MbrIntegralAsciiCommandParameter(int code)
        {
            this.Code = code;
        }

        /// <summary>The integer code written into the command.</summary>
        public int Code { get; }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == this.GetType()
                && ((MbrIntegralAsciiCommandParameter)obj).Code == this.Code;
        }

        public override int GetHashCode()
        {
            return this.Code;
        }
    }
}
