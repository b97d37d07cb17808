/*
 * Renders a report text box as a XAML Grid around a wrapping TextBlock. Height limits and the box
 * style are written on the grid. A sortable box also gets a second column holding a sort icon
 * whose Tag requests the next sort direction, with each icon image stored once per document as a
 * resource. The TextBlock's Tag carries a drillthrough or hyperlink target, and its text has a
 * leading brace escaped.
 */
using System;
using System.Diagnostics;
using Microsoft.ReportingServices.ReportRendering;
using System.IO;
using GarteTo.Reporting.Silverlight.LinkExtension;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Адаптер. Управляет прорисовкой и разбором текстового блока отчета.
    /// </summary>
    /// <seealso cref="ReportItemAdapter"/>
    public class TextBoxAdapter : ReportItemAdapter
    {
        /// <summary>
        /// Имя элемента в XAML представлении адаптера.
        /// </summary>
        protected override string StartElementName
        {
            get
            {
                return "Grid";
            }
        }

        /// <summary>
        /// Генерация Xaml для содержимого ячейки.
        /// </summary>
        /// <param name="w">Дополнительные данные.</param>
        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);
            
            TextBox tb = (TextBox)Item;

            if (tb.ToggleItem != null && Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // Not growing caps the height at the design height, and not shrinking sets that height
            // as the minimum; when both flags are off, the height is fixed.
            if (!tb.CanGrow)
            {
                w.WriteAttributeSize("MaxHeight", tb.Height);
            }

            if (!tb.CanShrink)
            {
                w.WriteAttributeSize("MinHeight", tb.Height);
            }
            
            StyleHelper.ApplyElementStyle(w, "TextBlockGrid", Item.Style);
            // A sortable box gets two columns: the text takes the remaining width (*) and a
            // 26-pixel column on the right holds the sort icon.
            if (tb.CanSort)
            {
                w.WriteStartElement("Grid.ColumnDefinitions");
                w.WriteStartElement("ColumnDefinition");
                w.WriteAttributeString("Width", "*");
                w.WriteEndElement();
                w.WriteStartElement("ColumnDefinition");
                w.WriteAttributeString("Width", "26");
                w.WriteEndElement();
                w.WriteEndElement();
                
                // The icon sits in its own grid in row 0, column 1, with a semi-transparent white
                // background behind it.
                w.WriteStartElement("Grid");
                w.WriteAttributeString("Background", "#AFFFFFFF");
                w.WriteAttributeString("Grid.Row", "0");
                w.WriteAttributeString("Grid.Column", "1");
                w.WriteStartElement("Image");
                w.WriteAttributeString("VerticalAlignment", "Top");
                w.WriteAttributeString("Margin", "5,5,5,5");

                // The icon follows the current sort: Descending shows SortDesc.png, Ascending
                // shows SortAsc.png, and any other state shows SortNone.png.
                string name = "SortNone";
                if (tb.SortState == SortOptions.Descending)
                {
                    name = "SortDesc";
                }
                else if (tb.SortState == SortOptions.Ascending)
                {
                    name = "SortAsc";
                }

                name += ".png";
                
                // When the item height, rounded by XamlWriter.ToRoundPixels, is above 27, the icon
                // is shown at its own size; shorter boxes leave Stretch at the Image default.
                if (XamlWriter.ToRoundPixels(Item.Height) > 27)
                {
                    w.WriteAttributeString("Stretch", "None");
                }

                // Each icon is embedded once per document, so this code adds at most three icon
                // resources however many sortable boxes there are.
                if (!w.Document.Resources.ContainsKey(name))
                {
                    w.Document.Resources.Add(
                        name
                        , GetResourceImage(name));
                }

                w.WriteAttributeString("Source", w.DeviceInfo.GetImageSource(name));
                WriteSortTag(w);
                // The first call closes the icon Image and the second closes the icon Grid, so the
                // TextBlock that follows becomes a child of the outer Grid.
                w.WriteEndElement();
                w.WriteEndElement();
            }

            // The TextBlock gets no Grid.Column, so it falls into column 0, beside the icon when
            // the box is sortable.
            WriteText(w, tb);
        }

        /// <summary>
        /// Устанавливает признак операции сортировки.
        /// </summary>
        private void WriteSortTag(XamlWriter writer)
        {
            TextBox tb = (TextBox)Item;

            // The requested direction is the opposite of the current one: Ascending gives
            // Descending, and Descending or no sort gives Ascending.
            SortOptions so = SortOptions.Ascending;
            if (tb.SortState == SortOptions.Ascending)
            {
                so = SortOptions.Descending;
            }

            writer.WriteAttributeString("Tag", string.Format("sort:{0};{1}", tb.UniqueName, so));
        }

        private ResourceEx GetResourceImage(string name)
        {
            // The manifest name is the adapters' namespace plus the file name, for example that
            // namespace followed by ".SortAsc.png".
            using (Stream s = this.GetType().Assembly.GetManifestResourceStream("GarteTo.ReportingService.XamlRendering.Adapters." + name))
            {
                byte[] data = new byte[s.Length];
                s.Read(data, 0, (int)s.Length);

                return new ResourceEx("image/png", data);
            }
        }

        /// <summary>
        /// Генерирует Xaml для текста таблицы.
        /// </summary>
        /// <param name="w">Дополнительные данные.</param>
        /// <param name="tb">Текстовый элемент отчета.</param>
        /// <seealso cref="TextBox"/>
        private void WriteText(XamlWriter w, TextBox tb)
        {
            w.WriteStartElement("TextBlock");
            w.WriteAttributeString("TextWrapping", "Wrap");
            // A drillthrough target takes precedence: the Tag becomes "report:" plus the unique
            // name and ":0", and a hyperlink is used only when there is no drillthrough.
            if (tb.DrillthroughReport != null)
            {
                w.WriteAttributeString("Tag", string.Format("report:{0}:0", tb.UniqueName));
            }
            else if (tb.HyperLinkURL != null)
            {
                w.WriteAttributeString("Tag", tb.HyperLinkURL.ToUri().AbsoluteUri);
            }
            w.WriteAttributeString("Text", string.Format("{0}", ReplaceSpecialChars(tb.Value)));
            
            StyleHelper.ApplyElementStyle(w, "TextBlock", Item.Style);
            
            w.WriteEndElement();
        }

        /// <summary>
        /// XAML reads an attribute value that starts with "{" as a markup extension. Prefixing "{}"
        /// keeps the text literal, so "{0} items" is written as "{}{0} items"; null and other
        /// values are returned unchanged.
        /// </summary>
        private string ReplaceSpecialChars(string value)
        {
            if (value != null && value.StartsWith("{"))
            {
                return value.Insert(0, "{}");
            }

            return value;
        }
    }
}
