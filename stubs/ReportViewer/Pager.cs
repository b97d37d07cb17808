// Stand-in for report pagination: stacks the body's items and the rows of its data regions from top to
// bottom and breaks them into pages of the usable page height (see ReportProcessor).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ReportingServices.ReportRendering;

namespace Microsoft.ReportingServices.ReportProcessing
{
    internal class Pager
    {
        private const double Epsilon = 0.01;
        private readonly double _pageHeight;
        private readonly int _firstPage;

        /// <param name="pageHeight">The usable height of a page in points.</param>
        /// <param name="firstPage">The page at the top of the layout.</param>
        public Pager(double pageHeight, int firstPage = 0)
        {
            _pageHeight = pageHeight;
            _firstPage = firstPage;
        }

        private int PageOf(double y)
        {
            return _firstPage + (int)Math.Floor(y / _pageHeight + 1e-9);
        }

        private double PageStart(int page)
        {
            return (page - _firstPage) * _pageHeight;
        }

        /// <summary>Places the items of a collection whose top stands at <paramref name="origin"/>; returns how much the collection grew.</summary>
        public double Layout(ReportItemCollection items, double origin)
        {
            var displacements = new List<KeyValuePair<double, double>>();
            double designBottom = 0, bottom = 0;
            foreach (ReportItem item in Enumerable.Range(0, items.Count).Select(i => items[i]).OrderBy(i => i.Top.ToPoints()))
            {
                double top = item.Top.ToPoints(), height = item.Height.ToPoints();
                double shift = displacements.Where(d => d.Key <= top + Epsilon).Select(d => d.Value).DefaultIfEmpty(0).Max();
                double growth = Place(item, origin + top + shift);
                displacements.Add(new KeyValuePair<double, double>(top + height, shift + growth));
                designBottom = Math.Max(designBottom, top + height);
                bottom = Math.Max(bottom, top + height + shift + growth);
            }
            return bottom - designBottom;
        }

        /// <summary>Places an item at <paramref name="y"/>, sets its pages and returns how much it grew.</summary>
        public double Place(ReportItem item, double y)
        {
            double start = y, height = item.Height.ToPoints(), end;
            if (item.PageBreakAtStart && y > PageStart(PageOf(y)) + Epsilon)
                y = PageStart(PageOf(y) + 1);
            var flow = new Flow(this, y);
            var rectangle = item as Rectangle;
            var subReport = item as SubReport;
            if (rectangle != null)
                end = y + height + Layout(rectangle.ReportItemCollection, y);
            else if (subReport != null && subReport.Report != null)
                end = y + Math.Max(height, subReport.Report.Body.Height.ToPoints() + Layout(subReport.Report.Body.ReportItemCollection, y));
            else if (item is List)
                end = PlaceList((List)item, flow);
            else if (item is Table)
                end = PlaceTable((Table)item, flow);
            else if (item is Matrix)
                end = PlaceMatrix((Matrix)item, flow);
            else
            {
                flow.Add(height);
                y = flow.Cursor - height;
                end = flow.Cursor;
            }
            item.StartPage = PageOf(y);
            item.EndPage = Math.Max(item.StartPage, PageOf(end - Epsilon));
            if (item.PageBreakAtEnd && !double.IsInfinity(_pageHeight))
                end = PageStart(item.EndPage + 1);
            return end - start - height;
        }

        private double PlaceList(List list, Flow flow)
        {
            double height = list.Height.ToPoints();
            foreach (ListContent content in list.Contents)
            {
                content.Page = flow.Add(height);
                flow.Cursor += Layout(content.ReportItemCollection, flow.Cursor - height);
            }
            return flow.Cursor;
        }

