// Stand-in for the Crestron host's driver resources (Crestron.DeviceDrivers.SDK): the folder
// where the host keeps this driver instance's data.
using System.Collections.Generic;
namespace Crestron.DeviceDrivers.SDK {

    public class DriverImplementationResources {

        public DriverImplementationResources(string dataFolder) {
            DataFolder = dataFolder;
        }

        public string DataFolder { get; }
    }

    /// <summary>
    /// The configuration items a driver shows the user, in the order given.
    /// </summary>
    public class ConfigurationDefinition {

        public List<object> Items { get; } = new List<object>();
    }
}
