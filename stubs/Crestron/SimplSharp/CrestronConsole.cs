// Stand-in for the Crestron host's console (Crestron.SimplSharp.CrestronConsole): prints to
// this process's console and answers the one control-system command the driver sends.
using System;

namespace Crestron.SimplSharp {

    public static class CrestronConsole {

        /// <summary>
        /// The version line the stand-in host reports for "status comm 1".
        /// </summary>
        private const string HostVersionLine = "Asm Core: 2.8001.00043 checksum 0x1A2B3C4D";

        public static void PrintLine(string message, params object[] args) {
            Console.WriteLine(args == null || args.Length == 0 ? message : string.Format(message, args));
        }

        public static bool SendControlSystemCommand(string command, ref string response) {
            if (string.Equals((command ?? string.Empty).Trim(), "status comm 1", StringComparison.OrdinalIgnoreCase)) {
                response = HostVersionLine + "\r\n";
                return true;
            }
            response = "Bad or Incomplete Command\r\n";
            return false;
        }
    }
}
