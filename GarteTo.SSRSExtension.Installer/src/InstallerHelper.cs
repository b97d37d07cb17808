/*
 * Does the file and XML work for one report server instance, whose server folder is SqlPath joined
 * with ReportServer. Install copies the two add-on assemblies from the source folder into the bin
 * folder, adds a render extension entry to rsreportserver.config, and adds a code group to
 * rssrvpolicy.config. Uninstall deletes those files and removes those entries. CheckInstallation
 * reads the same places to set an RsItem's flag and status. Install and Uninstall trap every
 * exception and return false, so steps done before a failure stay in place.
 */
using System;
using System.IO;
using System.Xml;

namespace GarteTo.SSRSExtension.Installer
{
    internal class InstallerHelper
    {
        /// <summary>
        /// sourcePath is the folder holding the assemblies to copy. Both callers pass the
        /// inventory's AssemblyPath.
        /// </summary>
        public InstallerHelper(string sourcePath)
        {
            this._sourcePath = sourcePath;
        }

        /// <summary>
        /// The rendering assembly's presence sets IsExtensionInstalled, and CheckInstallStatus then
        /// grades the config files. The final check forces NotInstalled whenever the assembly is
        /// missing, so Installed or Corrupted only appear with the assembly present. Example:
        /// assembly present, render entry present, policy group missing gives Corrupted.
        /// </summary>
        public static void CheckInstallation(RsItem rsItem)
        {
            //Set the variables frist
            rsItem.IsExtensionInstalled = false;
            rsItem.InstallStatus = ExtensionStatusEnum.NotInstalled;

            string targetBinPath = Path.Combine(rsItem.SqlPath, RootFolder + "\\bin");

            //check if the file exists. If so then the extension is installed
            if (File.Exists(Path.Combine(targetBinPath, RenderingAssembly)))
                rsItem.IsExtensionInstalled = true;

            // Throws if either config file can't be loaded. The RsWatcher caller catches this and
            // drops the instance.
            InstallerHelper.CheckInstallStatus (rsItem);

            if (!rsItem.IsExtensionInstalled)
                rsItem.InstallStatus = ExtensionStatusEnum.NotInstalled;
        }

        public bool Install(RsItem rsItem)
        {
            try
            {
                string targetBinPath = Path.Combine(rsItem.SqlPath, RootFolder + "\\bin");

                // Each assembly is copied only when it is absent, so rerunning on a Corrupted
                // instance keeps the existing files and rewrites only the config entries.
                if (!File.Exists(Path.Combine(targetBinPath, RenderingAssembly)))
                    File.Copy(Path.Combine(this._sourcePath, RenderingAssembly), Path.Combine(targetBinPath, RenderingAssembly));
                if (!File.Exists(Path.Combine(targetBinPath, LinkAssembly)))
                    File.Copy(Path.Combine(this._sourcePath, LinkAssembly), Path.Combine(targetBinPath, LinkAssembly));

                // Runs after the copies, so a failed copy skips the config changes and returns
                // false.
                ModifyConfigurationFiles(true, rsItem);
            }
            catch
            { 
                return false;
            }

            return true;
        }

        public bool Uninstall(RsItem rsItem)
        {
            try
            {
                string targetBinPath = Path.Combine(rsItem.SqlPath, RootFolder + "\\bin");

                // A missing file is not an error, so uninstalling a partly installed instance
                // still reaches the config cleanup.
                if (File.Exists(Path.Combine(targetBinPath, RenderingAssembly)))
                    File.Delete(Path.Combine(targetBinPath, RenderingAssembly));
                if (File.Exists(Path.Combine(targetBinPath, LinkAssembly)))
                    File.Delete(Path.Combine(targetBinPath, LinkAssembly));
                
                // If a file delete throws, the config entries stay and false is returned.
                ModifyConfigurationFiles(false, rsItem);
                
            }
            catch
            {
                return false;
            }

            return true;
        }

        #region Private methods

