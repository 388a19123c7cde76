/*
 * Checks licence entry names, their files in a folder, the licence key, manifest values and the
 * firmware version check. An entry name joins key, sku, id, version and bundle with '~', and parse
 * reads one back into those fields. writeFlag, list, flagExists and clearFolder work on files
 * named that way inside a single folder.
 */
using System;
using System.IO;
using System.Linq;
using SOLNOTEC.License;
using Xunit;

namespace SOLNOTEC.Tests
{
    // Job 7: licence entry names and files, keys, manifest, firmware version.
    public class LicenseTests
    {
        [Fact]
        public void EntryNamesRoundTripThroughParse()
        {
            // The key is trimmed and upper-cased, and trailing empty fields are left off, so only
            // key, sku and id appear.
            Assert.Equal("AB-12~X~7", SOLNOTECLicenseFiles.entryName("X", " ab-12 ", "7"));
            // Empty id and version stay as empty fields here because a bundle follows them.
            Assert.Equal("AB-12~X~~~Toolkit", SOLNOTECLicenseFiles.entryName("X", "ab-12", bundle: "Toolkit"));
            // The id keeps only letters and digits, so ab-12! becomes ab12. The version keeps only
            // its dotted numbers, so v1.2.3-beta becomes 1.2.3.
            Assert.Equal("AB-12~X~ab12~1.2.3", SOLNOTECLicenseFiles.entryName("X", "ab-12", "ab-12!", "v1.2.3-beta"));
            // An unknown bundle is dropped; a malformed or missing key is marked.
            Assert.Equal("INVALID-KEY~X", SOLNOTECLicenseFiles.entryName("X", "xyz", bundle: "Other"));
            Assert.Equal("NO-KEY~X", SOLNOTECLicenseFiles.entryName("X", ""));

            var sk = SOLNOTECLicenseFiles.parse("AB-12~X~~~Toolkit");
            Assert.True(sk.isEntry);
            Assert.Equal(("AB-12", "X", "", "", "Toolkit"), (sk.key, sk.sku, sk.id, sk.version, sk.bundle));
            // The NO-KEY marker parses back to an empty key.
            Assert.Equal("", SOLNOTECLicenseFiles.parse("NO-KEY~X").key);
            var plain = SOLNOTECLicenseFiles.parse("plain");
            // Text without '~' is not an entry and comes back whole as the sku. Six fields are too
            // many to form an entry.
            Assert.False(plain.isEntry);
            Assert.Equal("plain", plain.sku);
            Assert.False(SOLNOTECLicenseFiles.parse("a~b~c~d~e~f").isEntry);

            Assert.True(SOLNOTECLicenseFiles.isFree(SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.freeName("X", "1"))));
            // Only a name built by freeName counts as free; the bare word FREE does not.
            Assert.False(SOLNOTECLicenseFiles.isFree(SOLNOTECLicenseFiles.parse("FREE")));
            Assert.Equal("SOLNOTEC.SOLNOTEC.Toolkit", SOLNOTECLicenseFiles.bundleSku("Toolkit"));
            Assert.Equal("Toolkit", SOLNOTECLicenseFiles.bundleOfSku("SOLNOTEC.SOLNOTEC.Toolkit"));
            // Bundle names are matched with case, so toolkit maps to no sku.
            Assert.Equal("", SOLNOTECLicenseFiles.bundleSku("toolkit"));
        }

