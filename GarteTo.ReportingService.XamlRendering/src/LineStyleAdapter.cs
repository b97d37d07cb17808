/*
 * Turns a line's style into XAML shape attributes: nothing is written for a None line style;
 * otherwise it writes a transparent fill, the border color as stroke, a dash pattern for dotted or
 * dashed lines and the pixel width as stroke thickness.
 */
using Microsoft.ReportingServices.ReportRendering;
using System.Globalization;
using GarteTo.ReportingService.XamlRendering.Adapters;

namespace GarteTo.ReportingService.XamlRendering
{
    class LineStyleAdapter :ElementStyleAdapter 
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
            BorderStyleEnum lineStyle = style.GetLineStyle();
            if (lineStyle != BorderStyleEnum.None)
            {
                WriteLineStyle(writer, style, lineStyle);
            }
        }

        private void WriteLineStyle(XamlWriter writer, Style style, BorderStyleEnum borderStyle)
        {
            writer.WriteAttributeString("Fill", "Transparent");
            writer.WriteAttributeString("Stroke", style.GetBorderColor());

            if (borderStyle == BorderStyleEnum.Dotted)
            {
                writer.WriteAttributeString("StrokeDashCap", "Round");
                // Zero-length dashes with round caps spaced 3 apart draw dots; "3 4" below
                // alternates dashes and gaps.
                writer.WriteAttributeString("StrokeDashArray", "0 3");
            }
            else if (borderStyle == BorderStyleEnum.Dashed)
            {
                writer.WriteAttributeString("StrokeDashCap", "Square");
                writer.WriteAttributeString("StrokeDashArray", "3 4");
            }

            // The invariant culture keeps a point as the decimal separator, whatever the server
            // culture.
            writer.WriteAttributeString("StrokeThickness", XamlWriter.ToPixels(style.GetBorderWidth()).ToString(CultureInfo.InvariantCulture));
        }
    }
}
