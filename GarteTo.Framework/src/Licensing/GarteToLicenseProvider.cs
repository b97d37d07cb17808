using System;
using System.ComponentModel;

namespace GarteTo.Framework.Licensing
{
    /// <summary>
    /// The licence provider of GarteTo components.
    /// </summary>
    /// <remarks>
    /// No registration key is known to this build, so no licence is granted: <see cref="LicenseManager.Validate(Type, object)"/>
    /// fails and the licensed component runs as trial.
    /// </remarks>
    public class GarteToLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }
    }
}
