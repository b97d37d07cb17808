/*
 * Renders a report item as a TextBlock whose text is the item's ToString() output, written after
 * the base adapter's content, so any item type produces visible output.
 */
namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    internal sealed class UnknowItemAdapter : ReportItemAdapter
    {
        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);
            w.WriteString(Item.ToString());
        }

        protected override string StartElementName
        {
            get
            {
                return "TextBlock";
            }
        }
    }
}
