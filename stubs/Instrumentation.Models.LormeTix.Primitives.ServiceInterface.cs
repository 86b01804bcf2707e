// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface assembly:
// the SMU descriptor interface.
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface
{
    /// <summary>Names an SMU unit with the qualifier of its model.</summary>
    public interface ISmuDescriptor : IDescriptor
    {
        Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.SmuQualifier Qualifier { get; }
    }
}