        private double PlaceTable(Table table, Flow flow)
        {
            table.ShownRows.Clear();
            // Header rows are placed once, before the details, so they stand only on the page
            // where the table starts. Reporting Services can repeat a table header on every page
            // the table spans when its RepeatOnNewPage setting is on.
            PlaceRows(table.TableHeader, flow, table.ShownRows);
            if (table.DetailRows != null)
                PlaceDetails(table.DetailRows, flow, table.ShownRows);
            if (table.TableGroups != null)
                PlaceGroups(table.TableGroups, flow, table.ShownRows);
            PlaceRows(table.TableFooter, flow, table.ShownRows);
            return flow.Cursor;
        }

        private void PlaceGroups(TableGroupCollection groups, Flow flow, List<KeyValuePair<TableRow, int>> shown)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                TableGroup group = groups[i];
                int first = shown.Count;
                PlaceRows(group.GroupHeader, flow, shown);
                if (group.DetailRows != null)
                    PlaceDetails(group.DetailRows, flow, shown);
                if (group.SubGroups != null)
                    PlaceGroups(group.SubGroups, flow, shown);
                PlaceRows(group.GroupFooter, flow, shown);
                group.StartPage = shown.Count > first ? shown[first].Value : PageOf(flow.Cursor);
                group.EndPage = shown.Count > first ? shown[shown.Count - 1].Value : group.StartPage;
                if (group.PageBreakAtEnd && i < groups.Count - 1)
                    flow.Cursor = PageStart(group.EndPage + 1);
            }
        }

        private void PlaceDetails(TableRowsCollection details, Flow flow, List<KeyValuePair<TableRow, int>> shown)
        {
            details.Pages.Clear();
            foreach (TableRowCollection rows in details)
            {
                int page = flow.Add(rows.Sum(r => r.Height.ToPoints()));
                details.Pages.Add(page);
                foreach (TableRow row in rows)
                    Show(row, page, shown);
            }
        }

        private void PlaceRows(TableRowCollection rows, Flow flow, List<KeyValuePair<TableRow, int>> shown)
        {
            foreach (TableRow row in rows ?? new TableRowCollection())
                Show(row, flow.Add(row.Height.ToPoints()), shown);
        }

        private static void Show(TableRow row, int page, List<KeyValuePair<TableRow, int>> shown)
        {
            foreach (TableCell cell in row.TableCellCollection)
                SetPage(cell.ReportItem, page);
            shown.Add(new KeyValuePair<TableRow, int>(row, page));
        }

        private double PlaceMatrix(Matrix matrix, Flow flow)
        {
            int page = flow.Add(matrix.ColumnMemberCollection.Select(m => m.Height.ToPoints()).DefaultIfEmpty(0).Max());
            SetPage(matrix.Corner, page);
            matrix.ColumnMemberCollection.ForEach(m => SetPage(m.ReportItem, page));
            for (int row = 0; row < matrix.RowMemberCollection.Count; row++)
            {
                MatrixMember member = matrix.RowMemberCollection[row];
                member.Page = flow.Add(matrix.CellHeights[row].ToPoints());
                SetPage(member.ReportItem, member.Page);
                for (int column = 0; column < matrix.CellColumns; column++)
                    SetPage(matrix.CellCollection[row, column].ReportItem, member.Page);
            }
            return flow.Cursor;
        }

        /// <summary>Puts an item that stands inside a row, and all it holds, on one page.</summary>
        private static void SetPage(ReportItem item, int page)
        {
            new Pager(double.PositiveInfinity, page).Place(item, 0);
        }

        private class Flow
        {
            private readonly Pager _pager;

            public Flow(Pager pager, double cursor)
            {
                _pager = pager;
                Cursor = cursor;
            }

            public double Cursor { get; set; }

            /// <summary>Adds a block that is kept on one page; returns its page.</summary>
            public int Add(double height)
            {
                int page = _pager.PageOf(Cursor);
                if (Cursor + height > _pager.PageStart(page + 1) + Epsilon && Cursor > _pager.PageStart(page) + Epsilon)
                    Cursor = _pager.PageStart(++page);
                Cursor += height;
                return page;
            }
        }
    }
}
