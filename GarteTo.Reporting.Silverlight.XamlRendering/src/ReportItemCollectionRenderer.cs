/*
 * Lays out a collection of report items as a XAML Grid, one page at a time. CalculatePagesTable
 * must be called first. It groups item adapters by the pages each item occupies, sorted by ZIndex,
 * and lets TableTracer compute grid rows and columns from the items. Each Render call then picks
 * the rows and columns relevant to its page, writes their definitions, and renders that page's
 * items relative to the chosen start. It records each item drawn so that later pages can skip rows
 * already shown.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using System.Collections.Generic;
    using Microsoft.ReportingServices.ReportRendering;
    using GarteTo.Reporting.Silverlight.XamlRendering.Adapters;

    class ReportItemCollectionRenderer
    {
        /// <summary>
        /// Page number mapped to the items drawn on that page, in ascending ZIndex order.
        /// </summary>
        private Dictionary<int, List<PageRenderer>> pages;
        private TableTracer ttr;
        /// <summary>
        /// Used as a set of items rendered by earlier Render calls; key and value are the same
        /// item.
        /// </summary>
        private Dictionary<ReportItem,ReportItem> renderItem;

        public void CalculatePagesTable(ReportItemCollection items, bool isBody, int pageNumber)
        {
            pages = GetPages(items, isBody, pageNumber);
            ttr = new TableTracer();
            ttr.Calculate(items);
            renderItem = new Dictionary<ReportItem, ReportItem>();
        }

        public void Render(XamlWriter w, int pageNumber, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            int stCol, endCol, stRow, endRow;
            // The region is computed before this call's items are added to renderItem, so only
            // earlier calls count as already shown.
            CalculateTableRegion(pages, renderItem, pageNumber, ttr, out stCol, out endCol, out stRow, out endRow);

            // A collection with no rows or no columns writes nothing, not even an empty Grid.
            if (ttr.GetRowsCount() <= 0 || ttr.GetColsCount() <= 0) 
                return;

            w.WriteStartElement("Grid");

            ttr.WriteColumnsDef(w, stCol, endCol);
            ttr.WriteRowsDef(w, stRow, endRow);

            List<PageRenderer> prs = null;
            if (pages.TryGetValue(pageNumber, out prs))
            {
                foreach (PageRenderer pr in prs)
                {
                    // The item's cell is looked up relative to stCol and stRow, the start of the
                    // region chosen for this page.
                    pr.Render(w, ttr.GetCellInfo(pr.ItemAdapter.Item, stCol, stRow), addReportItemToCollectionDelegate);
                    if (!renderItem.ContainsKey(pr.ItemAdapter.Item))
                        renderItem.Add(pr.ItemAdapter.Item, pr.ItemAdapter.Item);
                }
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// stCol stays 0. stRow first moves below the last row of any earlier-rendered item not on
        /// this page, then back up to the topmost row of this page's items. Example: an earlier
        /// item at row 0 with span 2 gives stRow 2; page items at rows 2 and 4 with span 1 keep
        /// stRow 2 and give endRow 4.
        /// </summary>
        static private void CalculateTableRegion(
            Dictionary<int, List<PageRenderer>> pages,
            Dictionary<ReportItem, ReportItem> renderItem,
            int pageNum,
            TableTracer ttr,
            out int stCol, out int endCol, out int stRow, out int endRow)
        {
            stCol = 0;
            endCol = 0;
            stRow = 0;
            endRow = 0;
            // If the page has no items, this dictionary is empty and endRow and endCol stay 0.
            Dictionary<ReportItem, ReportItem> itemsPage =
                GetAllItem(pages.ContainsKey(pageNum) ? pages[pageNum] : null);

            foreach (ReportItem item in renderItem.Keys)
            {
                if (!itemsPage.ContainsKey(item))
                {
                    PositionInfo pi0 = ttr.GetCellInfo(item, 0, 0);
                    stRow = System.Math.Max(stRow, pi0.Row + pi0.RowSpan);
                }
            }

            foreach (ReportItem item in itemsPage.Keys)
            {
                PositionInfo pi = ttr.GetCellInfo(item, 0, 0);
                endRow = System.Math.Max(endRow, (pi.Row + pi.RowSpan - 1));
                stRow = System.Math.Min(stRow, pi.Row);
                endCol = System.Math.Max(endCol, (pi.Column + pi.ColumnSpan - 1));
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same item occurs twice in one page's
        /// list.
        /// </summary>
        static private Dictionary<ReportItem, ReportItem> GetAllItem(List<PageRenderer> prs)
        {
            Dictionary<ReportItem, ReportItem> items = new Dictionary<ReportItem, ReportItem>();
            if (prs != null)
            {
                foreach (PageRenderer pr in prs)
                {
                    items.Add(pr.ItemAdapter.Item, pr.ItemAdapter.Item);
                }
            }

            return items;
        }

        /// <summary>
        /// For the body, each item is added to every page from its start page to its end page
        /// inclusive, as the collection computes them. Otherwise all items go on the single given
        /// page. Example: a body item spanning pages 1 to 3 gets three PageRenderers sharing one
        /// adapter.
        /// </summary>
        private Dictionary<int, List<PageRenderer>> GetPages(ReportItemCollection items, bool isBody, int pageNumber)
        {
            int startPage = 0;
            int endPage = 0;

            Dictionary<int, List<PageRenderer>> prs = new Dictionary<int, List<PageRenderer>>();
            
            if(items != null)
            for (int index = 0; index < items.Count; index++)
            {
                ReportItem ri = items[index];
                ReportItemAdapter ria = ReportItemAdapter.CreateAdapter(ri);
                if (isBody)
                {
                    items.GetReportItemStartAndEndPages(0, index, out startPage, out endPage);
                    for (int pn = startPage; pn <= endPage; pn++)
                    {
                        PageRenderer itemForPage = new PageRenderer(ria, pn);

                        if (!prs.ContainsKey(itemForPage.PageNumber))
                            prs.Add(itemForPage.PageNumber, new List<PageRenderer>());

                        prs[itemForPage.PageNumber].Add(itemForPage);
                    }
                }
                else
                {
                    PageRenderer itemForPage = new PageRenderer(ria, pageNumber);

                    if (!prs.ContainsKey(itemForPage.PageNumber))
                        prs.Add(itemForPage.PageNumber, new List<PageRenderer>());

                    prs[itemForPage.PageNumber].Add(itemForPage);
                }
            }

            foreach (var pageItems in prs.Values)
            {
                // Sort uses PageRenderer.CompareTo, so items with a lower ZIndex are written
                // first.
                pageItems.Sort();
            }

            return prs;
        }
    }
}
