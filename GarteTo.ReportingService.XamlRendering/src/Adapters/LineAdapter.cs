/*
 * Writes a report line as a XAML Line element placed directly in a grid cell. Unlike the base
 * adapter, it writes no wrapping Grid, background, border or no-rows message. The grid position
 * goes on the Line itself, then the endpoints, then the line style.
 */
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Контейнер создания линии
    /// </summary>
    public class LineAdapter : ReportItemAdapter
    {
        protected override string StartElementName
        {
            get { return "Line"; }
        }

        /// <summary>
        /// Hidden items write nothing. Spans of 1 are left out because 1 is the grid default.
        /// </summary>
        public override void Render(XamlWriter w, PositionInfo p, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            if (!IsRender(w))
                return;

            w.WriteStartElement(StartElementName);

            w.WriteAttributeString("Grid.Row", p.Row.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("Grid.Column", p.Column.ToString(CultureInfo.InvariantCulture));

            if (p.RowSpan > 1)
                w.WriteAttributeString("Grid.RowSpan", p.RowSpan.ToString(CultureInfo.InvariantCulture));
            
            if (p.ColumnSpan > 1)
                w.WriteAttributeString("Grid.ColumnSpan", p.ColumnSpan.ToString(CultureInfo.InvariantCulture));

            RenderContent(w, addReportItemToCollectionDelegate);

            StyleHelper.ApplyElementStyle(w, "LINE", Item.Style);

            w.WriteEndElement();
        }

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);

            var line = (Line)Item;
 
            w.WriteAttributeString("X1", "0");
            // Without Slant the line runs from (0,0) to (Width,Height), top-left to bottom-right.
            // With Slant, Y2 is 0 and Y1 gets Height. For example, a 96 x 48 px line then runs
            // from (0,48) to (96,0).
            w.WriteAttributeString("Y" + (!line.Slant ? "1" : "2"), "0");
            
            w.WriteAttributeSize("X2", line.Width);
            w.WriteAttributeSize("Y" + (line.Slant ? "1" : "2"), line.Height);
        }
    }
}
