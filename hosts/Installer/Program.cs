/*
 * The host of the setup step: it does InstallUtil's part and no more. The installed assembly is
 * GarteTo.SSRSExtension.Installer.dll in this program's folder, which also holds the two assemblies that
 * the setup copies into the report server instances.
 *
 * Usage: mono hosts/Installer/bin/GarteTo.SSRSExtension.InstallerHost.exe install|uninstall
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using GarteTo.SSRSExtension.Installer;

namespace GarteTo.SSRSExtension.InstallerHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string assemblyPath = typeof(ExtInstaller).Assembly.Location;
            var installer = new ExtInstaller { Context = new InstallContext() };
            installer.Context.Parameters["assemblypath"] = assemblyPath;
            IDictionary state = new Hashtable();
            switch (args.Length > 0 ? args[0] : null)
            {
                case "install":
                    installer.Install(state);
                    installer.Commit(state);
                    return 0;
                case "uninstall":
                    installer.Uninstall(state);
                    return 0;
                default:
                    Console.Error.WriteLine("usage: GarteTo.SSRSExtension.InstallerHost.exe install|uninstall");
                    return 2;
            }
        }
    }
}
