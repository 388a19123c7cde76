using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lutron.HomeWorksQS;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.Lutron;
using SOLNOTEC.Support;
using Xunit;

public class LutronTests {

    public static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample", "DbXmlInfo.xml");

    public static void WaitFor(Func<bool> condition, string what, int seconds = 15) {
        DateTime stop = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition()) {
            Assert.True(DateTime.UtcNow < stop, "timed out waiting for " + what);
            Thread.Sleep(20);
        }
    }

    /// <summary>A stand-in on ip:2323 (database on ip:80) and a client linked to it.</summary>
    private static (Processor, SOLNOTECLutron) Linked(string ip, string database = null) {
        Processor p = new Processor(database ?? Sample, ip, 2323, "lutron", "integration");
        p.Start();
        SOLNOTECLutron c = new SOLNOTECLutron();
        Assert.True(c.Link(ip, 2323, "lutron", "integration"));
        WaitFor(() => c.isLoggedIn && c.Shades.Concat(c.Groups).All(s => s.isAvailable), "all shades and groups online");
        return (p, c);
    }

    [Fact]
    public void CheckLogin_AcceptsRefusesAndMissesTheProcessor() {
        using (Processor p = new Processor(Sample, "127.0.1.1", 2323, "lutron", "integration"))
        using (SOLNOTECLutron c = new SOLNOTECLutron()) {
            p.Start();
            Assert.True(c.checkLogin("127.0.1.1", 2323, "lutron", "integration"));
            Assert.False(c.checkLogin("127.0.1.1", 2323, "lutron", "wrong"));
            Assert.Null(c.checkLogin("127.0.1.1", 2324, "lutron", "integration"));
        }
    }

    [Fact]
    public void Database_BecomesShadesAndGroups_EachAddedWithModelAndCapabilities() {
        Processor p = new Processor(Sample, "127.0.1.2", 2323, "lutron", "integration");
        p.Start();
        using (p)
        using (SOLNOTECLutron c = new SOLNOTECLutron()) {
            var added = new System.Collections.Concurrent.ConcurrentBag<string>();
            c.onAdd = d => added.Add(d.ID);
            Assert.True(c.Link("127.0.1.2", 2323, "lutron", "integration"));
            Assert.Equal(new[] { "Light-005", "Light-006", "Light-007", "Light-008", "Light-009", "Shade-Group-020", "Shade-Group-021", "Shade-Group-022" }, added.OrderBy(f => f));
            LutronShade roller = c.Shades.Single(s => s.IntegrationID == 5), blind = c.Shades.Single(s => s.IntegrationID == 6);
            LutronShade drape = c.Shades.Single(s => s.IntegrationID == 9);
            Assert.Equal(("Living Room Roller", "Motorized Shade", false, false), (roller.Name, roller.Model, roller.hasPosition, roller.hasTilt));
            Assert.Equal(("Living Room Blind", "Blind", true, true), (blind.Name, blind.Model, blind.hasPosition, blind.hasTilt));
            Assert.Equal("Front Loading Motorized Shade", c.Shades.Single(s => s.IntegrationID == 7).Model);
            Assert.Equal(("Bedroom Drape", "Shade PlaceHolder", true), (drape.Name, drape.Model, drape.hasPosition));
            LutronShade blinds = c.Groups.Single(g => g.IntegrationID == 21), shades = c.Groups.Single(g => g.IntegrationID == 20);
            Assert.Equal(("Living Room Blinds", "SHADE GROUP", true), (blinds.Name, blinds.Model, blinds.hasTilt));
            Assert.Equal(new[] { 7, 8 }, shades.Members);
            Assert.False(shades.hasTilt);
        }
    }

    [Fact]
    public void Level_ReachesTheProcessor_ReportUpdatesShadeAndGroupFollows() {
        var (p, c) = Linked("127.0.1.3");
        using (p)
        using (c) {
            LutronShade vertical = c.Shades.Single(s => s.IntegrationID == 7), group = c.Groups.Single(g => g.IntegrationID == 20);
            vertical.setPosition(0.4);
            WaitFor(() => p.Level(7) == 40 && Math.Abs(vertical.position - 0.4) < 0.001, "level 40 on output 7");
            Assert.Contains("#OUTPUT,2,7,1,40", p.Received);
            Assert.Equal(SOLNOTECMoveState.stop, vertical.state);
            WaitFor(() => Math.Abs(group.position - 0.2) < 0.001, "group 20 at the average of 40 and 0");
            vertical.setTiltPosition(0.3);
            WaitFor(() => p.Tilt(7) == 15, "tilt 15 on output 7");
            c.Shades.Single(s => s.IntegrationID == 5).setOpen();
            WaitFor(() => p.Received.Contains("#OUTPUT,2,5,2"), "raise of the motor");
        }
    }

    [Fact]
    public void DroppedSession_MarksAllUnavailable_AndLogsInAgain() {
        var (p, c) = Linked("127.0.1.4");
        using (p)
        using (c) {
            bool allOffline = false;
            c.onUpdate = d => allOffline |= c.Shades.Concat(c.Groups).All(s => !s.isAvailable);
            p.DropSessions();
            WaitFor(() => allOffline, "all unavailable");
            WaitFor(() => p.Received.Count(f => f == "#MONITORING,3,1") == 2 && c.Shades.All(s => s.isAvailable), "second login");
        }
    }

    [Fact]
    public void Tcp_UnansweredHeartbeat_DropsTheLinkAndConnectsAgain() {
        TcpListener silent = new TcpListener(IPAddress.Parse("127.0.1.5"), 2323);
        silent.Start();
        try {
            using (SOLNOTECTcp tcp = new SOLNOTECTcp { autoReconnect = true, heartbeatInterval = 1, heartbeatTimeout = 1 }) {
                int beats = 0, drops = 0, connects = 0;
                tcp.onHeartbeat = () => beats++;
                tcp.onDisconnected = () => drops++;
                tcp.onConnected = () => connects++;
                Assert.True(tcp.Link("127.0.1.5", 2323, true));
                WaitFor(() => beats >= 1 && drops >= 1 && connects >= 2, "heartbeat, drop and a new connection");
            }
        }
        finally {
            silent.Stop();
        }
    }
}
