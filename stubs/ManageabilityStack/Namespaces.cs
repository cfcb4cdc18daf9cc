// Stand-in for the AMT SDK namespaces the project's files import without using a type from them.
namespace ManageabilityStack.AmtWatchDog { internal static class NamespaceMarker { } }
namespace ManageabilityStack.AmtPostControl { internal static class NamespaceMarker { } }
namespace ManageabilityStack.Debugger { internal static class NamespaceMarker { } }
namespace ManageabilityStack.HELPERS { internal static class NamespaceMarker { } }
namespace ManageabilityStack.HIPCHelpers { internal static class NamespaceMarker { } }
namespace ManageabilityStack.HardwareInfo { internal static class NamespaceMarker { } }
namespace ManageabilityStack.WSMANResult { internal static class NamespaceMarker { } }
