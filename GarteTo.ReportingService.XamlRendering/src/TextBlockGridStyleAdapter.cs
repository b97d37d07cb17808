/*
 * Applies only vertical alignment from a report style. It writes the VerticalAlignment attribute
 * with the mapped enum name and writes nothing when the style gives None.
 */
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal class TextBlockGridStyleAdapter : ElementStyleAdapter
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
            StyleExtensions.GetTextAlign(style);
            var vertAlign = StyleExtensions.GetVerticalAlign(style);

            if (vertAlign != VerticalAlignmentEnum.None)
            {
                writer.WriteAttributeString("VerticalAlignment", vertAlign.ToString());
            }
        }
    }
}