        [Fact]
        public void EntriesAreWrittenListedAndCleared()
        {
            // A unique folder under the temp path keeps runs apart, and the finally block removes
            // it.
            var folder = Path.Combine(Path.GetTempPath(), "solnotec-lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var a = SOLNOTECLicenseFiles.entryName("A", "12-ab", "7");
                SOLNOTECLicenseFiles.writeFlag(folder, a);
                SOLNOTECLicenseFiles.writeFlag(folder, SOLNOTECLicenseFiles.freeName("B"));
                // An existing entry is left as it is.
                File.WriteAllText(Path.Combine(folder, a), "kept");
                SOLNOTECLicenseFiles.writeFlag(folder, a);
                Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, a)));

                // Sorted by sku so the assertions don't rely on the listing order.
                var list = SOLNOTECLicenseFiles.list(folder).OrderBy(k => k.sku).ToList();
                Assert.Equal(new[] { "A", "B" }, list.Select(k => k.sku));
                // The stored key comes back upper-cased, as entryName wrote it.
                Assert.Equal(("12-AB", "7"), (list[0].key, list[0].id));
                Assert.True(SOLNOTECLicenseFiles.isFree(list[1]));

                Assert.True(SOLNOTECLicenseFiles.flagExists(folder, a));
                Assert.False(SOLNOTECLicenseFiles.flagExists(folder, "other"));
                // Writing the cAll flag makes flagExists true for any name, including one that was
                // never written.
                SOLNOTECLicenseFiles.writeFlag(folder, SOLNOTECLicensePaths.cAll);
                Assert.True(SOLNOTECLicenseFiles.flagExists(folder, "other"));

                SOLNOTECLicenseFiles.clearFolder(folder);
                Assert.Empty(SOLNOTECLicenseFiles.list(folder));
            }
            finally { Directory.Delete(folder, true); }

            // A missing folder lists nothing and reports the failure.
            Exception seen = null;
            // onException is a static hook shared by every caller, so it is reset in finally. The
            // folder was deleted above, so listing it fails.
            SOLNOTECLicenseFiles.onException = (m, e) => seen = e;
            try { Assert.Empty(SOLNOTECLicenseFiles.list(folder)); }
            finally { SOLNOTECLicenseFiles.onException = null; }
            Assert.IsType<DirectoryNotFoundException>(seen);
        }

        [Fact]
        public void KeysDependOnDriverAndMacButNotCase()
        {
            // The key's text rests on the MD5 hex digits, which are hidden text; only what does
            // not depend on them is checked here.
            var mac = SOLNOTECLicenseKey.MAC();
            Assert.Equal(mac.ToUpperInvariant(), mac);
            var key = SOLNOTECLicenseKey.getKey("Driver.dll", "00:10:7f:aa:bb:cc");
            // Case in either argument doesn't change the key, but a single different MAC digit
            // does.
            Assert.Equal(key, SOLNOTECLicenseKey.getKey("DRIVER.DLL", "00:10:7F:AA:BB:CC"));
            Assert.NotEqual(key, SOLNOTECLicenseKey.getKey("Driver.dll", "00:10:7f:aa:bb:cd"));
        }

        [Fact]
        public void ManifestGivesVersionAndLicenseEnabled()
        {
            var tests = typeof(LicenseTests).Assembly;
            Assert.Equal("1.2.3.4", SOLNOTECLicenseFiles.driverVersion(tests));
            // licenseRequired returns a nullable flag: true from this test assembly's manifest,
            // and null for an assembly without one.
            Assert.True(SOLNOTECLicenseFiles.licenseRequired(tests));
            // The driver assembly carries no manifest.
            var driver = typeof(SOLNOTECLicenseFiles).Assembly;
            Assert.Equal("", SOLNOTECLicenseFiles.driverVersion(driver));
            Assert.Null(SOLNOTECLicenseFiles.licenseRequired(driver));
        }

        [Fact]
        public void FirmwareVersionComesFromTheConsole()
        {
            // The host stand-in answers "status comm 1" with "Asm Core: 2.8001.00043 checksum ...".
            Assert.Equal("2.8001.00043", SOLNOTECHomeVersion.version());
            // The major number is compared first. 1.9999 passes because 1 is below 2, and 3.0
            // fails because 3 is above. With equal majors the minor decides, so 8001 passes and
            // 8002 fails.
            Assert.True(SOLNOTECHomeVersion.atLeast(2, 8001));
            Assert.True(SOLNOTECHomeVersion.atLeast(1, 9999));
            Assert.False(SOLNOTECHomeVersion.atLeast(2, 8002));
            Assert.False(SOLNOTECHomeVersion.atLeast(3, 0));
        }
    }
}
