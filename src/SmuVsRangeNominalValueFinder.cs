/*
 * Finds the nominal value of the auto voltage range that fully covers a source value. If the first
 * range found has a nominal below the value, it steps up to the next range. If the lookup fails,
 * it returns the value's magnitude.
 */
using System;
using System.ServiceModel;

using Rational = Agilent.B1500.DataModels.QuotientInt32;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using InstrumentIntrinsics = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Voltage range nominal value finder
    /// </summary>
    public static class SmuVsRangeNominalValueFinder
    {
        /// <summary>
        /// Find the appropriate nominal value range
        /// </summary>
        /// <param name="traits">The applicable SMU traits</param>
        /// <param name="value">Source value</param>
        /// <returns>Nominal value range</returns>
        public static double Find(SmuTraits traits, double value)
        {
            unchecked
            {
                try
                {
                    // The sign is dropped so that −5 and 5 find the same range.
                    value = Math.Abs(value);

                    var range = Typesafe.ThrowForNull(traits).GetVsRange(SmuVsRanging.VsAuto, value);

                    if (range.NominalValue < value)
                    {
                        // The value lies in this range's margin above its nominal, so the lookup
                        // is repeated with the margin added. For example, nominal 2 and
                        // AbsMaxValue 2.2 with value 2.1 lead to a lookup for 2.3.
                        range = traits.GetVsRange(SmuVsRanging.VsAuto, value + (range.AbsMaxValue - range.NominalValue));
                    }

                    return range.NominalValue;
                }
                catch
                {
                    // Any exception makes the absolute value itself the result.
                    return value;
                }
            }
        }
    }
}
