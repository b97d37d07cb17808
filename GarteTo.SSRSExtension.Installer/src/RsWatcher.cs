/*
 * Finds report server instances in the local machine registry under the SQL Server key. Each value
 * under Instance Names\RS maps an instance name to an instance key, and that key's Setup subkey
 * gives the version, path and product code. Only instances with major version 9 are kept, and each
 * is checked for the add-on before it is listed. The list is built on the first read of RsItems
 * and cached; CollectRsItems rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace GarteTo.SSRSExtension.Installer
{
    /// <summary>
    /// Represetns a registry watcher of the reporting service installation
    /// </summary>
    public class RsWatcher
    {
        #region Private vars

        private List<RsItem> _items;

        private readonly string MSqlMainKey = @"Software\Microsoft\Microsoft SQL Server";

        private readonly string MSqlNamesKey = @"Instance Names\RS";

        private readonly string MSqlRsProductValueKey = "ProductCode";

        private readonly string MSqlRsSetupKey = "Setup";

        private readonly string MSqlRsSQLPathValueKey = "SQLPath";

        private readonly string MSqlRsVersionValueKey = "Version";

        #endregion
        #region Get/Set

        /// <summary>
        /// Collects the Reporting services
        /// </summary>
        public List<RsItem> RsItems { get {
            // The first access scans the registry. Later reads return the same list and objects
            // without scanning again.
            if (this._items == null)
                CollectRsItems();

            return this._items;
        }}

        #endregion
        #region methods

        /// <summary>
        /// Collects all Reporting services installations
        /// </summary>
        public void CollectRsItems()
        {
            // Assigned before the early returns, so a machine without these keys yields an empty
            // list, never null.
            _items = new List<RsItem>();

            RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(MSqlMainKey);
            if (mainKey == null)
                return;

            //Watches the names registry hive
            RegistryKey namesKey = mainKey.OpenSubKey(MSqlNamesKey);
            if (namesKey == null) //if the hive is not existing, then the installation is not valid. abort starting
                return;

            //Get all Reporting Service instances
            string[] valueNames = namesKey.GetValueNames();

            // Instances that fail any check give null and are skipped without stopping the scan.
            foreach (var name in valueNames)
            {
                //Create a reporting service item
                RsItem item = CreateRsItem (mainKey, name, namesKey.GetValue(name));
                //check if the call succeed if not ignore this instance name
                if (item != null)
                    _items.Add(item);               
            }
        }

        /// <summary>
        /// Create an reporting service time from the instance item
        /// </summary>
        /// <param name="mainKey">The main key path of the reporting installation <see cref="MSqlMainKey"/></param>
        /// <param name="valName">The instance naem from the list <see cref="MSqlNamesKey"/></param>
        /// <param name="value">The instance key from the list <see cref="MSqlNamesKey"/></param>
        /// <returns></returns>
        private RsItem CreateRsItem(RegistryKey mainKey, string valName, object value)
        {
            //first try to convert the object into an string
            string instanceKey = value as string;
            // Values that are not strings, such as DWORD values, are skipped.
            if (instanceKey == null)
                return null;

            //Check if the setup Key and version key are available, without valid one, then not valid installation
            RegistryKey setupKey = mainKey.OpenSubKey(string.Format(@"{0}\{1}", instanceKey, MSqlRsSetupKey));
            if (setupKey == null)
                return null;

            //try to create an return value, in case of failures, return null
            try
            {
                // A missing or unparsable Version, a Setup value of another type failing its string
                // cast, and CheckInstallation throwing when a config file can't be loaded: the catch
                // below turns each case into a dropped instance.
                Version vInstance = new Version((string)setupKey.GetValue(MSqlRsVersionValueKey));
                //check if the installation is 2005
                if (vInstance.Major != 9) //sql server 2005
                    return null;

                RsItem rsItem = new RsItem() { InstanceName = valName, 
                                               InstanceKey = instanceKey, 
                                               ProductName = GetProductName((string)setupKey.GetValue(MSqlRsProductValueKey)),
                                               SqlPath = (string)setupKey.GetValue(MSqlRsSQLPathValueKey),
                                               Version = vInstance};
                InstallerHelper.CheckInstallation(rsItem);
                
                return rsItem;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores value and always returns a fixed product name.
        /// </summary>
        private string GetProductName(string value)
        {
            return "Microsoft SQL Reporting Services";

        }

        #endregion
    }
}
