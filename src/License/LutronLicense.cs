/*
 * Reads the control system's firmware version, builds and reads back the names of license entry
 * and flag files, and derives a dashed key text from a module name and a MAC address.
 * SOLNOTECHomeVersion caches the version behind a lock and retries the console read until a
 * response parses. SOLNOTECLicenseFiles composes a name from a key, sku, id, version and bundle,
 * and parse turns a file name back into a SkuKey. SOLNOTECLicensePaths holds the folders, the
 * separator and the marker keys that the other classes share. File and console operations catch
 * their exceptions and report them through onException instead of throwing.
 */
namespace SOLNOTEC.License
{
using System;
using System.IO;
using System.Text;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

/*
            The control system's firmware version

    Read once from the control system console and kept; until it is read, a failed attempt is
    retried, at most once a minute after the third. atLeast compares major and minor.
*/
    public static class SOLNOTECHomeVersion
    {
        static public Action<string> onConsole;
        static public Action<string, Exception> onException;

        /// <summary>
        /// Guards the cached version and the retry counters. check is called only from inside this
        /// lock, so two threads never send the console command at the same time.
        /// </summary>
        private static readonly object syncObject = new object();

        static private int major = 0;

        static private int minor = 0;

        /// <summary>
        /// Number of reads tried so far. Once it reaches 3, check waits at least 60000 ms of
        /// Environment.TickCount between further tries.
        /// </summary>
        static private int lastAttempt = 0;

        static private int lastAttempted = 0;

        /// <summary>
        /// Empty until a console response parses. A non-empty value is final, and check returns at
        /// once when it is set.
        /// </summary>
        private static string _version = string.Empty;
        static public string version()
        {
            onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.version()"));
            lock(syncObject) {
                check();
                
                return _version;
            }
        }

        /// <summary>
        /// Returns unknown while the version is still unread, so the caller picks the answer for
        /// that case. The call can itself trigger a console read.
        /// </summary>
        static public bool atLeast(int major, int minor, bool unknown = false) {
            onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.atLeast( {0}, {1} )", major, minor));
            lock(syncObject) {
                check();
                
                if ( _version == string.Empty )
                {
                    return unknown;
                }
                
                // True when the major part is higher, or when it is equal and the minor part is
                // not lower. With version 2.8, atLeast(2, 7) and atLeast(2, 8) are true, and
                // atLeast(2, 9) and atLeast(3, 0) are false.
                return SOLNOTECHomeVersion.major > major || ((SOLNOTECHomeVersion.major == major) && ! (SOLNOTECHomeVersion.minor < minor));
            }
        }
        /// <summary>
        /// Must run while holding syncObject, as version and atLeast do, because it updates the
        /// shared counters and the cached parts without locking.
        /// </summary>
        static private void check()
        {
            if ( _version != string.Empty ) {
                return;
            }
                
            // The first three tries run on every call. From the fourth on, a try runs only when a
            // minute has passed since the previous one.
            if ( (lastAttempt >= 3) && (Environment.TickCount - lastAttempted) < 60000 ) {
                return;
            }

            // The counters move before the command is sent, so a try that throws or fails to parse
            // still counts toward the limit.
            lastAttempt++;
            lastAttempted = Environment.TickCount;

            onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.check() {0}", lastAttempt));
            
            try
            {
                var response = string.Empty;
                
                // The command's return value is only logged. Success is judged from the parsed
                // response text alone.
                var console = CrestronConsole.SendControlSystemCommand("status comm 1", ref response);
                var match = parse(response);

                onConsole?.Invoke(string.Format("SOLNOTECHomeVersion.check() - {0} {1}", console, match.Success ));

                if (!match.Success)
                {
                    return;
                }
                    
                // major and minor are set before _version, and only _version marks the read as
                // done. A parse exception here therefore leaves the version unread, and the next
                // call retries.
                major = int.Parse(match.Groups[2].Value);
                minor = int.Parse(match.Groups[3].Value);
                _version = match.Groups[1].Value;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECHomeVersion.check() - 'status comm 1'", ex);
            }
        }

