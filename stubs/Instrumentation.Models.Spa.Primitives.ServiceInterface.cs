// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface assembly:
// the exceptions of an offline instrument and of an open interlock.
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

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    /// <summary>Thrown for an operation that needs the instrument while it is offline.</summary>
    public class OfflineOperationException : Exception
    {
        public OfflineOperationException()
            : base("The instrument is offline.")
        {
        }
    }

    /// <summary>Reports that the interlock circuit of the instrument opened.</summary>
    public class InterlockOpenException : Exception
    {
        public InterlockOpenException()
            : base("The interlock circuit is open.")
        {
        }
    }
}
