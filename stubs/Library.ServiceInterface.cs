// Stand-in for the maker's library service interface (Agilent.B1500.Library.ServiceInterface): the module and
// profile markers that function-module attributes name.
namespace Agilent.B1500.Library.ServiceInterface
{
    /// <summary>Marks a code module.</summary>
    public class CodeModule
    {
    }

    /// <summary>Marks a data module.</summary>
    public class DataModule
    {
    }

    /// <summary>Marks a private profile.</summary>
    public class PrivateProfile
    {
    }
}
