// Stand-in for the Crestron host's creation arguments (Crestron.DeviceDrivers.EntityModel):
// what the host hands a platform when it creates it.
namespace Crestron.DeviceDrivers.EntityModel {

    public class DriverControllerCreationArgs {

        public DriverControllerCreationArgs(string id) {
            Id = id;
        }

        /// <summary>
        /// The host's id of the driver instance.
        /// </summary>
        public string Id { get; }
    }
}
