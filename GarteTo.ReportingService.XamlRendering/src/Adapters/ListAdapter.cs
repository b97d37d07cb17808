/*
 * Renders a list as a StackPanel holding one inner StackPanel for each list content instance that
 * falls on the current page. The children of each instance are laid out by their own
 * ReportItemCollectionRenderer. That renderer is created the first time its index is rendered and
 * kept in contensRenderer, so its page table is computed once and reused on later pages.
 */
using System.Collections.Generic;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Адаптер. Рендирит представление списка.
    /// </summary>
    /// <seealso cref="IReportItemAdapter"/>
    public class ListAdapter : ReportItemAdapter
    {
        /// <summary>
        /// Keyed by the content index in Contents; entries live as long as the adapter, across
        /// every page it renders.
        /// </summary>
        private readonly Dictionary<int, ReportItemCollectionRenderer> contensRenderer
            = new Dictionary<int, ReportItemCollectionRenderer>();

        /// <summary>
        /// Имя данного элемента в XAML представлении.
        /// </summary>
        protected override string StartElementName
        {
            get
            {
                return "StackPanel";
            }
        }

        /// <summary>
        /// Генерирует XAML представление списка.
        /// </summary>
        /// <param name="w">Дополнительные данные.</param>
        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);

            var el = ((List)Item).Contents;

            int stContents, endContents;

            ((List)Item).GetListContentOnPage(w.PageNumber, StartPageNumber,
                            out stContents,
                            out endContents
                );

            // Both bounds are inclusive: stContents 2 and endContents 4 write instances 2, 3 and
            // 4, each wrapped in its own StackPanel.
            for (int j = stContents; j <= endContents; j++)
            {
                w.WriteStartElement("StackPanel");

                RenderListItemContent(
                    w,
                    el[j],
                    j,
                    w.PageNumber,
                    addReportItemToCollectionDelegate);

                w.WriteEndElement();
            }

        }

        /// <summary>
        /// Рендиринг элцемента списка. 
        /// </summary>
        protected void RenderListItemContent(XamlWriter w, ListContent lc, int index, int pageNumber, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            ReportItemCollectionRenderer irc;

            // The page table is computed with the page number of the first page this instance is
            // rendered on; later pages reuse that cached renderer.
            if (!contensRenderer.ContainsKey(index))
            {
                irc = new ReportItemCollectionRenderer();
                // A non-null delegate turns on per-page placement from the collection; a null one
                // places every child on pageNumber.
                irc.CalculatePagesTable(lc.ReportItemCollection, 
                    (addReportItemToCollectionDelegate != null),
                    pageNumber);

                contensRenderer.Add(index, irc);
            }
            else
            {
                irc = contensRenderer[index];
            }
            irc.Render(
                w,
                pageNumber,
                addReportItemToCollectionDelegate);
        }
    }
}
