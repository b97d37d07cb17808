/*
 * Renders a report text box as a XAML Grid that holds one wrapping TextBlock. It limits the grid
 * height when the box cannot grow or shrink and applies the box style to both the grid and the
 * text. The value is written with a leading brace escaped, and a hyperlink becomes the TextBlock's
 * Tag.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering.Adapters
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Microsoft.ReportingServices.ReportRendering;
    using LinkExtension;

    public class TextBoxAdapter : ReportItemAdapter
    {
        #region Properties

        protected override string StartElementName
        {
            get { return "Grid"; }
        }

        #endregion

        #region Methods

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);

            TextBox tb = (TextBox)Item;
            if (tb.ToggleItem != null && Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // A box that cannot grow gets its design height as MaxHeight, and one that cannot
            // shrink gets it as MinHeight; with both flags off, the height is fixed.
            if(!tb.CanGrow)
                w.WriteAttributeSize("MaxHeight", tb.Height);
            if(!tb.CanShrink)
                w.WriteAttributeSize("MinHeight", tb.Height);

            StyleHelper.ApplyElementStyle(w, "TextBlockGrid", Item.Style);

            WriteText(w, tb);
        }

        /// <summary>
        /// The Tag asks for the opposite of the current sort: Ascending turns into Descending, and
        /// any other state turns into Ascending, giving for example "sort:" followed by the unique
        /// name, ";Descending".
        /// </summary>
        private void WriteSortTag(XamlWriter writer)
        {
            TextBox tb = (TextBox)Item;
            SortOptions sortOptions = SortOptions.Ascending;

            if (tb.SortState == SortOptions.Ascending)
            {
                sortOptions = SortOptions.Descending;
            }

            writer.WriteAttributeString("Tag", string.Format("sort:{0};{1}", tb.UniqueName, sortOptions));
        }

        /// <summary>
        /// Reads a PNG embedded in this assembly under the adapters' namespace prefix and buffers
        /// its whole length.
        /// </summary>
        private ResourceEx GetResourceImage(string name)
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(
                "GarteTo.Reporting.Silverlight.XamlRendering.Adapters." + name))
            {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                return new ResourceEx("image/png", buffer);
            }
        }

        private void WriteText(XamlWriter w, TextBox tb)
        {
            w.WriteStartElement("TextBlock");

            w.WriteAttributeString("TextWrapping", "Wrap");
            if (tb.HyperLinkURL != null)
            {
                w.WriteAttributeString("Tag", tb.HyperLinkURL.ToUri().AbsoluteUri);
            }
            w.WriteAttributeString("Text", string.Format("{0}", EscapeSpecialChars(tb.Value)));

            StyleHelper.ApplyElementStyle(w, "TextBlock", Item.Style);

            w.WriteEndElement();
        }

        /// <summary>
        /// XAML reads an attribute value that starts with "{" as a markup extension. Prefixing "{}"
        /// makes it literal, so "{total}" is written as "{}{total}"; null and other values are
        /// returned unchanged.
        /// </summary>
        private string EscapeSpecialChars(string value)
        {
            if (value != null && value.StartsWith("{"))
            {
                return value.Insert(0, "{}");
            }
            return value;
        }

        #endregion
    }
}
