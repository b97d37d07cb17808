/*
 * Applies a style's vertical alignment to a text block's grid element, writing the enum name
 * directly as the XAML value; None writes nothing.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using Microsoft.ReportingServices.ReportRendering;

    class TextBlockGridStyleAdapter: ElementStyleAdapter
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
            TextAlignmentEnum textAlign = style.GetTextAlign();
            VerticalAlignmentEnum verticalAlignment = style.GetVerticalAlign();
            if (verticalAlignment != VerticalAlignmentEnum.None)
            {
                writer.WriteAttributeString("VerticalAlignment", verticalAlignment.ToString());
            }
        }
    }
}