        /// <summary>
        /// Starts at Corrupted and moves to Installed if rsreportserver.config has the XAML render
        /// entry. The policy check then keeps Installed if the code group is found, or sets
        /// Corrupted if it is missing under an existing FirstMatchCodeGroup. If the Render node or
        /// the first-match group is absent, that file leaves the status as it was. Example: policy
        /// group present but render entry missing stays Corrupted.
        /// </summary>
        private static void CheckInstallStatus (RsItem rsItem)
        {
            rsItem.InstallStatus = ExtensionStatusEnum.Corrupted;
            string targetRootPath = Path.Combine (rsItem.SqlPath, RootFolder);

            //Load the configuration
            XmlDocument xDocumentConfig = new XmlDocument();
            XmlDocument xDocumentPolicy = new XmlDocument();

            //Load the configuration
            xDocumentConfig.Load(Path.Combine(targetRootPath, ConfigFile));

            XmlElement elem = xDocumentConfig.DocumentElement.SelectSingleNode(InstallerHelper.ExtensionXPath) as XmlElement;
            if (elem != null)
            {
                // The XAML literal must equal ExtensionName, which CreateExtensionElement writes,
                // or installed entries won't be found.
                XmlElement oldEntry = elem.SelectSingleNode("Extension[@Name='XAML']") as XmlElement;
                if (oldEntry != null)
                    rsItem.InstallStatus = ExtensionStatusEnum.Installed;
            }

            xDocumentPolicy.Load(Path.Combine(targetRootPath, InstallerHelper.PolicyFile));

            elem = xDocumentPolicy.DocumentElement.SelectSingleNode(InstallerHelper.PolicyCodeGroupXPath) as XmlElement;
            if (elem != null)
            {
                XmlElement firstMatchCodeGroup = elem.SelectSingleNode("CodeGroup[@class='FirstMatchCodeGroup']") as XmlElement;
                if (firstMatchCodeGroup != null)
                {
                    XmlElement oldEntry = firstMatchCodeGroup.SelectSingleNode(string.Format("CodeGroup[@Name='{0}']", InstallerHelper.PolicyCodeGroupName)) as XmlElement;
                    if (oldEntry != null)
                    {
                        //check if the install status is corrupted -> in this case no changes on installstatus
                        if (rsItem.InstallStatus != ExtensionStatusEnum.Corrupted)
                            rsItem.InstallStatus = ExtensionStatusEnum.Installed;
                    }
                    else
                        rsItem.InstallStatus = ExtensionStatusEnum.Corrupted;
                }
            }
        }

        /// <summary>
        /// Both files are handled alike: remove any existing entry, then append a fresh one when
        /// appendFlag is true. Install therefore replaces rather than duplicates, and uninstall
        /// only removes. Each document is saved even when its parent node was not found and nothing
        /// changed.
        /// </summary>
        private void ModifyConfigurationFiles(bool appendFlag, RsItem rsItem)
        {
            string targetRootPath = Path.Combine (rsItem.SqlPath, RootFolder);

            //Load the configuration
            XmlDocument xDocumentConfig = new XmlDocument();
            XmlDocument xDocumentPolicy = new XmlDocument();

            //Load the configuration
            xDocumentConfig.Load(Path.Combine(targetRootPath, ConfigFile));

            XmlElement elem = xDocumentConfig.DocumentElement.SelectSingleNode(InstallerHelper.ExtensionXPath) as XmlElement;
            if (elem != null)
            {
                //remove the existing item
                XmlElement oldEntry = elem.SelectSingleNode("Extension[@Name='XAML']") as XmlElement;
                if (oldEntry != null)
                    elem.RemoveChild(oldEntry);

                //add the new node only if the appendFlag = true
               if (appendFlag)
                    elem.AppendChild(CreateExtensionElement(xDocumentConfig));
            }
            // The config file is saved before the policy file is loaded, so a failure in the
            // policy step leaves the config change in place.
            xDocumentConfig.Save(Path.Combine (targetRootPath, InstallerHelper.ConfigFile));


            //Load the configuration
            xDocumentPolicy.Load(Path.Combine(targetRootPath, InstallerHelper.PolicyFile));

            elem = xDocumentPolicy.DocumentElement.SelectSingleNode(InstallerHelper.PolicyCodeGroupXPath) as XmlElement;
            if (elem != null)
            {
                XmlElement firstMatchCodeGroup = elem.SelectSingleNode("CodeGroup[@class='FirstMatchCodeGroup']") as XmlElement;
                if (firstMatchCodeGroup != null)
                {
                    //remove the existing item
                    XmlElement oldEntry = firstMatchCodeGroup.SelectSingleNode(string.Format("CodeGroup[@Name='{0}']", InstallerHelper.PolicyCodeGroupName)) as XmlElement;
                    if (oldEntry != null)
                        firstMatchCodeGroup.RemoveChild(oldEntry);

                    //add a entry only when the flag is set
                    if (appendFlag)
                        firstMatchCodeGroup.AppendChild(CreatePolicyElement(xDocumentPolicy, rsItem));
                }
            }
            xDocumentPolicy.Save(Path.Combine (targetRootPath, InstallerHelper.PolicyFile));

        }

