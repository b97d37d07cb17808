/*
 * Writes a table as a Grid: column definitions first, then the cells of header, detail, group and
 * footer rows, and finally one row definition per emitted row. allRows is the shared accumulator:
 * each row writer uses its current Count as the grid row index and then appends the row, so cell
 * positions and the trailing RowDefinitions stay aligned. Groups are written through
 * TableGroupRender objects cached by group index, each remembering the page it first appeared on
 * and nesting the same way for subgroups. Headers are written on the start page or when they
 * repeat, and footers where their rows end or when they repeat.
 */
using System.Collections.Generic;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Адаптер, реализующий табличную структура.
    /// </summary>
    /// <seealso cref="IReportItemAdapter"/>
    public class TableAdapter : ReportItemAdapter
    {
        /// <summary>
        /// Имя элемента в XAML представлении.
        /// </summary>
        protected override string StartElementName
        {
            get
            {
                return "Grid";
            }
        }

        /// <summary>
        /// Содучит райдер рассчитавший отображение групп таблицы
        /// </summary>
        private Dictionary<int, TableGroupRender> groupsRender = new Dictionary<int, TableGroupRender>();

        /// <summary>
        /// Рендитнг контента ячейки.
        /// </summary>
        protected override void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // Base content rendering runs before any of the table's own elements.
            base.RenderContent(w, addReportItemToCollectionDelegate);

            Table table = (Table)Item;

            // An empty table writes only the message and returns, so no column or row definitions
            // are produced.
            if (table.NoRows)
            {
                w.WriteNoRowsMessage(table.NoRowMessage);
                return;
            }
            //  Генерируем информацию о колонках таблицы.
            WriteColumnDefinition(w, table.Columns);

            // Holds every row in write order; its Count is always the grid row of the next row
            // written.
            List<TableRow> allRows = new List<TableRow>();

            //  Генерируем укладку хедера таблицы.
            if (table.TableHeader != null)
            {
                // The header goes on the table's first page, or on every page when RepeatOnNewPage
                // is set.
                if (StartPageNumber == w.PageNumber || table.TableHeader.RepeatOnNewPage)
                {
                    WriteRowCollection(w, table, table.TableHeader, allRows, addReportItemToCollectionDelegate);
                }
            }

            //  Генерируем укладку тела таблицы.
            bool OnPageFooter = true;
            // OnPageFooter starts true so a table with neither detail rows nor groups still gets
            // its footer.
            if (table.DetailRows != null)
            {
                
                int stRow, cntRow;
                // Detail rows are sliced by the offset from the table's start page: a table
                // starting on page 3 rendered on page 5 asks for offset 2.
                table.GetDetailsOnThisPage(w.PageNumber - StartPageNumber, out stRow, out cntRow);

                WriteRowsCollection(w, table, table.DetailRows, allRows, stRow, cntRow, addReportItemToCollectionDelegate);

                // The footer is due once this page's slice reaches the last detail row: stRow 10,
                // cntRow 5 and 15 rows give true.
                OnPageFooter = stRow + cntRow == table.DetailRows.Count;
            }

            if (table.TableGroups != null)
            {
                int stGroup, cntGroup;
                int sGroupPage = 0, eGroupPage = 0;

                // Unlike the detail slice, groups are looked up by the absolute page number.
                table.GetTableGroupsOnPage(w.PageNumber, out stGroup, out cntGroup);

                // cntGroup is used as an inclusive last index: values 1 and 3 write groups 1, 2
                // and 3.
                for (int i = stGroup; i <= cntGroup; i++)
                {
                    // A group renderer is created on the first page its group appears and reused
                    // afterwards, so its startPage stays that first page.
                    if (!groupsRender.ContainsKey(i))
                    {
                        groupsRender.Add(i, new TableGroupRender(table, table.TableGroups[i], w.PageNumber));
                    }

                    groupsRender[i].WriteGroup(
                        w,
                        allRows,
                        addReportItemToCollectionDelegate);
                }

                // Only the span of the group at index cntGroup is queried; when it ends on this
                // page, the footer decision made from the detail rows is replaced.
                table.IsGroupOnThisPage(cntGroup, w.PageNumber,
                        out sGroupPage,
                        out eGroupPage);

                OnPageFooter = eGroupPage == w.PageNumber;
            }

            //  Генерируем укладку футера таблицы.
            if (table.TableFooter != null)
            {

                // The footer is written where the table's rows end, or on every page when
                // RepeatOnNewPage is set.
                if (OnPageFooter || table.TableFooter.RepeatOnNewPage)
                {
                    WriteRowCollection(w, table, table.TableFooter, allRows, addReportItemToCollectionDelegate);
                }

            }

            // Row definitions come last, once allRows holds every emitted row; each has MinHeight
            // from the row's design height and Height Auto, so content can make it taller.
            WriteRowsDefinitions(w, allRows);
        }

        /// <summary>
        /// Записывает сообщение об отсутствии данных.
        /// </summary>
        private void WriteNoData(XamlWriter writer, string noRowMessage)
        {
            if (string.IsNullOrEmpty(noRowMessage)) return;

            writer.WriteStartElement("TextBlock");
            writer.WriteAttributeString("TextWrapping", "Wrap");
            writer.WriteAttributeString("TextAlignment", "Center");
            writer.WriteAttributeString("VerticalAlignment", "Center");
            writer.WriteAttributeString("FontSize", "14");
            writer.WriteString(noRowMessage);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Запись описания колонок таблицы.
        /// </summary>
        /// <param name="w">Данные об отчете.</param>
        /// <param name="columns">Список колонок таблицы.</param>
        /// <seealso cref="TableColumnCollection"/>
        /// <seealso cref="Table"/>
        private static void WriteColumnDefinition(XamlWriter w, TableColumnCollection columns)
        {
            // One ColumnDefinition per table column, in order, so the column indexes given to
            // cells map directly onto these definitions.
            w.WriteStartElement("Grid.ColumnDefinitions");

            for (int i = 0; i < columns.Count; i++)
            {
                w.WriteStartElement("ColumnDefinition");
                w.WriteAttributeSize("Width", columns[i].Width);
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// Записывает определения строк таблицы.
        /// </summary>
        /// <param name="w">Данные об отчете.</param>
        /// <param name="allRows">список строк.</param>
        private static void WriteRowsDefinitions(XamlWriter w, List<TableRow> allRows)
        {
            w.WriteStartElement("Grid.RowDefinitions");

            foreach (TableRow tableRow in allRows)
            {
                w.WriteStartElement("RowDefinition");
                w.WriteAttributeSize("MinHeight", tableRow.Height);
                w.WriteAttributeString("Height", "Auto");
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }


        /// <summary>
        /// Записывает коллекцию строк таблицы.
        /// </summary>
        /// <param name="w">Данные об отчете.</param>
        /// <param name="rowsCollection">Строки данного типа.</param>
        /// <param name="allRows">Все строки для Rows Definition.</param>
        private static void WriteRowsCollection(XamlWriter w, Table table, TableRowsCollection rowsCollection, List<TableRow> allRows, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // A null collection writes nothing; otherwise every row collection is written in full.
            if (rowsCollection != null)
            {
                for (int i = 0; i < rowsCollection.Count; i++)
                {
                    WriteRowCollection(w, table, rowsCollection[i], allRows, addReportItemToCollectionDelegate);
                }
            }
        }

        /// <summary>
        /// Записывает коллекцию строк таблицы.
        /// </summary>
        /// <param name="w">Данные об отчете.</param>
        /// <param name="rowsCollection">Строки данного типа.</param>
        /// <param name="allRows">Все строки для Rows Definition.</param>
        private static void WriteRowsCollection(XamlWriter w, Table table, TableRowsCollection rowsCollection, List<TableRow> allRows, int start, int count, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            if (rowsCollection != null)
            {
                // Only indexes start through start + count - 1 are written: start 3 and count 2
                // write collections 3 and 4.
                for (int i = start; i < start + count; i++)
                {
                    WriteRowCollection(w, table, rowsCollection[i], allRows, addReportItemToCollectionDelegate);
                }
            }
        }

        /// <summary>
        /// Генерирует Xaml для элементов коллекции строк таблицы.
        /// </summary>
        /// <param name="w">Данные об отчете.</param>
        /// <param name="rowCollection">Строки заданного типа.</param>
        /// <param name="allRows">Все строки для Row Definition</param>
        private static void WriteRowCollection(XamlWriter w, Table table, TableRowCollection rowCollection, List<TableRow> allRows, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // A null collection adds nothing to allRows.
            if (rowCollection != null)
            {
                for (int i = 0; i < rowCollection.Count; i++)
                {
                    TableRow current = rowCollection[i];

                    //  Пропускаем смещение ячеейк обусловленое RowSpan вышестоящих ячеек занимающих позиции этой строки
                    int j = 0;
                    //  Пропускаем смещение в колонках вызванное ColumnSpan.
                    int disp = 0;

                    //  Генерируем представление строки.
                    for (int k = 0; k < current.TableCellCollection.Count; k++)
                    {
                        // A fresh adapter is created for each cell's report item every time the
                        // row is written.
                        ReportItemAdapter ria = ReportItemAdapter.CreateAdapter(current.TableCellCollection[k].ReportItem);

                        // Row allRows.Count is the index this TableRow takes once it is appended
                        // below; the row span is always 1 and the column skips earlier spans.
                        ria.Render(
                            w,
                            new PositionInfo(allRows.Count, j + disp, 1, current.TableCellCollection[k].ColSpan),
                            addReportItemToCollectionDelegate);

                        // disp accumulates the extra columns taken by spans: cells with ColSpan 2
                        // then 1 land in columns 0 and 2.
                        disp += current.TableCellCollection[k].ColSpan - 1;
                        j++;
                    }

                    //  Добавляем строку в коллекцию.
                    allRows.Add(current);

                }
            }
        }

        /// <summary>
        /// Содержит информацию о уже проитых в XAML группах таблицы.
        /// </summary>
        private class TableGroupRender
        {
            /// <summary>
            /// The page this group was first rendered on; header placement and detail offsets are
            /// measured from it.
            /// </summary>
            private int startPage;
            private TableGroup group;
            private Table table;

            /// <summary>
            /// Cache of renderers for subgroups, keyed by subgroup index, mirroring the table-level
            /// cache.
            /// </summary>
            private Dictionary<int, TableGroupRender> groupsRender = new Dictionary<int, TableGroupRender>();

            /// <summary>
            /// Инициализирует экземпляр класса <c>TableGroupRender</c>
            /// </summary>
            public TableGroupRender(Table table, TableGroup group, int startPage)
            {
                this.group = group;
                this.startPage = startPage;
                this.table = table;
            }

            /// <summary>
            /// Генерация тела группы.
            /// </summary>
            public void WriteGroup(XamlWriter w, List<TableRow> allRows, AddReportItemToCollection addReportItemToCollectionDelegate)
            {
                // Offset into this group's own detail pagination, 0 on the page where the group
                // starts.
                int pageOfs = w.PageNumber - startPage;

                //  Генерируем укладку хедера таблицы.
                int stRow, cntRow;
                // Starts false, unlike the table level, so a group with no details and no
                // subgroups writes its footer only when the footer repeats.
                bool OnPageFooter = false;

                if (group.GroupHeader != null)
                {
                    // The group header goes on the group's first page, or on every page when
                    // RepeatOnNewPage is set.
                    if (startPage == w.PageNumber || group.GroupHeader.RepeatOnNewPage)
                    {
                        WriteRowCollection(w, table, group.GroupHeader, allRows, addReportItemToCollectionDelegate);
                    }
                }

                if (group.DetailRows != null)
                {
                    group.GetDetailsOnThisPage(pageOfs, out stRow, out cntRow);

                    WriteRowsCollection(w, table, group.DetailRows, allRows, stRow, cntRow, addReportItemToCollectionDelegate);

                    // The footer is due once this page's slice reaches the group's last detail
                    // row.
                    OnPageFooter = stRow + cntRow == group.DetailRows.Count;
                }

                if (group.SubGroups != null)
                {
                    int stGroup, cntGroup;
                    int sGroupPage = 0, eGroupPage = 0;

                    group.GetSubGroupsOnPage(w.PageNumber, out stGroup, out cntGroup);

                    // A negative stGroup skips the subgroups; eGroupPage then stays 0, so the test
                    // below holds only on page 0.
                    if (stGroup >= 0)
                    {
                        for (int i = stGroup; i <= cntGroup; i++)
                        {
                            if (!groupsRender.ContainsKey(i))
                            {
                                groupsRender.Add(i, new TableGroupRender(table, group.SubGroups[i], w.PageNumber));
                            }

                            groupsRender[i].WriteGroup(
                                w,
                                allRows,
                                addReportItemToCollectionDelegate);
                        }

                        group.IsGroupOnThisPage(cntGroup, w.PageNumber,
                            out sGroupPage,
                            out eGroupPage);

                    }

                    // When subgroups exist, their end page replaces the decision made from the
                    // detail rows.
                    OnPageFooter = eGroupPage == w.PageNumber;
                }

                //  Генерируем укладку футера таблицы.
                if (group.GroupFooter != null)
                {
                    // The footer is written where the group ends on this page, or on every page
                    // when RepeatOnNewPage is set.
                    if (OnPageFooter || group.GroupFooter.RepeatOnNewPage)
                    {
                        WriteRowCollection(w, table, group.GroupFooter, allRows, addReportItemToCollectionDelegate);
                    }
                }
            }
        }

    }
}
