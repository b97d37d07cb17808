using System;

namespace GarteTo.SSRSExtension.Installer
{
    #region Extension Status Enumeration
    /// <summary>
    /// The status of the extension installation
    /// </summary>
    public enum ExtensionStatusEnum
    {
        /// <summary>
        /// The Extension is correctly installed.
        /// </summary>
        Installed,
        /// <summary>
        /// Extension is corrupted. i.e. the entries in rssrvpolicy.config and rsreportserver.config are missing
        /// </summary>
        Corrupted,
        /// <summary>
        /// The Extension is not installed at all.
        /// </summary>
        NotInstalled,
    }

    #endregion
    /// <summary>
    /// Represents an reporting service item of the registry
    /// </summary>
    public class RsItem
    {
        /// <summary>
        /// used for installer to uninstall/install the extension
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// This key identifys an reporting service insatcen in unique way
        /// </summary>
        public string InstanceKey { get; set; }
        /// <summary>
        /// The name used for the instance name, defined during setup
        /// </summary>
        public string InstanceName { get; set; }
        /// <summary>
        /// Indicates where the reporting software is installed
        /// </summary>
        public string SqlPath { get; set; }
        /// <summary>
        /// The version of the installed rs software
        /// </summary>
        public Version Version { get; set; }
        /// <summary>
        /// Indicates if the symple rendering extension is installed
        /// </summary>
        public bool IsExtensionInstalled { get; set; }
        /// <summary>
        /// Indicates the installation state of the extension
        /// </summary>
        public ExtensionStatusEnum InstallStatus { set; get; }
    }
}
