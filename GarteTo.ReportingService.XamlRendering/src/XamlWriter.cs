/*
 * Writes one XAML page at a time into memory and stores its bytes in the document. The order of
 * calls is StartPage, then element and attribute writes, then EndPage with the page index. The
 * element methods use the writer that StartPage creates, so they fail before the first StartPage.
 * The static helpers convert report sizes from points to pixels at 96 per 72, so 72pt gives 96 px.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.ReportingServices.ReportRendering;
using GarteTo.Reporting.Silverlight.LinkExtension;

namespace GarteTo.ReportingService.XamlRendering
{
    public class XamlWriter
    {
        public XamlWriter(DeviceInfo deviceInfo, DocumentEx document, int pageCount)
        {
            DeviceInfo = deviceInfo;
            Document = document;
            PageCount = pageCount;
            // Starts at -1 so the first StartPage makes it 0.
            PageNumber = -1;
        }

        public DocumentEx Document { get; private set; }

        public XmlTextWriter Writer { get; private set; }

        public DeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// Номер формируемой страницы
        /// </summary>
        public int PageNumber { get; private set; }

        public int PageCount { get; private set; }

        public static string SizeToString(ReportSize size)
        {
            // Rounds to three decimals and then the cast drops the fraction, so 20pt, which is
            // 26.667 px, is written as 26.
            return ((int)(Math.Round(ToPixels(size) * 1000) / 1000)).ToString(CultureInfo.InvariantCulture);
        }
        public static double ToPixels(ReportSize reportSize)
        {
            return reportSize == null ? 0 : reportSize.ToPoints()*96 /72;
        }

        public static int ToRoundPixels(ReportSize reportSize)
        {
            return (int)(Math.Round(ToPixels(reportSize) * 1000) / 1000); 
        }

        public void WriteStartElement(string name)
        {
            Writer.WriteStartElement(name);
        }

        public void WriteEndElement()
        {
            Writer.WriteEndElement();
        }

        public void WriteAttributeString(string name, string value)
        {
            Writer.WriteAttributeString(name, value);
        }

        public void WriteString(string value)
        {
            Writer.WriteString(value);
        }

        public void WriteAttributeSize(string name, ReportSize size)
        {
            Writer.WriteAttributeString(name, SizeToString(size));
        }

        /// <summary>
        /// Joins several sizes with commas and no spaces; for example, 72pt and 36pt give "96,48".
        /// </summary>
        public void WriteAttributeSize(string name, params ReportSize[] sizes)
        {
            var s = new StringBuilder();

            for (var i = 0; i < sizes.Length; i++)
            {
                if (i > 0) s.Append(",");

                s.Append(SizeToString(sizes[i]));
            }

            Writer.WriteAttributeString(name, s.ToString());
        }

        public void WriteNoRowsMessage(string noRowMessage)
        {
            // A null or empty message falls back to a default English text.
            if (string.IsNullOrEmpty(noRowMessage))
                noRowMessage = "No data found.";

            Writer.WriteStartElement("TextBlock");
            Writer.WriteAttributeString("TextWrapping", "Wrap");
            Writer.WriteAttributeString("TextAlignment", "Center");
            Writer.WriteAttributeString("VerticalAlignment", "Center");
            Writer.WriteAttributeString("FontSize", "13");
            Writer.WriteString(noRowMessage);
            Writer.WriteEndElement();
        }

        public void StartPage()
        {
            // Each page gets a new writer and stream; EndPage disposed the previous ones.
            Writer = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
            Writer.Formatting = Formatting.Indented;
            PageNumber++;
            SetPageNamespaces();
        }

        public void SetPageNamespaces()
        {
            // Written raw, so the writer does not track this Grid as an open element, and EndPage
            // closes it with raw text. It also declares the sys prefix used by the dash arrays in
            // StyleHelper.
            Writer.WriteRaw(@"<Grid 
                                    xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                                    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                                    xmlns:sys='clr-namespace:System;assembly=mscorlib'>");
        }

        public void EndPage(int pageIndex)
        {
            // Disposing the writer at the end also closes its memory stream, so the bytes are
            // copied out before that.
            using (Writer)
            {
                Writer.WriteRaw("</Grid>");

                Writer.Flush();

                var len = (int) Writer.BaseStream.Length;

                if (len > 0)
                {
                    var pageData = new byte[Writer.BaseStream.Length];
                    // Rewinds to the start, because the writes left the position at the end.
                    Writer.BaseStream.Position = 0;
                    Writer.BaseStream.Read(pageData, 0, (int) Writer.BaseStream.Length);
                    Document.Pages[pageIndex].XamlPage = pageData;
                }
            }
        }
    }
}
