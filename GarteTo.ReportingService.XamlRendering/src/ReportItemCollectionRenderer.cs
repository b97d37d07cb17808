/*
 * Lays out a collection of report items in a Grid for each page it is asked for.
 * CalculatePagesTable must run first: it groups item adapters by page number, builds a TableTracer
 * over the whole collection and resets the record of rendered items. Each Render call computes
 * which grid rows and columns belong to the requested page and writes their definitions. It then
 * renders that page's items at tracer positions shifted by the region's start and records them, so
 * later pages can skip rows those items already filled.
 */
using System.Collections.Generic;
using Microsoft.ReportingServices.ReportRendering;
using GarteTo.ReportingService.XamlRendering.Adapters;
using System;

namespace GarteTo.ReportingService.XamlRendering
{
    /// <summary>
    /// Рендерит коллекцию элементов.
    /// </summary>
    internal class ReportItemCollectionRenderer
    {
        /// <summary>
        /// Page number mapped to the renderers of the items on that page, each list sorted in
        /// GetPages.
        /// </summary>
        private Dictionary<int, List<PageRenderer>> pages;
        TableTracer ttr;
        /// <summary>
        /// Items rendered by earlier Render calls, used as a set whose key and value are the same
        /// item.
        /// </summary>
        Dictionary<ReportItem, ReportItem> renderItem;

        /// <summary>
        /// Расчет таблицы для размещения элементов на странице.
        /// </summary>
        /// <param name="items">Коллекция элементов.</param>
        /// <param name="isBody">Флаг прохода по телу отчета.</param>
        /// <param name="pageNumber">Номер страницы. (если <c>isBody</c> false)</param>
        public void CalculatePagesTable(ReportItemCollection items, bool isBody, int pageNumber)
        {
            // All three fields are rebuilt here, so calling this again discards earlier layout and
            // rendering history.
            pages = GetPages(items, isBody, pageNumber);
            ttr = new TableTracer();
            ttr.Calculate(items);
            renderItem = new Dictionary<ReportItem, ReportItem>();
        }

        /// <summary>
        /// Рендерит коллекцию элементов.
        /// </summary>
        /// <seealso cref="CalculatePagesTable"/>
        /// <param name="w">класс записи.</param>
        /// <param name="pageNumber">Номер страницы, если <c>isBody</c> false</param>
        public void Render(XamlWriter w, int pageNumber, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            int stCol, endCol, stRow, endRow;
            // The region is computed before this page's items are recorded, so renderItem holds
            // only items from earlier calls.
            CalculateTableRegion(pages, renderItem, pageNumber, ttr, out stCol, out endCol, out stRow, out endRow);

            // Nothing is written, not even an empty Grid, when the tracer found no rows or no
            // columns.
            if (ttr.GetRowsCount() > 0 && ttr.GetColsCount() > 0)
            {

                w.WriteStartElement("Grid");
                ttr.WriteColumnsDef(w, stCol, endCol);
                ttr.WriteRowsDef(w, stRow, endRow);

                List<PageRenderer> prs = null;
                // A page with no items still gets the Grid and its definitions.
                if (pages.TryGetValue(pageNumber, out prs))
                {
                    foreach (PageRenderer pr in prs)
                    {
                        pr.Render(
                            w,
                            ttr.GetCellInfo(pr.ItemAdapter.Item, stCol, stRow),
                            addReportItemToCollectionDelegate);

                        // An item spanning several pages is recorded only once.
                        if (!renderItem.ContainsKey(pr.ItemAdapter.Item))
                        {
                            renderItem.Add(pr.ItemAdapter.Item, pr.ItemAdapter.Item);
                        }
                    }
                }

                w.WriteEndElement();
            }

        }

