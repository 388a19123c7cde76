/*
 * Exercises the SDK core through TestDriver, whose static helpers values and args build argument
 * maps. The tests cover the validation of the IP configuration step, saved values that a restarted
 * driver reads back from its data folder, properties and actions reached through ExecuteCommand,
 * change events, and the unlicensed state that pairings are given. xunit makes a new instance for
 * each test, so each test gets a fresh driver, which Dispose releases. One test replaces the
 * driver with the result of restart, and that replacement is the one disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// The SDK core the jobs rest on: the IP step, saved values, properties and commands, change
    /// events and the licence handover to pairings.
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A driver with the IP step, as the HomeWorks QS one has.
        /// </summary>
        private class IPDriver : TestDriver
        {
            public IPDriver()
            {
                // The controller is built last. It wraps comms().Args after establishIP and fillIn
                // have been called on them, and it hands applied values to
                // ApplyConfigurationItems.
                comms(new CPLLCIO(false, false));
                comms().establishIP(String.Empty, 23, String.Empty, String.Empty);
                CPLLCIO.fillIn(comms().Args.Definition.Items);
                ConfigurationController = new DelegateDataDrivenConfigurationController(comms().Args, ApplyConfigurationItems);
            }
        }

        private class TestPaired : CPLLCSDKPlatformExtension
        {
            /// <summary>
            /// These count calls to the two overrides, which the licensing test checks as a pair.
            /// </summary>
            public int expired, licensed;

            public TestPaired(CPLLCSDKPlatform owner, string id) : base(owner, id) { }

            public override void onLicenseExpired() { expired++; }
            public override void onIsLicensed() { licensed++; }
        }

        private TestDriver driver = new TestDriver();

        public void Dispose()
        {
            driver.Dispose();
        }

        [Fact]
        public void IPStepErrorsComeBackAsConfigurationItemErrors()
        {
            using (var platform = new IPDriver())
            {
                var next = DataDrivenConfigurationController.ApplyConfigurationAction.Next;

                // The address is blank and 70000 is outside the 0–65535 TCP port range, so both
                // keys must come back; the SortedSet puts them in a fixed order for the
                // comparison.
                var errors = platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, "  "), (CPLLCIO.cPort, 70000L)));
                Assert.NotNull(errors);
                Assert.Equal(new[] { CPLLCIO.cAddress, CPLLCIO.cPort }, new SortedSet<string>(errors.Errors.Keys));

                // Values of the wrong kind, an address with spaces and punctuation and a port
                // given as text, are also errors.
                errors = platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, "bad address!"), (CPLLCIO.cPort, "x")));
                Assert.Equal(2, errors.Errors.Count);

                // Null means the step was accepted; the spaces around the address do not make it
                // invalid.
                Assert.Null(platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, " 127.0.0.1 "), (CPLLCIO.cPort, 23L))));
                Assert.Equal("127.0.0.1", platform.comms().getString(CPLLCIO.cAddress).Trim());
            }
        }

        [Fact]
        public void SavedValuesSurviveANewPlatform()
        {
            // The id "dev/1" is stored as dev_1.json in the driver's data folder, as the file
            // checks below show.
            var paired = new CPLLCSDKPlatformExtension(driver, "dev/1");
            paired.config.addSaved<long>("level", 7);
            Assert.Equal(7, paired.config.getSaved<long>("level", 0));
            // 42 differs from the default of 7, so this store writes the file, and the deletion
            // that follows shows whether the next, unchanged store writes anything.
            paired.config.storeSaved<long>("level", 42);
            // A value equal to the stored one writes nothing; a new one writes them all.
            File.Delete(Path.Combine(driver.DataFolder, "dev_1.json"));
            paired.config.storeSaved<long>("level", 42);
            Assert.False(File.Exists(Path.Combine(driver.DataFolder, "dev_1.json")));
            paired.config.storeSaved<string>("users", "a|b");

            // restart gives a new driver, and the values must be read back by a new pairing with
            // the same id on it.
            driver = driver.restart();
            paired = new CPLLCSDKPlatformExtension(driver, "dev/1");
            Assert.True(paired.config.isRestored);
            Assert.Equal(42, paired.config.getSaved<long>("level", 0));
            Assert.Equal("a|b", paired.config.getSaved<string>("users", string.Empty));
            // Another id has no saved file, so the default is returned.
            Assert.Equal(0, new CPLLCSDKPlatformExtension(driver, "dev2").config.getSaved<long>("level", 0));
        }

        [Fact]
        public void PropertiesAndCommandsGoBetweenHostAndHandlers()
        {
            var paired = new CPLLCSDKPlatformExtension(driver, "dev");
            var changes = new List<(string, object)>();
            paired.PropertyChanged += (name, value) => changes.Add((name, value));

            long set = -1;
            var level = new SOLNOTECProperty<long>(paired, "Level") { onChanged = v => set = v };
            var shown = new SOLNOTECProperty<bool>(paired, "Shown", viewOnly: true);
            level.Value = 3;
            // The value is boxed as a long, so the expected entry must be 3L and not 3.
            Assert.Contains(("Level", (object)3L), changes);

            // setCommand gives the host-side command name for a property, and the new value
            // travels under SOLNOTECAction.cValue.
            paired.ExecuteCommand(CPLLCSDKExtensionUIBase.setCommand("Level"), args((SOLNOTECAction.cValue, 5L)));
            Assert.Equal(5, set);
            Assert.Equal(5L, paired.GetPropertyValue("Level"));
            // A view-only property gives the host no command to set it.
            Assert.DoesNotContain(CPLLCSDKExtensionUIBase.setCommand("Shown"), paired.CommandNames);

            var action = new SOLNOTECAction(paired, "Move");
            action.AddParameter<long>("to");
            action.Create();
            // getLong reads "to" from the string "4", and returnedValue becomes the result of
            // ExecuteCommand, so the result is 4 × 2 = 8.
            action.onExecuted += (text, formats) => action.returnedValue = SOLNOTECAction.getLong(formats, "to") * 2;
            Assert.Equal(8L, paired.ExecuteCommand("Move", args(("to", "4"))));
        }

        [Fact]
        public void ChangeEventRaisesOnlyOnAChange()
        {
            var paired = new CPLLCSDKPlatformExtension(driver, "dev");
            var raised = new List<string>();
            paired.EventRaised += raised.Add;
            var paging = new SOLNOTECChangeEvent(paired, "PagingOn", "Paging Enabled", "PagingOff", "Paging Disabled");

            // Traced: the first true only sets the baseline, and repeated values raise nothing, so
            // only the change to false and the change back to true raise events.
            foreach (bool value in new[] { true, true, false, false, true })
            {
                paging.Update(value);
            }
            Assert.Equal(new[] { "PagingOff", "PagingOn" }, raised);

            // After Reset the next value is only the new baseline.
            paging.Reset();
            // This false becomes the new baseline without raising an event; the true after it
            // raises PagingOn.
            paging.Update(false);
            paging.Update(true);
            Assert.Equal(new[] { "PagingOff", "PagingOn", "PagingOn" }, raised);
        }

        [Fact]
        public void WithoutAKeyThePlatformIsUnlicensedAndSaysSoToItsPairings()
        {
            CPLLCSDKPlatformExtension seen = null;
            driver.onPaired = p => seen = p;

            // pair hands back the TestPaired it was given. Because the driver has no key, it calls
            // onLicenseExpired once and never onIsLicensed, and it passes the same object to
            // onPaired.
            var paired = driver.pair(new TestPaired(driver, "dev"), new SOLNOTECBaseDevice() { ID = "dev", Name = "Device" });

            Assert.False(driver.isLicensed);
            Assert.False(paired.isLicensed);
            Assert.Equal((1, 0), (paired.expired, paired.licensed));
            Assert.Same(paired, seen);
        }
    }
}
