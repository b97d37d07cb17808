/*
 * Keeps the per-instance install record in an inventory.xml file in the AssemblyPath folder. The
 * constructor loads the file, or writes an empty one when it is missing, so the file exists from
 * construction on. Sync and the flag setters change only the in-memory InventoryRoot, and nothing
 * reaches disk until Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GarteTo.SSRSExtension.Installer
{
    public class InventoryWatcher
    {
        private InventoryRoot _inventory;

        public InventoryWatcher(string assemblyPath)
        {
            AssemblyPath = assemblyPath;
            // Must run after AssemblyPath is set, because the file path is built from it.
            Initialize();
        }

        public string AssemblyPath { get; set; }

        public void Sync(List<RsItem> rsItems)
        {
            _inventory.Sync(rsItems);
        }

        public void Save()
        {
            Serialize(Path.Combine (this.AssemblyPath, "inventory.xml"), this._inventory);
        }

        public void SetInstallFlag(RsItem rsItem)
        {
            _inventory.SetInstallFlag(rsItem);
        }

        public void SetUninstallFlag(RsItem rsItem)
        {
            _inventory.SetUninstallFlag(rsItem);
        }

        private void Initialize ()
        {
            string invFile = Path.Combine (this.AssemblyPath, "inventory.xml");
            if (!File.Exists(invFile))
            {
                this._inventory = new InventoryRoot();
                Serialize(invFile, this._inventory);
            }
            else
                this._inventory = Deserialize(new FileStream(invFile, FileMode.Open, FileAccess.Read));
        }			

        private void Serialize (string filename, InventoryRoot inventory)
        {

            XmlSerializer serializer = new XmlSerializer (typeof (InventoryRoot));

            // Deleting first lets FileMode.CreateNew succeed, since CreateNew throws when the file
            // already exists.
            if (File.Exists (filename))
                File.Delete (filename);

            using (System.IO.Stream stream = new FileStream (filename, FileMode.CreateNew, FileAccess.Write))
                serializer.Serialize (stream, inventory);
        }

        private InventoryRoot Deserialize (System.IO.Stream stream)
        {
            // The using statement disposes the stream opened by the caller, so the file handle is
            // released even if the XML fails to parse.
            using (stream)
            {
                XmlSerializer serializer = new XmlSerializer (typeof (InventoryRoot));
                InventoryRoot invRoot = (InventoryRoot) serializer.Deserialize (stream);
                return invRoot;
            }
        }

        public void Delete ()
        {           
            string invFile = Path.Combine (this.AssemblyPath, "inventory.xml");
            // Any error while deleting is swallowed, so the uninstall step goes on to its message
            // regardless.
            try
            {
                if (File.Exists (invFile))
                    File.Delete (invFile);
            }
            catch
            {}
        }
    }
}
