/*
 * Reads a report Style's border settings into a default border plus optional per-side overrides,
 * and answers width, color and dash style for each side. The constructor resolves the default
 * style, color and width, with the width rounded to whole pixels. It creates a BorderSide only for
 * a side that has a side-specific attribute set. IsCustomBorder tells callers whether to draw one
 * whole rectangle or separate side pieces. WritePosition emits the alignment and thickness that
 * pin a side piece to its edge.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    using System.Globalization;
    using Microsoft.ReportingServices.ReportRendering;

    enum BorderStyleEnum
    {
        None,
        Solid,
        Dotted,
        Dashed,
    }

    /// <summary>
    /// Default means the whole border; the named values are formatted into the side-specific style
    /// attribute names, such as BorderWidthLeft.
    /// </summary>
    enum BorderSideEnum
    {
        Default = 0,
        Left,
        Top,
        Right,
        Bottom,
    }

    class BorderStyle
    {
        public BorderStyle(Style style)
        {
            Initialize(style);
        }

        private void Initialize(Style style)
        {
            // The cast requires the BorderStyle entry to be a string or null.
            BorderStyleEnum = StyleExtensions.GetBorderStyleEnum((string)(style["BorderStyle"]));
            BorderColor = style.GetBorderColor();
            BorderWidth = XamlWriter.ToRoundPixels(style.GetBorderWidth());

            if (IsCustomSide(BorderSideEnum.Left, style)) Left = new BorderSide(this, BorderSideEnum.Left, style);
            if (IsCustomSide(BorderSideEnum.Right, style)) Right = new BorderSide(this, BorderSideEnum.Right, style);
            if (IsCustomSide(BorderSideEnum.Top, style)) Top = new BorderSide(this, BorderSideEnum.Top, style);
            if (IsCustomSide(BorderSideEnum.Bottom, style)) Bottom = new BorderSide(this, BorderSideEnum.Bottom, style);
        }

        public BorderStyleEnum BorderStyleEnum { get; private set; }

        public string BorderColor { get; private set; }

        public int BorderWidth { get; private set; }

        /// <summary>
        /// For Left it checks BorderWidthLeft, BorderColorLeft and BorderStyleLeft; any one of them
        /// being non-null makes the side custom, even if its value equals the default.
        /// </summary>
        private bool IsCustomSide(BorderSideEnum sideEnum, Style style)
        {
            string sideAttributeBorderWidth = string.Format("BorderWidth{0}", sideEnum);
            string sideAttributeBorderColor = string.Format("BorderColor{0}", sideEnum);
            string sideAttributeBorderStyle = string.Format("BorderStyle{0}", sideEnum);

            if ((style[sideAttributeBorderWidth] != null) ||
                (style[sideAttributeBorderColor] != null) ||
                (style[sideAttributeBorderStyle] != null))
                return true;

            return false;
        }

        /// <summary>
        /// When this is true, a side without overrides still has a null property, so callers check
        /// each side for null before asking about it.
        /// </summary>
        public bool IsCustomBorder
        {
            get
            {
                return Left != null ||
                    Right != null ||
                    Top != null ||
                    Bottom != null;
            }
        }

        public BorderSide Left { get; private set; }

        public BorderSide Right { get; private set; }

        public BorderSide Top { get; private set; }

        public BorderSide Bottom { get; private set; }

        #region Method

        /// <summary>
        /// Each per-side getter dereferences that side's BorderSide directly, so a named side may
        /// only be asked for when its property is non-null; Default returns the shared values.
        /// </summary>
        public string GetBorderColor(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom:
                    return Bottom.BorderColor;
                case BorderSideEnum.Left:
                    return Left.BorderColor;
                case BorderSideEnum.Right:
                    return Right.BorderColor;
                case BorderSideEnum.Top:
                    return Top.BorderColor;
                default:
                    return BorderColor;
            }
        }

        public BorderStyleEnum GetBorderStyle(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom:
                    return Bottom.BorderStyleEnum;
                case BorderSideEnum.Left:
                    return Left.BorderStyleEnum;
                case BorderSideEnum.Right:
                    return Right.BorderStyleEnum;
                case BorderSideEnum.Top:
                    return Top.BorderStyleEnum;
                default:
                    return BorderStyleEnum;
            }
        }

        public int GetBorderWidth(BorderSideEnum sideEnum)
        {
            switch (sideEnum)
            {
                case BorderSideEnum.Bottom:
                    return Bottom.BorderWidth;
                case BorderSideEnum.Left:
                    return Left.BorderWidth;
                case BorderSideEnum.Right:
                    return Right.BorderWidth;
                case BorderSideEnum.Top:
                    return Top.BorderWidth;
                default:
                    return BorderWidth;
            }
        }

        /// <summary>
        /// Left and Right pieces are aligned to their edge and take the border width as their
        /// Width; Top and Bottom set Height instead. Example: Left with width 2 writes
        /// HorizontalAlignment="Left" Width="2". Default writes nothing, so that rectangle fills
        /// its cell.
        /// </summary>
        public void WritePosition(XamlWriter writer, BorderSideEnum sideEnum)
        {
            if (sideEnum == BorderSideEnum.Default) return;

            if (sideEnum == BorderSideEnum.Left || sideEnum == BorderSideEnum.Right)
            {
                writer.WriteAttributeString("HorizontalAlignment", (sideEnum == BorderSideEnum.Left) ? "Left" : "Right");
                writer.WriteAttributeString("Width", GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteAttributeString("VerticalAlignment", (sideEnum == BorderSideEnum.Top) ? "Top" : "Bottom");
                writer.WriteAttributeString("Height", GetBorderWidth(sideEnum).ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
