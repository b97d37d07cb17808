/*
 * Immutable grid placement of a rendered item: row and column plus their spans. The shorter
 * constructors default to a single cell at row 0, column 0 with spans of 1.
 */
namespace GarteTo.Reporting.Silverlight.XamlRendering
{
    public class PositionInfo
    {
        public PositionInfo(int row, int column, int rowSpan, int columnSpan)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }

        public PositionInfo(int row, int column)
            : this(row, column, 1, 1)
        {  }

        public PositionInfo()
            : this(0, 0)
        {}

        #region Properties

        public int Column { get; private set; }

        public int Row { get; private set; }

        public int ColumnSpan { get; private set; }

        public int RowSpan { get; private set; }

        #endregion
    }
}
