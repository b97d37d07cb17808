// Stand-in for the built-in rendering extensions: plain PDF and HTML documents of a processed report,
// one page each report page, with its text line by line and the images as streams.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.ReportingServices.Interfaces;
using Microsoft.ReportingServices.ReportRendering;

namespace Microsoft.ReportingServices.ReportProcessing
{
    /// <summary>Keeps the streams that a rendering extension creates: the result and its named secondary streams.</summary>
    public class StreamCollector
    {
        private MemoryStream _result;

        public StreamCollector()
        {
            Streams = new Dictionary<string, KeyValuePair<string, MemoryStream>>();
        }

        public string MimeType { get; private set; }
        public string Encoding { get; private set; }
        public string Extension { get; private set; }
        public Dictionary<string, KeyValuePair<string, MemoryStream>> Streams { get; private set; }

        public byte[] Result
        {
            get { return _result == null ? new byte[0] : _result.ToArray(); }
        }

        public Stream CreateStream(string name, string extension, Encoding encoding, string mimeType, bool willSeek, StreamOper operation)
        {
            var stream = new MemoryStream();
            if (_result == null && operation == StreamOper.CreateAndRegister)
            {
                _result = stream;
                MimeType = mimeType;
                Extension = extension;
                Encoding = encoding == null ? null : encoding.WebName;
            }
            else
                Streams[name] = new KeyValuePair<string, MemoryStream>(mimeType, stream);
            return stream;
        }

        /// <summary>The elements of a DeviceInfo document by name.</summary>
        public static NameValueCollection ParseDeviceInfo(string deviceInfo)
        {
            var result = new NameValueCollection();
            if (!string.IsNullOrEmpty(deviceInfo))
                foreach (XElement element in XElement.Parse(deviceInfo).Elements())
                    result[element.Name.LocalName] = element.Value.Trim();
            return result;
        }
    }

    public abstract class PlainRenderer : IRenderingExtension
    {
        public abstract bool Render(Report report, NameValueCollection reportServerParameters, NameValueCollection deviceInfo, NameValueCollection clientCapabilities, EvaluateHeaderFooterExpressions headerFooterExpressions, CreateAndRegisterStream createAndRegisterStream);

        /// <summary>The lines of a page, top to bottom: the items side by side on each, header and footer included.</summary>
        public static List<List<ReportItem>> GetLines(Report report, int page, EvaluateHeaderFooterExpressions headerFooterExpressions)
        {
            var body = new List<List<ReportItem>>();
            Walk(report.Body.ReportItemCollection, page, body);
            PageSection header = report.PageHeader, footer = report.PageFooter;
            if (report.NeedsHeaderFooterEvaluation)
            {
                var pageItems = new PageReportItems();
                body.SelectMany(l => l).ToList().ForEach(pageItems.Add);
                headerFooterExpressions(page + 1, report.NumberOfPages, report, pageItems, out header, out footer);
            }
            var lines = new List<List<ReportItem>>();
            if (header != null && IsShown(header, page, report.NumberOfPages))
                Walk(header.ReportItemCollection, null, lines);
            lines.AddRange(body);
            if (footer != null && IsShown(footer, page, report.NumberOfPages))
                Walk(footer.ReportItemCollection, null, lines);
            return lines;
        }

        private static bool IsShown(PageSection section, int page, int pageCount)
        {
            bool first = page == 0, last = page == pageCount - 1;
            return (!first && !last) || (first && section.PrintOnFirstPage) || (last && section.PrintOnLastPage);
        }

        private static void Walk(ReportItemCollection items, int? page, List<List<ReportItem>> lines)
        {
            foreach (ReportItem item in Enumerable.Range(0, items.Count).Select(i => items[i]).OrderBy(i => i.Top.ToPoints()).ThenBy(i => i.Left.ToPoints()))
            {
                if (item.Hidden || (page != null && (item.StartPage > page || item.EndPage < page)))
                    continue;
                if (item is Rectangle)
                    Walk(((Rectangle)item).ReportItemCollection, page, lines);
                else if (item is SubReport)
                {
                    if (((SubReport)item).Report != null)
                        Walk(((SubReport)item).Report.Body.ReportItemCollection, page, lines);
                }
                else if (item is List)
                    ((List)item).Contents.Where(c => page == null || c.Page == page).ToList().ForEach(c => Walk(c.ReportItemCollection, page, lines));
                else if (item is Table)
                    lines.AddRange(((Table)item).ShownRows.Where(r => page == null || r.Value == page).Select(r => r.Key.TableCellCollection.Select(c => c.ReportItem).ToList()));
                else if (item is Matrix)
                {
                    var matrix = (Matrix)item;
                    lines.Add(new[] { matrix.Corner }.Concat(matrix.ColumnMemberCollection.Select(m => m.ReportItem)).ToList());
                    for (int row = 0; row < matrix.RowMemberCollection.Count; row++)
                        if (page == null || matrix.RowMemberCollection[row].Page == page)
                            lines.Add(new[] { matrix.RowMemberCollection[row].ReportItem }.Concat(Enumerable.Range(0, matrix.CellColumns).Select(c => matrix.CellCollection[row, c].ReportItem)).ToList());
                }
                else
                    lines.Add(new List<ReportItem> { item });
            }
        }