        /// <summary>
        /// расчет размеров таблицы, доступной для ренденринга.
        /// </summary>
        private static void CalculateTableRegion(
            Dictionary<int, List<PageRenderer>> pages,
            Dictionary<ReportItem, ReportItem> renderItem,
            int pageNum,
            TableTracer ttr,
            out int stCol, out int endCol, out int stRow, out int endRow)
        {
            // Every bound starts at 0 and stCol stays 0. stRow first moves past items rendered
            // earlier but not on this page, then drops to this page's topmost row. Example: an
            // earlier item at row 0 spanning 2 rows gives stRow 2; this page's items at rows 2 and
            // 3 with span 1 keep stRow 2 and give endRow 3.
            stCol = endCol = stRow = endRow = 0;

            Dictionary<ReportItem, ReportItem> allItems = GetAllItem(pages.ContainsKey(pageNum) ? pages[pageNum] : null);
            PositionInfo pi;

            foreach (ReportItem ri in renderItem.Keys)
            {
                if (!allItems.ContainsKey(ri))
                {
                    // Zero offsets give the item's absolute tracer coordinates.
                    pi = ttr.GetCellInfo(ri, 0, 0);
                    stRow = Math.Max(stRow, (pi.Row + pi.RowSpan));
                }
            }

            foreach (ReportItem ri in allItems.Keys)
            {
                pi = ttr.GetCellInfo(ri, 0, 0);
                endRow = Math.Max(endRow, pi.Row + pi.RowSpan - 1);

                stRow = Math.Min(stRow, pi.Row);

                endCol = Math.Max(endCol, pi.Column + pi.ColumnSpan - 1);
            }
        }

        private static Dictionary<ReportItem, ReportItem> GetAllItem(List<PageRenderer> prs)
        {
            var res = new Dictionary<ReportItem, ReportItem>();

            if (prs != null)
                foreach (PageRenderer pr in prs)
                {
                    // Dictionary.Add throws on a duplicate key, so an item may appear at most once
                    // in a page's list, as GetPages ensures.
                    res.Add(pr.ItemAdapter.Item, pr.ItemAdapter.Item);
                }

            return res;
        }

        /// <summary>
        /// Расчет отображения и ренделинга элементов на станицах.
        /// </summary>
        /// <param name="items"> Элементы для анализа</param>
        /// <param name="isBody">Флаг прохода по Body</param>
        /// <param name="pageNumber">Номер страницы если <c>isBody</c> false.</param>
        private static Dictionary<int, List<PageRenderer>> GetPages(ReportItemCollection items
            , bool isBody, int pageNumber)
        {
            int i;
            int startPage = 0, endPage = 0;

            Dictionary<int, List<PageRenderer>> pgs = new Dictionary<int, List<PageRenderer>>();

            if (items != null)
                for (i = 0; i < items.Count; i++)
                {
                    //  Проходим в цикле по всем элементам, находящихся в коллекции.
                    ReportItem ritem = items[i];

                    //  Создаем адаптер, соответствующий данному элементу.
                    ReportItemAdapter ria = ReportItemAdapter.CreateAdapter(ritem);

                    // For body collections each item is listed on every page from its start page
                    // to its end page; otherwise every item goes on the single pageNumber.
                    if (isBody)
                    {
                        //  Получаем страницы, на которых располагается данный элемент.
                        items.GetReportItemStartAndEndPages(0, i, out startPage, out endPage);

                        //  Добавляем элемент на каждую найденную страницу.
                        for (int j = startPage ; j <= endPage; j++)
                        {
                            // Each page gets its own PageRenderer, but all of them share the same
                            // adapter ria.
                            PageRenderer pr = new PageRenderer(ria, j);
                            if (!pgs.ContainsKey(pr.PageNumber))
                            {
                                pgs.Add(pr.PageNumber, new List<PageRenderer>());
                            }

                            pgs[pr.PageNumber].Add(pr);
                        }

                    }
                    else
                    {
                        PageRenderer pr = new PageRenderer(ria, pageNumber);

                        if (!pgs.ContainsKey(pr.PageNumber))
                        {
                            pgs.Add(pr.PageNumber, new List<PageRenderer>());
                        }

                        pgs[pr.PageNumber].Add(pr);
                    }
                }

            foreach (List<PageRenderer> prs in pgs.Values)
            {
                // Each page's list is ordered by PageRenderer's own comparison, which sets the
                // order in which Render writes items.
                prs.Sort();
            }

            return pgs;
        }
    }
}
