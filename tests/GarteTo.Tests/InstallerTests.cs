/*
 * Drives the extension installer against two report server instances laid out in a temporary
 * folder and registered in the registry file that MONO_REGISTRY_PATH names. The Instances fixture
 * is built once for the "installer" collection. Each test then changes state through
 * InstallerHelper or through the Windows Forms dialog that ExtInstaller.Commit shows. Dispose
 * uninstalls everything and deletes inventory.xml, so every test starts with no installs. Drive
 * runs a setup step while a timer answers the dialog, and IsInstalled judges the result from files
 * and both config files.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using GarteTo.SSRSExtension.Installer;
using Microsoft.Win32;
using Xunit;

namespace GarteTo.Tests
{
    /// <summary>Two stand-in report server instances in the registry that the test run names (MONO_REGISTRY_PATH).</summary>
    public sealed class Instances
    {
        public Instances()
        {
            // A new GUID-named folder keeps the instance folders of each run apart.
            string root = Path.Combine(Path.GetTempPath(), "instances-" + Guid.NewGuid().ToString("N"));
            // The report server tool lays out and registers the instances under root. WaitForExit
            // ensures they exist before the paths below are used.
            Repository.Start(Repository.ReportServer, "setup \"" + root + "\"", Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")).WaitForExit();
            // First and Second are the ReportServer folders of MSSQLSERVER and REPORTS2.
            // IsInstalled looks for bin, rsreportserver.config and rssrvpolicy.config under them.
            First = Path.Combine(root, "MSRS.MSSQLSERVER", "Reporting Services", "ReportServer");
            Second = Path.Combine(root, "MSRS.REPORTS2", "Reporting Services", "ReportServer");
            // Setup is the folder the installer works from. It holds the two extension assemblies
            // it copies into instances, and later inventory.xml.
            Setup = Path.Combine(root, "setup");
            Directory.CreateDirectory(Setup);
            foreach (string file in new[] { "GarteTo.ReportingService.XamlRendering.dll", "GarteTo.Reporting.Silverlight.LinkExtension.dll" })
                File.Copy(Repository.Path("hosts/Installer/bin/" + file), Path.Combine(Setup, file));
        }

        public string First { get; private set; }
        public string Second { get; private set; }

        /// <summary>The folder of the installed assembly, with the assemblies that the setup copies.</summary>
        public string Setup { get; private set; }
    }

    /// <summary>
    /// xUnit builds one Instances for all test classes in the "installer" collection and passes
    /// that same object to each constructor.
    /// </summary>
    [CollectionDefinition("installer")]
    public class InstallerCollection : ICollectionFixture<Instances>
    {
    }

    [Collection("installer")]
    public class InstallerTests : IDisposable
    {
        private readonly Instances _instances;

        public InstallerTests(Instances instances)
        {
            _instances = instances;
        }

        /// <summary>
        /// Runs after each test. It uninstalls from every instance the registry scan finds,
        /// whatever that instance's state, then drops the inventory so the next dialog starts
        /// fresh. File.Delete does nothing when the file is absent.
        /// </summary>
        public void Dispose()
        {
            foreach (RsItem item in new RsWatcher().RsItems)
                new InstallerHelper(_instances.Setup).Uninstall(item);
            File.Delete(Path.Combine(_instances.Setup, "inventory.xml"));
        }

        /// <summary>
        /// assemblypath points into Setup. That is the folder where these tests read inventory.xml
        /// and where the assemblies to copy lie.
        /// </summary>
        private ExtInstaller Installer()
        {
            var installer = new ExtInstaller { Context = new InstallContext() };
            installer.Context.Parameters["assemblypath"] = Path.Combine(_instances.Setup, "GarteTo.SSRSExtension.Installer.dll");
            return installer;
        }

        /// <summary>Runs a setup step; once its dialog shows, does what <paramref name="act"/> says on it, and closes every message box.</summary>
        private static void Drive(Action step, Action<InstallWindow, ListView> act)
        {
            // acted makes act run for the first visible dialog only, since the timer keeps ticking
            // for as long as step runs.
            bool acted = false;
            // A Windows Forms timer ticks through the thread's message loop. So its ticks arrive
            // while step is running the dialog, at most every 100 milliseconds.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The open forms are copied to a list first, because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var window = form as InstallWindow;
                    // Every form other than the install dialog is closed, so step does not wait on
                    // it.
                    if (window == null)
                        form.Close();
                    else if (!acted && window.Visible)
                    {
                        acted = true;
                        // BeginInvoke queues act to run after this tick handler returns, on the
                        // dialog's thread. The checks and clicks then happen as ordinary messages
                        // of its loop.
                        window.BeginInvoke(new Action(() => act(window, (ListView)window.Controls["listView1"])));
                    }
                }
            };
            timer.Start();
            try
            {
                step();
            }
            finally
            {
                // Stopping in finally, even when step throws, keeps later ticks away from the
                // forms of another test.
                timer.Stop();
            }
        }

        private static void Click(InstallWindow window, string button)
        {
            ((Button)window.Controls[button]).PerformClick();
        }

        private static ListViewItem Row(ListView list, string instance)
        {
            // Single throws when no row, or more than one row, shows the instance name.
            return list.Items.Cast<ListViewItem>().Single(i => i.Text == instance);
        }

        private static bool IsInstalled(string reportServer)
        {
            // An instance counts as installed only when all four hold. Both assemblies must be in
            // bin, rsreportserver.config must have an Extension named XAML with the renderer's
            // type, and rssrvpolicy.config must have the code group.
            return File.Exists(Path.Combine(reportServer, "bin", "GarteTo.ReportingService.XamlRendering.dll"))
                && File.Exists(Path.Combine(reportServer, "bin", "GarteTo.Reporting.Silverlight.LinkExtension.dll"))
                && XElement.Load(Path.Combine(reportServer, "rsreportserver.config")).Descendants("Extension").Any(e => (string)e.Attribute("Name") == "XAML"
                    && (string)e.Attribute("Type") == "GarteTo.ReportingService.XamlRendering.XamlRenderer,GarteTo.ReportingService.XamlRendering")
                && CodeGroup(reportServer) != null;
        }

        private static XElement CodeGroup(string reportServer)
        {
            // SingleOrDefault gives null when the group is absent and throws if the group appears
            // twice.
            return XElement.Load(Path.Combine(reportServer, "rssrvpolicy.config")).Descendants("CodeGroup").SingleOrDefault(c => (string)c.Attribute("Name") == "GarteToExtensionGodeGroup");
        }

        private XElement Inventory()
        {
            return XElement.Load(Path.Combine(_instances.Setup, "inventory.xml"));
        }

        [Fact]
        public void TheScanSkipsAnInstanceWithoutAVersionAndAFreshInventoryRecordsTheOthers()
        {
            RegistryKey server = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Microsoft SQL Server");
            try
            {
                // Adds a third RS instance, NOVERSION, with a setup key but no version value, and
                // expects Sync to leave it out.
                server.CreateSubKey(@"Instance Names\RS").SetValue("NOVERSION", "MSRS.NOVERSION");
                // SQLPath reuses the first instance's existing folder, the parent of ReportServer,
                // so only the missing version sets NOVERSION apart.
                server.CreateSubKey(@"MSRS.NOVERSION\Setup").SetValue("SQLPath", Path.GetDirectoryName(_instances.First));
                var inventory = new InventoryRoot();
                inventory.Sync(new RsWatcher().RsItems);
                Assert.Equal(new[] { "MSSQLSERVER", "REPORTS2" }, inventory.Servers.Select(s => s.InstanceName).OrderBy(n => n));
            }
            finally
            {
                // Both entries are removed even on failure, so later scans in this collection
                // again see exactly two instances.
                server.OpenSubKey(@"Instance Names\RS", true).DeleteValue("NOVERSION");
                server.DeleteSubKeyTree("MSRS.NOVERSION");
            }
        }

        [Fact]
        public void CommitListsTheInstancesAndApplyInstallsTheCheckedOnes()
        {
            string[][] rows = null;
            Drive(() => Installer().Commit(new Hashtable()), (window, list) =>
            {
                // Rows are sorted by instance name, so rows[0] is MSSQLSERVER. Each row becomes
                // its subitem texts: name, state, version and folder.
                rows = list.Items.Cast<ListViewItem>().OrderBy(i => i.Text).Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
                // Checking the row and clicking op_Install applies the choice while Commit still
                // waits on the dialog.
                Row(list, "MSSQLSERVER").Checked = true;
                Click(window, "op_Install");
            });
            // The folder column shows the instance folder, the parent of ReportServer, not
            // ReportServer itself.
            Assert.Equal(new[] { "MSSQLSERVER", "NotInstalled", "9.0.1399.6", Path.GetDirectoryName(_instances.First) }, rows[0]);
            Assert.Equal("REPORTS2", rows[1][0]);
            Assert.True(IsInstalled(_instances.First));
            Assert.False(IsInstalled(_instances.Second));
            // The code group's membership Url names the renderer assembly in bin. Backslashes
            // become slashes so the comparison holds with either separator.
            Assert.Equal(Path.Combine(_instances.First, "bin", "GarteTo.ReportingService.XamlRendering.dll"), ((string)CodeGroup(_instances.First).Element("IMembershipCondition").Attribute("Url")).Replace('\\', '/'));
            // The inventory keys Server elements by a name attribute and records IsInstalled as
            // the text "true" or "false".
            Assert.Equal("true", Inventory().Descendants("Server").Single(s => (string)s.Attribute("name") == "MSSQLSERVER").Element("IsInstalled").Value);
        }

        [Fact]
        public void AnInstalledInstanceShowsCheckedAndUncheckingItUninstallsIt()
        {
            // Installing through the helper first makes the dialog open with this row already
            // checked and marked Installed.
            new InstallerHelper(_instances.Setup).Install(new RsWatcher().RsItems.Single(i => i.InstanceName == "MSSQLSERVER"));
            string status = null;
            Drive(() => Installer().Commit(new Hashtable()), (window, list) =>
            {
                ListViewItem row = Row(list, "MSSQLSERVER");
                // Read inside the act, while the dialog still shows the row.
                status = row.Checked + " " + row.SubItems[1].Text;
                row.Checked = false;
                Click(window, "op_Install");
            });
            Assert.Equal("True Installed", status);
            Assert.False(IsInstalled(_instances.First));
            Assert.Equal("false", Inventory().Descendants("Server").Single(s => (string)s.Attribute("name") == "MSSQLSERVER").Element("IsInstalled").Value);
        }

        [Fact]
        public void ACorruptedInstanceIsInstalledAgainOnApply()
        {
            // After a full install, only the code group is removed from rssrvpolicy.config. The
            // other pieces stay in place, and the dialog reports that state as Corrupted.
            new InstallerHelper(_instances.Setup).Install(new RsWatcher().RsItems.Single(i => i.InstanceName == "REPORTS2"));
            XElement policy = XElement.Load(Path.Combine(_instances.Second, "rssrvpolicy.config"));
            policy.Descendants("CodeGroup").Single(c => (string)c.Attribute("Name") == "GarteToExtensionGodeGroup").Remove();
            policy.Save(Path.Combine(_instances.Second, "rssrvpolicy.config"));
            string status = null;
            Drive(() => Installer().Commit(new Hashtable()), (window, list) =>
            {
                status = Row(list, "REPORTS2").SubItems[1].Text;
                // Applying without touching the row installs it again, so all four checks of
                // IsInstalled pass afterwards.
                Click(window, "op_Install");
            });
            Assert.Equal("Corrupted", status);
            Assert.True(IsInstalled(_instances.Second));
        }

        [Fact]
        public void CancelClosesTheDialogAndSavesTheInventory()
        {
            Drive(() => Installer().Commit(new Hashtable()), (window, list) =>
            {
                Row(list, "MSSQLSERVER").Checked = true;
                // op_Exit closes the dialog without applying the checked row. The inventory is
                // still written, with one IsInstalled of "false" per instance.
                Click(window, "op_Exit");
            });
            Assert.False(IsInstalled(_instances.First));
            Assert.Equal(new[] { "false", "false" }, Inventory().Descendants("IsInstalled").Select(i => i.Value));
        }

        [Fact]
        public void UninstallRemovesTheExtensionFromEveryInstanceAndTheInventory()
        {
            var helper = new InstallerHelper(_instances.Setup);
            // Both instances get the extension, then the inventory is overwritten with an empty
            // one, so it lists no server while both hold the extension.
            new RsWatcher().RsItems.ForEach(i => helper.Install(i));
            File.WriteAllText(Path.Combine(_instances.Setup, "inventory.xml"), "<Inventory />");
            // The act is empty because Uninstall needs no answers. The timer still closes any
            // other form that opens.
            Drive(() => Installer().Uninstall(new Hashtable()), (window, list) => { });
            Assert.False(IsInstalled(_instances.First));
            Assert.False(IsInstalled(_instances.Second));
            Assert.False(File.Exists(Path.Combine(_instances.Setup, "inventory.xml")));
        }
    }
}