        /// <summary>
        /// Builds a UnionCodeGroup that grants FullTrust to code whose URL is the full path of the
        /// rendering assembly in this instance's bin folder. The caller appends it inside the first
        /// FirstMatchCodeGroup.
        /// </summary>
        private XmlNode CreatePolicyElement(XmlDocument xDocument, RsItem rsItem)
        {
            //<CodeGroup class="FirstMatchCodeGroup" version="1" Name="GarteToExtensionGodeGroup" Description="">
            //    <IMembershipCondition class="UrlMembershipCondition" version="1" Url="$CodeGen.ReportingServicesConfigDrive$Program Files\Microsoft SQL Server\MSRS10.MSSQLSERVER\Reporting Services\ReportServer\bin\GarteTo.ReportingService.XamlRendering.dll" />
            //    <CodeGroup class="UnionCodeGroup" version="1" Name="GarteToExtensionGodeGroup" Description="" PermissionSetName="FullTrust" />
            //</CodeGroup>

            XmlElement newCodeGroup = xDocument.CreateElement("CodeGroup");
            newCodeGroup.SetAttribute("class", "UnionCodeGroup");
            newCodeGroup.SetAttribute("version", "1");
            newCodeGroup.SetAttribute("Name", PolicyCodeGroupName);
            newCodeGroup.SetAttribute("Description", "");
            newCodeGroup.SetAttribute("PermissionSetName", "FullTrust");

            //get the path where the rendering extension is stored
            string targetBinPath = Path.Combine(rsItem.SqlPath, RootFolder + "\\bin");

            // The Url is built from SqlPath, so it points at the same file that Install copies.
            XmlElement membershipCondition = xDocument.CreateElement("IMembershipCondition");

            membershipCondition.SetAttribute("class", "UrlMembershipCondition");
            membershipCondition.SetAttribute("version", "1");
            membershipCondition.SetAttribute("Url", Path.Combine(targetBinPath, RenderingAssembly));

            newCodeGroup.AppendChild(membershipCondition);

            return newCodeGroup;
        }
        /// <summary>
        /// Visible is written through XmlConvert, giving the XML boolean text "false".
        /// </summary>
        private XmlNode CreateExtensionElement(XmlDocument xDocument)
        {
            //<Extension Name="GarteTo.XAMLRendering" Type="GarteTo.ReportingService.XamlRendering.XamlRenderer,GarteTo.ReportingService.XamlRendering" Visible="False" />
            XmlElement newElem = xDocument.CreateElement("Extension");
            newElem.SetAttribute("Name", this.ExtensionName);
            newElem.SetAttribute("Type", this.ExtensionType);
            newElem.SetAttribute("Visible", XmlConvert.ToString(false));
            return newElem;
        }

        #endregion
        #region Private consts

        /// <summary>
        /// RootFolder and the file names are joined under SqlPath, and the XPaths are evaluated
        /// relative to each file's document element.
        /// </summary>
        private static readonly string RenderingAssembly = "GarteTo.ReportingService.XamlRendering.dll";
        private static readonly string RootFolder = "ReportServer";
        private static readonly string ConfigFile = "rsreportserver.config";
        /// <summary>
        /// Must stay equal to the XAML literal in the XPath lookups of CheckInstallStatus and
        /// ModifyConfigurationFiles.
        /// </summary>
        private readonly string ExtensionName = "XAML";
        private readonly string ExtensionType = "GarteTo.ReportingService.XamlRendering.XamlRenderer,GarteTo.ReportingService.XamlRendering";
        private readonly string LinkAssembly = "GarteTo.Reporting.Silverlight.LinkExtension.dll";
        private static readonly string ExtensionXPath = "Extensions/Render";
        /// <summary>
        /// Used both as the Name written into the new code group and in the lookup that finds it
        /// for removal or status.
        /// </summary>
        private static readonly string PolicyCodeGroupName = "GarteToExtensionGodeGroup";
        private static readonly string PolicyCodeGroupXPath = "mscorlib/security/policy/PolicyLevel/CodeGroup";
        private static readonly string PolicyFile = "rssrvpolicy.config";

        #endregion

        #region Private vars

        private readonly string _sourcePath;

        #endregion
    }
}
