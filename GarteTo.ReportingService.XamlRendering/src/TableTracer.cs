/*
 * Builds a layout grid from the edges of report items. Calculate collects each item's left, right,
 * top and bottom edge in pixels, removes duplicates and sorts them, so each pair of neighbouring
 * edges becomes one column or row. GetCellInfo maps an item to its starting cell and span, and the
 * Write methods emit matching Grid column and row definitions. Calculate must run first, with a
 * collection that holds every item later passed to GetCellInfo.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering
{
    /// <summary>
    /// Класс таблично представляет расположение объетов на странице. 
    /// </summary>
    public class TableTracer
    {
        /// <summary>
        /// Уникальные координаты по X
        /// </summary>
        private List<int> lx;
        /// <summary>
        /// Уникальные координаты по Y
        /// </summary>
        private List<int> ly;

        /// <summary>
        /// Кортеж: пиксели и индексы по X
        /// </summary>
        private Dictionary<int, int> xs;
        /// <summary>
        /// Кортеж: пиксели и индексы по Y
        /// </summary>
        private Dictionary<int, int> ys;

        /// <summary>
        /// The value starts as the pixel itself; Sort replaces it with the edge's index.
        /// </summary>
        private void AddPoint(IDictionary<int, int> cs, int value)
        {
            if (!cs.ContainsKey(value))
                cs.Add(value, value);
        }

        /// <summary>
        /// Returns the sorted edges and rewrites each value to that edge's position. For example,
        /// edges 0, 96 and 48 give the list [0, 48, 96] and the values 0→0, 48→1, 96→2. Keys are
        /// copied to an array first so the dictionary is not changed while it is being enumerated.
        /// </summary>
        private List<int> Sort(Dictionary<int, int> cs)
        {
            var list = new List<int>();

            foreach (var px in cs.Keys)
                list.Add(px);

            list.Sort();
            var arr = new int[cs.Keys.Count];
            cs.Keys.CopyTo(arr, 0);
            foreach (var px in arr)
                cs[px] = list.IndexOf(px);
            return list;
        }

        /// <summary>
        /// Column col lies between edge col and edge col+1, so col must be below GetColsCount().
        /// With the edges above, column 1 is 96 - 48 = 48 px wide.
        /// </summary>
        public double GetColWidth(int col)
        {
            return lx[col + 1] - lx[col];
        }

        public double GetRowHeight(int row)
        {
            return ly[row + 1] - ly[row];
        }

        /// <summary>
        /// Rounds to the nearest whole pixel, while XamlWriter.ToRoundPixels drops the fraction.
        /// The two-size overload adds before rounding, so an item's far edge matches the key
        /// Calculate stored.
        /// </summary>
        public static int ToPixels(ReportSize v)
        {
            return (int)System.Math.Round(XamlWriter.ToPixels(v), 0);
        }

        public static int ToPixels(ReportSize v, ReportSize v1)
        {
            return (int)System.Math.Round(XamlWriter.ToPixels(v) + XamlWriter.ToPixels(v1), 0);
        }

        public PositionInfo GetCellInfo(ReportItem item, int startCol, int startRow)
        {
            // Each lookup throws KeyNotFoundException if Calculate did not collect that edge.
            var x1 = xs[ToPixels(item.Left)];
            var y1 = ys[ToPixels(item.Top)];
            var x2 = xs[ToPixels(item.Left, item.Width)];
            var y2 = ys[ToPixels(item.Top, item.Height)];
            // Passes the row and column offsets from startRow and startCol, then the number of
            // rows and columns the item covers.
            return new PositionInfo(y1 - startRow, x1 - startCol, y2 - y1, x2 - x1);
        }

        public void WriteColumnsDef(XamlWriter w, int startCol, int endCol)
        {
            w.WriteStartElement("Grid.ColumnDefinitions");

            for (var i = startCol; i <= endCol; i++)
                WriteColumnDef(w, i);

            w.WriteEndElement();
        }

        private void WriteColumnDef(XamlWriter w, int i)
        {
            w.WriteStartElement("ColumnDefinition");

            w.WriteAttributeString("MinWidth", GetColWidth(i).ToString(CultureInfo.InvariantCulture));
            // Auto size with a minimum keeps each column at least as wide as in the report while
            // letting its content widen it; both loop bounds are inclusive.
            w.WriteAttributeString("Width", "Auto");

            w.WriteEndElement();
        }

        public void WriteRowsDef(XamlWriter w, int startRow, int endRow)
        {
            w.WriteStartElement("Grid.RowDefinitions");
            for (var i = startRow; i <= endRow; i++)
            {
                w.WriteStartElement("RowDefinition");

                w.WriteAttributeString("MinHeight", GetRowHeight(i).ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("Height", "Auto");

                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// With no items, Calculate leaves the lists empty, so both counts are -1.
        /// </summary>
        public int GetColsCount()
        {
            return lx.Count - 1;       
        }

        public int GetRowsCount()
        {
            return ly.Count - 1; 
        }

        public void Calculate(ReportItemCollection items)
        {
            xs = new Dictionary<int, int>();
            ys = new Dictionary<int, int>();

            lx = new List<int>();
            ly = new List<int>();

            if (items == null || items.Count == 0)
                return;

            // Edge 0 is always added, so the first column and row start at the origin even when no
            // item touches it.
            AddPoint(xs, 0);
            AddPoint(ys, 0);

            for (var i = 0; i < items.Count; i++)
            {
                var ri = items[i];
                AddPoint(xs, ToPixels(ri.Left));
                AddPoint(xs, ToPixels(ri.Left, ri.Width));
                
                AddPoint(ys, ToPixels(ri.Top));
                AddPoint(ys, ToPixels(ri.Top, ri.Height));
            }

            lx = Sort(xs);
            ly = Sort(ys);
        }
    }
}
