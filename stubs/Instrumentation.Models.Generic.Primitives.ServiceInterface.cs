// Stand-in for the maker's generic instrument primitives service interface
// (Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface): the command cache and the exception
// for a resource descriptor that names nothing.
using System;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    /// <summary>A cache of commands for a context (only named here, the plug-in has its own).</summary>
    public interface ICommandCache<TContext>
    {
    }

    /// <summary>Thrown for a resource descriptor that names no resource.</summary>
    public class InvalidResourceDescriptorException : Exception
    {
    }
}
