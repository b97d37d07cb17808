using System;
using System.ComponentModel;

namespace GarteTo.Framework.Licensing
{
    /// <summary>
    /// A licence of a GarteTo component, given by its registration key.
    /// </summary>
    public class GarteToLicense : License
    {
        public GarteToLicense(string regKey)
        {
            RegKey = regKey;
        }

        public string RegKey { get; private set; }

        /// <summary>
        /// A licence without a registration key is a trial licence.
        /// </summary>
        public bool IsTrial
        {
            get { return string.IsNullOrEmpty(RegKey); }
        }

        /// <summary>
        /// A licence whose key does not validate has expired for <paramref name="type"/>.
        /// </summary>
        public bool IsExpire(Type type)
        {
            return !LicensingUtilities.ValidRegKey(this, RegKey);
        }

        public override string LicenseKey
        {
            get { return RegKey; }
        }

        public override void Dispose()
        {
        }
    }
}
