/*
 * Runs the remote variant against RemoteReportService.svc, backed by the ReportServer fixture that
 * serves /Orders, /Detail and /Secure. Unlike the local service, SetParameters and Sort change the
 * server-side execution and keep its ID. Data source credentials can be supplied, and Find
 * searches the rendered document. Server faults surface as error texts naming a "Detail" type.
 * ServiceConnectionPoolTests checks that a pushed connection is reused under the next caller's
 * credentials.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GarteTo.Reporting.Silverlight.Server.ReportingServices;
using Xunit;

namespace GarteTo.Tests
{
    [Collection("services")]
    public class RemoteServiceTests
    {
        private readonly ServiceClient _client;
        private readonly ReportServer _server;

        /// <summary>
        /// xUnit supplies both fixtures. ReportServer can be restarted, which drops its executions.
        /// </summary>
        public RemoteServiceTests(ServicesHost host, ReportServer server)
        {
            _client = host.Client("RemoteReportService.svc");
            _server = server;
        }

        /// <summary>
        /// Report names are server catalog paths starting with "/". A failed load stops the test at
        /// the Assert.Null check.
        /// </summary>
        private string Load(string report = "/Orders")
        {
            XElement info = _client.Call("LoadReport", "report", report);
            Assert.Null(ServiceClient.Error(info));
            return ServiceClient.Value(info, "ExecutionID");
        }

        private string Rendered(string report = "/Orders")
        {
            string id = Load(report);
            Assert.Null(ServiceClient.Error(_client.Call("Render", "id", id)));
            return id;
        }

        private static XElement Values(string name, string value)
        {
            // Label and value carry the same text.
            return new XElement("values", ServiceClient.Contracted("ReportParameterValue",
                ServiceClient.Contracted("Label", value), ServiceClient.Contracted("Value", value), ServiceClient.Contracted("Name", name)));
        }

        [Fact]
        public void LoadReportGivesTheExecutionOfTheServerWithItsParameters()
        {
            XElement info = _client.Call("LoadReport", "report", "/Orders");
            Assert.Equal("/Orders", ServiceClient.Value(info, "ReportName"));
            // Parameters come in the server's order. The last Type element belongs to Top, which
            // is an Integer.
            Assert.Equal(new[] { "Region", "Top" }, info.Descendants().Where(e => e.Name.LocalName == "ReportParameter").Select(p => ServiceClient.Value(p, "Name")));
            Assert.Equal("Integer", info.Descendants().Where(e => e.Name.LocalName == "Type").Last().Value);
            // An unknown path yields the server's ItemNotFoundException text inside the error.
            Assert.Contains("ItemNotFoundException: The item '/Nothing' cannot be found.", ServiceClient.Error(_client.Call("LoadReport", "report", "/Nothing")));
        }

        [Fact]
        public void SetParametersChangesTheExecutionOnTheServer()
        {
            string id = Load();
            XElement info = _client.Call("SetParameters", "id", id, "paramatersValues", Values("Region", "South").Elements(), "parametersLanguage", "en-US");
            Assert.Equal("South", ServiceClient.Value(info, "DefaultValues"));
            // The same ID renders with South afterwards; no new execution is made.
            _client.Call("Render", "id", id);
            Assert.Contains("Text=\"Orders of South\"", LocalServiceTests.Page(_client, id, 0));
        }

        [Fact]
        public void AParameterValueOfTheWrongTypeIsAProcessingError()
        {
            // "many" for the integer parameter Top is rejected at SetParameters itself with a
            // processing error.
            XElement info = _client.Call("SetParameters", "id", Load(), "paramatersValues", Values("Top", "many").Elements(), "parametersLanguage", "en-US");
            Assert.Equal("ProcessingExceptionDetail: The value provided for the report parameter 'Top' is not valid for its type", ServiceClient.Error(info));
        }

        private XElement Credentials(string password)
        {
            // Credentials for the data source OrdersData as user "report"; only the password
            // varies between tests.
            return new XElement("credentials", ServiceClient.Contracted("ReportDataSourceCredential",
                ServiceClient.Contracted("DataSourceName", "OrdersData"), ServiceClient.Contracted("Password", password), ServiceClient.Contracted("UserName", "report")));
        }

        [Fact]
        public void SetDataSourcesCredentialsLetsAPromptingDataSourceConnect()
        {
            XElement loaded = _client.Call("LoadReport", "report", "/Secure");
            // The /Secure data source prompts, so LoadReport flags CredentialsRequired and passes
            // on the prompt text.
            Assert.Equal("true", ServiceClient.Value(loaded, "CredentialsRequired"));
            Assert.Equal("Enter the password of the orders", ServiceClient.Value(loaded, "Prompt"));
            string id = ServiceClient.Value(loaded, "ExecutionID");
            Assert.Equal("false", ServiceClient.Value(_client.Call("SetDataSourcesCredentials", "id", id, "credentials", Credentials("secret").Elements()), "CredentialsRequired"));
            Assert.Null(ServiceClient.Error(_client.Call("Render", "id", id)));
            Assert.Contains("Text=\"Customer 00\"", LocalServiceTests.Page(_client, id, 0));
        }

        [Fact]
        public void WrongCredentialsAreADataProviderError()
        {
            string id = Load("/Secure");
            // The answer is not checked here. The failed login shows up only on Render, as a
            // connection error for OrdersData.
            _client.Call("SetDataSourcesCredentials", "id", id, "credentials", Credentials("guess").Elements());
            Assert.Equal("ProcessingExceptionDetail: Cannot create a connection to data source 'OrdersData'. Login failed.", ServiceClient.Error(_client.Call("Render", "id", id)));
        }

        [Fact]
        public void ListExportsFormatsGivesTheServersFormats()
        {
            // The server may offer more formats; Pdf and Html only have to be among them.
            var formats = _client.Call("ListExportsFormats").Elements().First().Elements().Select(e => e.Value).ToList();
            Assert.Contains("Pdf", formats);
            Assert.Contains("Html", formats);
        }

        [Fact]
        public void RenderGivesTheXamlPagesOfTheServersExtension()
        {
            string id = Rendered();
            // Three pages, matched by SizeF local name; Customer 29 lands on the last one, index
            // 2.
            Assert.Equal(3, _client.Call("GetDocumentInfo", "id", id).Descendants().Count(e => e.Name.LocalName == "SizeF"));
            string page = LocalServiceTests.Page(_client, id, 0);
            Assert.Contains("Text=\"Orders of North\"", page);
            Assert.Contains("Silverlight Viewer for Reporting Services - Unregistred", page);
            // Image URLs point back at the remote service's own GetImageStream.
            Assert.Contains("/RemoteReportService.svc/rest/GetImageStream?id=" + id + "&amp;resourceId=Logo", page);
            Assert.Contains("Text=\"Customer 29\"", LocalServiceTests.Page(_client, id, 2));
        }

        [Fact]
        public void ExportGivesTheServersPdfAndHtmlWithItsImages()
        {
            string id = Rendered();
            RestResponse pdf = _client.Rest("Export?id=" + id + "&documentName=/Orders&format=Pdf");
            // Remote PDFs come as an attachment and HTML inline. documentName /Orders gives
            // Orders.pdf.
            Assert.Equal("attachment; filename=\"Orders.pdf\"", pdf.Headers["Content-Disposition"]);
            Assert.StartsWith("%PDF", pdf.Text);
            // Exactly one match in each body shows the row is written once.
            Assert.Single(Regex.Matches(pdf.Text, "Customer 05"));
            RestResponse html = _client.Rest("Export?id=" + id + "&documentName=/Orders&format=Html");
            Assert.Equal("inline; filename=\"Orders.html\"", html.Headers["Content-Disposition"]);
            Assert.Single(Regex.Matches(html.Text, "Customer 05"));
            // The first src attribute in the HTML is the logo, pointing at GetHtmlImage with
            // executionId and imageId.
            string source = Regex.Match(html.Text, "src=\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("/RemoteReportService.svc/rest/GetHtmlImage?executionId=" + id + "&imageId=Logo", source);
            // Another execution is rendered in between, and the exported link still serves the
            // logo afterwards.
            Rendered();
            // Keeping the text from GetHtmlImage on gives the service-relative part that Rest
            // requests.
            RestResponse image = _client.Rest(source.Substring(source.IndexOf("GetHtmlImage")));
            Assert.Equal("image/png", image.Headers[HttpResponseHeader.ContentType]);
            Assert.Equal(0x89, image.Body[0]);
        }

        [Fact]
        public void PrintGivesTheServersHtmlThatPrintsItself()
        {
            string html = Encoding.GetEncoding(1251).GetString(_client.Rest("Print?id=" + Rendered() + "&documentName=/Orders").Body);
            Assert.Contains("<body onload='printPage()'", html);
            Assert.Single(Regex.Matches(html, "Orders of North"));
        }

        private XElement Find(string id, string text, int from)
        {
            // The start location has EndPageIndex -1 and PageIndex from. The search runs forward
            // and not from the beginning.
            XElement start = new XElement("start", ServiceClient.Contracted("EndPageIndex", -1), ServiceClient.Contracted("PageIndex", from));
            return _client.Call("Find", "id", id, "findOptions", new object[] {
                ServiceClient.Contracted("Direction", "Forward"), ServiceClient.Contracted("FindText", text), ServiceClient.Contracted("FromBegining", false), ServiceClient.Contracted("StartLocation", start.Elements()) });
        }

        [Fact]
        public void FindGivesThePageWithTheText()
        {
            string id = Rendered();
            // Starting from -1, "customer 25" is found on page index 1, searching the whole
            // document.
            XElement found = Find(id, "customer 25", -1);
            Assert.Equal("true", ServiceClient.Value(found, "TextFound"));
            Assert.Equal("1", ServiceClient.Value(found, "PageIndex"));
            Assert.Equal("Document", ServiceClient.Value(found, "SearchType"));
            // Searching forward from page 1 does not find Customer 01.
            Assert.Equal("false", ServiceClient.Value(Find(id, "Customer 01", 1), "TextFound"));
        }

        [Fact]
        public void SortOrdersTheTableByTheSortableColumnAndGivesThePageOfTheColumn()
        {
            string id = Rendered("/Detail");
            // The sortable header's tag reads "sort:<item>;Ascending", and the group captures the
            // item.
            string sortItem = Regex.Match(LocalServiceTests.Page(_client, id, 1), "Tag=\"sort:([^;]+);Ascending\"").Groups[1].Value;
            Assert.DoesNotContain("Text=\"Customer 20\"", LocalServiceTests.Page(_client, id, 1));
            // Sort answers "2" for a header read from page index 1. The next Render on the same ID
            // shows the descending order.
            Assert.Equal("2", _client.Call("Sort", "id", id, "elementId", sortItem, "sortDirection", "Descending").Elements().First().Value);
            _client.Call("Render", "id", id);
            string page = LocalServiceTests.Page(_client, id, 1);
            Assert.Contains("resourceId=SortDesc.png", page);
            Assert.Contains("Text=\"Customer 20\"", page);
        }

        [Fact]
        public void LoadDrillthroughTargetOpensTheTargetReportWithItsParameters()
        {
            string id = Rendered();
            // A drillthrough tag reads "report:<item>:0", and the group captures the item up to
            // the colon.
            string item = Regex.Match(LocalServiceTests.Page(_client, id, 0), "Tag=\"report:([^:]+):0\"").Groups[1].Value;
            // The target is a new execution of /Detail with its own ID. Its first page shows
            // Customer 00, the customer of the clicked row.
            XElement target = _client.Call("LoadDrillthroughTarget", "id", id, "DrillthroughID", item);
            Assert.Equal("/Detail", ServiceClient.Value(target, "ReportName"));
            string targetId = ServiceClient.Value(target, "ExecutionID");
            _client.Call("Render", "id", targetId);
            Assert.Contains("Text=\"Detail of Customer 00\"", LocalServiceTests.Page(_client, targetId, 0));
        }

        [Fact]
        public void AnExecutionTheServerNoLongerKnowsHasExpired()
        {
            string id = Load();
            // The restart drops the server's executions, so rendering the old ID reports it as
            // expired.
            _server.Restart();
            Assert.Equal("ExecutionNotFoundExceptionDetail: The report execution is expired.", ServiceClient.Error(_client.Call("Render", "id", id)));
        }
    }

    /// <summary>
    /// Uses the process-wide ServiceConnectionPool.Instance. Pop gives a connection for a URL and
    /// credentials, and Push returns it to the pool. The next Pop for that URL hands back the same
    /// object carrying the new caller's credentials, not the first caller's.
    /// </summary>
    public class ServiceConnectionPoolTests
    {
        [Fact]
        public void APooledConnectionServesItsNextCallerWithThatCallersCredentials()
        {
            const string url = "http://localhost/pool/ReportExecution2005.asmx";
            ReportExecutionService connection = ServiceConnectionPool.Instance.Pop(url, new NetworkCredential("first", "one"));
            ServiceConnectionPool.Instance.Push(connection);
            var second = new NetworkCredential("second", "two");
            ReportExecutionService pooled = ServiceConnectionPool.Instance.Pop(url, second);
            Assert.Same(connection, pooled);
            Assert.Same(second, pooled.Credentials);
        }
    }
}
