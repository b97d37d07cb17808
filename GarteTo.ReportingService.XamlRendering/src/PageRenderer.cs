/*
 * Pairs a report item adapter with the page it belongs to and forwards Render to it. CompareTo
 * orders instances by the wrapped item's ZIndex, so sorting a list of them puts lower ZIndex items
 * first.
 */
using System;

using Microsoft.ReportingServices.ReportRendering;

using GarteTo.ReportingService.XamlRendering.Adapters;

namespace GarteTo.ReportingService.XamlRendering
{
    public class PageRenderer : IComparable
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

        #region IComparable members

        public int CompareTo(object obj)
        {
            var pageRenderer = obj as PageRenderer;
            // A null or non-PageRenderer argument is compared as if its ZIndex were 0.
            var zIndex = (pageRenderer != null) ? pageRenderer.ItemAdapter.Item.ZIndex : 0;

            return ItemAdapter.Item.ZIndex.CompareTo(zIndex);
        }

        #endregion
    }
}
