/*
 * Reads report style properties and turns them into the strings, numbers and enum values that the
 * XAML writers emit. Most getters check ContainStyleProperty before indexing and fall back to a
 * fixed default when the property is absent. A null or None result tells callers to write nothing.
 * Sizes go through XamlWriter.ToRoundPixels, and text values such as font weight and alignment are
 * mapped to XAML names.
 */
using System.Collections.Generic;

using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal static class StyleExtensions
    {
        /// <summary>
        /// "Middle" maps to Center. Any other value, or an absent property, gives None, which
        /// callers treat as no attribute.
        /// </summary>
        public static VerticalAlignmentEnum GetVerticalAlign(this Style style)
        {
            if (style.ContainStyleProperty("VerticalAlign"))
            {
                var verticalStyle = (string)style["VerticalAlign"];
                switch (verticalStyle)
                {
                    case "Top":
                        return VerticalAlignmentEnum.Top;
                    case "Bottom":
                        return VerticalAlignmentEnum.Bottom;
                    case "Middle":
                        return VerticalAlignmentEnum.Center;
                    default:
                        return VerticalAlignmentEnum.None;
                }
            }

            return VerticalAlignmentEnum.None;
        }

        /// <summary>
        /// Values other than Center, Left and Right, and an absent property, give None.
        /// </summary>
        public static TextAlignmentEnum GetTextAlign(this Style style)
        {
            if (style.ContainStyleProperty("TextAlign"))
            {
                var textStyle = (string)style["TextAlign"];
                switch (textStyle)
                {
                    case "Center":
                        return TextAlignmentEnum.Center;
                    case "Left":
                        return TextAlignmentEnum.Left;
                    case "Right":
                        return TextAlignmentEnum.Right;
                    default:
                        return TextAlignmentEnum.None;
                }
            }

            return TextAlignmentEnum.None;
        }

        /// <summary>
        /// Returns the raw string, or null when the property is not set.
        /// </summary>
        public static string GetTextDecoration(this Style style)
        {
            if (style.ContainStyleProperty("TextDecoration"))
            {
                return (string)style["TextDecoration"];
            }

            return null;
        }

        /// <summary>
        /// The value goes through ToString, so any stored type becomes text; the default is Black.
        /// </summary>
        public static string GetForegroundColor(this Style style)
        {
            if (style.ContainStyleProperty("Color"))
            {
                return style["Color"].ToString();
            }

            return "Black";
        }

        public static string GetFontWeight(this Style style)
        {
            if (style.ContainStyleProperty("FontWeight"))
            {
                return ConvertToFontWeight((string)style["FontWeight"]);
            }

            return "Normal";
        }

        public static string GetFontStyle(this Style style)
        {
            if (style.ContainStyleProperty("FontStyle"))
            {
                return (string)style["FontStyle"];
            }

            return "Normal";
        }

        /// <summary>
        /// Numeric weights map to XAML FontWeights names; for example, "700" becomes "Bold". Text
        /// that does not parse, or a number not in the table such as "450", is returned unchanged,
        /// so "Bold" passes straight through.
        /// </summary>
        private static string ConvertToFontWeight(string weightVal)
        {
            int value;
            if (int.TryParse(weightVal, out value))
            {
                switch (value)
                {
                    case 100:
                        return "Thin";
                    case 200:
                        return "ExtraLight";
                    case 300:
                        return "Light";
                    case 400:
                        return "Normal";
                    case 500:
                        return "Medium";
                    case 600:
                        return "SemiBold";
                    case 700:
                        return "Bold";
                    case 800:
                        return "ExtraBold";
                    case 900:
                        return "Black";
                    case 950:
                        return "ExtraBlack";
                }
            }

            return weightVal;
        }

        /// <summary>
        /// Defaults to 11. A size that rounds to 0 pixels also falls back to 11, so zero is never
        /// returned.
        /// </summary>
        public static double GetFontSize(this Style style)
        {
            double fontSize = 11;
            if (style.ContainStyleProperty("FontSize"))
            {
                fontSize = XamlWriter.ToRoundPixels((ReportSize)style["FontSize"]);
                if (fontSize == 0)
                {
                    fontSize = 11;
                }
            }

            return fontSize;
        }

        public static string GetFontFamily(this Style style)
        {
            if (style.ContainStyleProperty("FontFamily"))
            {
                return (string)style["FontFamily"];
            }

            return "Portable User Interface";
        }

        /// <summary>
        /// The as-cast gives null both when the property is absent and when it holds something
        /// other than a ReportSize.
        /// </summary>
        public static ReportSize GetBorderWidth(this Style style)
        {
            if (style.ContainStyleProperty("BorderWidth"))
            {
                return style["BorderWidth"] as ReportSize;
            }

            return null;
        }

        public static string GetBorderColor(this Style style)
        {
            if (style.ContainStyleProperty("BorderColor"))
            {
                return style["BorderColor"].ToString();
            }
            
            return "Black";
        }

        public static BorderStyle GetBorderStyle(this Style style)
        {
            return new BorderStyle(style);
        }

        /// <summary>
        /// null and any unlisted value, including "Solid" itself, become Solid.
        /// </summary>
        public static BorderStyleEnum GetBorderStyleEnum(string styleVal)
        {
            switch (styleVal)
            {
                case "None":
                    return BorderStyleEnum.None;
                case "Dotted":
                    return BorderStyleEnum.Dotted;
                case "Dashed":
                    return BorderStyleEnum.Dashed;
                default:
                    return BorderStyleEnum.Solid;
            }
        }

        /// <summary>
        /// null means no background color is set.
        /// </summary>
        public static string GetBackgroundColor(this Style style)
        {
            if (style.ContainStyleProperty("BackgroundColor"))
            {
                return style["BackgroundColor"].ToString();
            }

            return null;
        }

        /// <summary>
        /// The as-cast gives null when the property is absent or is not a BackgroundImage.
        /// </summary>
        public static BackgroundImage GetBackgroundImage(this Style style)
        {
            if (style.ContainStyleProperty("BackgroundImage"))
            {
                return style["BackgroundImage"] as BackgroundImage;
            }    

            return null;        
        }

        /// <summary>
        /// Returns four pixel values in the order left, top, right, bottom, each 0 when its
        /// property is absent.
        /// </summary>
        public static List<int> GetPaddings(this Style style)
        {
            var paddings = new List<int> { 0, 0, 0, 0 };
            if (style.ContainStyleProperty("PaddingLeft"))
            {
                paddings[0] = XamlWriter.ToRoundPixels((ReportSize)style["PaddingLeft"]);
            }

            if (style.ContainStyleProperty("PaddingTop"))
            {
                paddings[1] = XamlWriter.ToRoundPixels((ReportSize)style["PaddingTop"]);
            }

            if (style.ContainStyleProperty("PaddingRight"))
            {
                paddings[2] = XamlWriter.ToRoundPixels((ReportSize)style["PaddingRight"]);
            }

            if (style.ContainStyleProperty("PaddingBottom"))
            {
                paddings[3] = XamlWriter.ToRoundPixels((ReportSize)style["PaddingBottom"]);
            }

            return paddings;
        }

        /// <summary>
        /// Returns true as soon as any padding is positive. All zeros, only negative values, or an
        /// empty list give false.
        /// </summary>
        public static bool IsSetPaddings(List<int> paddings)
        {
            foreach (int i in paddings)
            {
                if (i > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads BorderStyle directly. A null or non-string result gives Solid, and so does "None",
        /// which GetBorderStyleEnum maps to None instead.
        /// </summary>
        public static BorderStyleEnum GetLineStyle(this Style style)
        {
            string lineStyle = style["BorderStyle"] as string;
            if (lineStyle == null)
            {
                return BorderStyleEnum.Solid;
            }

            switch (lineStyle)
            {
                case "Dotted":
                    return BorderStyleEnum.Dotted;
                case "Dashed":
                    return BorderStyleEnum.Dashed;
                default:
                    return BorderStyleEnum.Solid;
            }
        }
    }
}