        /// <summary>
        /// Tries the Asm Core line first and the Asm mdl line only when that one does not match.
        /// The result has Success false when neither line matches or the text is null.
        /// </summary>
        static private System.Text.RegularExpressions.Match parse(string _version) {
            onConsole?.Invoke("SOLNOTECHomeVersion.parse");

            var match = System.Text.RegularExpressions.Match.Empty;
            foreach ( var entry in new string[] {"Asm Core", "Asm mdl"}) {
                // Group 1 is the whole three-part version, group 2 the major part and group 3 the
                // minor part. The line must go on to a hex checksum, and because .*? does not
                // cross a line break, the checksum has to be on the same line.
                match = System.Text.RegularExpressions.Regex.Match(_version ?? string.Empty, System.Text.RegularExpressions.Regex.Escape(entry) + @":\s*((\d+)\.(\d+)\.\d+).*?checksum 0x[0-9A-Fa-f]+");
                if ( match.Success ) {
                    break;
                }
            }

            return match;
        }

    }

/*
            License entry names

    An entry is named key~sku, key~sku~id, key~sku~id~version or key~sku~id~version~bundle.
    The key is INVALID-KEY when it is malformed, NO-KEY when there is none and FREE for a
    free entry. A bundle's sku is the bundle prefix followed by the bundle's name.
*/
    public static class SOLNOTECLicenseFiles
    {
        static public Action<string> onConsole;
        static public Action<string, Exception> onException;

