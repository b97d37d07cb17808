/*
 * Renders a chart report item as an Image element. The chart is drawn to PNG, and the bytes are
 * stored in the writer document's resources under a new GUID key. The Source attribute gets the
 * URL that DeviceInfo builds for that key. Stretch Fill, together with the item's explicit Width
 * and Height, makes the bitmap fill the report box.
 */
using System;

using Microsoft.ReportingServices.ReportRendering;

using GarteTo.Reporting.Silverlight.LinkExtension;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    public class ChartAdapter : ReportItemAdapter
    {
        protected override string StartElementName
        {
            get
            {
                return "Image";
            }
        }

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);

            if (!string.IsNullOrEmpty(Item.ToolTip))
            {
                w.WriteAttributeString("ToolTipService.ToolTip", Item.ToolTip);
            }

            w.WriteAttributeString("Stretch", "Fill");
            w.WriteAttributeSize("Width", Item.Width);
            w.WriteAttributeSize("Height", Item.Height);

            // A fresh GUID on each render keeps the resource key distinct from those of other
            // charts added to the same document.
            string resourceId = Guid.NewGuid().ToString();
            w.Document.Resources.Add(resourceId, GetImageResource());

            w.WriteAttributeString("Source", w.DeviceInfo.GetImageSource(resourceId));
        }

        protected ResourceEx GetImageResource()
        {
            var chart = (Chart)Item;

            using (var stream = chart.GetImage(Microsoft.ReportingServices.ReportRendering.Chart.ImageType.Png))
            {
                // ToArray copies the PNG bytes out before the using block disposes the stream.
                return new ResourceEx("image/png", stream.ToArray());
            }
        }
    }
}
