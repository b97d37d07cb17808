/*
 * Picks the style writer for a XAML element name, matching without regard to case. An unknown name
 * gets an EmptyStyleAdapter, and each call returns a new instance. The name must not be null.
 */
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    internal abstract class ElementStyleAdapter
    {
        public abstract void ApplyStyle(XamlWriter writer, Style style);

        public static ElementStyleAdapter CreateStyle(string elementName)
        {
            switch (elementName.ToUpper())
            {
                case "TEXTBLOCK":      return new TextBlockStyleAdapter();
                case "TEXTBLOCKGRID":  return new TextBlockGridStyleAdapter();
                case "LINE":           return new LineStyleAdapter();
                default:               return new EmptyStyleAdapter();
            }
        }
    }
}
