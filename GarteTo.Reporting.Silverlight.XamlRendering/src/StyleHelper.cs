/*
 * Static helpers that write report style settings as XAML. Element-specific styles go through an
 * ElementStyleAdapter chosen by element name; the background is written as a color attribute;
 * borders are drawn as transparent Rectangle elements. A border with no per-side overrides becomes
 * one rectangle around the whole area. Otherwise one rectangle is written for each overridden
 * side, aligned to that edge.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using System;
    using System.Globalization;
    using Microsoft.ReportingServices.ReportRendering;

    class StyleHelper
    {
        public static void ApplyElementStyle(XamlWriter writer, string elementName, Style style)
        {
            ElementStyleAdapter adapter = ElementStyleAdapter.CreateStyle(elementName);
            adapter.ApplyStyle(writer, style);
        }

        public static void ApplyBackgroundStyle(XamlWriter writer, Style style)
        {
            BackgroundImage backgroundImage = style.GetBackgroundImage();
            // When a background image exists, no Background attribute is written here; an empty or
            // null color is also skipped.
            if (backgroundImage == null)
            {
                string backgroundColor = style.GetBackgroundColor();
                if (!string.IsNullOrEmpty(backgroundColor))
                    writer.WriteAttributeString("Background", backgroundColor);
            }
        }

        public static void ApplyBorderStyle(XamlWriter writer, Style style)
        {
            BorderStyle borderStyle = style.GetBorderStyle();

            // Per-side overrides are still drawn when the default style is None.
            if (borderStyle.BorderStyleEnum != BorderStyleEnum.None || borderStyle.IsCustomBorder)
                ApplyBorderStyle(writer, borderStyle);
        }

        private static void ApplyBorderStyle(XamlWriter writer, BorderStyle borderStyle)
        {
            // Once any side is custom, sides without overrides are not drawn; the default values
            // are used only for the single whole rectangle.
            if (!borderStyle.IsCustomBorder)
            {
                WriteRectangle(writer, BorderSideEnum.Default, borderStyle);
                return;
            }

            if (borderStyle.Left != null) WriteRectangle(writer, BorderSideEnum.Left, borderStyle);
            if (borderStyle.Right != null) WriteRectangle(writer, BorderSideEnum.Right, borderStyle);
            if (borderStyle.Top != null) WriteRectangle(writer, BorderSideEnum.Top, borderStyle);
            if (borderStyle.Bottom != null) WriteRectangle(writer, BorderSideEnum.Bottom, borderStyle);
        }

        private static void WriteRectangle(XamlWriter writer, BorderSideEnum sideEnum, BorderStyle borderStyle)
        {
            writer.WriteStartElement("Rectangle");
            writer.WriteAttributeString("Fill", "Transparent");
            writer.WriteAttributeString("Stroke", borderStyle.GetBorderColor(sideEnum));
            writer.WriteAttributeString("StrokeThickness",
                borderStyle.GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture));

            BorderStyleEnum currentBorderStyle = borderStyle.GetBorderStyle(sideEnum);

            // Solid gets neither a dash cap nor a dash array; only Dotted and Dashed set a cap.
            if (currentBorderStyle != BorderStyleEnum.Solid)
            {
                if (currentBorderStyle == BorderStyleEnum.Dotted)
                {
                    writer.WriteAttributeString("StrokeDashCap", "Round");
                }
                else if (currentBorderStyle == BorderStyleEnum.Dashed)
                {
                    writer.WriteAttributeString("StrokeDashCap", "Square");
                }
            }

            // Position attributes must be written before the StrokeDashArray child element,
            // because XML attributes cannot follow child content.
            borderStyle.WritePosition(writer, sideEnum);

            if (currentBorderStyle != BorderStyleEnum.Solid)
            {
                // The dash array is written as a property element with sys:Double children; any
                // non-solid style other than Dotted gets the 4 5 pattern.
                writer.WriteStartElement("Rectangle.StrokeDashArray");
                if (currentBorderStyle == BorderStyleEnum.Dotted)
                {
                    WriteSysDouble(writer, 0);
                    WriteSysDouble(writer, 3);
                }
                else
                {
                    WriteSysDouble(writer, 4);
                    WriteSysDouble(writer, 5);
                }
				writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one dash array value with invariant culture, so values such as 0 and 3 appear as
        /// plain numbers in any locale.
        /// </summary>
        private static void WriteSysDouble(XamlWriter writer, double value)
        {
            writer.WriteStartElement("sys:Double");
            writer.WriteString(value.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
