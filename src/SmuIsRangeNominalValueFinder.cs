/*
 * Returns the nominal value of the auto current range that holds a value's magnitude, and falls
 * back to that magnitude if any step throws.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.DataModels;

    public static class SmuIsRangeNominalValueFinder
    {
        public static double Find(SmuTraits traits, double value)
        {
            try
            {
                value = Math.Abs(value);

                SmuIsRange result = Typesafe.ThrowForNull(traits).GetIsRange(SmuIsRanging.IsAuto, value);

                // A nominal below the value means the value sits in the range's headroom between
                // nominal and AbsMaxValue. For example, 1.02 mA in a range of nominal 1 mA and
                // maximum 1.05 mA is looked up again as 1.07 mA, which reaches the next range.
                if (result.NominalValue < value)
                {
                    result = traits.GetIsRange(SmuIsRanging.IsAuto, value + (result.AbsMaxValue - result.NominalValue));
                }

                return result.NominalValue;
            }
            catch
            {
                // The value was already made absolute, so even a null traits yields the magnitude.
                return value;
            }
        }
    }
}
