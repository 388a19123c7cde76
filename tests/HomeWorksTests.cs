using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Lutron.HomeWorksQS;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static LutronTests;
using Platform = SOLNOTEC.SDK.Lutron.HomeWorksQS.Platform;

/// <summary>
/// The platform as example/ joins it: created by the host, configured through its
/// ConfigurationController, with the processor stand-in on a loopback address.
/// </summary>
public class HomeWorksTests {

    private static Platform Create() {
        string data = Path.Combine(Path.GetTempPath(), "hwqs-tests-" + Guid.NewGuid().ToString("N"));
        return new Platform(new DriverControllerCreationArgs("HomeWorksQS"), new DriverImplementationResources(data));
    }

    private static ConfigurationItemErrors Apply(Platform platform, string ip, string password = "integration") {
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
        WaitFor(() => platform.PairedDevices.Count == 8 && platform.PairedDevices.Values.All(d => (bool)d.GetPropertyValue("IsAvailable")), "8 pairings online");
        return (p, platform);
    }

    private static CPLLCSDKPlatformExtension Paired(Platform platform, string id) => platform.PairedDevices[id];

    private static object Get(Platform platform, string id, string property) => Paired(platform, id).GetPropertyValue(property);

    [Fact]
    public void Job1And2_Setup_LinksAndPairsShadesAndGroupsWithAreaNamesAndCapabilities() {
        var (p, platform) = Linked("127.0.2.1");
        using (p)
        using (platform) {
            Assert.Equal(new[] { "Living Room Roller", "Living Room Blind", "Kitchen Vertical Blind", "Kitchen Sheer", "Bedroom Drape", "Kitchen Shades", "Living Room Blinds", "Bedroom Drapes" },
                platform.PairedDevices.Values.OrderBy(d => d.Id).Select(d => d.Device.Name));
            Assert.Equal(new[] { "Open", "Close", "Stop" }, Paired(platform, "Light-005").CommandNames);
            Assert.Contains("SetTilt", Paired(platform, "Light-006").CommandNames);
            Assert.Contains("SetTilt", Paired(platform, "Shade-Group-021").CommandNames);
            Assert.Equal(new[] { "Open", "Close", "Stop", "SetPosition" }, Paired(platform, "Shade-Group-020").CommandNames);
            Assert.Equal("Blind", Paired(platform, "Light-006").Device.Model);
        }
    }

    [Fact]
    public void Job3_HostCommands_SendTheRightOutputCommands() {
        var (p, platform) = Linked("127.0.2.2");
        using (p)
        using (platform) {
            Paired(platform, "Light-007").ExecuteCommand("SetPosition", new Dictionary<string, DriverEntityValue> { ["value"] = 40L });
            Paired(platform, "Light-007").ExecuteCommand("SetTilt", new Dictionary<string, DriverEntityValue> { ["value"] = 20L });
            Paired(platform, "Light-007").ExecuteCommand("Stop");
            Paired(platform, "Light-005").ExecuteCommand("Close");
            Paired(platform, "Shade-Group-021").ExecuteCommand("TiltOpen");
            Paired(platform, "Shade-Group-020").ExecuteCommand("Open");
            string[] sent = { "#OUTPUT,2,7,1,40", "#OUTPUT,2,7,9,10", "#OUTPUT,2,7,4", "#OUTPUT,2,7,13", "#OUTPUT,2,5,3", "#OUTPUT,11,21,14,50", "#OUTPUT,11,20,1,100" };
            WaitFor(() => sent.All(p.Received.Contains), "the commands at the stand-in");
        }
    }

