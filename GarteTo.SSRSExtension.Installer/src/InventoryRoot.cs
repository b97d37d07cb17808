/*
 * The XML-serialized inventory: a list of Server records keyed by InstanceKey, each holding
 * whether the add-on is installed there. Sync adds a record for each scanned instance that has
 * none and overwrites IsInstalled from the scan. SetInstallFlag creates a record if needed and
 * sets it true, while SetUninstallFlag only clears an existing record. Records for instances that
 * no longer appear in the scan are kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarteTo.SSRSExtension.Installer
{
    [XmlRoot(ElementName="Inventory")]
    public class InventoryRoot
    {
        private List<InventoryServer> _servers;

        [XmlArray(ElementName="Servers")]
        [XmlArrayItem(ElementName="Server")]

        public List<InventoryServer> Servers
        {
            // Creates the list on first access, so Servers never returns null.
            get
                {
                    if (_servers == null )
                    {
                        _servers = new List<InventoryServer>();
                    }

                    return _servers;
                }
            set
                {
                    _servers = value;
                }
        }


        #region methods

        public void SetInstallFlag(RsItem rsItem)
        {
            InventoryServer server = GetServer(rsItem.InstanceKey);
            if (server == null)
            {
                //create new
                server = new InventoryServer(){ InstanceKey = rsItem.InstanceKey,
                                                InstanceName = rsItem.InstanceName, 
                                                SqlPath = rsItem.SqlPath,
                                                Version = rsItem.Version.ToString()};
                this.Servers.Add(server);
            }
            // Set after the lookup, so an existing record is updated in place rather than
            // duplicated.
            server.IsInstalled = true;        
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive match. It returns the first hit, so a
        /// duplicate key later in the list is never reached.
        /// </summary>
        private InventoryServer GetServer(string instanceKey)
        {
                foreach (InventoryServer server in Servers)
                {
                    if (server.InstanceKey == instanceKey)
                        return server;
                }
                //for return server is null
                return null;
            
        }

        public void Sync(List<RsItem> rsItems)
        {
            InventoryServer srvItem;

            foreach (var rsr in rsItems)
            {
                // Example: one scanned instance is recorded as installed but now lacks the
                // assembly, so its IsInstalled becomes false; another scanned instance has no
                // record, so it gets a new record with its scanned state.
                srvItem = GetServer(rsr.InstanceKey);
                //if the item is not added to the the inventory -> create new
                    if (srvItem == null)
                    {
                        srvItem = new InventoryServer(){InstanceKey = rsr.InstanceKey,
                                                        InstanceName = rsr.InstanceName, 
                                                        SqlPath = rsr.SqlPath,
                                                        Version = rsr.Version.ToString()};
                        this.Servers.Add(srvItem);
                    }

                    // update inventory
                    srvItem.IsInstalled = rsr.IsExtensionInstalled;
            }
        }


        public void SetUninstallFlag(RsItem rsItem)
        {
            InventoryServer server = GetServer(rsItem.InstanceKey);
            // An instance without a record is left unrecorded rather than added as not installed.
            if (server != null)
                server.IsInstalled = false;
        }
        #endregion
    }
}
