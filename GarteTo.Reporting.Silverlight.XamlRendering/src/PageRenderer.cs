/*
 * Pairs an item's adapter with one page the item appears on, so an item spanning several pages
 * gets one PageRenderer per page, all sharing the same adapter. Rendering is delegated to the
 * adapter, and sorting orders by the item's ZIndex.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using GarteTo.Reporting.Silverlight.XamlRendering.Adapters;

    public class PageRenderer : System.IComparable
    {
        public PageRenderer(ReportItemAdapter itemAdapter, int pageNumber)
        {
            ItemAdapter = itemAdapter;
            PageNumber = pageNumber;
        }

        public int PageNumber { get; private set; }
        public ReportItemAdapter ItemAdapter { get; private set; }

        public void Render(XamlWriter w, PositionInfo pi, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            ItemAdapter.Render(w, pi, addReportItemToCollectionDelegate);
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            PageRenderer pr = obj as PageRenderer;
            // Comparing with anything that is not a PageRenderer, including null, treats the other
            // side as ZIndex 0.
            int objZIndex = pr != null ? pr.ItemAdapter.Item.ZIndex : 0;
            return this.ItemAdapter.Item.ZIndex.CompareTo(objZIndex);
        }
        #endregion
    }
}
