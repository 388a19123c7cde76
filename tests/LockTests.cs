using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// The lock pairing (job 12). The platform stays unlicensed (no key exists), so these check
    /// what runs without a licence and that the gated commands are refused and change nothing.
    /// </summary>
    public class LockTests : IDisposable
    {
        /// <summary>
        /// The device side: counts what the lock asks of it.
        /// </summary>
        private class TestLock : SOLNOTECLockDevice
        {
            public readonly List<string> calls = new List<string>();

            public TestLock()
            {
                ID = "lock1";
                Name = "Front Door";
                isAvailable = true;
                hasTracking = true;
                hasAutoLock = true;
                autoLockDelay = new SOLNOTECRange() { min = 0, max = 180, step = 0.5, value = 30 };
                hasPinCodes = true;
                pinLength = new SOLNOTECRange() { min = 4, max = 8, step = 1 };
                maxUsers = 10;
                scheduleTypes = new List<SOLNOTECLockAccess>() { SOLNOTECLockAccess.weekly };
                hasDoorbell = true;
                hasPolling = true;
                pollingSeconds = 3600;
            }

            public override void setLock() { calls.Add("lock"); }
            public override void setUnlock() { calls.Add("unlock"); }
            public override void setAutoLockDelay(long seconds) { calls.Add("delay " + seconds); }
            public override void pollingUpdate() { calls.Add("poll"); }
            public override SOLNOTECLockError addUser(SOLNOTECLockUser user, string pin) { calls.Add("add"); user.id = "9"; return SOLNOTECLockError.none; }
            public override SOLNOTECLockError removeUser(string id) { calls.Add("remove"); return SOLNOTECLockError.none; }
        }

        /// <summary>
        /// A lock driver, console on so the lock's console formats run with their arguments as well.
        /// </summary>
        private readonly TestDriver platform = new TestDriver() { isTesting = true };

        public void Dispose()
        {
            platform.Dispose();
        }

        [Fact]
        public void PairedLockPublishesItsCommandsAndTheConfigurationStartsIt()
        {
            TestLock device = new TestLock();
            CPLLCSDKPairedLock paired = platform.pair(new CPLLCSDKPairedLock(platform, device));
            int definitions = 0;
            paired.DefinitionChanged += () => definitions++;

            foreach (string command in new[] { Res.tryMove, Res.tryHold, Res.aSetAutoLockEnabled, Res.aSetAutoLockDelay, Res.aAddUser, Res.aRemoveUser, Res.aModifyUser })
            {
                Assert.Contains(command, paired.CommandNames);
            }
            Assert.DoesNotContain(Res.aSetVolume, paired.CommandNames);
            // The range is published in whole steps of at least 1.
            DriverEntityValueRange range = (DriverEntityValueRange)paired.GetPropertyValue(Res.pDoorAutoLockDelayRange);
            Assert.Equal((0d, 180d, 1d), (range.Min, range.Max, range.Step));

            // The Link step carries nothing and starts nothing; the lock's own step polls once.
            Assert.Null(paired.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, Step.RECONNECT, null));
            Assert.Empty(device.calls);
            Assert.Null(paired.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, Res.mStep, new Dictionary<string, DriverEntityValue?>()));
            Assert.Equal(new[] { "poll" }, device.calls);
            Assert.Equal(1, definitions);

            // Events: the doorbell is raised by its key, an unknown key is ignored.
            List<string> raised = new List<string>();
            paired.EventRaised += raised.Add;
            paired.Trigger(Res.eDoorbell);
            paired.Trigger("nobody");
            Assert.Equal(new[] { Res.eDoorbell }, raised);
        }

        [Fact]
        public void UnlicensedLockAnswersNoLicenseAndChangesNothing()
        {
            TestLock device = new TestLock();
            CPLLCSDKPairedLock paired = platform.pair(new CPLLCSDKPairedLock(platform, device));
            Assert.Equal(false, paired.GetPropertyValue(Res.pIsLicensed));

            Assert.Equal(LockErrorCode.NoLicense, paired.ExecuteCommand(Res.tryMove));
            Assert.Equal(LockErrorCode.NoLicense, paired.ExecuteCommand(Res.tryHold));
            Assert.Equal(LockErrorCode.NoLicense, paired.ExecuteCommand(Res.aSetAutoLockEnabled, args((Res.paramEnable, true))));
            Assert.Equal(LockErrorCode.NoLicense, paired.ExecuteCommand(Res.aSetAutoLockDelay, args((Res.paramDelay, 300L))));
            Assert.Equal(30d, device.autoLockDelay.value);
            Assert.False(device.autoLockEnabled);

            // User changes are refused before the pin or the device is looked at.
            EntryUserManagementAddUserResult added = (EntryUserManagementAddUserResult)paired.ExecuteCommand(Res.aAddUser, args((Res.paramName, "Guest"), (Res.paramPin, "1234")));
            Assert.Equal(EntryUserManagementErrorCode.Other, added.ErrorCode);
            Assert.Null(added.Id);
            Assert.Equal(EntryUserManagementErrorCode.Other, paired.ExecuteCommand(Res.aModifyUser, args((Res.paramId, "9"), (Res.paramName, "Other"))));
            Assert.Equal(EntryUserManagementErrorCode.Other, paired.ExecuteCommand(Res.aRemoveUser, args((Res.paramId, "9"))));
            Assert.Empty(device.users);

            // A report from the device does not reach the host while unlicensed.
            device.isOn = true;
            platform.update(device);
            device.isJammed = true;
            platform.update(device);
            Assert.Null(paired.GetPropertyValue(Res.pLockState));
            Assert.Null(paired.GetPropertyValue(Res.pLockEvent));

            Assert.Empty(device.calls);
        }

        [Fact]
        public void UsersKeptLocallyAreRestoredFromSavedValues()
        {
            // What an earlier run stored: two users, a broken record, a name with a space.
            CPLLCIO earlier = new CPLLCIO(false, false);
            earlier.restore(platform.DataFolder, "lock1");
            earlier.storeSaved<string>(Res.sSavedUsers, "1|Guest%20A|1234|True;broken;2|B|5678|False");

            CPLLCSDKPlatformExtension owner = new CPLLCSDKPlatformExtension(platform, "lock1");
            owner.Settings.keepLockUsers = true;
            owner.isTesting = true;
            TestLock device = new TestLock();
            CPLLCSDKDeviceLock lockDevice = new CPLLCSDKDeviceLock(owner, device);
            lockDevice.establishAttributes((a, s, v) => null);
            lockDevice.establishProperties();
            Assert.Empty((ICollection<EntryUserManagementUser>)owner.GetPropertyValue(Res.pUsers));

            // Loaded once the owner's configuration has ended.
            owner.onEnd();
            ICollection<EntryUserManagementUser> users = (ICollection<EntryUserManagementUser>)owner.GetPropertyValue(Res.pUsers);
            Assert.Equal(new[] { ("1", "Guest A", true), ("2", "B", false) }, users.Select(a => (a.Id, a.Name, a.Enabled)));
            Assert.Equal(2, device.users.Count);
            Assert.Empty(device.calls);
        }
    }
}
