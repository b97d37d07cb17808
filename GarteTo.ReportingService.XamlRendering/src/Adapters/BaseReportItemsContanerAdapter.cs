using GarteTo.ReportingService.XamlRendering;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Базовый адаптер для элементов, содержащих дочерние элементы.
    /// </summary>
    public abstract class BaseReportItemsContanerAdapter : ReportItemAdapter
    {
        /// <summary>
        /// Имя сущности в Xaml.
        /// </summary>
        protected override string StartElementName
        {
            get { return "Grid"; }
        }

        /// <summary>
        /// Renderer дочерних элементов.
        /// </summary>
        private ReportItemCollectionRenderer itemsRenderer;

        /// <summary>
        /// Возвращает дочерние элементы текущего объекта.
        /// </summary>
        /// <returns>Коллекция дочерних элементов.</returns>
        protected abstract ReportItemCollection GetChilds();

        /// <summary>
        /// Рендеринг, записывающий дочерние элементы.
        /// </summary>
        /// <param name="w">Класс записи.</param>
        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            if (itemsRenderer == null)
            {
                itemsRenderer = new ReportItemCollectionRenderer();
                itemsRenderer.CalculatePagesTable(
                    GetChilds(),
                    addReportItemToCollectionDelegate != null,
                    GetPageNumber(w));
            }

            itemsRenderer.Render(w, GetPageNumber(w), addReportItemToCollectionDelegate);
        }

        /// <summary>
        /// возвращает номер текущей страницы.
        /// </summary>
        /// <param name="w">Писатель.</param>
        protected virtual int GetPageNumber(XamlWriter w)
        {
            return w.PageNumber;
        }
   }
}
