namespace GarteTo.ReportingService.XamlRendering
{
    /// <summary>
    /// Класс с информацией о положении элемента в макете.
    /// </summary>
    public class PositionInfo
    {
        /// <summary>
        /// Создает экземпляр класа <c>PositionInfo</c>.
        /// </summary>
        /// <param name="row">Строка.</param>
        /// <param name="column">Колонка.</param>
        /// <param name="rowSpan">объединение по строке.</param>
        /// <param name="columnSpan">объединение по колонке.</param>
        public PositionInfo(int row, int column, int rowSpan, int columnSpan)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }

        /// <summary>
        /// Создает экземпляр класа <c>PositionInfo</c>. Объуединение по строкам и колонкам = 1.
        /// </summary>
        /// <param name="row">Строка.</param>
        /// <param name="column">Колонка.</param>
        public PositionInfo(int row, int column)
            : this(row, column, 1, 1)
        { }

        /// <summary>
        /// Создает экземпляр класа <c>PositionInfo</c>. row = 0, column = 0, rowSpan = 1, columnSpan = 1.
        /// </summary>
        public PositionInfo()
            : this(0,0)
        { }

        /// <summary>
        /// Возвращает позицию по колонке.
        /// </summary>
        public int Column { get; private set; }

        /// <summary>
        /// Возвращает позицию по строке.
        /// </summary>
        public int Row { get; private set; }

        /// <summary>
        /// Возвращает значение по горизонтали.
        /// </summary>
        public int ColumnSpan { get; private set; }

        /// <summary>
        /// Возвращает значение по вертикали.
        /// </summary>
        public int RowSpan { get; private set; }
    }
}
