/*
 * Callback type passed down through the rendering calls to receive report items.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using Microsoft.ReportingServices.ReportRendering;

    public delegate void AddReportItemToCollection(ReportItem item);
}