    [Fact]
    public void Job4_ReportsUpdateProperties_GroupFollows_DroppedSessionReconnects() {
        var (p, platform) = Linked("127.0.2.3");
        using (p)
        using (platform) {
            Paired(platform, "Light-007").ExecuteCommand("SetPosition", new Dictionary<string, DriverEntityValue> { ["value"] = 40L });
            WaitFor(() => Equals(Get(platform, "Light-007", "ShadePosition"), 40L) && Equals(Get(platform, "Light-007", "ShadeState"), "stop"), "position 40 reported");
            WaitFor(() => Equals(Get(platform, "Shade-Group-020", "ShadePosition"), 20L), "group at the average of 40 and 0");

            int offline = 0;
            foreach (var d in platform.PairedDevices.Values)
                d.PropertyChanged += (name, value) => { if (name == "IsAvailable" && Equals(value, false)) System.Threading.Interlocked.Increment(ref offline); };
            p.DropSessions();
            WaitFor(() => offline == 8, "all unavailable");
            WaitFor(() => platform.PairedDevices.Values.All(d => (bool)d.GetPropertyValue("IsAvailable")), "online again after a new login");
            Assert.Equal(2, p.Received.Count(f => f == "#MONITORING,3,1"));
        }
    }

    [Fact]
    public void Job5_DebugFlagFile_TurnsConsoleOnAndOff() {
        string flag = Path.Combine(SOLNOTEC.License.SOLNOTECLicensePaths.cDebug, typeof(Platform).Assembly.GetName().Name);
        var (p, platform) = Linked("127.0.2.4");
        using (p)
        using (platform) {
            Assert.False(platform.isTesting);
            Directory.CreateDirectory(Path.GetDirectoryName(flag));
            File.WriteAllText(flag, string.Empty);
            try {
                WaitFor(() => platform.isTesting && platform.onConsole != null && platform.PairedDevices.Values.All(d => d.isTesting && d.onConsole != null), "debug on");
            }
            finally {
                File.Delete(flag);
            }
            WaitFor(() => !platform.isTesting && platform.onConsole == null && platform.PairedDevices.Values.All(d => !d.isTesting), "debug off");
        }
    }

    [Fact]
    public void Job6_UnlicensedState_ReachesEveryPairing() {
        var (p, platform) = Linked("127.0.2.5");
        using (p)
        using (platform) {
            Assert.False(platform.isLicensed);
            Assert.All(platform.PairedDevices.Values, d => Assert.False(d.isLicensed));
            Assert.All(platform.PairedDevices.Values, d => Assert.Equal(false, d.GetPropertyValue("IsLicensed")));
        }
    }

    [Fact]
    public void RefusedLogin_IsAnInvalidLogin_AndPairsNothing() {
        using (Processor p = Start("127.0.2.6"))
        using (Platform platform = Create()) {
            ConfigurationItemErrors errors = Apply(platform, "127.0.2.6", "wrong");
            Assert.Equal(CPLLCSDKLinkState.InvalidUsernamePassword, platform.LinkState);
            Assert.True(errors.Errors.ContainsKey("Password"));
            Assert.Empty(platform.PairedDevices);
        }
    }

    [Fact]
    public void UnreachableAddress_IsAnInvalidIP_AndTheLinkIsRetried() {
        int delay = CPLLCIO.startLinkDelay;
        CPLLCIO.startLinkDelay = 200;
        try {
            using (Platform platform = Create()) {
                ConfigurationItemErrors errors = Apply(platform, "127.0.2.7");
                Assert.Equal(CPLLCSDKLinkState.InvalidIPAddress, platform.LinkState);
                Assert.True(errors.Errors.ContainsKey("IP_Address"));
                using (Start("127.0.2.7"))
                    WaitFor(() => platform.PairedDevices.Count == 8, "paired once the processor answers");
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
        File.WriteAllText(bad, "<Project><Areas Name=\"Kitchen\">");
        try {
            using (Processor p = Start("127.0.2.8", bad))
            using (Platform platform = Create()) {
                Assert.Null(Apply(platform, "127.0.2.8"));
                WaitFor(() => p.HttpRequests >= 2, "the database asked for again");
                Assert.Empty(platform.PairedDevices);
                Assert.Empty(p.Received);
            }
        }
        finally {
            CPLLCIO.startLinkDelay = delay;
            File.Delete(bad);
        }
    }
}
