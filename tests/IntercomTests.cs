/*
 * Drives an intercom pairing from the host side and checks three things: what reaches a recording
 * device, what the generated screen markup contains, and what an unlicensed pairing holds back.
 * The constructor gives each test a fresh driver, device and pairing. It applies a configuration
 * with ioCanMonitor on and then clears the device's record, so each test sees only the calls it
 * causes itself. Commands go in through run, which wraps one value under SOLNOTECAction.cValue.
 * Results are read back from the device's record, its fields and the pairing's properties.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Owner;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;

namespace SOLNOTEC.Tests
{
    public class IntercomTests : IDisposable
    {
        /// <summary>
        /// An intercom that notes what reaches it.
        /// </summary>
        private class TestIntercom : SOLNOTECIntercomDevice
        {
            /// <summary>
            /// Entries read as the setter's word followed by its arguments, for example "call s1
            /// monitor", so a test can compare the whole sequence, in order, with one assertion.
            /// </summary>
            public readonly List<string> sent = new List<string>();

            public override void setCall(string id, SOLNOTECIntercomAction action) { sent.Add($"call {id} {action}"); }
            public override void setDial(string number) { sent.Add($"dial {number}"); }
            public override void setStatus(SOLNOTECIntercomStatus value) { sent.Add($"status {value}"); }
            public override void setAllowPaging(bool on) { sent.Add($"paging {on}"); }
            public override void setAllowMonitoring(bool on) { sent.Add($"monitoring {on}"); }
            /// <summary>
            /// Stores the flag on the device instead of recording it, so sent lists only the calls
            /// the tests compare.
            /// </summary>
            public override void setCanMonitor(bool on) { canMonitor = on; }
        }

        /// <summary>
        /// Not readonly because SavedPagingIsSentAndShownAfterARestart replaces it with
        /// driver.restart(). Dispose then disposes whichever driver is current.
        /// </summary>
        private TestDriver driver = new TestDriver();
        private readonly TestIntercom device;
        private readonly CPLLCSDKPairedIntercom paired;
        private readonly List<string> raised = new List<string>();

        public IntercomTests()
        {
            // Every feature flag is set, so the tests can reach the status, paging, monitoring and
            // dial controls.
            device = new TestIntercom() { ID = "ic1", Name = "Front Door", isAvailable = true, hasStatus = true, hasPaging = true, hasMonitoring = true, hasDial = true };
            device.stations.Add(new SOLNOTECIntercomStation() { id = "s1", name = "Kitchen", canPage = true, canMonitor = true });
            // This station can't page and has an ampersand in its name. pageStation on it must
            // send nothing, and the markup must escape its name.
            device.stations.Add(new SOLNOTECIntercomStation() { id = "s2", name = "Garage & Shop", canPage = false });
            paired = driver.pair(new CPLLCSDKPairedIntercom(driver, device, true));
            paired.EventRaised += (name) => raised.Add(name);
            // A null result means the configuration applied without errors. The record is cleared
            // next because applying sends settings to the device, as the restart test shows with
            // "paging True".
            Assert.Null(apply(paired, (CPLLCSDKDeviceIntercom.ioCanMonitor, true)));
            device.sent.Clear();
        }

        public void Dispose()
        {
            driver.Dispose();
        }

        private void run(string command, object value = null)
        {
            // With no value the command runs with empty arguments; otherwise the value travels as
            // the single cValue argument.
            paired.ExecuteCommand(command, value == null ? args() : args((SOLNOTECAction.cValue, value)));
        }

        [Fact]
        public void HostControlsReachTheDevice()
        {
            run("SettoggleSwitch40_Value", true);
            run("SettoggleSwitch41_Value", false);
            // Status text is matched loosely: "page disabled" becomes pagingDisabled. "Busy" sends
            // nothing, since the expected record below holds only one status entry.
            run("CPLLCSDKIntercomStatus", "page disabled");
            run("CPLLCSDKIntercomStatus", "Busy");

            // Keypad, its display, then the Dial button; and the stations' own actions.
            run("Setkeypad50_Value", "201");
            Assert.Equal("201", paired.GetPropertyValue("textDisplay51_Text"));
            // Pressing Dial sends the keypad's digits and empties the display. The blank dial that
            // follows sends nothing.
            run("button52_Press");
            Assert.Equal("", paired.GetPropertyValue("textDisplay51_Text"));
            run("dial", "  ");
            // Station names match without regard to case. Garage & Shop can't page and Nowhere is
            // unknown, so neither of the next two commands sends anything.
            run("callStation", "kitchen");
            run("pageStation", "Garage & Shop");
            run("callStation", "Nowhere");

            // A station button opens the selector of its rights: Kitchen pages and monitors (3).
            run("statusButton100_Press");
            Assert.Equal("Kitchen", paired.GetPropertyValue("actionSelector153_Title"));
            // Entry 2 of Kitchen's selector is expected to send a monitor call to s1.
            run("actionSelector153_Select", 2L);

            Assert.Equal(new[] { "paging True", "monitoring False", "status pagingDisabled", "dial 201", "call s1 call", "call s1 monitor" }, device.sent);
            // The device's own status and allowPaging fields are expected to follow as well, even
            // though TestIntercom's setters only record.
            Assert.Equal(SOLNOTECIntercomStatus.pagingDisabled, device.status);
            Assert.True(device.allowPaging);
        }

        [Fact]
        public void SavedPagingIsSentAndShownAfterARestart()
        {
            run("SettoggleSwitch40_Value", true);
            // Changing the device directly means the later "paging True" has to come from the
            // saved setting, not from what the device holds.
            device.allowPaging = false;

            driver = driver.restart();
            var again = driver.pair(new CPLLCSDKPairedIntercom(driver, device, true));
            // Cleared before the configuration is applied, so the check below sees only what
            // applying sends.
            device.sent.Clear();
            // Applying the configuration on the new pairing is the step expected to send the saved
            // paging value back to the device.
            Assert.Null(apply(again, (CPLLCSDKDeviceIntercom.ioCanMonitor, true)));

            Assert.Contains("paging True", device.sent);
            Assert.Equal(true, again.GetPropertyValue("toggleSwitch40_Value"));
        }

        [Fact]
        public void ScreenMarkupListsTheStationsAndBindsItsControls()
        {
            string ui = (string)paired.GetPropertyValue(CPLLCSDKProperties.pnUI);

            Assert.Contains("label=\"Kitchen\"", ui);
            Assert.Contains("label=\"Garage &amp; Shop\"", ui);
            // Two stations stop the station buttons before statusButton102.
            Assert.DoesNotContain("statusButton102", ui);
            Assert.Contains("value=\"toggleSwitch40_Value\"", ui);
            Assert.Contains("value=\"dropDown31_Value\"", ui);
            Assert.Contains("press=\"button52_Press\"", ui);
            // Kitchen (3) and Garage (0) open their selectors; those are the alerts of the page.
            Assert.Contains("name=\"actionSelector153\"", ui);
            Assert.Contains("name=\"actionSelector150\"", ui);
            // No station has rights value 1, so no selector with that number is written.
            Assert.DoesNotContain("name=\"actionSelector151\"", ui);
            Assert.EndsWith("</ui>\n", ui);
        }

        [Fact]
        public void UnlicensedCallChangesRaiseNothingAndLeaveThePageAlone()
        {
            Assert.False(paired.isLicensed);
            string ui = (string)paired.GetPropertyValue(CPLLCSDKProperties.pnUI);

            foreach (var call in new[] { SOLNOTECIntercomCall.ringing, SOLNOTECIntercomCall.connected, SOLNOTECIntercomCall.idle })
            {
                device.call = call;
                // Each pass adds a station and changes the call state. The unchanged markup at the
                // end shows none of this reached the page.
                device.stations.Add(new SOLNOTECIntercomStation() { id = "x" + call, name = "New " + call });
                driver.update(device);
            }

            Assert.Empty(raised);
            // The device reports isAvailable, yet the unlicensed pairing stays unavailable.
            Assert.False((bool)paired.GetPropertyValue(CPLLCSDKProperties.pnIsAvailable));
            Assert.False((bool)paired.GetPropertyValue("PropertyIsRinging"));
            Assert.Equal(ui, paired.GetPropertyValue(CPLLCSDKProperties.pnUI));
        }

        [Fact]
        public void PagingAndMonitoringEventsGoWhenEventsAreTurnedOff()
        {
            Assert.Contains("EventIntercomPagingOn", paired.EventNames.Keys);
            Assert.Contains("EventIntercomMonitoringOff", paired.EventNames.Keys);

            // Turning events off takes effect only once the configuration is applied again.
            paired.Settings.hasEvents = false;
            Assert.Null(apply(paired, (CPLLCSDKDeviceIntercom.ioCanMonitor, true)));

            Assert.DoesNotContain(paired.EventNames.Keys, (name) => name.StartsWith("EventIntercom"));
        }
    }
}
