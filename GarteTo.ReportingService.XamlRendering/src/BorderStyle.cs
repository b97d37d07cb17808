/*
 * Resolves an element's border settings into one element-wide width, color and style, plus
 * optional per-side overrides. BorderStyle reads the general values first. It then creates a
 * BorderSide only for sides that have any side-specific key set. Each BorderSide takes the keys
 * that are set and falls back to the general values for the rest. StyleHelper and the text block
 * padding code read these objects to draw border rectangles and to widen padding.
 */
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal class BorderSide
    {
        /// <summary>
        /// Keys are built from the side's enum name, so Left gives BorderWidthLeft, BorderColorLeft
        /// and BorderStyleLeft. Each property is resolved separately. For example, setting only
        /// BorderWidthLeft to 2pt gives a width of 2 px (2.667 with the fraction dropped) and keeps
        /// the general color and style.
        /// </summary>
        public BorderSide(BorderStyle borderStyle, BorderSideEnum sideEnum, Style elementStyle)
        {
            var widthKey = string.Format(CultureInfo.InvariantCulture, "BorderWidth{0}", sideEnum);
            var colorKey = string.Format(CultureInfo.InvariantCulture, "BorderColor{0}", sideEnum);
            var styleKey = string.Format(CultureInfo.InvariantCulture, "BorderStyle{0}", sideEnum);

            var reportSize = elementStyle[widthKey] as ReportSize;
            BorderWidth = reportSize == null ? borderStyle.BorderWidth : XamlWriter.ToRoundPixels(reportSize);

            var colorObj = elementStyle[colorKey];
            BorderColor = colorObj == null ? borderStyle.BorderColor : colorObj.ToString();
            
            var styleObj = elementStyle[styleKey];
            BorderStyleEnum = styleObj == null ? borderStyle.BorderStyleEnum : StyleExtensions.GetBorderStyleEnum((string)styleObj);
        }

        public BorderStyleEnum BorderStyleEnum { get; private set; }
        public string BorderColor { get; private set; }
        public int BorderWidth { get; private set; }
    }

    internal class BorderStyle
    {
        public BorderStyle(Style style)
        {
            Initialize(style);
        }

        public BorderStyleEnum BorderStyleEnum { get; private set; }
        public string BorderColor { get; private set; }
        public int BorderWidth { get; private set; }
        
        /// <summary>
        /// True when at least one side has its own settings; in that case StyleHelper draws only
        /// the sides that exist.
        /// </summary>
        public bool IsCustomBorder
        {
            get { return Left != null || Right != null || Top != null || Bottom != null; }
        }
        
        public BorderSide Left { get; private set; }
        public BorderSide Right { get; private set; }
        public BorderSide Top { get; private set; }
        public BorderSide Bottom { get; private set; }

        /// <summary>
        /// Default returns the general value, and a named side reads its BorderSide; this method
        /// and the two below therefore need a side whose object is not null.
        /// </summary>
        public string GetBorderColor(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom:  return Bottom.BorderColor;
                case BorderSideEnum.Left:    return Left.BorderColor;
                case BorderSideEnum.Right:   return Right.BorderColor;
                case BorderSideEnum.Top:     return Top.BorderColor;
                default:                     return BorderColor;
            }
        }

        public BorderStyleEnum GetBorderStyle(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom: return Bottom.BorderStyleEnum;
                case BorderSideEnum.Left:   return Left.BorderStyleEnum;
                case BorderSideEnum.Right:  return Right.BorderStyleEnum;
                case BorderSideEnum.Top:    return Top.BorderStyleEnum;
                default:                    return BorderStyleEnum;
            }
        }

        public int GetBorderWidth(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom: return Bottom.BorderWidth;
                case BorderSideEnum.Left:   return Left.BorderWidth;
                case BorderSideEnum.Right:  return Right.BorderWidth;
                case BorderSideEnum.Top:    return Top.BorderWidth;
                default:                    return BorderWidth;
            }
        }

        /// <summary>
        /// Writes nothing for Default, so the rectangle fills its container. For a named side it
        /// aligns the rectangle to that edge and sets its width (left, right) or height (top,
        /// bottom) to the border thickness, which makes a strip.
        /// </summary>
        public void WritePosition(XamlWriter writer, BorderSideEnum sideEnum)
        {
            if (sideEnum == BorderSideEnum.Default)
                return;

            if (sideEnum == BorderSideEnum.Left || sideEnum == BorderSideEnum.Right)
            {
                writer.WriteAttributeString("HorizontalAlignment", sideEnum == BorderSideEnum.Left ? "Left" : "Right");
                writer.WriteAttributeString("Width", GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteAttributeString("VerticalAlignment", sideEnum == BorderSideEnum.Top ? "Top" : "Bottom");
                writer.WriteAttributeString("Height", GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture));   
            }
        }

        private void Initialize(Style style)
        {
            // The general values are read first because each BorderSide created below copies the
            // values its own keys don't set.
            BorderStyleEnum = StyleExtensions.GetBorderStyleEnum((string)style["BorderStyle"]);
            BorderColor = style.GetBorderColor();
            BorderWidth = XamlWriter.ToRoundPixels(style.GetBorderWidth());

            if (IsCustomSide(BorderSideEnum.Left, style))
                Left = new BorderSide(this, BorderSideEnum.Left, style);
            if (IsCustomSide(BorderSideEnum.Right, style))
                Right = new BorderSide(this, BorderSideEnum.Right, style);
            if (IsCustomSide(BorderSideEnum.Top, style))
                Top = new BorderSide(this, BorderSideEnum.Top, style);
            if (IsCustomSide(BorderSideEnum.Bottom, style))
                Bottom = new BorderSide(this, BorderSideEnum.Bottom, style);
        }

        /// <summary>
        /// A side counts as custom if any one of its three keys has a value, even when the other
        /// two are unset.
        /// </summary>
        private bool IsCustomSide(BorderSideEnum sideEnum, Style style)
        {
            var widthKey = string.Format("BorderWidth{0}", sideEnum);
            var colorKey = string.Format("BorderColor{0}", sideEnum);
            var styleKey = string.Format("BorderStyle{0}", sideEnum);

            if (style[widthKey] != null || style[colorKey] != null || style[styleKey] != null)
                return true;

            return false;
        }
    }
}
