// The host's part: creates the HomeWorks QS platform, applies its configuration from the
// arguments (ip port user password [nativeShades]), lists the paired shades and carries out
// typed commands on them through the commands each pairing publishes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform;
using Platform = SOLNOTEC.SDK.Lutron.HomeWorksQS.Platform;

/// <summary>
/// Main runs the session in three phases: it configures the platform, waits for linking and the
/// shades, then reads commands until input ends. onEnded and onPaired are hooked before the
/// configuration is applied, so an early end or pairing is not missed. Main goes on past
/// configuration errors only when the link state is InvalidIPAddress. Shades numbers each pairing
/// by its Id, and List and the command loop both use that order, so a number printed by list picks
/// the same shade in a command.
/// </summary>
public static class Program {

    /// <summary>
    /// Returns 2 when arguments are missing, 1 when configuration fails for any reason other than
    /// an invalid address, and 0 after quit or end of input.
    /// </summary>
    public static int Main(string[] args) {
        if (args.Length < 4) {
            Console.WriteLine("usage: Example ip port user password [nativeShades true|false]");
            return 2;
        }
        string data = Path.Combine(Path.GetTempPath(), "homeworksqs-example");
        using (ManualResetEventSlim ended = new ManualResetEventSlim())
        using (Platform platform = new Platform(new DriverControllerCreationArgs("HomeWorksQS"), new DriverImplementationResources(data))) {
            platform.onEnded = ended.Set;
            platform.onPaired = p => p.PropertyChanged += (name, value) => Console.WriteLine($"  {p.Device.Name}: {name} = {value}");

            // Without a fifth argument NativeShades is true; long.Parse and bool.Parse throw on
            // text they cannot read.
            var values = new Dictionary<string, DriverEntityValue?> {
                ["IP_Address"] = args[0], ["IP_Port"] = long.Parse(args[1]), ["Username"] = args[2], ["Password"] = args[3],
                ["NativeShades"] = args.Length < 5 || bool.Parse(args[4]),
            };
            ConfigurationItemErrors errors = platform.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Login", values);
            // A null result means no errors, so an empty dictionary stands in to keep the loop
            // simple.
            foreach (var error in errors?.Errors ?? new Dictionary<string, string>())
                Console.WriteLine($"{error.Key}: {error.Value}");
            if (errors != null && platform.LinkState != CPLLCSDKLinkState.InvalidIPAddress)
                return 1;
            Console.WriteLine(errors == null ? "Linking..." : "Linking again in the background...");
            ended.Wait();
            // The shades come online once the telnet session has logged in and their levels are reported.
            SpinWait.SpinUntil(() => platform.PairedDevices.Values.All(p => Equals(p.GetPropertyValue("IsAvailable"), true)), 10000);
            List(platform);

            for (string line; (line = Console.ReadLine()) != null;) {
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "quit") break;
                if (w[0] == "list") { List(platform); continue; }
                var shades = Shades(platform);
                // N is 1-based, so "pos 2 40" addresses shades[1].
                if (w.Length < 2 || !int.TryParse(w[1], out int n) || n < 1 || n > shades.Count) {
                    Console.WriteLine("commands: list | open N | close N | stop N | pos N 0-100 | tilt N 0-100 | tiltopen N | tiltclose N | quit");
                    continue;
                }
                // Words not in the table pass through unchanged, so a published command name can
                // be typed directly; "pos" becomes "SetPosition".
                string command = new Dictionary<string, string> { ["open"] = "Open", ["close"] = "Close", ["stop"] = "Stop", ["pos"] = "SetPosition", ["tilt"] = "SetTilt", ["tiltopen"] = "TiltOpen", ["tiltclose"] = "TiltClose" }.GetValueOrDefault(w[0], w[0]);
                var parameters = new Dictionary<string, DriverEntityValue>();
                // Only a whole number becomes "value"; a third word that is not one is dropped
                // without a message.
                if (w.Length > 2 && long.TryParse(w[2], out long value))
                    parameters["value"] = value;
                try { shades[n - 1].ExecuteCommand(command, parameters); }
                catch (KeyNotFoundException) { Console.WriteLine($"{shades[n - 1].Device.Name} has no command {command}"); }
            }
        }
        return 0;
    }

    private static List<CPLLCSDKPlatformExtension> Shades(Platform platform) {
        return platform.PairedDevices.Values.OrderBy(p => p.Id).ToList();
    }

    private static void List(Platform platform) {
        int n = 0;
        foreach (CPLLCSDKPlatformExtension p in Shades(platform)) {
            // n is incremented before printing, so the list starts at 1, matching the numbers the
            // loop accepts.
            Console.WriteLine($"{++n}. {p.Device.Name} [{p.Id}, {p.Device.Model}, {p.UxCategory}] commands: {string.Join(" ", p.CommandNames)}");
            Console.WriteLine("     " + string.Join(", ", p.PropertyNames.Select(f => $"{f}={p.GetPropertyValue(f)}")));
        }
    }
}
