// Stand-in for the report server's rendering object model (Microsoft.ReportingServices.ReportRendering):
// plain classes with the members that a rendering extension reads, filled and paged by ReportProcessor.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Microsoft.ReportingServices.Interfaces;

namespace Microsoft.ReportingServices.ReportRendering
{
    public delegate void EvaluateHeaderFooterExpressions(int pageNumber, int totalPages, Report report, PageReportItems pageReportItems, out PageSection header, out PageSection footer);

    public interface IRenderingExtension : IExtension
    {
        bool Render(Report report, NameValueCollection reportServerParameters, NameValueCollection deviceInfo, NameValueCollection clientCapabilities, EvaluateHeaderFooterExpressions headerFooterExpressions, CreateAndRegisterStream createAndRegisterStream);
    }

    public enum SortOptions
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>A size of the report definition: "10pt", "1in", "2.5cm", "25mm", "1pc" or "12px".</summary>
    public class ReportSize
    {
        private readonly string _text;
        private readonly double _points;

        public ReportSize(string text)
        {
            _text = text.Trim();
            string unit = _text.Length > 2 ? _text.Substring(_text.Length - 2).ToLowerInvariant() : "pt";
            double value = double.Parse(char.IsLetter(_text[_text.Length - 1]) ? _text.Substring(0, _text.Length - 2) : _text, CultureInfo.InvariantCulture);
            double factor;
            switch (unit)
            {
                case "in": factor = 72; break;
                case "cm": factor = 72 / 2.54; break;
                case "mm": factor = 72 / 25.4; break;
                case "pc": factor = 12; break;
                case "px": factor = 0.75; break;
                default: factor = 1; break;
            }
            _points = value * factor;
        }

        public ReportSize(double points)
            : this(points.ToString("0.###", CultureInfo.InvariantCulture) + "pt")
        {
        }

        /// <summary>
        /// Only points are offered here, whereas the report server's ReportSize also converts to
        /// inches, centimeters and millimeters.
        /// </summary>
        public double ToPoints()
        {
            return _points;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class ReportUrl
    {
        private readonly string _url;

        public ReportUrl(string url)
        {
            _url = url;
        }

        public Uri ToUri()
        {
            return new Uri(_url);
        }

        public override string ToString()
        {
            return _url;
        }
    }

    /// <summary>
    /// This class is empty in this stub, whereas the report server's BackgroundImage carries the
    /// image data and its MIME type.
    /// </summary>
    public class BackgroundImage
    {
    }

    /// <summary>Style properties by name; a border side is named after its property, e.g. "BorderWidthLeft".</summary>
    public class Style
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string styleName]
        {
            get
            {
                object value;
                return _properties.TryGetValue(styleName, out value) ? value : styleName == "BorderStyle" ? "None" : null;
            }
            internal set { _properties[styleName] = value; }
        }

        public bool ContainStyleProperty(string styleName)
        {
            return _properties.ContainsKey(styleName);
        }
    }

    public abstract class ReportItem
    {
        internal ReportItem()
        {
            Style = new Style();
        }

        public string Name { get; internal set; }
        public string UniqueName { get; internal set; }
        public ReportSize Top { get; internal set; }
        public ReportSize Left { get; internal set; }
        public ReportSize Width { get; internal set; }
        public ReportSize Height { get; internal set; }
        public int ZIndex { get; internal set; }
        public bool Hidden { get; internal set; }
        public string ToolTip { get; internal set; }
        public Style Style { get; internal set; }

        /// <summary>The first and last page (from 0) of the body that the item stands on.</summary>
        internal int StartPage { get; set; }
        internal int EndPage { get; set; }

