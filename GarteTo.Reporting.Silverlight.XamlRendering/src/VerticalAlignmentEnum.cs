/*
 * Vertical alignment values whose names double as XAML VerticalAlignment values; None means unset.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    enum VerticalAlignmentEnum
    {
        Top,
        Center,
        Bottom,
        None,
    }
}
