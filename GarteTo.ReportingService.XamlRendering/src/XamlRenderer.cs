/*
 * Renders a report into one XAML page per report page and stores the finished document in a binary
 * stream. Each page is a Grid with three rows (page header, body, page footer) and one column at
 * least as wide as the page. The body is rendered first while its items are collected through the
 * delegate; header and footer expressions are then evaluated for the page when needed, and the
 * header, footer and optional trial notice follow. Render runs this loop and serializes the
 * document with BinaryFormatter into a stream created through the server callback.
 */
using System;
using Microsoft.ReportingServices.ReportRendering;
using Microsoft.ReportingServices.Interfaces;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xml = System.Xml;
using GarteTo.Reporting.Silverlight.LinkExtension;
using GarteTo.ReportingService.XamlRendering.Adapters;


namespace GarteTo.ReportingService.XamlRendering
{
    /// <summary>
    /// Renders a report into Xaml format
    /// </summary>
    public class XamlRenderer : IRenderingExtension
    {

        /// <summary>
        /// Рендиринг документа.
        /// </summary>
        /// <param name="report">Отчет о котором идет речь.</param>
        /// <param name="deviceInfo">Сведения об устройстве вывода.</param>
        /// <param name="headerFooterExpressions">Делегат преобразования выражений хедера и футера страницы.</param>
        private static XamlWriter DocumentRender(
            Report report, 
            NameValueCollection deviceInfo,
            EvaluateHeaderFooterExpressions headerFooterExpressions)
        {
            // The writer receives the device settings, a new document named after the report and
            // the page count.
            XamlWriter w = new XamlWriter(new DeviceInfo(deviceInfo),
                new DocumentEx(report.Name, report.NumberOfPages)
                , report.NumberOfPages);

            // Fixed order: index 0 page header, 1 body, 2 page footer; each index is also the grid
            // row used for that band below.
            ReportItemAdapter[] bands = new ReportItemAdapter[] {
                ReportItemAdapter.CreateAdapter(report.PageHeader),
                ReportItemAdapter.CreateAdapter(report.Body),
                ReportItemAdapter.CreateAdapter(report.PageFooter)};


            // Boolean.Parse throws when this device info value is missing or is anything other
            // than true or false (case-insensitive), so callers must always supply it.
            bool isTrial = Boolean.Parse(deviceInfo["IsTrialLicense"]);

            for (int pageNumber = 0; pageNumber < report.NumberOfPages; pageNumber++)
            {
                w.StartPage();
                w.WriteStartElement("Grid");

                w.WriteStartElement("Grid.RowDefinitions");

                int i;
                // On later pages bands 0 and 2 may hold the sections evaluated for the previous
                // page, since they are replaced further down; a null band gets a row with no
                // MinHeight.
                for (i = 0; i < bands.Length; i++)
                {
                    w.WriteStartElement("RowDefinition");
                    if (bands[i] != null)
                    {
                        //  Определяем размер строки.
                        w.WriteAttributeSize("MinHeight", bands[i].Item.Height);
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();

                w.WriteStartElement("Grid.ColumnDefinitions");
                w.WriteStartElement("ColumnDefinition");
                w.WriteAttributeSize("MinWidth", report.PageWidth);
                w.WriteEndElement();
                w.WriteEndElement();

                PageReportItems pri = new PageReportItems();

                // The body goes first and receives pri.Add, so the items it renders on this page
                // are gathered for the header and footer expressions.
                if (bands[1] != null)
                {
                    bands[1].Render(w, new PositionInfo(1, 0), new AddReportItemToCollection(pri.Add));
                }

                if (report.NeedsHeaderFooterEvaluation)
                {
                    PageSection header;
                    PageSection footer;

                    // Page numbers are one-based here while the loop is zero-based; the returned
                    // sections replace the header and footer bands and stay there for the next
                    // page.
                    headerFooterExpressions(pageNumber + 1, report.NumberOfPages, report, pri, out header, out footer);
                    bands[0] = ReportItemAdapter.CreateAdapter(header);
                    bands[2] = ReportItemAdapter.CreateAdapter(footer);

                }
                
                if (bands[0] != null)
                {
                    // Header and footer get a null delegate, so their container renderers place
                    // every child on the current page.
                    bands[0].Render(w, new PositionInfo(0, 0), null);
                }

                if (bands[2] != null)
                {
                    bands[2].Render(w, new PositionInfo(2, 0), null);
                }
                

                // The trial notice is written last inside the page Grid, so it is drawn above the
                // other content.
                if (isTrial)
                {
                    WriteTrialMessage(w);
                }

                w.WriteEndElement();
                w.EndPage(pageNumber);

                // Every page records the same size, the report's page width and height converted
                // to pixels.
                w.Document.DocumentInfo.PagesSizes[pageNumber].Width = (float)XamlWriter.ToPixels(report.PageWidth);
                w.Document.DocumentInfo.PagesSizes[pageNumber].Height = (float)XamlWriter.ToPixels(report.PageHeight);

            }
            return w;
        }

        private static void WriteTrialMessage(XamlWriter w)
        {
            w.WriteStartElement("Canvas");

            w.WriteStartElement("TextBlock");
            w.WriteAttributeString("Foreground", "Red");
            // Two Thickness values: 70 pixels left and right, 5 top and bottom.
            w.WriteAttributeString("Margin", "70, 5");
            w.WriteAttributeString("FontSize", "14");
            w.WriteString(w.DeviceInfo.TrialLicenseText);
            w.WriteEndElement();

            w.WriteEndElement();
        }

        #region IRenderingExtension members and properties

        public bool RenderStream(string streamName, Report report, NameValueCollection reportServerParameters, NameValueCollection deviceInfo, NameValueCollection clientCapabilities, EvaluateHeaderFooterExpressions headerFooterExpressions, CreateAndRegisterStream createAndRegisterStream)
        {
            // Writes nothing and returns false for every stream name.
            return false;
        }

        /// <summary>
        /// Render the report into Xaml format and save the document to a stream
        /// </summary>
        /// <param name="clientCapabilities">Name/Value pairs that indicate what the client can support</param>
        /// <param name="createAndRegisterStream">Callback to create a stream named initially with the Report name. All streams that are created and then closed/disposed will
        /// be passed back to SQL Server Reporting Services</param>
        /// <param name="deviceInfo">Name/Value pairs used by the renderer.  The parameters are defined by the device configuration for a Reporting Services Server rendering extension.</param>
        /// <param name="report">Report instance that is being rendered</param>
        /// <param name="reportServerParameters">Name/Value pairs of the report processing parameters</param>
        public bool Render(
            Report report, 
            NameValueCollection reportServerParameters,
            NameValueCollection deviceInfo,
            NameValueCollection clientCapabilities,
            EvaluateHeaderFooterExpressions headerFooterExpressions,
            CreateAndRegisterStream createAndRegisterStream
            )
        {
            XamlWriter w = DocumentRender(
                    report,
                    deviceInfo,
                    headerFooterExpressions
                );

            //  Созранение результата.
            Stream st = createAndRegisterStream(report.Name, "bin", Encoding.UTF8, "application/octet-stream", false, Microsoft.ReportingServices.Interfaces.StreamOper.CreateAndRegister);

            BinaryFormatter bf = new BinaryFormatter();

            // The whole document is written as one binary object graph into the single registered
            // stream.
            bf.Serialize(st, w.Document);

            // Returns false in every case once the document has been written.
            return false;
        }

        public void GetRenderingResource(CreateAndRegisterStream createAndRegisterStreamCallback, NameValueCollection DeviceInfo)
        {
            // No rendering resources are written.
            return;
        }

        public string LocalizedName
        {
            get {return "Silverlight";}
        }

        /// <summary>
        /// The configuration string is ignored.
        /// </summary>
        public void SetConfiguration(string configuration) { }

        #endregion

    }
}