        protected static string Text(ReportItem item)
        {
            var textBox = item as TextBox;
            return textBox == null ? string.Empty : textBox.Value ?? string.Empty;
        }
    }

    /// <summary>Renders a report as HTML; the src of an image is the StreamRoot device setting followed by the image's stream name.</summary>
    public class PlainHtmlRenderer : PlainRenderer
    {
        public override bool Render(Report report, NameValueCollection reportServerParameters, NameValueCollection deviceInfo, NameValueCollection clientCapabilities, EvaluateHeaderFooterExpressions headerFooterExpressions, CreateAndRegisterStream createAndRegisterStream)
        {
            Stream result = createAndRegisterStream(report.Name, "html", System.Text.Encoding.UTF8, "text/html", false, StreamOper.CreateAndRegister);
            var html = new StringBuilder();
            html.AppendFormat("<html><head><title>{0}</title></head><body>", WebUtility.HtmlEncode(report.Name));
            // Of deviceInfo only StreamRoot is read, so every page goes into one document. The
            // HTML rendering extension of Reporting Services reads more device settings, such as
            // Section, which picks the page it renders.
            for (int page = 0; page < report.NumberOfPages; page++)
            {
                html.Append("<div style=\"page-break-after:always\">");
                foreach (List<ReportItem> line in GetLines(report, page, headerFooterExpressions))
                {
                    html.Append(line.Count > 1 ? "<table border=\"1\"><tr>" : "<div>");
                    foreach (ReportItem item in line)
                        html.Append(line.Count > 1 ? "<td>" : "").Append(Cell(item, deviceInfo["StreamRoot"], createAndRegisterStream)).Append(line.Count > 1 ? "</td>" : "");
                    html.Append(line.Count > 1 ? "</tr></table>" : "</div>");
                }
                html.Append("</div>");
            }
            html.Append("</body></html>");
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(html.ToString());
            result.Write(bytes, 0, bytes.Length);
            return true;
        }

        private static string Cell(ReportItem item, string streamRoot, CreateAndRegisterStream createAndRegisterStream)
        {
            var image = item as Image;
            var chart = item as Chart;
            if (image == null && chart == null)
            {
                var textBox = item as TextBox;
                string text = WebUtility.HtmlEncode(Text(item));
                return textBox != null && textBox.HyperLinkURL != null ? string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(textBox.HyperLinkURL.ToString()), text) : text;
            }
            string name = image != null ? image.StreamName : chart.UniqueName + ".png";
            byte[] data = image != null ? image.ImageData : chart.GetImage(Chart.ImageType.Png).ToArray();
            createAndRegisterStream(name, null, null, image != null ? image.MIMEType : "image/png", false, StreamOper.CreateForPersistedStreams).Write(data, 0, data.Length);
            return string.Format("<img src=\"{0}{1}\"/>", streamRoot, WebUtility.HtmlEncode(name));
        }
    }

    /// <summary>Renders a report as PDF, each line of a page as a line of text.</summary>
    public class PlainPdfRenderer : PlainRenderer
    {
        /// <summary>
        /// Every deviceInfo setting is ignored, so the page size always comes from the report and
        /// all pages are written. The PDF rendering extension of Reporting Services reads settings
        /// such as StartPage, EndPage, PageWidth and PageHeight from the DeviceInfo.
        /// </summary>
        public override bool Render(Report report, NameValueCollection reportServerParameters, NameValueCollection deviceInfo, NameValueCollection clientCapabilities, EvaluateHeaderFooterExpressions headerFooterExpressions, CreateAndRegisterStream createAndRegisterStream)
        {
            Stream result = createAndRegisterStream(report.Name, "pdf", null, "application/pdf", false, StreamOper.CreateAndRegister);
            double width = report.PageWidth.ToPoints(), height = report.PageHeight.ToPoints();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            for (int page = 0; page < report.NumberOfPages; page++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 14 TL ");
                content.AppendFormat(CultureInfo.InvariantCulture, "36 {0:0.##} Td ", height - 36);
                foreach (List<ReportItem> line in GetLines(report, page, headerFooterExpressions))
                    content.AppendFormat("({0}) ' ", string.Join("   ", line.Select(Text)).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"));
                content.Append("ET");
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", width, height, objects.Count));
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", kids), kids.Count);

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            offsets.ForEach(o => pdf.AppendFormat("{0:D10} 00000 n \n", o));
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            byte[] bytes = pdf.ToString().Select(c => c < 256 ? (byte)c : (byte)'?').ToArray();
            result.Write(bytes, 0, bytes.Length);
            return true;
        }
    }
}
