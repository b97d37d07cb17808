namespace GarteTo.Framework.Licensing
{
    /// <summary>
    /// Registration key checks of GarteTo licences.
    /// </summary>
    /// <remarks>
    /// No key format is known to this build: no key decodes and no key validates.
    /// </remarks>
    public static class LicensingUtilities
    {
        public static string DecodeLicenseKey(string licenseKey)
        {
            return string.Empty;
        }

        public static bool ValidRegKey(GarteToLicense license, string regKey)
        {
            return false;
        }

        /// <summary>
        /// Returns the licence that <paramref name="regKey"/> grants: the one held, since no key validates.
        /// </summary>
        public static GarteToLicense CheckRegKey(GarteToLicense license, string regKey)
        {
            return license;
        }
    }
}
