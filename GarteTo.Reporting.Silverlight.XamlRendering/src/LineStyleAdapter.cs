/*
 * Styles a line shape from a report Style. Nothing is written when the line style is None;
 * otherwise it writes a transparent fill, the stroke color, a dash pattern and the thickness.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using System.Globalization;
    using Microsoft.ReportingServices.ReportRendering;

    class LineStyleAdapter : ElementStyleAdapter
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
            BorderStyleEnum borderStyle = style.GetLineStyle();
            if (borderStyle != BorderStyleEnum.None) WriteLineStyle(writer, style, borderStyle);
        }
        private void WriteLineStyle(XamlWriter writer, Style style, BorderStyleEnum borderStyle)
        {
            writer.WriteAttributeString("Fill", "Transparent");
            writer.WriteAttributeString("Stroke", style.GetBorderColor());

            // Solid matches neither branch and gets no dash attributes. Dotted gives zero-length,
            // round-capped dashes spaced 3 apart; Dashed gives dashes of 3 with gaps of 4, both in
            // XAML stroke-thickness units.
            if (borderStyle == BorderStyleEnum.Dotted) 
            {
                writer.WriteAttributeString("StrokeDashCap", "Round");
                writer.WriteAttributeString("StrokeDashArray", "0 3");
            }
            else if (borderStyle == BorderStyleEnum.Dashed)
            {
                writer.WriteAttributeString("StrokeDashCap", "Square");
                writer.WriteAttributeString("StrokeDashArray", "3 4");
            }

            // Uses XamlWriter.ToPixels, whereas BorderStyle uses ToRoundPixels; invariant culture
            // keeps the decimal separator independent of locale.
            writer.WriteAttributeString("StrokeThickness",
                XamlWriter.ToPixels(style.GetBorderWidth()).ToString(CultureInfo.InvariantCulture));
        }

    }
}
