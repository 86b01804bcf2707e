// Stand-in for the maker's namespaces that the plug-in imports but takes nothing from: each only has to
// exist, so each holds one internal placeholder class.
namespace Agilent.B1500.Analysis { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Bus { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.Spa { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Models.Generic.TestServiceInterface { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics.ServiceInterface { internal static class Placeholder { } }
namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics { internal static class Placeholder { } }
namespace Agilent.B1500.Test.Methods.ServiceInterface { internal static class Placeholder { } }
namespace Agilent.B1500.Test.Methods.Extension { internal static class Placeholder { } }