        /// <summary>
        /// Creates the root, extensions and debug folders in that order. A failure is reported
        /// once, and the folders after the failing one are not attempted.
        /// </summary>
        static public void ensureDirs()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.ensureDirs()"));
            try
            {
                SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cRoot);
                SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cExtensions);
                SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cDebug);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.ensureDirs()", ex);
            }
        }

        /// <summary>
        /// Deletes every file the folder lists. delete catches its own errors, so a file that can't
        /// be removed does not stop the rest; only a failure to list the folder reaches this
        /// handler.
        /// </summary>
        static public void clearFolder(String folder)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.clearFolder( {0} )", folder));
            try
            {
                foreach (String name in SOLNOTECFile.List(folder, "*"))
                {
                    SOLNOTECLicenseFiles.delete(folder, name);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.clearFolder()", ex);
            }
        }

        /// <summary>
        /// Example: sku X with key ab-12, id 'id 7' and version 'v1.2' gives AB-12~X~id7~1.2.
        /// </summary>
        static public string entryName(string sku, string key, string id = "", string version = "", string bundle = "")
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.entryName( {0}, {1}, {2}, {3} )", sku, id, version, bundle));
            return assembleName(fileKey(key), sku, id, version, bundle);
        }

        /// <summary>
        /// Fields are dropped only from the end. A later field that is present forces the earlier
        /// ones in as empty, so a bundle with no id or version gives key~sku~~~bundle, and a
        /// version without an id gives key~sku~~version.
        /// </summary>
        static private string assembleName(string key, string sku, string id, string version, string bundle)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.assembleName( {0}, {1}, {2}, {3} )", sku, id, version, bundle));

            // sku goes in unfiltered, unlike key, id and version. It must not hold cSep, or parse
            // will read the fields back at the wrong positions.
            var name = key + SOLNOTECLicensePaths.cSep + sku;
            var fileId = SOLNOTECLicenseFiles.fileId(id);
            var fileVersion = SOLNOTECLicenseFiles.fileVersion(version);
            // A bundle not listed in cBundles is left out of the name entirely.
            var bundle2 = SOLNOTECLicenseFiles.isBundle(bundle) ? bundle : string.Empty;
            if (bundle2 != string.Empty)
            {
                return name + SOLNOTECLicensePaths.cSep + fileId + SOLNOTECLicensePaths.cSep + fileVersion + SOLNOTECLicensePaths.cSep + bundle2;
            }
            if (fileVersion != string.Empty)
            {
                return name + SOLNOTECLicensePaths.cSep + fileId + SOLNOTECLicensePaths.cSep + fileVersion;
            }
            if (fileId != string.Empty)
            {
                return name + SOLNOTECLicensePaths.cSep + fileId;
            }
            return name;
        }

        /// <summary>
        /// Keeps only digits and dots, in order, up to 16 of them, so 'v 1.2-beta3' becomes 1.23.
        /// An empty or null version gives an empty string.
        /// </summary>
        static public string fileVersion(string version)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.fileVersion()"));
            var format = string.Empty;
            var full = (version ?? string.Empty).Trim();
            for (int i = 0; i < full.Length; i++)
            {
                var ch = full[i];
                // The length is checked before each character is added, so the loop stops once 16
                // characters are kept, however long the input is.
                if (format.Length == 16)
                {
                    break;
                }
                if ((ch == '.') || ((ch >= '0') && (ch <= '9')))
                {
                    format += ch.ToString();
                }
            }

            return format;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, up to 32 of them, with case unchanged. Separators,
        /// spaces and all other characters are dropped.
        /// </summary>
        static public string fileId(string id)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.fileId()"));
            var format = string.Empty;
            var full = (id ?? string.Empty).Trim();
            for (int i = 0; i < full.Length; i++)
            {
                var ch = full[i];
                if (format.Length == 32)
                {
                    break;
                }
                if (((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'Z')) || ((ch >= 'a') && (ch <= 'z')))
                {
                    format += ch.ToString();
                }
            }

            return format;
        }

        /// <summary>
        /// After trimming and uppercasing, a key over 64 characters, or one with anything other
        /// than dashes, digits and A to F, is marked invalid. So lowercase hex passes, but the
        /// letters G to Z do not.
        /// </summary>
        static public string fileKey(string key)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.fileKey()"));
            var format = (key ?? string.Empty).Trim().ToUpper();
            if (format == string.Empty)
            {
                return SOLNOTECLicensePaths.cNoKey;
            }
            else if (format.Length > 64)
            {
                return SOLNOTECLicensePaths.cBadKey;
            }
            foreach (var ch in format)
            {
                if ((ch == '-') || ((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'F')))
                {
                }
                else
                {
                    return SOLNOTECLicensePaths.cBadKey;
                }
            }

            return format;
        }

        static public string freeName(string sku, string id = "", string version = "")
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.freeName( {0}, {1}, {2} )", sku, id, version));
            // FREE is used as given without passing through fileKey, and a free name never carries
            // a bundle.
            return assembleName(SOLNOTECLicensePaths.cFreeKey, sku, id, version, string.Empty);
        }

        static public bool isFree(SkuKey sk)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.isFree( {0} )", sk.sku));
            // A free entry needs both the entry shape and a key equal to FREE, compared
            // case-sensitively. parse keeps the key exactly as written in the name.
            return sk.isEntry && string.Equals(sk.key, SOLNOTECLicensePaths.cFreeKey, StringComparison.Ordinal);
        }

        static public string siteName(string key)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.siteName()"));
            return SOLNOTECLicenseFiles.entryName(SOLNOTECLicensePaths.cSiteSku, key);
        }

        static public bool isBundle(string bundle)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.isBundle( {0} )", bundle));
            // Membership is an exact, case-sensitive match against cBundles.
            return ! string.IsNullOrEmpty(bundle) && Array.IndexOf(SOLNOTECLicensePaths.cBundles, bundle) >= 0;
        }

        static public string bundleSku(string bundle)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.bundleSku( {0} )", bundle));
            return SOLNOTECLicenseFiles.isBundle(bundle) ? SOLNOTECLicensePaths.cBundlePrefix + bundle : string.Empty;
        }

        /// <summary>
        /// Inverse of bundleSku. The sku must equal cBundlePrefix plus a listed bundle exactly;
        /// otherwise the result is empty.
        /// </summary>
        static public string bundleOfSku(string sku)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.bundleOfSku( {0} )", sku));
            foreach (var bundle in SOLNOTECLicensePaths.cBundles)
            {
                if (string.Equals(sku, SOLNOTECLicensePaths.cBundlePrefix + bundle, StringComparison.Ordinal))
                {
                    return bundle;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// For a name not in cBundles the sku is empty, so the result is the key followed by the
        /// separator and nothing after it.
        /// </summary>
        static public string bundleName(string bundle, string key)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.bundleName( {0} )", bundle));
            return SOLNOTECLicenseFiles.entryName(SOLNOTECLicenseFiles.bundleSku(bundle), key);
        }

        static public void writeFlag(string folder, string name)
        {            
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.writeFlag( {0}, {1} )", folder, name));
            write(folder, name);
        }

        /// <summary>
        /// An existing file is left untouched. Otherwise an empty file is written atomically, so
        /// only the file's presence carries the flag.
        /// </summary>
        static private void write(String folder, String name)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.write( {0}, {1} )", folder, name));
            try
            {
                if (SOLNOTECFile.Exists(folder, name))
                {
                    return;
                }
                SOLNOTECFile.WriteAtomic(folder, name, string.Empty);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.write()", ex);
            }
        }

        static public void delete(String folder, String name)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.delete( {0}, {1} )", folder, name));
            try
            {
                SOLNOTECFile.Delete(folder, name);
            }   
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.delete()", ex);
            }
        }
        
        /// <summary>
        /// Reverses assembleName on a bare file name. Two to five cSep-separated fields make an
        /// entry, read in order as key, sku, id, version and bundle. Any other count, including a
        /// name with no separator, comes back as a non-entry whose sku is the whole name, so flag
        /// files such as ALL have isEntry false.
        /// </summary>
        static public SkuKey parse(string name) {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.parse( {0} )", name));

            var name2 = name ?? string.Empty;
            
        	var parts = name2.Split(SOLNOTECLicensePaths.cSep);
            var entry = parts.Length >= 2 && parts.Length <= 5;
            SkuKey result = new SkuKey();
            result.sku = entry ? parts[1] : name2;
            // NO-KEY reads back as an empty key, while INVALID-KEY and FREE stay as written.
            result.key = entry && parts[0] != SOLNOTECLicensePaths.cNoKey ? parts[0] : string.Empty;
            result.id = entry && parts.Length >= 3 ? parts[2] : string.Empty;
            result.version = entry && parts.Length >= 4 ? parts[3] : string.Empty;
            result.bundle = entry && parts.Length == 5 ? parts[4] : string.Empty;
            result.isEntry = entry;
            return result;
        }
        
        /// <summary>
        /// Parses every name the folder lists. On a listing failure the error is reported, and the
        /// entries gathered so far are returned, which may be none.
        /// </summary>
        static public System.Collections.Generic.List<SkuKey> list(string folder) {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.list( {0} )", folder));
            var result = new System.Collections.Generic.List<SkuKey>();
            try
            {
                foreach (String name in SOLNOTECFile.List(folder, "*"))
                {
                    result.Add(parse(name));
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.list()", ex);
            }
            
            return result;
        }

        static public string driverVersion(System.Reflection.Assembly assembly) {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.driverVersion()"));

            // Needs exactly four dot-separated numbers of 1 to 7 digits inside Version tags.
            // Anything else, or a missing manifest, gives an empty string.
            var match = System.Text.RegularExpressions.Regex.Match(manifest(assembly), @"<Version>([0-9]{1,7}\.[0-9]{1,7}\.[0-9]{1,7}\.[0-9]{1,7})</Version>");
            if ( ! match.Success ) {
                return string.Empty;
            }

            return match.Groups[1].Value;
        }
        
        static public bool? licenseRequired(System.Reflection.Assembly assembly) {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.licenseRequired()"));

            // Null means the manifest has no LicenseEnabled tag holding true or false, so the
            // caller chooses the default. The tag and the value match regardless of case.
            var match = System.Text.RegularExpressions.Regex.Match(manifest(assembly), 
            "<LicenseEnabled>(true|false)</LicenseEnabled>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if ( ! match.Success ) {
                return null;
            }
            
            return string.Equals(match.Groups[1].Value, "true", StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Returns the text of the first embedded resource whose name ends with the assembly's name
        /// plus .manifest.xml, ignoring case. It returns an empty string when no resource matches
        /// or reading fails.
        /// </summary>
        static private string manifest(System.Reflection.Assembly assembly) {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.manifest()"));

            try {
            	var suffix = assembly.GetName().Name + ".manifest.xml";
            	foreach ( var name in assembly.GetManifestResourceNames() ) {
            		if ( name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ) {
            			var stream = assembly.GetManifestResourceStream(name);
            			try {
            				// A missing stream makes the StreamReader constructor throw, and the
            				// outer handler reports it. The finally block disposes whatever stream
            				// was opened.
            				using ( var reader = new StreamReader(stream) ) {
            					return reader.ReadToEnd();
            				}
            			} finally {
            				if ( stream != null ) {
            					stream.Dispose();
            				}
            			}
            		}
            	}
            } catch (Exception ex) {
                onException?.Invoke("SOLNOTECLicenseFiles.manifest()", ex);
            }

        	return string.Empty;
        }
        

        static public bool isDevelopment()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.isDevelopment()"));
            try
            {
                // Development mode depends only on whether the development flag file exists in the
                // root folder; its contents are not read.
                return SOLNOTECFile.Exists(SOLNOTECLicensePaths.cRoot, SOLNOTECLicensePaths.cDevelopment);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.isDevelopment()", ex);
            }

            return false;
        }

        /// <summary>
        /// True when the folder holds a file named after the sku or the shared ALL file, so ALL
        /// switches every sku on at once. Errors give false.
        /// </summary>
        static public bool flagExists(string folder, string sku)
        {
            onConsole?.Invoke(string.Format("SOLNOTECLicenseFiles.flagExists( {0}, {1} )", folder, sku));
            try
            {
                if (SOLNOTECFile.Exists(folder, sku))
                {
                    return true;
                }
                else if (SOLNOTECFile.Exists(folder, SOLNOTECLicensePaths.cAll))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECLicenseFiles.flagExists()", ex);
            }

            return false;
        }

    }

public static class SOLNOTECLicenseKey {
    	static public Action<string> onConsole;
        static public Action<string, Exception> onException;

        /// <summary>
        /// Reads the MAC of adapter 0, trimmed and uppercased so that getKey gets the same text
        /// whatever case the platform returns. An empty result means none could be read.
        /// </summary>
        static public string MAC()
            {
                onConsole?.Invoke(string.Format("SOLNOTECLicenseKey.MAC()"));
                try
                {
                    var MAC = (CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0) ?? string.Empty).Trim().ToUpperInvariant();
                    if (MAC == string.Empty)
                    {
                        onConsole?.Invoke("SOLNOTECLicenseKey.MAC() - none could be read");
                    }

                    return MAC;
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECLicenseKey.MAC()", ex);

                    return string.Empty;
                }
            }

            /// <summary>
            /// Any exception gives an empty string rather than a key. That includes a null dll or
            /// mac, or a digest shorter than 28 characters.
            /// </summary>
            static public string getKey(string dll, string mac)
            {
                onConsole?.Invoke(string.Format("SOLNOTECLicenseKey.getKey( {0} )", dll));

                try
                {
                	return asKeytext(asDigest(dll, mac));
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECLicenseKey.getKey()", ex);
                }

                return string.Empty;
            }

        static private string asDigest(string dll, string mac) {
			onConsole?.Invoke(string.Format("SOLNOTECLicenseKey.asDigest( {0} )", dll));

        	// Both parts are uppercased, so the key does not depend on the case of the module name
        	// or the MAC, and a backslash joins them.
        	var combined = dll.ToUpperInvariant() + "\\" + mac.ToUpperInvariant();
                // Little-endian UTF-16 without a byte order mark. Each char takes exactly two
                // bytes, so the buffer below is filled to its end.
                var count = new System.Text.UnicodeEncoding(false, false).GetEncoder();
                var token = new byte[combined.Length * 2 ];
                count.GetBytes(combined.ToCharArray(), 0, combined.Length, token, 0, true);
                
                return SOLNOTEC.Support.CPLLCMD5.computeHex(token, true);
        }
        
        /// <summary>
        /// Takes the first 28 digest characters in seven groups of four, joined by six dashes,
        /// giving a 34-character text shaped xxxx-xxxx-xxxx-xxxx-xxxx-xxxx-xxxx. Characters past
        /// the 28th are ignored.
        /// </summary>
        static private string asKeytext(string digest) {
			onConsole?.Invoke(string.Format("SOLNOTECLicenseKey.asKeytext()"));

        	var format = new StringBuilder();
        	for ( int dashAt = 0; dashAt < 28; dashAt += 4 ) {
        		int at = 0;
                for (at = dashAt; at < 4+dashAt; at++)
                {
                    format.Append(digest[at]);
                }
                
                // After the seventh group, at reaches 28. Breaking here keeps a dash from trailing
                // the last group.
                if ( at == 28 ) {
                	break;
                }

                format.Append('-');
        	}
                    
            return format.ToString();
        }

     }

