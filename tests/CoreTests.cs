using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A driver platform as small as the HomeWorks QS one: the IP step and the Link step.
        /// </summary>
        private class TestPlatform : CPLLCSDKPlatform
        {
            public TestPlatform(string folder) : base(new DriverControllerCreationArgs("platform"), new DriverImplementationResources(folder), new SOLNOTECBaseDevice() { Name = "Test" }, "Maker", "Model")
            {
                comms(new CPLLCIO(false, false));
                comms().establishIP(String.Empty, 23, String.Empty, String.Empty);
                CPLLCIO.fillIn(comms().Args.Definition.Items);
                ConfigurationController = new DelegateDataDrivenConfigurationController(comms().Args, ApplyConfigurationItems);
            }

            public void pair(CPLLCSDKPlatformExtension paired, SOLNOTECBaseDevice device)
            {
                establishPairedDevice(paired, device, DeviceUxCategory.Sensor);
            }
        }

        private class TestPaired : CPLLCSDKPlatformExtension
        {
            public int expired, licensed;

            public TestPaired(CPLLCSDKPlatform owner, string id) : base(owner, id) { }

            public override void onLicenseExpired() { expired++; }
            public override void onIsLicensed() { licensed++; }
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private static IDictionary<string, DriverEntityValue?> values(params (string, object)[] pairs)
        {
            var result = new Dictionary<string, DriverEntityValue?>();
            foreach (var (name, value) in pairs)
            {
                result[name] = new DriverEntityValue(value);
            }
            return result;
        }

        private static bool waitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void IPStepErrorsComeBackAsConfigurationItemErrors()
        {
            using (var platform = new TestPlatform(folder))
            {
                var next = DataDrivenConfigurationController.ApplyConfigurationAction.Next;

                var errors = platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, "  "), (CPLLCIO.cPort, 70000L)));
                Assert.NotNull(errors);
                Assert.Equal(new[] { CPLLCIO.cAddress, CPLLCIO.cPort }, new SortedSet<string>(errors.Errors.Keys));

                errors = platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, "bad address!"), (CPLLCIO.cPort, "x")));
                Assert.Equal(2, errors.Errors.Count);

                Assert.Null(platform.ConfigurationController.ApplyConfigurationItems(next, CPLLCIO.cStepIP, values((CPLLCIO.cAddress, " 127.0.0.1 "), (CPLLCIO.cPort, 23L))));
                Assert.Equal("127.0.0.1", platform.comms().getString(CPLLCIO.cAddress).Trim());
            }
        }

        [Fact]
        public void SavedValuesSurviveANewPlatform()
        {
            using (var platform = new TestPlatform(folder))
            {
                var paired = new CPLLCSDKPlatformExtension(platform, "dev/1");
                paired.nd.addSaved<long>("level", 7);
                Assert.Equal(7, paired.nd.getSaved<long>("level", 0));
                paired.nd.storeSaved<long>("level", 42);
                paired.nd.storeSaved<string>("users", "a|b");
            }

            using (var platform = new TestPlatform(folder))
            {
                var paired = new CPLLCSDKPlatformExtension(platform, "dev/1");
                Assert.True(paired.nd.isRestored);
                Assert.Equal(42, paired.nd.getSaved<long>("level", 0));
                Assert.Equal("a|b", paired.nd.getSaved<string>("users", string.Empty));
                Assert.Equal(0, new CPLLCSDKPlatformExtension(platform, "dev2").nd.getSaved<long>("level", 0));
            }
        }

        [Fact]
        public void PropertiesAndCommandsGoBetweenHostAndHandlers()
        {
            using (var platform = new TestPlatform(folder))
            {
                var paired = new CPLLCSDKPlatformExtension(platform, "dev");
                var changes = new List<(string, object)>();
                paired.PropertyChanged += (name, value) => changes.Add((name, value));

                long set = -1;
                var level = new SOLNOTECProperty<long>(paired, "Level") { onChanged = v => set = v };
                var shown = new SOLNOTECProperty<bool>(paired, "Shown", viewOnly: true);
                level.Value = 3;
                Assert.Contains(("Level", (object)3L), changes);
                Assert.Same(level, paired.Properties["Level"]);

                paired.ExecuteCommand(CPLLCSDKExtensionUIBase.setCommand("Level"), new Dictionary<string, DriverEntityValue> { [SOLNOTECAction.cValue] = 5L });
                Assert.Equal(5, set);
                Assert.Equal(5L, paired.GetPropertyValue("Level"));
                // A view-only property gives the host no command to set it.
                Assert.DoesNotContain(CPLLCSDKExtensionUIBase.setCommand("Shown"), paired.CommandNames);

                var action = new SOLNOTECAction(paired, "Move");
                action.AddParameter<long>("to");
                action.Create();
                action.onExecuted += (text, formats) => action.returnedValue = SOLNOTECAction.getLong(formats, "to") * 2;
                Assert.Equal(8L, paired.ExecuteCommand("Move", new Dictionary<string, DriverEntityValue> { ["to"] = "4" }));
            }
        }

        [Fact]
        public void ChangeEventRaisesOnlyOnAChange()
        {
            using (var platform = new TestPlatform(folder))
            {
                var paired = new CPLLCSDKPlatformExtension(platform, "dev");
                var raised = new List<string>();
                paired.EventRaised += raised.Add;
                var paging = new SOLNOTECChangeEvent(paired, "PagingOn", "Paging Enabled", "PagingOff", "Paging Disabled");

                foreach (bool value in new[] { true, true, false, false, true })
                {
                    paging.Update(value);
                }
                Assert.Equal(new[] { "PagingOff", "PagingOn" }, raised);

                // After Reset the next value is only the new baseline.
                paging.Reset();
                paging.Update(false);
                paging.Update(true);
                Assert.Equal(new[] { "PagingOff", "PagingOn", "PagingOn" }, raised);
            }
        }

        [Fact]
        public void WithoutAKeyThePlatformIsUnlicensedAndSaysSoToItsPairings()
        {
            using (var platform = new TestPlatform(folder))
            {
                CPLLCSDKPlatformExtension seen = null;
                platform.onPaired = p => seen = p;
                var paired = new TestPaired(platform, "dev");

                platform.pair(paired, new SOLNOTECBaseDevice() { ID = "dev", Name = "Device" });

                Assert.False(platform.isLicensed);
                Assert.False(paired.isLicensed);
                Assert.Equal((1, 0), (paired.expired, paired.licensed));
                Assert.Same(paired, seen);
                Assert.Same(paired, platform.PairedDevices["dev"]);
            }
        }

        [Fact]
        public void DebugFlagFileTurnsConsoleOnAndOff()
        {
            string flag = Path.Combine(SOLNOTECLicensePaths.cDebug, typeof(CoreTests).Assembly.GetName().Name);
            // The first folder of the path that is missing is removed again at the end.
            string made = SOLNOTECLicensePaths.cDebug;
            while (!Directory.Exists(Path.GetDirectoryName(made)))
            {
                made = Path.GetDirectoryName(made);
            }
            made = Directory.Exists(made) ? null : made;
            Directory.CreateDirectory(SOLNOTECLicensePaths.cDebug);
            try
            {
                using (var platform = new TestPlatform(folder))
                {
                    Assert.False(platform.isTesting);
                    Assert.Null(platform.onConsole);

                    File.WriteAllText(flag, string.Empty);
                    Assert.True(waitFor(() => platform.isTesting));
                    Assert.NotNull(platform.onConsole);

                    File.Delete(flag);
                    Assert.True(waitFor(() => !platform.isTesting));
                    Assert.Null(platform.onConsole);
                }
            }
            finally
            {
                File.Delete(flag);
                if (made != null)
                {
                    Directory.Delete(made, true);
                }
            }
        }
    }
}
