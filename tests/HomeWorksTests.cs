/*
 * Runs the HomeWorks QS Platform end to end against the Processor class. Each test uses its own
 * 127.0.2.x loopback address, so the port 80 and port 2323 listeners of different tests don't
 * collide. Create gives each platform a new temporary data folder, and Apply sends the Login step
 * with port 2323, user lutron and NativeShades on. Linked starts the processor, applies the step,
 * and waits until the eight shades and groups of the sample database are paired and available.
 * Tests then send commands through ExecuteCommand and check the processor's Received lines, or
 * they watch properties that the processor's reports change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Lutron.HomeWorksQS;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Support;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;
using Platform = SOLNOTEC.SDK.Lutron.HomeWorksQS.Platform;

/// <summary>
/// Jobs 1-6: the platform as example/ joins it: created by the host, configured through its
/// ConfigurationController, with the processor stand-in on a loopback address.
/// </summary>
public class HomeWorksTests {

    /// <summary>
    /// The sample database is expected in a sample folder next to the test binaries.
    /// </summary>
    private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample", "DbXmlInfo.xml");

    private static Platform Create() {
        // A new GUID makes the data folder unique on every call, so saved values never carry over
        // between tests.
        string data = Path.Combine(Path.GetTempPath(), "hwqs-tests-" + Guid.NewGuid().ToString("N"));
        return new Platform(new DriverControllerCreationArgs("HomeWorksQS"), new DriverImplementationResources(data));
    }

    private static ConfigurationItemErrors Apply(Platform platform, string ip, string password = "integration") {
        // The Apply action runs the named step directly, and the keys are that step's item names;
        // port 2323 matches the port that Start gives the Processor.
        return platform.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Login", new Dictionary<string, DriverEntityValue?> {
            ["IP_Address"] = ip, ["IP_Port"] = 2323L, ["Username"] = "lutron", ["Password"] = password, ["NativeShades"] = true,
        });
    }

    private static Processor Start(string ip, string database = null) {
        Processor p = new Processor(database ?? Sample, ip, 2323, "lutron", "integration");
        p.Start();
        return p;
    }

    /// <summary>A platform linked to a stand-in on ip, every shade and group paired and online.</summary>
    private static (Processor, Platform) Linked(string ip) {
        Processor p = Start(ip);
        Platform platform = Create();
        Assert.Null(Apply(platform, ip));
        Assert.Equal(CPLLCSDKLinkState.Linked, platform.LinkState);
        // Eight means the five shade outputs plus the three shade groups that are listed in Job 1.
        waitFor(() => platform.PairedDevices.Count == 8 && platform.PairedDevices.Values.All(d => (bool)d.GetPropertyValue("IsAvailable")), "8 pairings online");
        return (p, platform);
    }

    private static CPLLCSDKPlatformExtension Paired(Platform platform, string id) => platform.PairedDevices[id];

    private static object Get(Platform platform, string id, string property) => Paired(platform, id).GetPropertyValue(property);

    [Fact]
    public void Job1And2_Setup_LinksAndPairsShadesAndGroupsWithAreaNamesAndCapabilities() {
        var (p, platform) = Linked("127.0.2.1");
        using (p)
        using (platform) {
            // Ordering by Id puts the Light- outputs before the Shade-Group- ids, which fixes the
            // order of the expected names.
            Assert.Equal(new[] { "Living Room Roller", "Living Room Blind", "Kitchen Vertical Blind", "Kitchen Sheer", "Bedroom Drape", "Kitchen Shades", "Living Room Blinds", "Bedroom Drapes" },
                platform.PairedDevices.Values.OrderBy(d => d.Id).Select(d => d.Device.Name));
            // Light-005 gets only Open, Close and Stop, with no position or tilt command; group
            // 020 has SetPosition but no tilt command.
            Assert.Equal(new[] { "Open", "Close", "Stop" }, Paired(platform, "Light-005").CommandNames);
            Assert.Contains("SetTilt", Paired(platform, "Light-006").CommandNames);
            Assert.Contains("SetTilt", Paired(platform, "Shade-Group-021").CommandNames);
            Assert.Equal(new[] { "Open", "Close", "Stop", "SetPosition" }, Paired(platform, "Shade-Group-020").CommandNames);
            Assert.Equal(new[] { "Motorized Shade", "Blind", "Front Loading Motorized Shade", "Shade PlaceHolder", "Shade PlaceHolder", "SHADE GROUP", "SHADE GROUP", "SHADE GROUP" },
                platform.PairedDevices.Values.OrderBy(d => d.Id).Select(d => d.Device.Model));
        }
    }

    [Fact]
    public void Job3_HostCommands_SendTheRightOutputCommands() {
        var (p, platform) = Linked("127.0.2.2");
        using (p)
        using (platform) {
            Paired(platform, "Light-007").ExecuteCommand("SetPosition", args(("value", 40L)));
            Paired(platform, "Light-007").ExecuteCommand("SetTilt", args(("value", 20L)));
            Paired(platform, "Light-007").ExecuteCommand("Stop");
            Paired(platform, "Light-005").ExecuteCommand("Close");
            Paired(platform, "Shade-Group-021").ExecuteCommand("TiltOpen");
            Paired(platform, "Shade-Group-020").ExecuteCommand("Open");
            // Using the Processor's action numbers, SetPosition 40 becomes level action 1 with 40,
            // the host's tilt of 20 goes out as 10 with action 9, and Stop sends both 4 and the
            // tilt stop 13. Close sends lower (3), the group tilt is 14 with 50 under the group
            // form 11, and the group Open is level 100. The check is by membership, so the order
            // of arrival does not matter.
            string[] sent = { "#OUTPUT,2,7,1,40", "#OUTPUT,2,7,9,10", "#OUTPUT,2,7,4", "#OUTPUT,2,7,13", "#OUTPUT,2,5,3", "#OUTPUT,11,21,14,50", "#OUTPUT,11,20,1,100" };
            waitFor(() => sent.All(p.Received.Contains), "the commands at the stand-in");
        }
    }

    [Fact]
    public void Job4_ReportsUpdateProperties_GroupFollows_DroppedSessionReconnects() {
        var (p, platform) = Linked("127.0.2.3");
        using (p)
        using (platform) {
            Paired(platform, "Light-007").ExecuteCommand("SetPosition", args(("value", 40L)));
            // The Processor answers the set at once with ~OUTPUT,7,1,40, which must set both the
            // position and the stop state.
            waitFor(() => Equals(Get(platform, "Light-007", "ShadePosition"), 40L) && Equals(Get(platform, "Light-007", "ShadeState"), "stop"), "position 40 reported");
            // The Processor averages the levels of a group's members, so Light-007 at 40 and a
            // member at 0 round to 20.
            waitFor(() => Equals(Get(platform, "Shade-Group-020", "ShadePosition"), 20L), "group at the average of 40 and 0");

            // The handlers are added after linking, so only later changes to unavailable are
            // counted; Interlocked keeps the count correct if events arrive on several threads.
            int offline = 0;
            foreach (var d in platform.PairedDevices.Values)
                d.PropertyChanged += (name, value) => { if (name == "IsAvailable" && Equals(value, false)) System.Threading.Interlocked.Increment(ref offline); };
            p.DropSessions();
            waitFor(() => offline == 8, "all unavailable");
            waitFor(() => platform.PairedDevices.Values.All(d => (bool)d.GetPropertyValue("IsAvailable")), "online again after a new login");
            // The monitoring command appears once for the first login and once for the login after
            // the drop, so the count of 2 shows that it is sent on every login.
            Assert.Equal(2, p.Received.Count(f => f == "#MONITORING,3,1"));
        }
    }

    [Fact]
    public void Job5_DebugFlagFile_TurnsConsoleOnAndOff() {
        string flag = Path.Combine(SOLNOTECLicensePaths.cDebug, typeof(Platform).Assembly.GetName().Name);
        // The first folder of the debug path that is missing is removed again at the end.
        string made = SOLNOTECLicensePaths.cDebug;
        // Worked: if cDebug is A/B/C and only A exists, the loop stops at A/B, which is then
        // removed at the end; if cDebug already exists, the loop does not run and made becomes
        // null.
        while (!Directory.Exists(Path.GetDirectoryName(made)))
            made = Path.GetDirectoryName(made);
        made = Directory.Exists(made) ? null : made;
        Directory.CreateDirectory(SOLNOTECLicensePaths.cDebug);
        try {
            var (p, platform) = Linked("127.0.2.4");
            using (p)
            using (platform) {
                Assert.False(platform.isTesting);
                File.WriteAllText(flag, string.Empty);
                waitFor(() => platform.isTesting && platform.onConsole != null && platform.PairedDevices.Values.All(d => d.isTesting && d.onConsole != null), "debug on");
                File.Delete(flag);
                waitFor(() => !platform.isTesting && platform.onConsole == null && platform.PairedDevices.Values.All(d => !d.isTesting), "debug off");
            }
        }
        finally {
            File.Delete(flag);
            if (made != null)
                Directory.Delete(made, true);
        }
    }

    [Fact]
    public void Job6_UnlicensedState_ReachesEveryPairing() {
        var (p, platform) = Linked("127.0.2.5");
        using (p)
        using (platform) {
            // No licence key is present, so the platform and every pairing report that they are
            // unlicensed, including the boxed IsLicensed property.
            Assert.False(platform.isLicensed);
            Assert.All(platform.PairedDevices.Values, d => Assert.False(d.isLicensed));
            Assert.All(platform.PairedDevices.Values, d => Assert.Equal(false, d.GetPropertyValue("IsLicensed")));
        }
    }

    [Fact]
    public void RefusedLogin_IsAnInvalidLogin_AndPairsNothing() {
        using (Processor p = Start("127.0.2.6"))
        using (Platform platform = Create()) {
            // A wrong password gives an invalid login state, an error keyed to the Password item,
            // and no pairings.
            ConfigurationItemErrors errors = Apply(platform, "127.0.2.6", "wrong");
            Assert.Equal(CPLLCSDKLinkState.InvalidUsernamePassword, platform.LinkState);
            Assert.True(errors.Errors.ContainsKey("Password"));
            Assert.Empty(platform.PairedDevices);
        }
    }

    [Fact]
    public void UnreachableAddress_IsAnInvalidIP_AndTheLinkIsRetried() {
        // startLinkDelay is static, so every platform shares it; the saved value is put back in
        // finally so that other tests keep the normal delay.
        int delay = CPLLCIO.startLinkDelay;
        CPLLCIO.startLinkDelay = 200;
        try {
            using (Platform platform = Create()) {
                // Nothing listens on .7 yet, so the step fails on the IP address. Starting the
                // Processor afterwards must let the platform's own retry pair all eight devices
                // without another Apply.
                ConfigurationItemErrors errors = Apply(platform, "127.0.2.7");
                Assert.Equal(CPLLCSDKLinkState.InvalidIPAddress, platform.LinkState);
                Assert.True(errors.Errors.ContainsKey("IP_Address"));
                using (Start("127.0.2.7"))
                    waitFor(() => platform.PairedDevices.Count == 8, "paired once the processor answers");
            }
        }
        finally {
            CPLLCIO.startLinkDelay = delay;
        }
    }

    [Fact]
    public void BadDatabase_PairsNothing_AndIsRetried() {
        int delay = CPLLCIO.startLinkDelay;
        CPLLCIO.startLinkDelay = 200;
        string bad = Path.GetTempFileName();
        // The XML is cut off with unclosed elements, so neither side can parse it. Apply still
        // succeeds, but nothing is paired, the database is requested again, and no command line
        // reaches the processor.
        File.WriteAllText(bad, "<Project><Areas Name=\"Kitchen\">");
        try {
            using (Processor p = Start("127.0.2.8", bad))
            using (Platform platform = Create()) {
                Assert.Null(Apply(platform, "127.0.2.8"));
                waitFor(() => p.HttpRequests >= 2, "the database asked for again");
                Assert.Empty(platform.PairedDevices);
                Assert.Empty(p.Received);
            }
        }
        finally {
            CPLLCIO.startLinkDelay = delay;
            File.Delete(bad);
        }
    }

    [Fact]
    public void Tcp_UnansweredHeartbeat_DropsTheLinkAndConnectsAgain() {
        // The listener never accepts a client, but the system's backlog still completes the
        // connection, so Link succeeds and heartbeats go unanswered.
        TcpListener silent = new TcpListener(IPAddress.Parse("127.0.2.9"), 2323);
        silent.Start();
        try {
            // With a heartbeat interval and timeout of 1, the unanswered heartbeat drops the link,
            // and autoReconnect must then connect a second time.
            using (SOLNOTECTcp tcp = new SOLNOTECTcp { autoReconnect = true, heartbeatInterval = 1, heartbeatTimeout = 1 }) {
                int beats = 0, drops = 0, connects = 0;
                tcp.onHeartbeat = () => beats++;
                tcp.onDisconnected = () => drops++;
                tcp.onConnected = () => connects++;
                Assert.True(tcp.Link("127.0.2.9", 2323, true));
                waitFor(() => beats >= 1 && drops >= 1 && connects >= 2, "heartbeat, drop and a new connection");
            }
        }
        finally {
            silent.Stop();
        }
    }
}
