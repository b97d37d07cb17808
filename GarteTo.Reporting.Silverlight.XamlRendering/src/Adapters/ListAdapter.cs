/*
 * Renders a list report item as a StackPanel that holds one nested StackPanel for each list entry
 * on the writer's current page. The child items of each entry are laid out by a
 * ReportItemCollectionRenderer. That renderer is built the first time its entry is seen and is
 * cached by entry index. When the list is rendered on later pages, the cached renderer keeps its
 * page table and its record of items already drawn, so neither is recomputed.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering.Adapters
{
    using System.Collections.Generic;
    using Microsoft.ReportingServices.ReportRendering;

    public class ListAdapter : ReportItemAdapter
    {
        #region Fields

        /// <summary>
        /// Keyed by index into list.Contents; the cached renderer keeps the page table computed on
        /// the page where its entry was first seen.
        /// </summary>
        private readonly Dictionary<int,ReportItemCollectionRenderer> contensRenderer = new Dictionary<int, ReportItemCollectionRenderer>();

        #endregion

        #region Properties

        protected override string StartElementName
        {
            get
            {
                return "StackPanel";
            }
        }

        #endregion

        #region Methods

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);
            
            List list = (List)Item;

            int firstContentIndex;
            int lastContentIndex;
            // The list reports the range of its Contents that belongs on this page, given the page
            // where the list started; both bounds are inclusive, hence the <= in the loop.
            list.GetListContentOnPage(w.PageNumber, StartPageNumber, out firstContentIndex, out lastContentIndex);
            for (int index = firstContentIndex; index <= lastContentIndex; index++)
            {
                w.WriteStartElement("StackPanel");
                RenderListItemContent(w, list.Contents[index], index, w.PageNumber, addReportItemToCollectionDelegate);
                w.WriteEndElement();
            }
        }

        protected void RenderListItemContent(XamlWriter w, ListContent lc, int index, int pageNumber, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            ReportItemCollectionRenderer reportItemsContainerRenderer;
            if (!contensRenderer.ContainsKey(index))
            {
                reportItemsContainerRenderer = new ReportItemCollectionRenderer();
                // The isBody argument is true exactly when a collecting delegate is supplied, and
                // the page table uses the page number current when the entry is first seen.
                reportItemsContainerRenderer.CalculatePagesTable(lc.ReportItemCollection, addReportItemToCollectionDelegate != null, w.PageNumber);
                contensRenderer.Add(index, reportItemsContainerRenderer);
            }
            else
            {
                reportItemsContainerRenderer = contensRenderer[index];
            }

            reportItemsContainerRenderer.Render(w, pageNumber, addReportItemToCollectionDelegate);
        }

        #endregion
    }
}
