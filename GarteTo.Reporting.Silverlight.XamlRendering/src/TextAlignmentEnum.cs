/*
 * Horizontal text alignment values, with None for no alignment set.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    enum TextAlignmentEnum
    {
        Center,
        Left,
        Right,
        None,
    }
}
