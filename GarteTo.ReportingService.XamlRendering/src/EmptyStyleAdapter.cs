/*
 * A style adapter that writes no attributes, for elements whose report style is not applied.
 */
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal class EmptyStyleAdapter : ElementStyleAdapter
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
        }
    }
}
