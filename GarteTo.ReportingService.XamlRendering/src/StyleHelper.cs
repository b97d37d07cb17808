/*
 * Writes the style parts that all report items share: element-specific styles through
 * ElementStyleAdapter, a background color attribute, and borders drawn as Rectangle elements. The
 * background must be applied while the current element's start tag is still open. Borders add
 * child elements, so they are written after the content.
 */
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal class StyleHelper
    {
        public static void ApplyElementStyle(XamlWriter writer, string elementName, Style style)
        {
            var elementStyle = ElementStyleAdapter.CreateStyle(elementName);

            elementStyle.ApplyStyle(writer, style);
        }

        public static void ApplyBackgroundStyle(XamlWriter writer, Style style)
        {
            var backgroundImage = style.GetBackgroundImage();

            // если есть фоновая картинка - неприменяем цвет фона
            if (backgroundImage != null)
                return;

            var bcgColor = style.GetBackgroundColor();

            // An empty or missing color leaves the Background attribute out.
            if (!string.IsNullOrEmpty(bcgColor))
                writer.WriteAttributeString("Background", bcgColor);
        }

        /// <summary>
        /// Применяет свойство рамка объекта
        /// </summary>
        /// <param name="writer">Это то куда записыватся формируемый хамл код</param>
        /// <param name="style">Атрибуты</param>
        public static void ApplyBorderStyle(XamlWriter writer, Style style)
        {
            // Nothing is drawn when the general style is None and no side has its own settings. A
            // side override alone is still drawn.
            var borderStyle = style.GetBorderStyle();

            //стиль рамки
            if (borderStyle.BorderStyleEnum != BorderStyleEnum.None || borderStyle.IsCustomBorder) 
                ApplyBorderStyle(writer, borderStyle);
        }

        private static void ApplyBorderStyle(XamlWriter writer, BorderStyle borderStyle)
        {            
            // Without side overrides, one full-size rectangle draws all four edges. With
            // overrides, only the overridden sides are drawn, each as a strip, and the remaining
            // sides get no border at all.
            if (!borderStyle.IsCustomBorder) 
                WriteRectangle(writer, BorderSideEnum.Default, borderStyle);
            else
            {
                if (borderStyle.Left != null)
                    WriteRectangle(writer, BorderSideEnum.Left, borderStyle);

                if (borderStyle.Right != null)
                    WriteRectangle(writer, BorderSideEnum.Right, borderStyle);

                if (borderStyle.Top != null)
                    WriteRectangle(writer, BorderSideEnum.Top, borderStyle);

                if (borderStyle.Bottom != null)
                    WriteRectangle(writer, BorderSideEnum.Bottom, borderStyle);
            }
        }

        private static void WriteRectangle(XamlWriter writer, BorderSideEnum sideEnum, BorderStyle borderStyle)
        {
            writer.WriteStartElement("Rectangle");

            writer.WriteAttributeString("Fill", "Transparent");
            writer.WriteAttributeString("Stroke", borderStyle.GetBorderColor(sideEnum));
            writer.WriteAttributeString("StrokeThickness", borderStyle.
                GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture)); 

            var sideStyle = borderStyle.GetBorderStyle(sideEnum);

            // Dotted gets a round cap and Dashed a square cap; other non-solid styles get no cap.
            if (sideStyle != BorderStyleEnum.Solid)
            {
                if (sideStyle == BorderStyleEnum.Dotted)
                    writer.WriteAttributeString("StrokeDashCap", "Round");
                else if (sideStyle == BorderStyleEnum.Dashed)
                    writer.WriteAttributeString("StrokeDashCap", "Square");
            }

            borderStyle.WritePosition(writer, sideEnum);

            // All attributes, including the dash cap and the position, must be written before this
            // child element; that is why the non-solid check is split into two.
            if (sideStyle != BorderStyleEnum.Solid)
            {
                writer.WriteStartElement("Rectangle.StrokeDashArray");

                // Dotted gives dash 0 and gap 3, in stroke thickness units, and the round cap
                // turns these into dots. Every other non-solid style, including None on an
                // overridden side, gets dash 4 and gap 5.
                if (sideStyle == BorderStyleEnum.Dotted)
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

        private static void WriteSysDouble(XamlWriter writer, double value)
        {
            // The sys prefix is declared on the page root written by XamlWriter.SetPageNamespaces.
            writer.WriteStartElement("sys:Double");
            writer.WriteString(value.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
