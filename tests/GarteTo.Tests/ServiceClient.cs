/*
 * Test fixtures that launch the services host and a report server as mono child processes, plus a
 * client that calls the host over SOAP and REST. ServicesHost binds a loopback port, starts the
 * host on it and blocks until its output names RemoteReportService.svc. ReportServer builds a
 * temporary instance, runs setup, installs the extension, then serves on 8081. xUnit shares both
 * through the "services" collection and kills them on Dispose. ServiceClient keeps one
 * CookieContainer across calls so a session persists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace GarteTo.Tests
{
    /// <summary>Starts the services host of the repository on a free port for the tests, and stops it after them.</summary>
    public sealed class ServicesHost : IDisposable
    {
        /// <summary>
        /// Owned by this fixture and killed in Dispose without waiting for exit.
        /// </summary>
        private readonly Process _process;

        public ServicesHost()
        {
            Port = FreePort();
            _process = Repository.Start("hosts/Services/site/bin/GarteTo.Reporting.Silverlight.Host.exe", Port.ToString());
            // Blocks the constructor until the host prints the marker; throws if its output ends
            // first.
            Repository.WaitForLine(_process, "RemoteReportService.svc");
        }

        public int Port { get; private set; }

        public ServiceClient Client(string service)
        {
            return new ServiceClient(string.Format("http://127.0.0.1:{0}/{1}", Port, service));
        }

        public void Dispose()
        {
            _process.Kill();
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port, read back from LocalEndpoint after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>Starts a stand-in report server on the port that the site's web.config names, with the extension installed into its instance.</summary>
    public sealed class ReportServer : IDisposable
    {
        private readonly string _sqlPath;
        private Process _process;

        public ReportServer()
        {
            // A GUID in "N" format makes each fixture's root folder distinct.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "reportserver-" + Guid.NewGuid().ToString("N"));
            // Only setup gets the registry override; waiting for its exit ensures the instance
            // folders exist before the installer writes into them.
            Process setup = Repository.Start(Repository.ReportServer, "setup \"" + root + "\"", System.IO.Path.Combine(root, "registry"));
            setup.WaitForExit();
            _sqlPath = System.IO.Path.Combine(root, "MSRS.MSSQLSERVER", "Reporting Services");
            // Install returns false on failure, which fails fixture construction here.
            Assert.True(new GarteTo.SSRSExtension.Installer.InstallerHelper(Repository.Path("hosts/Installer/bin")).Install(new GarteTo.SSRSExtension.Installer.RsItem { SqlPath = _sqlPath }));
            Start();
        }

        /// <summary>Starts the server anew: it knows none of the executions before.</summary>
        public void Restart()
        {
            // Keeps _sqlPath, so the installed extension survives while the server's in-memory
            // state is lost.
            Dispose();
            Start();
        }

        private void Start()
        {
            // Arguments are the fixed port, the instance folder and the report folder, each path
            // quoted.
            _process = Repository.Start(Repository.ReportServer, "8081 \"" + _sqlPath + "\" \"" + Repository.Path("stubs/ReportServer/Reports") + "\"");
            Repository.WaitForLine(_process, "listening");
        }

        public void Dispose()
        {
            _process.Kill();
            // Waiting lets the old process end before Restart launches another on the same port.
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// Tests marked [Collection("services")] share one ServicesHost and one ReportServer, created
    /// before the first test and disposed after the last.
    /// </summary>
    [CollectionDefinition("services")]
    public class ServicesCollection : ICollectionFixture<ServicesHost>, ICollectionFixture<ReportServer>
    {
    }

    public static class Repository
    {
        /// <summary>
        /// Computed once, on first use of Repository.
        /// </summary>
        public static readonly string Root = FindRoot();

        public static string Path(string relative)
        {
            return System.IO.Path.Combine(Root, relative);
        }

        public const string ReportServer = "stubs/ReportServer/bin/Release/net48/ReportServer.exe";

        public static Process Start(string program, string arguments, string registry = null)
        {
            // Only the program path is quoted; arguments are appended as given, so callers quote
            // their own paths.
            var info = new ProcessStartInfo("mono", "--debug \"" + Path(program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Root
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Set only when a registry folder is passed, as ReportServer's setup does.
            if (registry != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            return Process.Start(info);
        }

        public static void WaitForLine(Process process, string text)
        {
            string line;
            // Lines before the marker are consumed and discarded; output after the matching line
            // stays unread in the pipe.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains(text))
            {
            }
            // A null line means standard output closed, so the process ended or closed it before
            // printing the marker.
            if (line == null)
                throw new InvalidOperationException(process.StartInfo.Arguments + " ended before it said " + text);
        }

        private static string FindRoot()
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(Repository).Assembly.Location);
            // Walks up one parent per pass; if no ancestor holds the solution file, folder becomes
            // null and Path.Combine throws.
            while (!File.Exists(System.IO.Path.Combine(folder, "GarteTo.slnx")))
                folder = System.IO.Path.GetDirectoryName(folder);
            return folder;
        }
    }

    public class RestResponse
    {
        public HttpStatusCode Status { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public byte[] Body { get; set; }

        public string Text
        {
            // Decodes as UTF-8 whatever charset the response declares.
            get { return Encoding.UTF8.GetString(Body); }
        }
    }

    /// <summary>Calls a service as the viewer does: SOAP calls of IReportService, REST calls of IReportServiceResources, one session cookie.</summary>
    public class ServiceClient
    {
        /// <summary>
        /// Namespace that Contracted puts on data contract elements built for parameters.
        /// </summary>
        public const string Contract = "http://schemas.datacontract.org/2004/07/GarteTo.Reporting.Silverlight.Server.Core";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private readonly string _address;

        public ServiceClient(string address)
        {
            _address = address;
            Cookies = new CookieContainer();
        }

        public CookieContainer Cookies { get; set; }

        /// <summary>Calls an operation with its parameters as name and value pairs; returns the response element.</summary>
        public XElement Call(string operation, params object[] parameters)
        {
            var body = new XElement(Tempuri + operation);
            // Parameters alternate name and value: Call("Op", "a", 1, "b", "x") builds
            // <Op><a>1</a><b>x</b></Op>; an odd count throws at parameters[i + 1].
            for (int i = 0; i < parameters.Length; i += 2)
                body.Add(new XElement(Tempuri + (string)parameters[i], parameters[i + 1]));
            var envelope = new XElement(XName.Get("Envelope", "http://schemas.xmlsoap.org/soap/envelope/"), new XElement(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/"), body));
            var request = (HttpWebRequest)WebRequest.Create(_address + "/soap");
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"http://tempuri.org/IReportService/" + operation + "\"";
            request.CookieContainer = Cookies;
            byte[] data = Encoding.UTF8.GetBytes(envelope.ToString());
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
                return XElement.Load(stream).Descendants(Tempuri + (operation + "Response")).Single();
        }

        public RestResponse Rest(string query, string ifNoneMatch = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(_address + "/rest/" + query);
            request.CookieContainer = Cookies;
            if (ifNoneMatch != null)
                request.Headers[HttpRequestHeader.IfNoneMatch] = ifNoneMatch;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var body = new MemoryStream())
            {
                // The body is copied out before the response is disposed, so the result no longer
                // depends on the connection.
                response.GetResponseStream().CopyTo(body);
                return new RestResponse { Status = response.StatusCode, Headers = response.Headers, Body = body.ToArray() };
            }
        }

        public static XElement Contracted(string name, params object[] content)
        {
            return new XElement(XName.Get(name, Contract), content);
        }

        public static string Value(XElement element, string name)
        {
            // Matches on local name only, ignoring namespace, and takes the first in document
            // order.
            XElement found = element.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return found == null ? null : found.Value;
        }

        /// <summary>The error detail of a response: its type and message, or null where there is none.</summary>
        public static string Error(XElement response)
        {
            // Requires exactly one child whose name ends in "Error"; none or several throw.
            XElement error = response.Elements().Single(e => e.Name.LocalName.EndsWith("Error", StringComparison.Ordinal));
            XAttribute type = error.Attribute(XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance"));
            if (error.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")) != null)
                return null;
            // An xsi:type of "a:Detail" with message "m" gives "Detail: m"; without xsi:type the
            // name falls back to ExceptionDetailBase.
            return (type == null ? "ExceptionDetailBase" : type.Value.Split(':').Last()) + ": " + Value(error, "Message");
        }
    }
}
