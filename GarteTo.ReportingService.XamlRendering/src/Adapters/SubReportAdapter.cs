using GarteTo.ReportingService.XamlRendering;
using Microsoft.ReportingServices.ReportRendering;


namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Адаптер для SubReport.
    /// </summary>
    public class SubReportAdapter : BaseReportItemsContanerAdapter
    {
        /// <summary>
        /// Возвращает дочерние элементы тела подотчета.
        /// </summary>
        protected override ReportItemCollection GetChilds()
        {
            SubReport sb = (SubReport)Item;
            return sb.Report.Body.ReportItemCollection;
        }
    }
}
