/*
 * Supplies a subreport's body items as the children that the container adapter base renders.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering.Adapters
{
    using Microsoft.ReportingServices.ReportRendering;

    public class SubReportAdapter : BaseReportItemsContanerAdapter
    {
        protected override ReportItemCollection GetChilds()
        {
            SubReport sr = (SubReport) Item;
            return sr.Report.Body.ReportItemCollection;
        }
    }
}
