// Stand-in for the Crestron host's Ethernet helper (Crestron.SimplSharp.CrestronEthernetHelper):
// reads this machine's own network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp {

    public static class CrestronEthernetHelper {

        public enum ETHERNET_PARAMETER_TO_GET {
            GET_MAC_ADDRESS
        }

        /// <summary>
        /// The MAC address of the adapterId-th interface that has one, as six colon-separated
        /// hex pairs; empty when there is none.
        /// </summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapterId) {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(b => b.Length == 6 && b.Any(x => x != 0))
                .ToList();
            if (adapterId < 0 || adapterId >= macs.Count) {
                return string.Empty;
            }
            return string.Join(":", macs[adapterId].Select(x => x.ToString("x2")));
        }
    }
}
