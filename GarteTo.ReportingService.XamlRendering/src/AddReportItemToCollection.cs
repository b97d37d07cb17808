/*
 * Declares the callback passed through every adapter Render call, plus the alignment, border style
 * and border side values that the style helpers map report style strings into.
 */
using Microsoft.ReportingServices.ReportRendering;

using GarteTo.ReportingService.XamlRendering.Adapters;
using GarteTo.Reporting.Silverlight.LinkExtension;

namespace GarteTo.ReportingService.XamlRendering
{
    public delegate void AddReportItemToCollection(ReportItem item);

    /// <summary>
    /// TextBlockGridStyleAdapter writes these names into XAML through ToString, so they must match
    /// the VerticalAlignment values.
    /// </summary>
    internal enum VerticalAlignmentEnum
    {
        Top,
        Center,
        Bottom,
        None,
    }

    internal enum TextAlignmentEnum
    {
        Center,
        Left,
        Right,
        None
    }

    internal enum BorderStyleEnum
    {
        None,
        Solid,
        Dotted,
        Dashed,
    }

    internal enum BorderSideEnum
    {
        Default,
        Left,
        Top,
        Right,
        Bottom,
    }
}
