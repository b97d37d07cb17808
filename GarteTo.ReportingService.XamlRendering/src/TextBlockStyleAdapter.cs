/*
 * Writes text block styling as XAML attributes: alignment, font, padding and an optional text
 * decoration. Padding is widened by the border thickness from the element's border style, so the
 * text is inset by the border as well. The decoration is a child element, so it is written last,
 * after all attributes.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal class TextBlockStyleAdapter : ElementStyleAdapter
    {
        public override void ApplyStyle(XamlWriter writer, Style style)
        {
            ApplyAlignment(writer, style);

            ApplyFontStyle(writer, style);

            ApplyPaddings(writer, style);

            ApplyTextDecoration(writer, style);
        }

        /// <summary>
        /// All five attributes are written on every call, with no check for missing values.
        /// </summary>
        private void ApplyFontStyle(XamlWriter writer, Style style)
        {
            writer.WriteAttributeString("FontFamily", style.GetFontFamily());
            writer.WriteAttributeString("FontSize", style.GetFontSize().ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FontWeight", style.GetFontWeight());
            writer.WriteAttributeString("Foreground", style.GetForegroundColor());
            writer.WriteAttributeString("FontStyle", style.GetFontStyle());
        }

        private void ApplyAlignment(XamlWriter writer, Style style)
        {
            var alignment = style.GetTextAlign();
            // None means no setting, so the attribute is left out. Otherwise the enum name is
            // written as it is, for example Center.
            if (alignment != TextAlignmentEnum.None)
                writer.WriteAttributeString("TextAlignment", alignment.ToString());
        
            var valign = style.GetVerticalAlign();
            if (valign != VerticalAlignmentEnum.None)
                writer.WriteAttributeString("VerticalAlignment", valign.ToString());
        }

        private void ApplyPaddings(XamlWriter writer, Style style)
        {
            var paddings = style.GetPaddings();

            var borderStyle = style.GetBorderStyle();
            
            // Border widths are added only when a border is drawn, which is the same check
            // StyleHelper.ApplyBorderStyle uses.
            if (borderStyle.IsCustomBorder || borderStyle.BorderStyleEnum != BorderStyleEnum.None)
                ApplyBorderPadding(paddings, borderStyle);

            if (StyleExtensions.IsSetPaddings(paddings))
            {
                string paddingsVal = null;
                // Joins the values with a comma and a space, after a leading space. For example,
                // [2, 3, 2, 3] gives " 2, 3, 2, 3", because the first, null value formats as empty
                // text.
                paddings.ForEach(val => paddingsVal = string.Format("{0}{1} {2}", paddingsVal, paddingsVal == null ? "" : ",", val));
                
                writer.WriteAttributeString("Padding", paddingsVal);
            }
        }

        private void ApplyTextDecoration(XamlWriter writer, Style style)
        {
            string textDecoration = style.GetTextDecoration();

            if (!string.IsNullOrEmpty(textDecoration) && textDecoration != "None")
            {
                writer.WriteStartElement("TextBlock.TextDecorations");
                writer.WriteString(GetDecorationLocationValue(textDecoration));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Возвращает строку с элементом каторого нет в Silverlight draging
        /// </summary>
        /// <param name="val">текст из свойства объекта</param>
        /// <returns>возвращает строку подходящую для Silverlight</returns>
        private string GetDecorationLocationValue(string val)
        {
            return "Underline";
        }

        /// <summary>
        /// Прибавляет "Паддингам" значения "Рамок"
        /// </summary>
        /// <param name="paddings">Паддинги в последновательности</param>
        /// <param name="style">Свойства рамки</param>
        private void ApplyBorderPadding(List<int> paddings, BorderStyle style)
        {
            // Slots are left, top, right and bottom, and paddings must hold at least four values
            // in that order. Without side overrides, every slot gets the general width. With
            // overrides, only the overridden sides add their width and the rest add 0. For
            // example, a 2 px left override on padding 1,1,1,1 gives 3,1,1,1.
            var borderSize = new[] {0, 0, 0, 0};

            if (!style.IsCustomBorder)
            {
                for (var i = 0; i < 4; i++)
                    borderSize[i] += style.BorderWidth;
            }
            else
            {
                if (style.Left != null)
                    borderSize[0] = style.Left.BorderWidth;
                if (style.Top != null)
                    borderSize[1] = style.Top.BorderWidth;
                if (style.Right != null)
                    borderSize[2] = style.Right.BorderWidth;
                if (style.Bottom != null)
                    borderSize[3] = style.Bottom.BorderWidth;
            }

            for (var i = 0; i < 4; i++)
                paddings[i] += borderSize[i];
        }
    }
}