        internal bool PageBreakAtStart { get; set; }
        internal bool PageBreakAtEnd { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ReportItemCollection
    {
        private readonly List<ReportItem> _items;

        internal ReportItemCollection(List<ReportItem> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ReportItem this[int index]
        {
            get { return _items[index]; }
        }

        public void GetReportItemStartAndEndPages(int currentPage, int index, out int startPage, out int endPage)
        {
            startPage = _items[index].StartPage;
            endPage = _items[index].EndPage;
        }
    }

    public class TextBox : ReportItem
    {
        public string Value { get; internal set; }
        internal object OriginalValue { get; set; }
        public bool CanGrow { get; internal set; }
        public bool CanShrink { get; internal set; }
        public bool CanSort { get; internal set; }
        public SortOptions SortState { get; internal set; }
        public ReportUrl HyperLinkURL { get; internal set; }

        /// <summary>The name of the report that a click on the item opens, or null.</summary>
        public string DrillthroughReport { get; internal set; }

        /// <summary>Toggled visibility is not kept by this stand-in.</summary>
        public object ToggleItem
        {
            get { return null; }
        }

        internal NameValueCollection DrillthroughParameters { get; set; }
    }

    public class Image : ReportItem
    {
        public enum Sizings
        {
            AutoSize,
            Fit,
            FitProportional,
            Clip
        }

        public byte[] ImageData { get; internal set; }
        public string MIMEType { get; internal set; }
        public Sizings Sizing { get; internal set; }
        public string StreamName { get; internal set; }
        public string DrillthroughReport { get; internal set; }
        public ReportUrl HyperLinkURL { get; internal set; }
    }

    public class Line : ReportItem
    {
        public bool Slant { get; internal set; }
    }

    /// <summary>An item of a kind that the report server leaves to an extension of its own.</summary>
    public class CustomReportItem : ReportItem
    {
    }

    public class Rectangle : ReportItem
    {
        public ReportItemCollection ReportItemCollection { get; internal set; }
    }

    public class Body : Rectangle
    {
    }

    public class PageSection : ReportItem
    {
        public bool PrintOnFirstPage { get; internal set; }
        public bool PrintOnLastPage { get; internal set; }
        public ReportItemCollection ReportItemCollection { get; internal set; }
    }

    public class PageReportItems
    {
        private readonly List<ReportItem> _items = new List<ReportItem>();

        public void Add(ReportItem item)
        {
            _items.Add(item);
        }

        internal TextBox Find(string name)
        {
            return _items.Find(i => i.Name == name) as TextBox;
        }
    }

    public abstract class DataRegion : ReportItem
    {
        public bool NoRows { get; internal set; }
        public string NoRowMessage { get; internal set; }
    }

    public class SubReport : ReportItem
    {
        public Report Report { get; internal set; }
        public bool NoRows { get; internal set; }
        public string NoRowMessage { get; internal set; }
    }

    public class Chart : DataRegion
    {
        public enum ImageType
        {
            Png
        }

        internal List<KeyValuePair<string, double>> Points { get; set; }

        /// <summary>Draws the chart as bars, one a category.</summary>
        public MemoryStream GetImage(ImageType type)
        {
            // The type argument is ignored, and no axes, labels or legend are drawn, unlike the
            // report server's chart image, which follows the chart definition.
            int width = Math.Max(1, (int)(Width.ToPoints() * 96 / 72)), height = Math.Max(1, (int)(Height.ToPoints() * 96 / 72));
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                double max = 0;
                Points.ForEach(p => max = Math.Max(max, p.Value));
                float slot = Points.Count == 0 ? width : (float)width / Points.Count;
                for (int i = 0; i < Points.Count; i++)
                {
                    float bar = max <= 0 ? 0 : (float)(Points[i].Value / max * (height - 4));
                    g.FillRectangle(Brushes.SteelBlue, i * slot + slot / 4, height - bar, slot / 2, bar);
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            stream.Position = 0;
            return stream;
        }
    }

    public class ListContent
    {
        public ReportItemCollection ReportItemCollection { get; internal set; }

        internal int Page { get; set; }
    }

    public class ListContentCollection : List<ListContent>
    {
    }

    public class List : DataRegion
    {
        public ListContentCollection Contents { get; internal set; }

        public void GetListContentOnPage(int page, int startPage, out int startContent, out int endContent)
        {
            Paging.Range(Contents, c => c.Page == page, out startContent, out endContent);
        }
    }

    public class TableCell
    {
        public ReportItem ReportItem { get; internal set; }
        public int ColSpan { get; internal set; }
    }

    public class TableCellCollection : List<TableCell>
    {
    }

    public class TableRow
    {
        public ReportSize Height { get; internal set; }
        public TableCellCollection TableCellCollection { get; internal set; }
    }

    public class TableRowCollection : List<TableRow>
    {
    }

    public class TableHeaderFooterRows : TableRowCollection
    {
        public bool RepeatOnNewPage { get; internal set; }
    }

    /// <summary>The detail rows, one <see cref="TableRowCollection"/> a data row.</summary>
    public class TableRowsCollection : List<TableRowCollection>
    {
        internal TableRowsCollection()
        {
            Pages = new List<int>();
        }

        internal List<int> Pages { get; private set; }

        internal void GetOnPage(int page, out int start, out int count)
        {
            start = Pages.FindIndex(p => p >= page);
            if (start < 0)
                start = Pages.Count;
            count = Pages.FindAll(p => p == page).Count;
        }
    }

    public class TableColumn
    {
        public ReportSize Width { get; internal set; }
    }

    public class TableColumnCollection : List<TableColumn>
    {
    }

    public class TableGroupCollection : List<TableGroup>
    {
        internal void GetOnPage(int page, out int start, out int end)
        {
            Paging.Range(this, g => g.StartPage <= page && page <= g.EndPage, out start, out end);
        }

        internal bool IsOnPage(int index, int page, out int startPage, out int endPage)
        {
            startPage = index < 0 ? -1 : this[index].StartPage;
            endPage = index < 0 ? -1 : this[index].EndPage;
            return startPage <= page && page <= endPage;
        }
    }

    public class TableGroup
    {
        public TableHeaderFooterRows GroupHeader { get; internal set; }
        public TableHeaderFooterRows GroupFooter { get; internal set; }
        public TableRowsCollection DetailRows { get; internal set; }
        public TableGroupCollection SubGroups { get; internal set; }

        internal int StartPage { get; set; }
        internal int EndPage { get; set; }
        internal bool PageBreakAtEnd { get; set; }

        public void GetDetailsOnThisPage(int pageOffset, out int start, out int count)
        {
            DetailRows.GetOnPage(StartPage + pageOffset, out start, out count);
        }

        public void GetSubGroupsOnPage(int page, out int start, out int end)
        {
            SubGroups.GetOnPage(page, out start, out end);
            if (end < start)
                start = -1;
        }

        public bool IsGroupOnThisPage(int groupIndex, int page, out int startPage, out int endPage)
        {
            return SubGroups.IsOnPage(groupIndex, page, out startPage, out endPage);
        }
    }

    public class Table : DataRegion
    {
        internal Table()
        {
            ShownRows = new List<KeyValuePair<TableRow, int>>();
        }

        public TableColumnCollection Columns { get; internal set; }
        public TableHeaderFooterRows TableHeader { get; internal set; }
        public TableHeaderFooterRows TableFooter { get; internal set; }
        public TableRowsCollection DetailRows { get; internal set; }
        public TableGroupCollection TableGroups { get; internal set; }

        /// <summary>Every row in the order shown, with its page.</summary>
        internal List<KeyValuePair<TableRow, int>> ShownRows { get; private set; }

        public void GetDetailsOnThisPage(int pageOffset, out int start, out int count)
        {
            DetailRows.GetOnPage(StartPage + pageOffset, out start, out count);
        }

        public void GetTableGroupsOnPage(int page, out int start, out int end)
        {
            TableGroups.GetOnPage(page, out start, out end);
        }

        public bool IsGroupOnThisPage(int groupIndex, int page, out int startPage, out int endPage)
        {
            return TableGroups.IsOnPage(groupIndex, page, out startPage, out endPage);
        }
    }

    public class MatrixMember
    {
        public ReportItem ReportItem { get; internal set; }
        public int RowSpan { get; internal set; }
        public int ColumnSpan { get; internal set; }
        public MatrixMemberCollection Children { get; internal set; }
        public int MemberCellIndex { get; internal set; }
        public ReportSize Width { get; internal set; }
        public ReportSize Height { get; internal set; }

        internal int Page { get; set; }

        public void GetChildRowMembersOnPage(int page, out int start, out int end)
        {
            Paging.Range(Children, m => m.Page == page, out start, out end);
        }
    }

    public class MatrixMemberCollection : List<MatrixMember>
    {
    }

    public class MatrixCell
    {
        public ReportItem ReportItem { get; internal set; }
    }

    public class MatrixCellCollection
    {
        private readonly MatrixCell[,] _cells;

        internal MatrixCellCollection(MatrixCell[,] cells)
        {
            _cells = cells;
        }

        public MatrixCell this[int row, int column]
        {
            get { return _cells[row, column]; }
        }
    }

    public class ReportSizeCollection : List<ReportSize>
    {
    }

    public class Matrix : DataRegion
    {
        public ReportItem Corner { get; internal set; }

        /// <summary>The count of column header rows.</summary>
        public int Columns { get; internal set; }

        /// <summary>The count of row header columns.</summary>
        public int Rows { get; internal set; }

        public int CellColumns { get; internal set; }
        public MatrixMemberCollection RowMemberCollection { get; internal set; }
        public MatrixMemberCollection ColumnMemberCollection { get; internal set; }
        public MatrixCellCollection CellCollection { get; internal set; }
        public ReportSizeCollection CellWidths { get; internal set; }
        public ReportSizeCollection CellHeights { get; internal set; }

        public void GetRowMembersOnPage(int page, out int start, out int end)
        {
            Paging.Range(RowMemberCollection, m => m.Page == page, out start, out end);
        }
    }

    public class Report
    {
        public string Name { get; internal set; }
        public int NumberOfPages { get; internal set; }
        public ReportSize PageWidth { get; internal set; }
        public ReportSize PageHeight { get; internal set; }
        public PageSection PageHeader { get; internal set; }
        public PageSection PageFooter { get; internal set; }
        public Body Body { get; internal set; }
        public bool NeedsHeaderFooterEvaluation { get; internal set; }

        /// <summary>The report has data sets and none of them has a row.</summary>
        internal bool NoRows { get; set; }
    }

    internal static class Paging
    {
        /// <summary>The first and last index of the matching entries; 0 and -1 where none matches.</summary>
        public static void Range<T>(List<T> list, Predicate<T> match, out int start, out int end)
        {
            start = list == null ? -1 : list.FindIndex(match);
            end = start < 0 ? -1 : list.FindLastIndex(match);
            if (start < 0)
                start = 0;
        }
    }
}
