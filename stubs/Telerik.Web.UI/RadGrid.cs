// Stands in for Telerik UI for ASP.NET AJAX (Telerik.Web.UI): RadGrid as an HTML table with
// paging and sorting links that post back, template columns instantiated per row, data keys, and
// the exports (see GridExport.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridColumn
    {
        string uniqueName, sortExpression;
        public string UniqueName { get => uniqueName ?? (this as GridBoundColumn)?.DataField ?? ""; set => uniqueName = value; }
        public string SortExpression { get => sortExpression ?? (this as GridBoundColumn)?.DataField; set => sortExpression = value; }
        public string HeaderText { get; set; } = "";
        public bool Visible { get; set; } = true;
        /// <summary>
        /// AllowFiltering, Groupable and ShowFilterIcon are only stored: the grid renders no filter
        /// row or group panel from them, as Telerik's does once filtering or grouping is turned on.
        /// </summary>
        public bool AllowFiltering { get; set; }
        public bool Groupable { get; set; }
        public bool ShowFilterIcon { get; set; }
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();
    }

    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }
        public bool HtmlEncode { get; set; }

        /// <summary>The field's text; with html, as the grid shows it.</summary>
        internal string GetText(object row, bool html)
        {
            string text = Convert.ToString(DataBinder.Eval(row, DataField), CultureInfo.CurrentCulture);
            return html && HtmlEncode ? HttpUtility.HtmlEncode(text) : text;
        }
    }

    public class GridTemplateColumn : GridColumn
    {
        [TemplateContainer(typeof(GridItem))]
        public ITemplate ItemTemplate { get; set; }
    }

    /// <summary>A row: the naming and binding container of its template controls.</summary>
    public class GridItem : Control, INamingContainer, IDataItemContainer
    {
        public GridItem(int itemIndex, object dataItem) { ItemIndex = itemIndex; DataItem = dataItem; }
        public int ItemIndex { get; }
        public object DataItem { get; }
        int IDataItemContainer.DataItemIndex => ItemIndex;
        int IDataItemContainer.DisplayIndex => ItemIndex;
    }

    /// <summary>A data row; its controls are one TableCell per column, then the nested view's cell.</summary>
    public class GridDataItem : GridItem
    {
        public GridDataItem(int itemIndex, object dataItem) : base(itemIndex, dataItem) { }
    }

    /// <summary>
    /// Holds only None, and no command row is rendered; Telerik's enum also has Top, Bottom and
    /// TopAndBottom.
    /// </summary>
    public enum GridCommandItemDisplay { None }

    public class GridPagerStyle
    {
        /// <summary>
        /// Only stored: the pager gets no page-size chooser, unlike Telerik's, which offers the
        /// sizes listed here.
        /// </summary>
        public string PageSizes { get; set; }
    }

    /// <summary>The grid's table: its columns, templates and items.</summary>
    public class GridTableView
    {
        readonly RadGrid grid;
        internal GridTableView(RadGrid grid) { this.grid = grid; }

        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        [TemplateContainer(typeof(GridItem))]
        public ITemplate NoRecordsTemplate { get; set; }
        [TemplateContainer(typeof(GridItem))]
        public ITemplate NestedViewTemplate { get; set; }
        public GridPagerStyle PagerStyle { get; } = new GridPagerStyle();
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();
        public GridCommandItemDisplay CommandItemDisplay { get; set; }
        public GridLines GridLines { get; set; }
        public bool UseAllDataFields { get; set; }
        public string ItemType { get; set; }
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; } = new string[0];
        internal string[] KeyNames => DataKeyNames.Where(n => n.Length > 0).ToArray();

        public GridColumn GetColumn(string uniqueName) =>
            Columns.FirstOrDefault(c => c.UniqueName == uniqueName) ?? throw new ArgumentException("No column " + uniqueName, nameof(uniqueName));

        /// <summary>The items of the page shown, rebuilt from view state on a postback.</summary>
        public List<GridDataItem> Items { get { grid.EnsureItems(); return grid.items; } }

        /// <summary>The DataKeyNames values of each item, by ItemIndex.</summary>
        public DataKeyArray DataKeyValues
        {
            get
            {
                string[] names = KeyNames;
                var keys = new ArrayList();
                foreach (object[] values in (object[])grid.State["keys"] ?? new object[0])
                {
                    var table = new OrderedDictionary();
                    for (int i = 0; i < names.Length; i++) table[names[i]] = values[i];
                    keys.Add(new DataKey(table));
                }
                return new DataKeyArray(keys);
            }
        }

        public void ExportToExcel() => grid.export = RadGrid.ExportToExcelCommandName;
        public void ExportToWord() => grid.export = RadGrid.ExportToWordCommandName;
        public void ExportToPdf() => grid.export = RadGrid.ExportToPdfCommandName;
        public void ExportToCSV() => grid.export = RadGrid.ExportToCsvCommandName;
    }

    public class GridHeaderContextMenu
    {
        public bool EnableAutoScroll { get; set; }
    }

    public class GridSelecting { public bool AllowRowSelect { get; set; } }
    public class GridScrolling { public bool AllowScroll { get; set; } public bool UseStaticHeaders { get; set; } }
    public class GridResizing { public bool AllowColumnResize { get; set; } public bool EnableRealTimeResize { get; set; } }

    /// <summary>
    /// Selecting, Scrolling and Resizing are only stored and emit no script, so rows can't be
    /// selected, scrolled or resized in the browser as they can in Telerik's grid.
    /// </summary>
    public class GridClientSettings
    {
        public GridSelecting Selecting { get; } = new GridSelecting();
        public GridScrolling Scrolling { get; } = new GridScrolling();
        public GridResizing Resizing { get; } = new GridResizing();
    }

    public class GridNeedDataSourceEventArgs : EventArgs { }

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(string commandName, object commandArgument) : base(commandName, commandArgument) { }
    }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);
    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    /// <summary>
    /// Raises NeedDataSource when it needs rows: after Load when it has none in view state,
    /// on Rebind, on a page or sort link, and for an export. Between those it rebuilds the shown
    /// page's items from view state, so template controls (check boxes) keep their posted state.
    /// </summary>
    [ParseChildren(true)]
    public partial class RadGrid : WebControl, INamingContainer, IPostBackEventHandler
    {
        public const string ExportToExcelCommandName = "ExportToExcel";
        public const string ExportToWordCommandName = "ExportToWord";
        public const string ExportToPdfCommandName = "ExportToPdf";
        public const string ExportToCsvCommandName = "ExportToCsv";

        internal readonly List<GridDataItem> items = new List<GridDataItem>();
        internal string export;
        bool bound;

        public RadGrid() { MasterTableView = new GridTableView(this); }

        public GridTableView MasterTableView { get; }
        public GridExportSettings ExportSettings { get; } = new GridExportSettings();
        public GridHeaderContextMenu HeaderContextMenu { get; } = new GridHeaderContextMenu();
        public GridClientSettings ClientSettings { get; } = new GridClientSettings();
        public object DataSource { get; set; }
        public bool AllowPaging { get; set; }
        public bool AllowSorting { get; set; }
        public int PageSize { get; set; } = 10;
        /// <summary>
        /// Only stored, and false by default: no columns are made from the data, while Telerik's
        /// grid defaults to true and adds a column for each field.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        public GridLines GridLines { get; set; }
        public string ItemType { get; set; }

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridCommandEventHandler ItemCommand;

        internal StateBag State => ViewState;
        int PageIndex { get => (int?)ViewState["page"] ?? 0; set => ViewState["page"] = value; }
        string SortField { get => (string)ViewState["sort"]; set => ViewState["sort"] = value; }
        bool SortDescending { get => (bool?)ViewState["desc"] ?? false; set => ViewState["desc"] = value; }
        bool HasNested => MasterTableView.NestedViewTemplate != null;

        internal void EnsureItems() => EnsureChildControls();

        public void Rebind()
        {
            NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
            DataBind();
        }

        public override void DataBind()
        {
            EnsureChildControls();
            OnDataBinding(EventArgs.Empty);
            List<object> rows = SortedRows();
            ViewState["total"] = rows.Count;
            PageIndex = Math.Max(0, Math.Min(PageIndex, PageCount - 1));
            if (AllowPaging) rows = rows.Skip(PageIndex * PageSize).Take(PageSize).ToList();
            ViewState["keys"] = rows.Select(r => (object)MasterTableView.KeyNames.Select(n => DataBinder.Eval(r, n)).ToArray()).ToArray();
            CreateItems(rows, rows.Count);
            bound = true;
        }

        List<object> SortedRows()
        {
            List<object> rows = (DataSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            if (string.IsNullOrEmpty(SortField)) return rows;
            Func<object, object> key = r => DataBinder.Eval(r, SortField);
            return (SortDescending ? rows.OrderByDescending(key, Comparer<object>.Default) : rows.OrderBy(key, Comparer<object>.Default)).ToList();
        }

        int PageCount => AllowPaging ? Math.Max(1, (((int?)ViewState["total"] ?? 0) + PageSize - 1) / PageSize) : 1;

        protected override void CreateChildControls()
        {
            if (ViewState["n"] is int count) CreateItems(null, count);
        }

        /// <summary>Builds the items; with rows, binds them, else their controls reload view state.</summary>
        void CreateItems(IList<object> rows, int count)
        {
            Controls.Clear();
            items.Clear();
            ViewState["n"] = count;
            for (int i = 0; i < count; i++)
            {
                var item = new GridDataItem(i, rows?[i]) { ID = "i" + i };
                Controls.Add(item);
                items.Add(item);
                foreach (GridColumn column in MasterTableView.Columns)
                {
                    var cell = new TableCell();
                    item.Controls.Add(cell);
                    (column as GridTemplateColumn)?.ItemTemplate?.InstantiateIn(cell);
                    if (rows != null && column is GridBoundColumn boundColumn) cell.Text = boundColumn.GetText(rows[i], true);
                }
                if (HasNested) { var cell = new TableCell(); item.Controls.Add(cell); MasterTableView.NestedViewTemplate.InstantiateIn(cell); }
                if (rows != null) item.DataBind();
            }
            if (count == 0 && MasterTableView.NoRecordsTemplate != null)
            {
                var none = new GridItem(-1, null) { ID = "none" };
                Controls.Add(none);
                MasterTableView.NoRecordsTemplate.InstantiateIn(none);
            }
        }

        /// <summary>Binds, right after Load, a grid that has no rows in view state yet.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!bound && ViewState["n"] == null) Rebind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (export != null) Export(export);
        }

        /// <summary>Page$n and Sort$field, from the pager and header links.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int at = eventArgument.IndexOf('$');
            string name = eventArgument.Substring(0, at), argument = eventArgument.Substring(at + 1);
            ItemCommand?.Invoke(this, new GridCommandEventArgs(name, argument));
            if (name == "Page") PageIndex = int.Parse(argument, CultureInfo.InvariantCulture);
            else if (name == "Sort")
            {
                // A click on the sorted column flips between ascending and descending; Telerik's
                // default natural sort adds a third click that clears the sort.
                SortDescending = SortField == argument && !SortDescending;
                SortField = argument;
            }
            Rebind();
        }

        string Link(string argument, string text) =>
            "<a href=\"" + HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, argument)) + "\">" + text + "</a>";

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            List<GridColumn> columns = MasterTableView.Columns.Where(c => c.Visible).ToList();
            int span = columns.Count + (HasNested ? 1 : 0);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadGrid");
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("<table class=\"rgMasterTable\" style=\"width:100%\"" + (GridLines == GridLines.None ? ">" :
                " border=\"1\" rules=\"" + (GridLines == GridLines.Both ? "all" : GridLines == GridLines.Horizontal ? "rows" : "cols") + "\">"));
            writer.Write("<thead><tr>" + (HasNested ? "<th></th>" : ""));
            foreach (GridColumn column in columns)
            {
                var th = new TableHeaderCell { Text = column.HeaderText };
                th.MergeStyle(column.HeaderStyle);
                th.MergeStyle(MasterTableView.HeaderStyle);
                string sort = column.SortExpression;
                if (AllowSorting && !string.IsNullOrEmpty(sort))
                    th.Text = Link("Sort$" + sort, column.HeaderText + (SortField != sort ? "" : SortDescending ? " &#9660;" : " &#9650;"));
                th.RenderControl(writer);
            }
            writer.Write("</tr></thead><tbody>");
            foreach (GridDataItem item in items)
            {
                writer.Write("<tr class=\"" + (item.ItemIndex % 2 == 0 ? "rgRow" : "rgAltRow") + "\">");
                if (HasNested) writer.Write("<td><a href=\"#\" onclick=\"var r=this.parentNode.parentNode.nextSibling;r.style.display=r.style.display?'':'none';return false;\">+</a></td>");
                for (int i = 0; i < MasterTableView.Columns.Count; i++)
                {
                    if (!MasterTableView.Columns[i].Visible) continue;
                    var cell = (TableCell)item.Controls[i];
                    cell.MergeStyle(MasterTableView.Columns[i].ItemStyle);
                    cell.MergeStyle(MasterTableView.ItemStyle);
                    if (!cell.HasControls() && cell.Text.Length == 0) cell.Text = "&nbsp;";
                    cell.RenderControl(writer);
                }
                writer.Write("</tr>");
                if (HasNested)
                {
                    writer.Write("<tr style=\"display:none\"><td></td>");
                    var nested = (TableCell)item.Controls[MasterTableView.Columns.Count];
                    nested.ColumnSpan = columns.Count;
                    nested.RenderControl(writer);
                    writer.Write("</tr>");
                }
            }
            if (items.Count == 0 && HasControls())
            {
                writer.Write("<tr><td colspan=\"" + span + "\">");
                Controls[0].RenderControl(writer);
                writer.Write("</td></tr>");
            }
            writer.Write("</tbody>");
            if (AllowPaging && PageCount > 1)
            {
                writer.Write("<tfoot><tr class=\"rgPager\"><td colspan=\"" + span + "\">");
                int page = PageIndex, first = Math.Max(0, page - 4), last = Math.Min(PageCount - 1, first + 9);
                if (page > 0) writer.Write(Link("Page$0", "&laquo;") + " " + Link("Page$" + (page - 1), "&lsaquo;") + " ");
                for (int p = first; p <= last; p++)
                    writer.Write((p == page ? "<span>" + (p + 1) + "</span>" : Link("Page$" + p, (p + 1).ToString())) + " ");
                if (page < PageCount - 1) writer.Write(Link("Page$" + (page + 1), "&rsaquo;") + " " + Link("Page$" + (PageCount - 1), "&raquo;"));
                writer.Write(" Page " + (page + 1) + " of " + PageCount + ", " + ViewState["total"] + " items</td></tr></tfoot>");
            }
            writer.Write("</table>");
            writer.RenderEndTag();
        }
    }
}
