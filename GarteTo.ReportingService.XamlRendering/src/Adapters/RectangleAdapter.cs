/*
 * Lets the shared container adapter render a rectangle by supplying the rectangle's
 * ReportItemCollection as its child items.
 */
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    public class RectangleAdapter : BaseReportItemsContanerAdapter
    {
        protected override ReportItemCollection GetChilds()
        {
            var item = (Rectangle)Item;
            return item.ReportItemCollection;
        }
    }
}
