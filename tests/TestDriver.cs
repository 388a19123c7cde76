using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// A driver as the toolkit's users write one: pairs devices and passes their updates on. It
    /// stays unlicensed (no key exists). Its data folder is a new temp folder, removed on Dispose
    /// unless restart() hands it on to the next driver.
    /// </summary>
    public class TestDriver : CPLLCSDKPlatform
    {
        private bool keepFolder;

        public TestDriver(string folder = null) : base(new DriverControllerCreationArgs("driver"), new DriverImplementationResources(folder ?? Path.Combine(Path.GetTempPath(), "solnotec-" + Guid.NewGuid().ToString("N"))), new SOLNOTECBaseDevice() { Name = "Driver" }, "SOLNOTEC", "Driver")
        {
        }

        /// <summary>
        /// Pairs as a driver does: the device and category default to the pairing's own.
        /// </summary>
        public T pair<T>(T paired, SOLNOTECBaseDevice device = null, DeviceUxCategory? category = null) where T : CPLLCSDKPlatformExtension
        {
            establishPairedDevice(paired, device ?? paired.Device, category ?? paired.UxCategory);
            return paired;
        }

        public void update(SOLNOTECBaseDevice device)
        {
            onUpdate(device);
        }

        /// <summary>
        /// Disposes this driver and starts a new one on its data folder, as after a restart.
        /// </summary>
        public TestDriver restart()
        {
            keepFolder = true;
            Dispose();
            return new TestDriver(DataFolder);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (!keepFolder && Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
        }

        /// <summary>
        /// Command parameters as the host passes them.
        /// </summary>
        public static Dictionary<string, DriverEntityValue> args(params (string, object)[] pairs)
        {
            return pairs.ToDictionary(a => a.Item1, a => new DriverEntityValue(a.Item2));
        }

        /// <summary>
        /// Configuration values as the host passes them.
        /// </summary>
        public static Dictionary<string, DriverEntityValue?> values(params (string, object)[] pairs)
        {
            return pairs.ToDictionary(a => a.Item1, a => (DriverEntityValue?)new DriverEntityValue(a.Item2));
        }

        /// <summary>
        /// The host applies the pairing's default step with these values.
        /// </summary>
        public static ConfigurationItemErrors apply(CPLLCSDKPlatformExtension paired, params (string, object)[] pairs)
        {
            return paired.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, CPLLCIO.cStepDefault, values(pairs));
        }

        public static void waitFor(Func<bool> condition, string what, int seconds = 15)
        {
            DateTime stop = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < stop, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }
}
