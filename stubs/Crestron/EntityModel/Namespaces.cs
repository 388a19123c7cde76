// Stand-in for the Crestron host: namespaces the driver names in its usings.
namespace Crestron.DeviceDrivers.EntityModel.Enums {
    internal static class NamespaceMarker { }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Definition.Features {
    internal static class NamespaceMarker { }
}
