/*
 * Lays out a matrix report item as a Grid. The corner takes the top-left block. Row headers start
 * at grid column 0 below the corner, and column headers start at grid row 0 to the right of it.
 * Data cells begin at grid row matrix.Columns and grid column matrix.Rows. Row headers are
 * rendered first because their recursion yields the range of data rows on the current page, which
 * the cell pass and the row definitions then reuse. Header members with no ReportItem are recorded
 * in two IndexMaps, so the matching cells are skipped and their row or column definitions collapse
 * to zero.
 */
using System;
using System.Collections.Generic;

using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    public class MatrixAdapter : ReportItemAdapter
    {
        protected override string StartElementName
        {
            get
            {
                return "Grid";
            }
        }

        /// <summary>
        /// Set of grid indexes whose header member had no ReportItem; lookups scan the list, and
        /// adding the same index twice changes no result.
        /// </summary>
        private class IndexMap
        {
            private List<int> hideIndexes = new List<int>();

            public void HideIndex(int index)
            {
                hideIndexes.Add(index);
            }

            public bool IsHidden(int index)
            {
                return hideIndexes.IndexOf(index) != -1;
            }
        }

        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            base.RenderContent(w, addReportItemToCollectionDelegate);
            
            var matrix = (Matrix)Item;
            var adapter = CreateAdapter(matrix.Corner);

            // The corner spans matrix.Columns grid rows and matrix.Rows grid columns, the same
            // offsets used below to place headers and cells.
            adapter.Render(w, new PositionInfo(0, 0, matrix.Columns, matrix.Rows), addReportItemToCollectionDelegate);

            int start, end;
            var indexRow = new IndexMap();
            var indexColumn = new IndexMap();
            // start and end bound the top-level row members that appear on w.PageNumber.
            matrix.GetRowMembersOnPage(w.PageNumber, out start, out end);

            int startRow, endRow;
            RenderMatrixRowHeader(matrix.RowMemberCollection, w, matrix.Columns, 0, start, end, out startRow, out endRow, indexRow, addReportItemToCollectionDelegate);

            RenderMatrixColumnHeader(matrix.ColumnMemberCollection, w, 0, matrix.Rows, indexColumn, addReportItemToCollectionDelegate);

            WriteCells(matrix, w, startRow, endRow, indexRow, indexColumn, addReportItemToCollectionDelegate);

            WriteColumnsDefinition(matrix, w, indexColumn);
            WriteRowsDefinition(matrix, w, startRow, endRow, indexRow);   
        }

        /// <summary>
        /// Data cell (row, column) goes to grid row row - startRow + matrix.Columns and grid column
        /// column + matrix.Rows. For example, with startRow 4, matrix.Columns 2 and matrix.Rows 1,
        /// cell (5, 0) lands at grid (3, 1). If no row member is on the page, startRow is
        /// int.MaxValue and endRow is int.MinValue, so nothing is written.
        /// </summary>
        private static void WriteCells(Matrix matrix, XamlWriter w, int startRow, int endRow, IndexMap hiddenRow, IndexMap hiddenColumn, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            for (int row = startRow; row <= endRow; row++)
            {
                for (int column = 0; column < matrix.CellColumns; column++)
                {
                    var rowIndex = row - startRow + matrix.Columns;
                    var columnIndex = column + matrix.Rows;

                    // A cell under a hidden header row or column is not rendered at all, and its
                    // grid track is collapsed later by the definitions.
                    if (!hiddenRow.IsHidden(rowIndex) && !hiddenColumn.IsHidden(columnIndex))
                    {
                        var adapter = CreateAdapter(matrix.CellCollection[row, column].ReportItem);
                        adapter.Render(w, new PositionInfo(rowIndex, columnIndex), addReportItemToCollectionDelegate);    
                    }
                }
            }
        }

        /// <summary>
        /// Walks column members depth first. Each member is placed at startRow with its own spans,
        /// and its children go one grid row lower starting at the same column. The next sibling
        /// starts ColumnSpan columns further right, and a null collection ends the recursion.
        /// </summary>
        private void RenderMatrixColumnHeader(MatrixMemberCollection mc, XamlWriter w, int startRow, int startColumn, IndexMap hiddenColumn, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            var indexShiftColumn = startColumn;
            if (mc != null)
            {
                for (int i = 0; i < mc.Count; i++)
                {
                    var position = new PositionInfo(startRow, startColumn, mc[i].RowSpan, mc[i].ColumnSpan);

                    if (!RenderMatrixMember(w, mc[i], position, addReportItemToCollectionDelegate))
                    {
                        // The hidden index is the sibling position i added to the column this call
                        // started at, not the accumulated ColumnSpan offset.
                        hiddenColumn.HideIndex(i + indexShiftColumn);
                    }

                    RenderMatrixColumnHeader(mc[i].Children, w, startRow + 1, startColumn, hiddenColumn, addReportItemToCollectionDelegate);
                    startColumn += mc[i].ColumnSpan;
                }
            }
        }

        /// <summary>
        /// Writes one column definition per nesting level of row headers, taking the width from the
        /// first member at each level.
        /// </summary>
        private static void WriteMatrixMemeberColumnDefinition(MatrixMemberCollection mc, XamlWriter w)
        {
            if (mc != null)
            {
                WriteColumnDefinition(mc[0].Width, w, false);
                WriteMatrixMemeberColumnDefinition(mc[0].Children, w);
            }
        }

        /// <summary>
        /// Definitions are written in grid column order: first the row-header levels, then one per
        /// CellWidths entry. Each CellWidths entry sits at grid column index + matrix.Rows, which
        /// is also the index checked in the hidden map.
        /// </summary>
        private static void WriteColumnsDefinition(Matrix matrix, XamlWriter w, IndexMap hiddenColumn)
        {
            w.WriteStartElement("Grid.ColumnDefinitions");
            WriteMatrixMemeberColumnDefinition(matrix.RowMemberCollection, w);

            for (int index = 0; index < matrix.CellWidths.Count; index++)
            {
                WriteColumnDefinition(matrix.CellWidths[index], w, hiddenColumn.IsHidden(index + matrix.Rows));
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// A visible column gets MinWidth and Width equal to the report width, so it keeps that
        /// size. A hidden column gets MaxWidth 0, which collapses the track without shifting later
        /// column indexes.
        /// </summary>
        private static void WriteColumnDefinition(ReportSize width, XamlWriter w, bool isHidden)
        {
            w.WriteStartElement("ColumnDefinition");
            if (!isHidden)
            {
                w.WriteAttributeSize("MinWidth", width);
                w.WriteAttributeSize("Width", width);
            }
            else
            {
                w.WriteAttributeString("MaxWidth", "0");
            }

            w.WriteEndElement();           
        }   

        /// <summary>
        /// Renders row members start..end and reports through startRow/endRow the smallest and
        /// largest data cell index they cover. A member with children recurses one grid column to
        /// the right from the same grid row, and its span is the children's cell range; a leaf
        /// covers only its MemberCellIndex. For example, a member whose children cover cells 3 to 5
        /// gets rowSpan 3, and the next sibling is placed three grid rows lower.
        /// </summary>
        private void RenderMatrixRowHeader(
            MatrixMemberCollection mc, 
            XamlWriter w, 
             int rowIndexShift, 
             int columnIndexShift, 
             int start, 
             int end,
            out int startRow, 
            out int endRow,
            IndexMap hiddenRow,
            AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // These start values make the first Min/Max replace them; they stay as they are when
            // start > end.
            startRow = int.MaxValue;
            endRow = int.MinValue;
            int indexShiftRow = rowIndexShift;
            for (int i = start; i <= end; i++)
            {
               int row_start = 0;
               int row_end = 0;

                int mStartRow, mEndRow;
                if (mc[i].Children != null)
                {
                    // Children are limited to those on the current page, just as the top level is.
                    mc[i].GetChildRowMembersOnPage(w.PageNumber, out row_start, out row_end);
                    RenderMatrixRowHeader(mc[i].Children, w, rowIndexShift, columnIndexShift + 1, row_start, row_end, out mStartRow, out mEndRow, hiddenRow, addReportItemToCollectionDelegate);
                }
                else
                {
                    mEndRow = mStartRow = mc[i].MemberCellIndex;
                }

                startRow = Math.Min(startRow, mStartRow);
                endRow = Math.Max(endRow, mEndRow);

                var rowSpan = mEndRow - mStartRow + 1;

                var position = new PositionInfo(rowIndexShift, columnIndexShift, rowSpan, mc[i].ColumnSpan);

                if (!RenderMatrixMember(w, mc[i], position, addReportItemToCollectionDelegate))
                {
                    // As with columns, the hidden index counts the member's position from start,
                    // added to the grid row this call began at.
                    hiddenRow.HideIndex(i - start + indexShiftRow);
                }

                rowIndexShift += rowSpan;
            }
        }

        /// <summary>
        /// Returns false when the member has no ReportItem, and callers use that to mark its grid
        /// row or column as hidden.
        /// </summary>
        private static bool RenderMatrixMember(XamlWriter w, MatrixMember mm, PositionInfo pi, AddReportItemToCollection addReportItemToCollectionDelegate)
        {            
            bool isRender = mm.ReportItem != null;
            if (isRender)
            {
                var adapter = CreateAdapter(mm.ReportItem);
                adapter.Render(w, pi, addReportItemToCollectionDelegate);
            }

            return isRender;
        }

        /// <summary>
        /// Writes one row definition per nesting level of column headers, using the height of the
        /// first member at each level.
        /// </summary>
        private static void WriteMatrixMemeberRowDefinition(MatrixMemberCollection mc, XamlWriter w)
        {
            if (mc != null)
            {
                WriteRowDefinition(mc[0].Height, w, false);
                WriteMatrixMemeberRowDefinition(mc[0].Children, w);
            }
        }

        /// <summary>
        /// Row definitions follow grid order: first the column-header levels, then rows
        /// startRow..endRow. Those rows are indexed into CellHeights by absolute data row and
        /// checked against the hidden map with the same offset WriteCells uses.
        /// </summary>
        private static void WriteRowsDefinition(Matrix matrix, XamlWriter w, int startRow, int endRow, IndexMap hideenRow)
        {
            w.WriteStartElement("Grid.RowDefinitions");
            WriteMatrixMemeberRowDefinition(matrix.ColumnMemberCollection, w);

            for (int row = startRow; row <= endRow; row++)
            {
                WriteRowDefinition(matrix.CellHeights[row], w, hideenRow.IsHidden(row - startRow + matrix.Columns));
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// A visible row uses Auto height with MinHeight set to the report height, so content can
        /// grow the row but not shrink it below that height. A hidden row gets MaxHeight 0.
        /// </summary>
        private static void WriteRowDefinition(ReportSize Height, XamlWriter w, bool isHidden)
        {
            w.WriteStartElement("RowDefinition");
            if (!isHidden)
            {
                w.WriteAttributeSize("MinHeight", Height);
                w.WriteAttributeString("Height", "Auto");
            }
            else
            {
                w.WriteAttributeString("MaxHeight", "0");
            }

            w.WriteEndElement();
        }
    }
}
