namespace SOLNOTEC.License
{
    /// <summary>
    /// A licence entry name taken apart (see SOLNOTECLicenseFiles.parse): key~sku~id~version~bundle.
    /// </summary>
    public class SkuKey
    {
        public string sku = string.Empty;
        public string key = string.Empty;
        public string id = string.Empty;
        public string version = string.Empty;
        public string bundle = string.Empty;
        /// <summary>
        /// False when the name was not an entry name; sku then holds the whole name.
        /// </summary>
        public bool isEntry;
    }
}
