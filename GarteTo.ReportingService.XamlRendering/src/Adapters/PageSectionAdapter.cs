using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Адаптер для страницы.
    /// </summary>
    /// <seealso cref="IReportItemAdapter"/>
    public class PageSectionAdapter : BaseReportItemsContanerAdapter
    {
        /// <summary>
        /// Определяет надо-ли печатать секцию.
        /// </summary>
        public override bool IsRender(XamlWriter w)
        {
            PageSection ps = (PageSection)Item;
            bool first = w.PageNumber == 0;
            bool last = w.PageNumber == w.PageCount - 1;
            if (first || last)
            {
                if (!first || !ps.PrintOnFirstPage)
                    return last && ps.PrintOnLastPage;
            }

            return true;
        }

        /// <summary>
        /// Возвращает дочерние элементы текущего объекта.
        /// </summary>
        /// <returns>Коллекция дочерних элементов.</returns>
        protected override ReportItemCollection GetChilds()
        {
            PageSection pSec = (PageSection)Item;
            return pSec.ReportItemCollection;
        }
    }
}
