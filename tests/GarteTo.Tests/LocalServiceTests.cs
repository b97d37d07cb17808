/*
 * Calls LocalReportService.svc through the shared ServicesHost and checks its SOAP-style
 * operations and REST downloads for local .rdlc reports. A test loads a report to get an execution
 * ID and renders it. It then reads pages, document info, images, exports or prints under that ID,
 * which works only with the client's own session cookies. Page unpacks one rendered page to XAML
 * text and is reused by RemoteServiceTests.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace GarteTo.Tests
{
    [Collection("services")]
    public class LocalServiceTests
    {
        /// <summary>
        /// The report most tests load. Its Region parameter defaults to North and allows North and
        /// South.
        /// </summary>
        private const string Sales = "Reports/Sales.rdlc";
        private readonly ServiceClient _client;

        public LocalServiceTests(ServicesHost host)
        {
            _client = host.Client("LocalReportService.svc");
        }

        private string Load(string report = Sales)
        {
            // Call takes the operation name followed by argument name and value pairs. Only the
            // ExecutionID of the answer is kept.
            return ServiceClient.Value(_client.Call("LoadReport", "report", report), "ExecutionID");
        }

        private string Rendered(string report = Sales)
        {
            string id = Load(report);
            // Render answers with the execution ID as its first element, which is checked before
            // the ID is handed on.
            Assert.Equal(id, _client.Call("Render", "id", id).Elements().First().Value);
            return id;
        }

        /// <summary>
        /// Public and static so RemoteServiceTests reads pages the same way. Pages are zero-based:
        /// page 0 shows "Page 1 of 3".
        /// </summary>
        public static string Page(ServiceClient client, string id, int page)
        {
            XElement response = client.Call("GetPageInfo", "id", id, "pageNumber", page);
            // The answer carries the page as a base64 package, and its /Data part holds the XAML
            // text.
            byte[] package = Convert.FromBase64String(ServiceClient.Value(response, "CompresedXamlPage"));
            using (Package zip = Package.Open(new MemoryStream(package)))
            using (var reader = new StreamReader(zip.GetPart(new Uri("/Data", UriKind.Relative)).GetStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void RenderedPagesCarryTheTrialTextSinceNoKeyMakesALicence()
        {
            string id = Rendered();
            // Without a licence key the rendered page carries the trial text.
            Assert.Contains("Silverlight Viewer for Reporting Services - Unregistred", Page(_client, id, 0));
        }

        [Fact]
        public void LoadReportGivesTheParametersWithDefaultsAndValidValues()
        {
            XElement info = _client.Call("LoadReport", "report", Sales);
            Assert.Null(ServiceClient.Error(info));
            Assert.Equal("Region", ServiceClient.Value(info, "Name"));
            Assert.Equal("North", ServiceClient.Value(info, "DefaultValues"));
            Assert.Equal("HasValidValue", ServiceClient.Value(info, "State"));
            Assert.Equal("false", ServiceClient.Value(info, "ParametersRequired"));
            // ValidValue elements are matched by local name, which ignores the data contract
            // namespace, and come in the report's order.
            Assert.Equal(new[] { "North", "South" }, info.Descendants().Where(e => e.Name.LocalName == "ValidValue").Select(v => ServiceClient.Value(v, "Value")));
        }

        [Fact]
        public void SetParametersMakesANewExecutionThatRendersWithTheValue()
        {
            string id = Load();
            XElement values = new XElement("values", ServiceClient.Contracted("ReportParameterValue",
                ServiceClient.Contracted("Label", "Southern region"), ServiceClient.Contracted("Value", "South"), ServiceClient.Contracted("Name", "Region")));
            // values.Elements() passes the single ReportParameterValue as the paramatersValues
            // argument.
            XElement info = _client.Call("SetParameters", "id", id, "paramatersValues", values.Elements(), "parametersLanguage", "en-US");
            string newId = ServiceClient.Value(info, "ExecutionID");
            // Locally, SetParameters starts a new execution, so the following render uses newId
            // rather than id.
            Assert.NotEqual(id, newId);
            Assert.Equal("South", ServiceClient.Value(info, "DefaultValues"));
            _client.Call("Render", "id", newId);
            Assert.Contains("Text=\"Sales of Southern region\"", Page(_client, newId, 0));
        }

        [Fact]
        public void SetParametersWithAValueOutsideTheValidOnesLeavesTheReportUnrenderable()
        {
            XElement values = new XElement("values", ServiceClient.Contracted("ReportParameterValue",
                ServiceClient.Contracted("Label", "East"), ServiceClient.Contracted("Value", "East"), ServiceClient.Contracted("Name", "Region")));
            string id = ServiceClient.Value(_client.Call("SetParameters", "id", Load(), "paramatersValues", values.Elements(), "parametersLanguage", "en-US"), "ExecutionID");
            // LoadDrillthroughTarget with the ID "x" serves here only to read back the execution's
            // parameter State, which is MissingValidValue for East.
            Assert.Equal("MissingValidValue", ServiceClient.Value(_client.Call("LoadDrillthroughTarget", "id", id, "DrillthroughID", "x"), "State"));
            // Render then refuses with the missing-parameter message instead of producing pages.
            Assert.Equal("ExceptionDetailBase: One or more parameters required to run the report have not been specified.", ServiceClient.Error(_client.Call("Render", "id", id)));
        }

        [Fact]
        public void ListExportsFormatsGivesTheVisibleFormatsAndTheHtmlThatTheServiceAdds()
        {
            XElement response = _client.Call("ListExportsFormats");
            // Exactly these two formats, in this order: Pdf, then Html.
            Assert.Equal(new[] { "Pdf", "Html" }, response.Elements().First().Elements().Select(e => e.Value));
        }

        [Fact]
        public void GetDocumentInfoGivesTitleAndPageSizesInPixels()
        {
            XElement info = _client.Call("GetDocumentInfo", "id", Rendered());
            Assert.Equal("Sales", ServiceClient.Value(info, "Title"));
            var sizes = info.Descendants().Where(e => e.Name.LocalName == "SizeF").ToList();
            // There is one SizeF per page, three for Sales, and sizes are in pixels: the first
            // page is 816 by 1056.
            Assert.Equal(3, sizes.Count);
            Assert.Equal("816", ServiceClient.Value(sizes[0], "width"));
            Assert.Equal("1056", ServiceClient.Value(sizes[0], "height"));
        }

        [Fact]
        public void RenderWritesEveryReportItemIntoTheXamlPages()
        {
            string id = Rendered();
            string first = Page(_client, id, 0), second = Page(_client, id, 1);
            // XElement.Parse throws unless the page is well-formed XML.
            XElement.Parse(first);
            Assert.Contains("Text=\"Page 1 of 3\"", first);
            Assert.Contains("Text=\"Report: Sales\"", first);
            Assert.Contains("Text=\"Sales of Northern region\"", first);
            Assert.Contains("FontWeight=\"Bold\"", first);
            Assert.Contains("Background=\"LightYellow\"", first);
            Assert.Contains("StrokeDashCap=\"Square\"", first);
            Assert.Contains("<Line", first);
            Assert.Contains("StrokeDashArray=\"0 3\"", first);
            // Image sources are absolute URLs back to GetImageStream on the service's own host and
            // port. Inside the XAML attribute, the query's & is escaped as &amp;.
            Assert.Contains("Source=\"http://127.0.0.1:", first);
            Assert.Contains("/LocalReportService.svc/rest/GetImageStream?id=" + id + "&amp;resourceId=Logo\"", first);
            Assert.Contains("Tag=\"http://127.0.0.1/logo\"", first);
            Assert.Contains("Text=\"Region: North\"", first);
            Assert.Contains("Stretch=\"Fill\" Width=\"288\" Height=\"144\" Source=\"http://127.0.0.1:", first);
            // A table column becomes a ColumnDefinition whose MinWidth equals its Width, 76 here.
            Assert.Contains("<ColumnDefinition MinWidth=\"76\" Width=\"76\" />", first);
            Assert.Contains("<StackPanel", first);
            Assert.Contains("Text=\"Customer Gamma\"", first);
            Assert.Contains("Text=\"Items of Alpha\"", first);
            Assert.Contains(">Gauge</TextBlock>", first);
            Assert.Contains(">No returns</TextBlock>", first);
            // SortNone.png marks a column that is not sorted yet. Tags starting with "sort:" and
            // "report:" carry sort and drillthrough targets, while a hyperlink stays a plain URL.
            Assert.Contains("resourceId=SortNone.png", first);
            Assert.Contains("Tag=\"sort:", first);
            Assert.Contains("Tag=\"report:", first);
            Assert.Contains("Tag=\"http://127.0.0.1/orders/0\"", first);
            Assert.Contains("Text=\"Subtotal\"", first);
            Assert.Contains("Text=\"Page 2 of 3\"", second);
            Assert.Contains("Text=\"Amount\"", second);
            // The region title is on page 0 only, and the Total row falls on the last page, index
            // 2.
            Assert.DoesNotContain("Text=\"Sales of Northern region\"", second);
            Assert.Contains("Text=\"Total\"", Page(_client, id, 2));
        }

        [Fact]
        public void GetImageStreamGivesAnImageOfTheRenderedDocument()
        {
            string id = Rendered();
            RestResponse image = _client.Rest("GetImageStream?id=" + id + "&resourceId=Logo");
            Assert.Equal("image/png", image.Headers[HttpResponseHeader.ContentType]);
            // 0x89 is the first byte of the PNG signature. A resourceId the document lacks gets
            // 404.
            Assert.Equal(0x89, image.Body[0]);
            Assert.Equal(HttpStatusCode.NotFound, _client.Rest("GetImageStream?id=" + id + "&resourceId=Nothing").Status);
        }

        [Fact]
        public void ExportGivesPdfAndHtmlDocumentsNamedAfterTheReport()
        {
            string id = Rendered();
            // documentName is the report path. The file name drops the folder and .rdlc and takes
            // the format's extension, so Reports/Sales.rdlc with pdf gives Sales.pdf.
            RestResponse pdf = _client.Rest("Export?id=" + id + "&documentName=" + Sales + "&format=pdf");
            Assert.Equal("application/pdf", pdf.Headers[HttpResponseHeader.ContentType]);
            Assert.Equal("inline; filename=\"Sales.pdf\"", pdf.Headers["Content-Disposition"]);
            Assert.StartsWith("%PDF", pdf.Text);
            // "HTML" and "pdf" are accepted though the formats are listed as Html and Pdf.
            RestResponse html = _client.Rest("Export?id=" + id + "&documentName=" + Sales + "&format=HTML");
            Assert.Equal("inline; filename=\"Sales.html\"", html.Headers["Content-Disposition"]);
            Assert.Contains("GetImageStream?id=" + id + "&resourceId=Logo", html.Text);
            string detail = Rendered("Reports/Detail.rdlc");
            // The Detail export holds "Bolts M6" exactly once, so that row is not written twice.
            Assert.Single(Regex.Matches(_client.Rest("Export?id=" + detail + "&documentName=Detail&format=HTML").Text, "Bolts M6"));
        }

        [Fact]
        public void ExportOfAFormatTheReportDoesNotOfferSaysSo()
        {
            // xps is not among the report's formats, so the answer is a plain text/html message
            // rather than a document.
            RestResponse response = _client.Rest("Export?id=" + Rendered() + "&documentName=Sales&format=xps");
            Assert.Equal("text/html", response.Headers[HttpResponseHeader.ContentType]);
            Assert.Equal("Unsupported export format", response.Text);
        }

        [Fact]
        public void PrintGivesTheHtmlDocumentThatPrintsItself()
        {
            RestResponse response = _client.Rest("Print?id=" + Rendered() + "&documentName=Sales");
            // The print page is decoded with code page 1251 before searching. Its body calls
            // printPage when it loads.
            string html = Encoding.GetEncoding(1251).GetString(response.Body);
            Assert.Contains("<body onload='printPage()'", html);
            Assert.Contains("Sales of Northern region", html);
        }

        [Fact]
        public void LoadDrillthroughTargetKeepsTheExecution()
        {
            string id = Load();
            // For a local report the drillthrough call keeps the same execution ID.
            Assert.Equal(id, ServiceClient.Value(_client.Call("LoadDrillthroughTarget", "id", id, "DrillthroughID", "I1"), "ExecutionID"));
        }

        [Fact]
        public void AReportThatCannotBeLoadedGivesAnError()
        {
            Assert.Contains("Missing.rdlc", ServiceClient.Error(_client.Call("LoadReport", "report", "Reports/Missing.rdlc")));
        }

        [Fact]
        public void AnExecutionBelongsToTheSessionOfItsClient()
        {
            string id = Rendered();
            CookieContainer own = _client.Cookies;
            // An empty CookieContainer drops the session cookie, so the new session does not know
            // the ID. Restoring the original container restores access.
            _client.Cookies = new CookieContainer();
            Assert.Equal("NoCachedDocumentExceptionDetail: Document is out of cache", ServiceClient.Error(_client.Call("GetDocumentInfo", "id", id)));
            _client.Cookies = own;
            Assert.Null(ServiceClient.Error(_client.Call("GetDocumentInfo", "id", id)));
        }
    }
}
