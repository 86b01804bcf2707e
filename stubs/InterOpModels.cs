// Stand-in for the maker's interop-model assembly (Agilent.B1500.InterOpModels): the base of objects passed by
// reference across application domains.
using System;

namespace Agilent.B1500.InterOpModels
{
    /// <summary>A marshal-by-reference object whose remoting lifetime never expires.</summary>
    public abstract class AutoMarshalByRefObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
