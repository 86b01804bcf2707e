// Stand-in for the maker's generic instrument primitives (Agilent.B1500.Instrumentation.Models.Generic.Primitives):
// the linear series of sweep points.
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

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives
{
    public static class LinearSeries
    {
        /// <summary>
        /// The <paramref name="index"/>-th of <paramref name="count"/> evenly spaced points from
        /// <paramref name="start"/> to <paramref name="stop"/> (both included); a count of 1 gives the start.
        /// </summary>
        public static double Sample(double start, double stop, int count, int index)
        {
            if (count <= 1)
            {
                return start;
            }
            return index == count - 1 ? stop : start + (stop - start) * index / (count - 1);
        }
    }
}
