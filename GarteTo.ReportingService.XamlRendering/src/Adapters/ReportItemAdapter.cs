/*
 * Maps each report item to an adapter that writes it as XAML, and holds the rendering steps the
 * adapters share. A static registry, filled with defaults on first use of the class, links item
 * types to adapter types. CreateAdapter walks an item's type hierarchy to pick an adapter and
 * falls back to UnknowItemAdapter when none is found. Render wraps the item in a positioned Grid
 * with its background, then writes either a no-rows message or the adapter's own element and
 * content, then the border rectangles. Subclasses supply the element name and override
 * RenderContent or Render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.ReportingServices.ReportRendering;

namespace GarteTo.ReportingService.XamlRendering.Adapters
{
    /// <summary>
    /// Базовый адаптер для созданного для констуирования и
    /// дочерних классов.
    /// </summary>
    public abstract class ReportItemAdapter
    {
        /// <summary>
        /// Keys are report item types and values are adapter types, one entry per key; registering
        /// a key again replaces its value.
        /// </summary>
        private static Dictionary<Type, Type> adapters;

        protected abstract string StartElementName { get; }

        static ReportItemAdapter()
        {
            adapters = new Dictionary<Type, Type>();
            RegistryDefaultAdapters();
        }

        protected ReportItemAdapter()
        {
            // -1 marks the start page as not yet recorded; see InitStartPageNumber.
            StartPageNumber = -1;
        }

        /// <summary>
        /// Обьект адаптера.
        /// </summary>
        public ReportItem Item { get; private set; }

        protected int StartPageNumber { get; private set; }

        public virtual bool IsRender(XamlWriter w)
        {
            return !Item.Hidden;
        }

        /// <summary>
        /// Метод формирует код в ХАМЛ для обьекта логических элементов отчета.
        /// </summary>
        /// <param name="w">Обьект вывода хамл кода.</param>
        /// <param name="p">Позиция обьекта на листе</param>
        /// <param name="addReportItemToCollectionDelegate">Создатель и добавитель нового обьекта в коллекцию.</param>
        public virtual void Render(XamlWriter w, PositionInfo p, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // Recorded before the hidden check, so even a hidden item keeps the page it was first
            // rendered on.
            InitStartPageNumber(w);

            if (!IsRender(w)) return;

            w.WriteStartElement("Grid");

            w.WriteAttributeString("Grid.Row", p.Row.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("Grid.Column", p.Column.ToString(CultureInfo.InvariantCulture));

            if (p.RowSpan > 1)
                w.WriteAttributeString("Grid.RowSpan", p.RowSpan.ToString(CultureInfo.InvariantCulture));

            if (p.ColumnSpan > 1)
                w.WriteAttributeString("Grid.ColumnSpan", p.ColumnSpan.ToString(CultureInfo.InvariantCulture));

            // Background is an attribute of the Grid, so it must be written before any child
            // element.
            StyleHelper.ApplyBackgroundStyle(w, Item.Style);

            string noRowsMessage;

            if (NoRows(out noRowsMessage))
                w.WriteNoRowsMessage(noRowsMessage);
            else
            {
                w.WriteStartElement(StartElementName);
                RenderContent(w, addReportItemToCollectionDelegate);
                w.WriteEndElement();
            }

            // Border rectangles come after the content so they are drawn over it.
            StyleHelper.ApplyBorderStyle(w, Item.Style);

            w.WriteEndElement();
        }

        /// <summary>
        /// Data regions and subreports can report no rows and carry their own message; any other
        /// item never counts as empty. A data region that has rows returns false without reaching
        /// the subreport check.
        /// </summary>
        private bool NoRows(out string message)
        {
            message = null;

            var dataRegion = Item as DataRegion;
            if (dataRegion != null)
            {
                if (dataRegion.NoRows)
                {
                    message = dataRegion.NoRowMessage;
                    return true;
                }
                return false;
            }

            var subReport = Item as SubReport;
            if (subReport != null && subReport.NoRows)
            {
                message = subReport.NoRowMessage;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Базовый метод генерирует контекст обьетка
        /// </summary>
        /// <param name="w">Обьект вывода хамл кода.</param>
        protected virtual void RenderContent(XamlWriter w, AddReportItemToCollection addReportItemToCollectionDelegate)
        {
            // Hands the item to the caller's delegate, if one was given; subclasses call this
            // before writing their own content.
            if (addReportItemToCollectionDelegate != null)
                addReportItemToCollectionDelegate(Item);
        }

        protected void InitStartPageNumber(XamlWriter w)
        {
            // Keeps only the first page number seen; later calls leave it unchanged.
            if (StartPageNumber<0)
                StartPageNumber = w.PageNumber;
        }

        public static ReportItemAdapter CreateAdapter(ReportItem item)
        {
            if (item == null)
                return null;

            // ищем тип адаптера для типа обьекта
            Type adapterType;
            Type type;

            // Walks up from the item's own type until a registered type is found or ReportItem is
            // reached. For example, an unregistered subclass of Table resolves to TableAdapter. If
            // nothing matches up to and including ReportItem, TryGetValue leaves adapterType null.
            for (type = item.GetType();
                 adapters.TryGetValue(type, out adapterType) == false &&
                 type != typeof (ReportItem);
                 type = type.BaseType)
            { }
            
            ReportItemAdapter adapter;

            if (adapterType == null)
            {
                adapter = new UnknowItemAdapter();
            }
            else
            {
                // Adapter types need a public parameterless constructor for this call.
                adapter = (ReportItemAdapter)Activator.CreateInstance(adapterType);
            }

            // инициализируем адаптер
            adapter.Item = item;

            return adapter;
        }

        public static void RegistryAdapter(Type reportItemType, Type adapterType)
        {
            // Removing the old entry first lets Add succeed for a type that is already registered.
            if (adapters.ContainsKey(reportItemType))
                UnregistryAdapter(reportItemType);

            adapters.Add(reportItemType, adapterType);
        }

        public static void UnregistryAdapter(Type reportItemType)
        {
            if (adapters.ContainsKey(reportItemType))
                adapters.Remove(reportItemType);
        }

        /// <summary>
        /// Run by the static constructor. Calling it again restores the default mapping for these
        /// types and leaves other registrations in place.
        /// </summary>
        public static void RegistryDefaultAdapters()
        {
            RegistryAdapter(typeof(TextBox), typeof(TextBoxAdapter));
            RegistryAdapter(typeof(Image), typeof(ImageAdapter));
            RegistryAdapter(typeof(Chart), typeof(ChartAdapter));
            RegistryAdapter(typeof(Line), typeof(LineAdapter));
            RegistryAdapter(typeof(Rectangle), typeof(RectangleAdapter));
            RegistryAdapter(typeof(List), typeof(ListAdapter));
            RegistryAdapter(typeof(Table), typeof(TableAdapter));
            RegistryAdapter(typeof(Matrix), typeof(MatrixAdapter));
            RegistryAdapter(typeof(SubReport), typeof(SubReportAdapter));

            RegistryAdapter(typeof(PageSection), typeof(PageSectionAdapter));
        }

        /// <summary>
        /// Two adapters are equal when they wrap equal items, whatever their adapter types, and the
        /// hash follows the item to match. Item must already be set, as CreateAdapter does.
        /// </summary>
        public override bool Equals(object obj)
        {
            var adapter = obj as ReportItemAdapter;

            return adapter != null && Item.Equals(adapter.Item);
        }

        public override int GetHashCode()
        {
            return Item.GetHashCode();
        }
    }
}
