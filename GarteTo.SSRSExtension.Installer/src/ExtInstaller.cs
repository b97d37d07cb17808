/*
 * Hooks the setup's commit and uninstall steps. Both steps scan the registry for report server
 * instances, load the inventory kept beside the installed assembly, and sync the inventory to the
 * scan first. Commit then lets the administrator pick instances in a dialog and saves the
 * inventory afterwards. Uninstall removes the add-on from every found instance and deletes the
 * inventory file.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace GarteTo.SSRSExtension.Installer
{
    [RunInstaller(true)]
    public class ExtInstaller : System.Configuration.Install.Installer
    {
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            RsWatcher rsWatcher = new RsWatcher();
            // The inventory lives in the folder of the installed assembly, taken from the
            // assemblypath context parameter. That same folder is the source of the assemblies
            // copied into each instance.
            InventoryWatcher inventoryWatcher = new InventoryWatcher(Path.GetDirectoryName(this.Context.Parameters["assemblypath"]));
            inventoryWatcher.Sync(rsWatcher.RsItems);

            InstallWindow installWindow = new InstallWindow (){InstallMode = InstallModeEnum.Uninstall, 
                                                               Watcher = rsWatcher, 
                                                               InventoryWatcher = inventoryWatcher};
            installWindow.ShowDialog();

            // Saved only after the dialog closes, so the install and uninstall flags set by the
            // dialog's Apply step are kept.
            inventoryWatcher.Save();
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall (savedState);

            RsWatcher rsWatcher = new RsWatcher();
            InventoryWatcher inventoryWatcher = new InventoryWatcher(Path.GetDirectoryName(this.Context.Parameters["assemblypath"]));
            inventoryWatcher.Sync(rsWatcher.RsItems);

            InstallerHelper helper = new InstallerHelper(inventoryWatcher.AssemblyPath);
            // Each instance is handled on its own: a false result from Uninstall is not checked,
            // and the loop moves on.
            foreach (var item in rsWatcher.RsItems)
                helper.Uninstall(item);

            inventoryWatcher.Delete();

            System.Windows.Forms.MessageBox.Show("Uninstall successfully completed.\r\n\r\nYou have to reboot SSRS to apply the changes.");
        }
    }
}