/*
            Folders, names and key markers the license files use
*/
    public static class SOLNOTECLicensePaths
    {
        /// <summary>
        /// Prefix shared by bundle skus and the site sku. bundleOfSku relies on it to tell a bundle
        /// sku from a plain one.
        /// </summary>
        public const string cBundlePrefix = "SOLNOTEC.SOLNOTEC.";
        public const string cToolkit = "Toolkit";
        public const char   cSep      = '~';
		public static readonly string[] cBundles = { "Toolkit" };
        public const string cRoot    = "/user/Data/ThirdParty/SOLNOTEC";

        public const string cExtensions = "/user/Data/ThirdParty/SOLNOTEC/extensions";

        public const string cForce = "/user/Data/ThirdParty/SOLNOTEC/force";
        
        public const string cDebug = "/user/Data/ThirdParty/SOLNOTEC/debug";

        public const string cDevelopment = "SOLNOTEC.Development.flag";

        public const string cSiteSku = SOLNOTECLicensePaths.cBundlePrefix + "Site";

        /// <summary>
        /// Flag file name that flagExists and the debug switch treat as applying to everything.
        /// </summary>
        public const string cAll = "ALL";
        
        public const string cBadKey = "INVALID-KEY";

        public const string cNoKey = "NO-KEY";

        public const string cFreeKey = "FREE";
    }
}
