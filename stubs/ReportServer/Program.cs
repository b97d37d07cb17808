/*
 * Stand-in for a SQL Server 2005 Reporting Services instance (the report server can't be had here).
 *
 *   ReportServer.exe setup ROOT
 *     makes two report server 2005 instances under ROOT, as setup leaves them: the registry values under
 *     Software\Microsoft\Microsoft SQL Server (Instance Names\RS, and each instance key's Setup with Version,
 *     SQLPath and ProductCode), and each SQLPath's ReportServer folder with rsreportserver.config,
 *     rssrvpolicy.config and bin/.
 *   ReportServer.exe PORT SQLPATH REPORTS
 *     serves the ReportExecution2005 SOAP endpoint of the instance at SQLPATH on
 *     http://127.0.0.1:PORT/ReportServer/ReportExecution2005.asmx. Reports are the .rdl/.rdlc files of the
 *     folder REPORTS by path ("/Orders"); the data of a data source is the XML data set file that its
 *     connect string names ("Orders.xml", and "User Id" and "Password" where it prompts for credentials).
 *     It renders with the extensions of the instance's rsreportserver.config, loaded from its bin folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Win32;

namespace ReportServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args[0] == "setup")
            {
                Setup(Path.GetFullPath(args[1]));
                return;
            }
            var server = new ExecutionService(Path.GetFullPath(args[1]), Path.GetFullPath(args[2]));
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/ReportServer/", args[0]));
            listener.Start();
            Console.WriteLine("listening on " + listener.Prefixes.First() + "ReportExecution2005.asmx");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] response = server.Handle(XDocument.Load(context.Request.InputStream), out bool fault);
                context.Response.StatusCode = fault ? 500 : 200;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }

        private static void Setup(string root)
        {
            RegistryKey server = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Microsoft SQL Server");
            RegistryKey names = server.CreateSubKey(@"Instance Names\RS");
            foreach (string instance in new[] { "MSSQLSERVER", "REPORTS2" })
            {
                string key = "MSRS." + instance, sqlPath = Path.Combine(root, key, "Reporting Services");
                names.SetValue(instance, key);
                RegistryKey setup = server.CreateSubKey(key + @"\Setup");
                setup.SetValue("Version", "9.00.1399.06");
                setup.SetValue("SQLPath", sqlPath);
                setup.SetValue("ProductCode", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
                string reportServer = Path.Combine(sqlPath, "ReportServer");
                Directory.CreateDirectory(Path.Combine(reportServer, "bin"));
                new XElement("Configuration", new XElement("Extensions", new XElement("Render",
                    Extension("PDF", "Microsoft.ReportingServices.ReportProcessing.PlainPdfRenderer,Microsoft.ReportViewer.Common"),
                    Extension("HTML3.2", "Microsoft.ReportingServices.ReportProcessing.PlainHtmlRenderer,Microsoft.ReportViewer.Common"))))
                    .Save(Path.Combine(reportServer, "rsreportserver.config"));
                new XElement("configuration", new XElement("mscorlib", new XElement("security", new XElement("policy", new XElement("PolicyLevel", new XAttribute("version", "1"),
                    new XElement("CodeGroup", new XAttribute("class", "FirstMatchCodeGroup"), new XAttribute("version", "1"), new XAttribute("PermissionSetName", "Nothing"),
                        new XElement("IMembershipCondition", new XAttribute("class", "AllMembershipCondition"), new XAttribute("version", "1")),
                        new XElement("CodeGroup", new XAttribute("class", "FirstMatchCodeGroup"), new XAttribute("version", "1"), new XAttribute("PermissionSetName", "Execution"),
                            new XElement("IMembershipCondition", new XAttribute("class", "ZoneMembershipCondition"), new XAttribute("version", "1"), new XAttribute("Zone", "MyComputer")))))))))
                    .Save(Path.Combine(reportServer, "rssrvpolicy.config"));
                Console.WriteLine(instance + " " + sqlPath);
            }
        }

        private static XElement Extension(string name, string type)
        {
            return new XElement("Extension", new XAttribute("Name", name), new XAttribute("Type", type));
        }
    }
}
