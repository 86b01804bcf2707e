// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface assembly:
// the exceptions of an offline instrument and of an open interlock.
using System;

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
