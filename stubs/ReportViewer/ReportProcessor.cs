// Stand-in for report processing: a plain reader of .rdl/.rdlc report definitions that evaluates the
// simple expressions, binds the data and pages the body into the object model of ObjectModel.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Reporting.WebForms;
using Microsoft.ReportingServices.ReportRendering;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace Microsoft.ReportingServices.ReportProcessing
{
    public class ParameterDefinition
    {
        public string Name { get; internal set; }
        public string DataType { get; internal set; }
        public string Prompt { get; internal set; }
        public bool AllowBlank { get; internal set; }
        public bool Nullable { get; internal set; }
        public bool MultiValue { get; internal set; }
        public string[] DefaultValues { get; internal set; }
        public List<ValidValue> ValidValues { get; internal set; }

        /// <summary>The values are a valid value of the parameter: present, of its type and among its valid values.</summary>
        public bool IsValid(string[] values)
        {
            if (values.Length == 0)
                return false;
            foreach (string value in values)
            {
                if (value == null ? !Nullable : value.Length == 0 && !AllowBlank && DataType == "String")
                    return false;
                if (ValidValues != null && !ValidValues.Any(v => v.Value == value))
                    return false;
                try
                {
                    if (value != null)
                        ReportProcessor.Convert(value, DataType);
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class DataSourceDefinition
    {
        public string Name { get; internal set; }
        public string ConnectString { get; internal set; }

        /// <summary>The prompt for credentials, or null where the data source does not prompt.</summary>
        public string Prompt { get; internal set; }
    }

    /// <summary>Processes a subreport with the values of its parameters; null where it can't be had.</summary>
    public delegate Report SubreportResolver(string reportName, IDictionary<string, string[]> parameters);

    public class ReportProcessor
    {
        private readonly XElement _root;
        private readonly Dictionary<string, XElement> _images;
        private Scope _scope;
        private IDictionary<string, SortOptions> _sorts;
        private int _uniqueNames;

        public ReportProcessor(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
            _root = XElement.Load(Path);
            foreach (XElement element in _root.DescendantsAndSelf())
                element.Name = element.Name.LocalName;
            _images = _root.Descendants("EmbeddedImage").ToDictionary(e => (string)e.Attribute("Name"));
            Parameters = _root.Descendants("ReportParameter").Select(ReadParameter).ToList();
            DataSources = _root.Descendants("DataSource").Select(e => new DataSourceDefinition
            {
                Name = (string)e.Attribute("Name"),
                ConnectString = Value(e.Descendants("ConnectString").FirstOrDefault()),
                Prompt = Value(e.Descendants("Prompt").FirstOrDefault())
            }).ToList();
        }

        public string Path { get; private set; }
        public string Name { get; private set; }
        public List<ParameterDefinition> Parameters { get; private set; }
        public List<DataSourceDefinition> DataSources { get; private set; }

        /// <summary>The data source of <paramref name="dataSetName"/>.</summary>
        public string GetDataSourceName(string dataSetName)
        {
            return Value(_root.Descendants("DataSet").First(e => (string)e.Attribute("Name") == dataSetName).Descendants("DataSourceName").FirstOrDefault());
        }

        /// <summary>Converts a parameter value of the definition's data type; throws FormatException where it is not of that type.</summary>
        public static object Convert(string value, string dataType)
        {
            switch (dataType)
            {
                case "Integer": return int.Parse(value, CultureInfo.InvariantCulture);
                case "Float": return double.Parse(value, CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(value);
                case "DateTime": return DateTime.Parse(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        /// <summary>
        /// Builds the paged report from the parameter values, the data of each data set (a DataTable or a list of
        /// objects), the subreports and the sort state of the sortable textboxes by name.
        /// </summary>
        public Report Process(IDictionary<string, string[]> parameterValues, Func<string, object> dataSets, SubreportResolver subreports, IDictionary<string, SortOptions> sorts)
        {
            _uniqueNames = 0;
            _sorts = sorts ?? new Dictionary<string, SortOptions>();
            var data = new Dictionary<string, List<Row>>();
            foreach (XElement dataSet in _root.Descendants("DataSet"))
                data[(string)dataSet.Attribute("Name")] = ReadRows(dataSet, dataSets((string)dataSet.Attribute("Name")));
            _scope = new Scope { DataSets = data, Subreports = subreports, Rows = data.Values.FirstOrDefault() ?? new List<Row>() };
            foreach (ParameterDefinition parameter in Parameters)
            {
                string[] values;
                parameterValues.TryGetValue(parameter.Name, out values);
                values = values ?? new string[0];
                object[] converted = values.Select(v => v == null ? null : Convert(v, parameter.DataType)).ToArray();
                _scope.Parameters[parameter.Name] = parameter.MultiValue ? converted : converted.FirstOrDefault();
                ValidValue valid = parameter.ValidValues == null ? null : parameter.ValidValues.FirstOrDefault(p => p.Value == values.FirstOrDefault());
                _scope.Labels[parameter.Name] = valid != null ? valid.Label : values.FirstOrDefault();
            }

            XElement page = _root.Element("Page") ?? _root;
            XElement bodyElement = _root.Descendants("Body").First();
            var report = new Report
            {
                Name = Name,
                PageWidth = Size(Value(page.Element("PageWidth")) ?? "8.5in"),
                PageHeight = Size(Value(page.Element("PageHeight")) ?? "11in"),
                Body = new Body { Name = "Body", Top = Size(null), Left = Size(null), Height = Size(Value(bodyElement.Element("Height"))), Width = Size(Value(_root.Element("Width"))) },
                NoRows = data.Count > 0 && data.Values.All(r => r.Count == 0)
            };
            report.Body.Style = ReadStyle(bodyElement.Element("Style"), _scope);
            report.Body.ReportItemCollection = Collection(bodyElement, _scope);
            report.PageHeader = Section(page.Element("PageHeader"), report, _scope);
            report.PageFooter = Section(page.Element("PageFooter"), report, _scope);
            report.NeedsHeaderFooterEvaluation = report.PageHeader != null || report.PageFooter != null;

            double usable = report.PageHeight.ToPoints() - Points(page.Element("TopMargin")) - Points(page.Element("BottomMargin"))
                - (report.PageHeader == null ? 0 : report.PageHeader.Height.ToPoints()) - (report.PageFooter == null ? 0 : report.PageFooter.Height.ToPoints());
            var pager = new Pager(usable > 0 ? usable : double.PositiveInfinity);
            pager.Layout(report.Body.ReportItemCollection, 0);
            report.NumberOfPages = 1 + Enumerable.Range(0, report.Body.ReportItemCollection.Count).Select(i => report.Body.ReportItemCollection[i].EndPage).DefaultIfEmpty(0).Max();
            report.Body.EndPage = report.NumberOfPages - 1;
            return report;
        }

        /// <summary>Builds the page header and footer of a page, where Globals!PageNumber and ReportItems! refer to that page.</summary>
        public void EvaluateHeaderFooter(int pageNumber, int totalPages, Report report, PageReportItems pageReportItems, out PageSection header, out PageSection footer)
        {
            var scope = new Scope(_scope, _scope.Rows) { PageNumber = pageNumber, TotalPages = totalPages, PageItems = pageReportItems };
            XElement page = _root.Element("Page") ?? _root;
            header = Section(page.Element("PageHeader"), report, scope);
            footer = Section(page.Element("PageFooter"), report, scope);
        }

        #region Definitions

        private ParameterDefinition ReadParameter(XElement e)
        {
            XElement validValues = e.Element("ValidValues");
            return new ParameterDefinition
            {
                Name = (string)e.Attribute("Name"),
                DataType = Value(e.Element("DataType")) ?? "String",
                Prompt = Value(e.Element("Prompt")),
                AllowBlank = Value(e.Element("AllowBlank")) == "true",
                Nullable = Value(e.Element("Nullable")) == "true",
                MultiValue = Value(e.Element("MultiValue")) == "true",
                DefaultValues = e.Elements("DefaultValue").Descendants("Value").Select(v => System.Convert.ToString(Evaluate(v.Value, new Scope()), CultureInfo.InvariantCulture)).ToArray(),
                ValidValues = validValues == null ? null : validValues.Descendants("ParameterValue")
                    .Select(v => new ValidValue(Value(v.Element("Label")) ?? Value(v.Element("Value")), Value(v.Element("Value")))).ToList()
            };
        }

        private static List<Row> ReadRows(XElement dataSet, object data)
        {
            var fields = dataSet.Descendants("Field").ToDictionary(f => (string)f.Attribute("Name"), f => Value(f.Element("DataField")) ?? (string)f.Attribute("Name"));
            var source = new List<Func<string, object>>();
            var table = data as DataTable;
            if (table != null)
                source.AddRange(table.Rows.Cast<DataRow>().Select(r => (Func<string, object>)(f => table.Columns.Contains(f) ? r[f] : null)));
            else if (data != null)
                foreach (object item in (IEnumerable)data)
                {
                    object current = item;
                    source.Add(f => current is IDictionary ? ((IDictionary)current)[f]
                        : current.GetType().GetProperty(f) == null ? null : current.GetType().GetProperty(f).GetValue(current, null));
                }
            return source.Select(get => fields.ToDictionary(f => f.Key, f => get(f.Value) is DBNull ? null : get(f.Value))).ToList();
        }

        #endregion

        #region Report items

        private ReportItemCollection Collection(XElement container, Scope scope)
        {
            return new ReportItemCollection(Items(container, scope));
        }

        private List<ReportItem> Items(XElement container, Scope scope)
        {
            var items = new List<ReportItem>();
            XElement reportItems = container == null ? null : container.Element("ReportItems");
            if (reportItems != null)
                foreach (XElement element in reportItems.Elements())
                {
                    ReportItem item = Item(element, scope);
                    if (item != null)
                        items.Add(item);
                }
            return items;
        }

        private ReportItem Item(XElement e, Scope scope)
        {
            ReportItem item;
            switch (e.Name.LocalName)
            {
                case "Textbox": item = ReadTextBox(e, scope); break;
                case "Image": item = ReadImage(e, scope); break;
                case "Line": item = new Line(); break;
                case "Rectangle": item = new Rectangle { ReportItemCollection = Collection(e, scope) }; break;
                case "List": item = ReadList(e, scope); break;
                case "Table": item = ReadTable(e, scope); break;
                case "Matrix": item = ReadMatrix(e, scope); break;
                case "Chart": item = ReadChart(e, scope); break;
                case "Subreport": item = ReadSubReport(e, scope); break;
                case "CustomReportItem": item = new CustomReportItem(); break;
                default: return null;
            }
            item.Name = (string)e.Attribute("Name");
            item.UniqueName = "I" + (++_uniqueNames).ToString(CultureInfo.InvariantCulture);
            item.Top = Size(Value(e.Element("Top")));
            item.Left = Size(Value(e.Element("Left")));
            item.Width = item.Width ?? Size(Value(e.Element("Width")));
            item.Height = item.Height ?? Size(Value(e.Element("Height")));
            item.ZIndex = int.Parse(Value(e.Element("ZIndex")) ?? "0", CultureInfo.InvariantCulture);
            item.Hidden = string.Equals(System.Convert.ToString(Evaluate(Value(e.Descendants("Hidden").FirstOrDefault()), scope)), "true", StringComparison.OrdinalIgnoreCase);
            item.ToolTip = System.Convert.ToString(Evaluate(Value(e.Element("ToolTip")), scope));
            item.Style = ReadStyle(e.Element("Style"), scope);
            item.PageBreakAtStart = Value(e.Element("PageBreakAtStart")) == "true";
            item.PageBreakAtEnd = Value(e.Element("PageBreakAtEnd")) == "true";
            var line = item as Line;
            if (line != null)
            {
                line.Slant = (line.Width.ToPoints() < 0) != (line.Height.ToPoints() < 0);
                line.Width = new ReportSize(Math.Abs(line.Width.ToPoints()));
                line.Height = new ReportSize(Math.Abs(line.Height.ToPoints()));
            }
            var textBox = item as TextBox;
            if (textBox != null)
            {
                object format = textBox.Style["Format"];
                textBox.Value = format != null && textBox.OriginalValue is IFormattable
                    ? ((IFormattable)textBox.OriginalValue).ToString((string)format, CultureInfo.CurrentCulture)
                    : System.Convert.ToString(textBox.OriginalValue, CultureInfo.CurrentCulture);
                if (textBox.CanSort)
                {
                    SortOptions state;
                    textBox.SortState = _sorts.TryGetValue(textBox.Name, out state) ? state : SortOptions.None;
                }
            }
            return item;
        }

        private TextBox ReadTextBox(XElement e, Scope scope)
        {
            var textBox = new TextBox
            {
                OriginalValue = Evaluate(Value(e.Element("Value")), scope),
                CanGrow = Value(e.Element("CanGrow")) == "true",
                CanShrink = Value(e.Element("CanShrink")) == "true"
            };
            string hyperlink, drillthrough;
            textBox.DrillthroughParameters = ReadAction(e, scope, out hyperlink, out drillthrough);
            textBox.HyperLinkURL = hyperlink == null ? null : new ReportUrl(hyperlink);
            textBox.DrillthroughReport = drillthrough;
            textBox.CanSort = e.Element("UserSort") != null;
            return textBox;
        }

        private NameValueCollection ReadAction(XElement e, Scope scope, out string hyperlink, out string drillthrough)
        {
            XElement action = e.Element("Action");
            XElement drill = action == null ? null : action.Element("Drillthrough");
            hyperlink = action == null ? null : Text(Value(action.Element("Hyperlink")), scope);
            drillthrough = drill == null ? null : Text(Value(drill.Element("ReportName")), scope);
            var parameters = new NameValueCollection();
            if (drill != null)
                foreach (XElement parameter in drill.Descendants("Parameter"))
                    parameters.Add((string)parameter.Attribute("Name"), System.Convert.ToString(Evaluate(Value(parameter.Element("Value")), scope), CultureInfo.InvariantCulture));
            return parameters;
        }

        private Image ReadImage(XElement e, Scope scope)
        {
            object value = Evaluate(Value(e.Element("Value")), scope);
            string hyperlink, drillthrough;
            ReadAction(e, scope, out hyperlink, out drillthrough);
            var image = new Image
            {
                MIMEType = Value(e.Element("MIMEType")),
                Sizing = (Image.Sizings)Enum.Parse(typeof(Image.Sizings), Value(e.Element("Sizing")) ?? "AutoSize"),
                HyperLinkURL = hyperlink == null ? null : new ReportUrl(hyperlink),
                DrillthroughReport = drillthrough
            };
            switch (Value(e.Element("Source")))
            {
                case "Embedded":
                    XElement embedded = _images[(string)value];
                    image.ImageData = System.Convert.FromBase64String(Value(embedded.Element("ImageData")));
                    image.MIMEType = Value(embedded.Element("MIMEType"));
                    image.StreamName = (string)value;
                    break;
                case "External":
                    string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), (string)value);
                    image.ImageData = File.ReadAllBytes(file);
                    image.MIMEType = image.MIMEType ?? "image/" + System.IO.Path.GetExtension(file).TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg");
                    image.StreamName = System.IO.Path.GetFileName(file);
                    break;
                default:
                    image.ImageData = value as byte[] ?? new byte[0];
                    image.StreamName = "Image" + _uniqueNames.ToString(CultureInfo.InvariantCulture);
                    break;
            }
            return image;
        }

        private List ReadList(XElement e, Scope scope)
        {
            List<Row> rows = DataRows(e, scope);
            var list = new List { Contents = new ListContentCollection() };
            foreach (List<Row> group in Groups(e.Element("Grouping"), rows, scope))
                list.Contents.Add(new ListContent { ReportItemCollection = Collection(e, new Scope(scope, group)) });
            ReadNoRows(list, e, rows, scope);
            return list;
        }

        private Table ReadTable(XElement e, Scope scope)
        {
            List<Row> rows = DataRows(e, scope);
            var table = new Table { Columns = new TableColumnCollection() };
            table.Columns.AddRange(e.Descendants("TableColumn").Select(c => new TableColumn { Width = Size(Value(c.Element("Width"))) }));
            var widths = table.Columns.Select(c => c.Width).ToList();
            XElement sortBox = e.Element("Header") == null ? null : e.Element("Header").Descendants("Textbox")
                .FirstOrDefault(t => t.Element("UserSort") != null && _sorts.ContainsKey((string)t.Attribute("Name")) && _sorts[(string)t.Attribute("Name")] != SortOptions.None);
            if (sortBox != null)
            {
                string expression = Value(sortBox.Element("UserSort").Element("SortExpression"));
                Func<Row, object> key = r => Evaluate(expression, new Scope(scope, new List<Row> { r }));
                rows = (_sorts[(string)sortBox.Attribute("Name")] == SortOptions.Ascending ? rows.OrderBy(key) : rows.OrderByDescending(key)).ToList();
            }
            var all = new Scope(scope, rows);
            table.TableHeader = HeaderFooter(e.Element("Header"), all, widths);
            table.TableFooter = HeaderFooter(e.Element("Footer"), all, widths);
            List<XElement> groups = e.Descendants("TableGroup").ToList();
            if (groups.Count > 0)
                table.TableGroups = ReadGroups(groups, 0, rows, e.Element("Details"), scope, widths);
            else
                table.DetailRows = Details(e.Element("Details"), rows, scope, widths);
            table.Width = new ReportSize(widths.Sum(w => w.ToPoints()));
            table.Height = new ReportSize(e.Descendants("TableRow").Sum(r => Size(Value(r.Element("Height"))).ToPoints()));
            ReadNoRows(table, e, rows, scope);
            return table;
        }

        private TableGroupCollection ReadGroups(List<XElement> groups, int index, List<Row> rows, XElement details, Scope scope, List<ReportSize> widths)
        {
            var result = new TableGroupCollection();
            XElement grouping = groups[index].Element("Grouping");
            foreach (List<Row> part in Groups(grouping, rows, scope))
            {
                var groupScope = new Scope(scope, part);
                result.Add(new TableGroup
                {
                    GroupHeader = HeaderFooter(groups[index].Element("Header"), groupScope, widths),
                    GroupFooter = HeaderFooter(groups[index].Element("Footer"), groupScope, widths),
                    SubGroups = index + 1 < groups.Count ? ReadGroups(groups, index + 1, part, details, scope, widths) : null,
                    DetailRows = index + 1 < groups.Count ? null : Details(details, part, scope, widths),
                    PageBreakAtEnd = Value(grouping.Element("PageBreakAtEnd")) == "true"
                });
            }
            return result;
        }

        private TableHeaderFooterRows HeaderFooter(XElement e, Scope scope, List<ReportSize> widths)
        {
            if (e == null)
                return null;
            var rows = new TableHeaderFooterRows { RepeatOnNewPage = Value(e.Element("RepeatOnNewPage")) == "true" };
            rows.AddRange(TableRows(e, scope, widths));
            return rows;
        }

        private TableRowsCollection Details(XElement e, List<Row> rows, Scope scope, List<ReportSize> widths)
        {
            var details = new TableRowsCollection();
            foreach (Row row in rows)
            {
                var rowCollection = new TableRowCollection();
                rowCollection.AddRange(TableRows(e, new Scope(scope, new List<Row> { row }), widths));
                details.Add(rowCollection);
            }
            return details;
        }

        private IEnumerable<TableRow> TableRows(XElement e, Scope scope, List<ReportSize> widths)
        {
            foreach (XElement rowElement in e == null ? new XElement[0] : e.Element("TableRows").Elements("TableRow"))
            {
                var row = new TableRow { Height = Size(Value(rowElement.Element("Height"))), TableCellCollection = new TableCellCollection() };
                int column = 0;
                foreach (XElement cell in rowElement.Descendants("TableCell"))
                {
                    int span = int.Parse(Value(cell.Element("ColSpan")) ?? "1", CultureInfo.InvariantCulture);
                    row.TableCellCollection.Add(new TableCell { ColSpan = span, ReportItem = CellItem(cell, scope, row.Height, widths.Skip(column).Take(span)) });
                    column += span;
                }
                yield return row;
            }
        }

        private ReportItem CellItem(XElement cell, Scope scope, ReportSize height, IEnumerable<ReportSize> widths)
        {
            ReportItem item = Items(cell, scope).FirstOrDefault() ?? new TextBox { Name = "", UniqueName = "I" + (++_uniqueNames), Top = Size(null), Left = Size(null) };
            item.Width = new ReportSize(widths.Sum(w => w.ToPoints()));
            item.Height = height;
            return item;
        }

        private Matrix ReadMatrix(XElement e, Scope scope)
        {
            List<Row> rows = DataRows(e, scope);
            // Only the first ColumnGrouping and RowGrouping, the first MatrixColumn width, the
            // first MatrixRow height and the first MatrixCell are read. Nested groupings and
            // further data cells of an RDL matrix, which Reporting Services processes, are dropped
            // in this stub.
            XElement columnGrouping = e.Descendants("ColumnGrouping").First(), rowGrouping = e.Descendants("RowGrouping").First();
            XElement columnHeader = columnGrouping.Element("DynamicColumns") ?? columnGrouping.Descendants("StaticColumn").First();
            XElement rowHeader = rowGrouping.Element("DynamicRows") ?? rowGrouping.Descendants("StaticRow").First();
            List<List<Row>> columns = Groups(columnHeader.Element("Grouping"), rows, scope, true), rowGroups = Groups(rowHeader.Element("Grouping"), rows, scope, true);
            ReportSize cellWidth = Size(Value(e.Descendants("MatrixColumn").First().Element("Width")));
            ReportSize cellHeight = Size(Value(e.Descendants("MatrixRow").First().Element("Height")));
            ReportSize headerHeight = Size(Value(columnGrouping.Element("Height"))), headerWidth = Size(Value(rowGrouping.Element("Width")));
            XElement cellElement = e.Descendants("MatrixCell").First();
            var matrix = new Matrix
            {
                Corner = CellItem(e.Element("Corner"), scope, headerHeight, new[] { headerWidth }),
                Columns = 1,
                Rows = 1,
                CellColumns = columns.Count,
                ColumnMemberCollection = new MatrixMemberCollection(),
                RowMemberCollection = new MatrixMemberCollection(),
                CellWidths = new ReportSizeCollection(),
                CellHeights = new ReportSizeCollection()
            };
            for (int i = 0; i < columns.Count; i++)
            {
                matrix.ColumnMemberCollection.Add(new MatrixMember { ReportItem = CellItem(columnHeader, new Scope(scope, columns[i]), headerHeight, new[] { cellWidth }), RowSpan = 1, ColumnSpan = 1, MemberCellIndex = i, Width = cellWidth, Height = headerHeight });
                matrix.CellWidths.Add(cellWidth);
            }
            var cells = new MatrixCell[rowGroups.Count, columns.Count];
            for (int i = 0; i < rowGroups.Count; i++)
            {
                matrix.RowMemberCollection.Add(new MatrixMember { ReportItem = CellItem(rowHeader, new Scope(scope, rowGroups[i]), cellHeight, new[] { headerWidth }), RowSpan = 1, ColumnSpan = 1, MemberCellIndex = i, Width = headerWidth, Height = cellHeight });
                matrix.CellHeights.Add(cellHeight);
                for (int j = 0; j < columns.Count; j++)
                    cells[i, j] = new MatrixCell { ReportItem = CellItem(cellElement, new Scope(scope, rowGroups[i].Intersect(columns[j]).ToList()), cellHeight, new[] { cellWidth }) };
            }
            matrix.CellCollection = new MatrixCellCollection(cells);
            matrix.Width = new ReportSize(headerWidth.ToPoints() + columns.Count * cellWidth.ToPoints());
            matrix.Height = new ReportSize(headerHeight.ToPoints() + rowGroups.Count * cellHeight.ToPoints());
            ReadNoRows(matrix, e, rows, scope);
            return matrix;
        }

        private Chart ReadChart(XElement e, Scope scope)
        {
            List<Row> rows = DataRows(e, scope);
            // Only the first category grouping and the first data value are read. Series groupings
            // and further data values, which Reporting Services charts support, are ignored in
            // this stub.
            XElement category = e.Descendants("CategoryGrouping").Descendants("Grouping").FirstOrDefault();
            string value = Value(e.Descendants("DataValue").Select(v => v.Element("Value")).FirstOrDefault());
            var chart = new Chart
            {
                Points = Groups(category, rows, scope).Select(g => new KeyValuePair<string, double>(
                    System.Convert.ToString(category == null ? null : Evaluate(Value(category.Descendants("GroupExpression").First()), new Scope(scope, g))),
                    System.Convert.ToDouble(Evaluate(value, new Scope(scope, g)) ?? 0, CultureInfo.InvariantCulture))).ToList()
            };
            ReadNoRows(chart, e, rows, scope);
            return chart;
        }

        private SubReport ReadSubReport(XElement e, Scope scope)
        {
            var parameters = new Dictionary<string, string[]>();
            foreach (XElement parameter in e.Descendants("Parameter"))
                parameters[(string)parameter.Attribute("Name")] = new[] { System.Convert.ToString(Evaluate(Value(parameter.Element("Value")), scope), CultureInfo.InvariantCulture) };
            Report report = scope.Subreports == null ? null : scope.Subreports(Value(e.Element("ReportName")), parameters);
            return new SubReport { Report = report, NoRows = report == null || report.NoRows, NoRowMessage = Text(Value(e.Element("NoRows")), scope) };
        }

        private void ReadNoRows(DataRegion region, XElement e, List<Row> rows, Scope scope)
        {
            region.NoRows = rows.Count == 0;
            region.NoRowMessage = System.Convert.ToString(Evaluate(Value(e.Element("NoRows")), scope));
        }

        private PageSection Section(XElement e, Report report, Scope scope)
        {
            if (e == null)
                return null;
            return new PageSection
            {
                Name = e.Name.LocalName,
                UniqueName = e.Name.LocalName,
                Top = Size(null),
                Left = Size(null),
                Width = report.Body.Width,
                Height = Size(Value(e.Element("Height"))),
                PrintOnFirstPage = Value(e.Element("PrintOnFirstPage")) == "true",
                PrintOnLastPage = Value(e.Element("PrintOnLastPage")) == "true",
                Style = ReadStyle(e.Element("Style"), scope),
                ReportItemCollection = Collection(e, scope)
            };
        }

        private Style ReadStyle(XElement e, Scope scope)
        {
            var style = new Style();
            foreach (XElement property in e == null ? new XElement[0] : e.Elements())
            {
                string name = property.Name.LocalName;
                // A background image gets an empty BackgroundImage here: its source and value are
                // ignored, while Reporting Services renders the image they name.
                if (name == "BackgroundImage")
                    style[name] = new BackgroundImage();
                else if (name == "BorderColor" || name == "BorderStyle" || name == "BorderWidth")
                    foreach (XElement side in property.Elements())
                        SetStyle(style, side.Name.LocalName == "Default" ? name : name + side.Name.LocalName, Evaluate(side.Value, scope));
                else
                    SetStyle(style, name, Evaluate(property.Value, scope));
            }
            return style;
        }

        private static void SetStyle(Style style, string name, object value)
        {
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            style[name] = name == "FontSize" || name.StartsWith("BorderWidth") || name.StartsWith("Padding") ? (object)new ReportSize(text) : text;
        }

        #endregion

        #region Data and expressions

        private List<Row> DataRows(XElement e, Scope scope)
        {
            string name = Value(e.Element("DataSetName"));
            return name == null ? scope.Rows : scope.DataSets[name];
        }

        /// <summary>The rows split by the group expressions, in the order of their first row; one group of all rows without a grouping.</summary>
        private List<List<Row>> Groups(XElement grouping, List<Row> rows, Scope scope, bool keepEmpty = false)
        {
            if (grouping == null)
                return rows.Count == 0 && !keepEmpty ? new List<List<Row>>() : new List<List<Row>> { rows };
            List<string> expressions = grouping.Descendants("GroupExpression").Select(g => g.Value).ToList();
            return rows.GroupBy(r => string.Join("\u0001", expressions.Select(x => System.Convert.ToString(Evaluate(x, new Scope(scope, new List<Row> { r })), CultureInfo.InvariantCulture))))
                .Select(g => g.ToList()).ToList();
        }

        /// <summary>
        /// Evaluates a plain expression: a literal, or "=" and terms joined by "&amp;": "text", a number, Fields!X.Value,
        /// Parameters!X.Value or .Label, Globals!PageNumber, TotalPages or ReportName, ReportItems!X.Value, and
        /// Sum, Count, CountRows, First, Last, Min, Max, Avg of a term over the scope's rows or a named data set.
        /// </summary>
        internal object Evaluate(string expression, Scope scope)
        {
            if (expression == null || !expression.StartsWith("="))
                return expression;
            List<string> terms = Split(expression.Substring(1), '&');
            if (terms.Count == 1)
                return Term(terms[0].Trim(), scope);
            return string.Concat(terms.Select(t => System.Convert.ToString(Term(t.Trim(), scope), CultureInfo.CurrentCulture)));
        }

        private object Term(string term, Scope scope)
        {
            double number;
            if (term.StartsWith("\"") && term.EndsWith("\"") && term.Length > 1)
                return term.Substring(1, term.Length - 2).Replace("\"\"", "\"");
            if (double.TryParse(term, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            // Reporting Services evaluates report expressions as Visual Basic, but this stub reads
            // only the forms listed in the summary above. A term that starts with Fields,
            // Parameters, Globals or ReportItems is read only by its first names, so
            // "Fields!A.Value > 3" gives the value of A and ignores the comparison. Any other term
            // this stub doesn't know, such as an IIf call, comes back as its own text instead of
            // being evaluated.
            string[] parts = term.Split('!', '.');
            switch (parts[0])
            {
                case "Fields":
                    object value;
                    return scope.Row != null && scope.Row.TryGetValue(parts[1], out value) ? value : null;
                case "Parameters":
                    return parts.Length > 2 && parts[2] == "Label" ? scope.Labels[parts[1]] : scope.Parameters[parts[1]];
                case "Globals":
                    return parts[1] == "PageNumber" ? (object)scope.PageNumber : parts[1] == "TotalPages" ? (object)scope.TotalPages : parts[1] == "ReportName" ? Name : null;
                case "ReportItems":
                    TextBox item = scope.PageItems == null ? null : scope.PageItems.Find(parts[1]);
                    return item == null ? null : item.OriginalValue;
            }
            int open = term.IndexOf('(');
            if (open > 0 && term.EndsWith(")"))
            {
                List<string> arguments = Split(term.Substring(open + 1, term.Length - open - 2), ',');
                List<Row> rows = arguments.Count > 1 ? scope.DataSets[(string)Term(arguments[1].Trim(), scope)] : scope.Rows;
                List<object> values = rows.Select(r => arguments[0].Trim().Length == 0 ? null : Term(arguments[0].Trim(), new Scope(scope, new List<Row> { r }))).ToList();
                IEnumerable<double> numbers = values.Where(v => v != null).Select(v => System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
                switch (term.Substring(0, open))
                {
                    case "Sum": return numbers.Sum();
                    case "Avg": return numbers.DefaultIfEmpty(0).Average();
                    case "Min": return numbers.Any() ? numbers.Min() : (object)null;
                    case "Max": return numbers.Any() ? numbers.Max() : (object)null;
                    case "Count": return values.Count(v => v != null);
                    case "CountRows": return rows.Count;
                    case "First": return values.FirstOrDefault();
                    case "Last": return values.LastOrDefault();
                }
            }
            return term;
        }

        /// <summary>Splits at <paramref name="separator"/> outside quotes and brackets.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        private string Text(string expression, Scope scope)
        {
            object value = Evaluate(expression, scope);
            return value == null ? null : System.Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        private static string Value(XElement e)
        {
            return e == null ? null : e.Value;
        }

        private static ReportSize Size(string text)
        {
            return new ReportSize(string.IsNullOrEmpty(text) ? "0pt" : text);
        }

        private static double Points(XElement e)
        {
            return Size(Value(e)).ToPoints();
        }

        #endregion

        internal class Scope
        {
            public Scope()
            {
                Parameters = new Dictionary<string, object>();
                Labels = new Dictionary<string, string>();
                DataSets = new Dictionary<string, List<Row>>();
                Rows = new List<Row>();
            }

            public Scope(Scope parent, List<Row> rows)
            {
                Parameters = parent.Parameters;
                Labels = parent.Labels;
                DataSets = parent.DataSets;
                Subreports = parent.Subreports;
                PageNumber = parent.PageNumber;
                TotalPages = parent.TotalPages;
                PageItems = parent.PageItems;
                Rows = rows;
            }

            public Dictionary<string, object> Parameters { get; private set; }
            public Dictionary<string, string> Labels { get; private set; }
            public Dictionary<string, List<Row>> DataSets { get; set; }
            public SubreportResolver Subreports { get; set; }
            public List<Row> Rows { get; set; }
            public int PageNumber { get; set; }
            public int TotalPages { get; set; }
            public PageReportItems PageItems { get; set; }

            public Row Row
            {
                get { return Rows.FirstOrDefault(); }
            }
        }
    }
}
