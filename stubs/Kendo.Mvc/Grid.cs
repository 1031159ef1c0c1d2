// Stands in for Kendo UI for ASP.NET MVC (Kendo.Mvc): the Grid wrapper, its columns and its
// sorting, paging and resizing settings, written as the options of kendoGrid.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;

namespace Kendo.Mvc.UI
{
    public enum GridSortMode
    {
        SingleColumn
    }

    public class GridBuilder<T> : WidgetBuilderBase<GridBuilder<T>> where T : class
    {
        private readonly HtmlHelper Html;
        private string DetailTemplateId;

        public GridBuilder(HtmlHelper html) : base("Grid", "div")
        {
            Html = html;
            Options["scrollable"] = false;
        }

        public GridBuilder<T> Columns(Action<GridColumnFactory<T>> configurator)
        {
            GridColumnFactory<T> factory = new GridColumnFactory<T>();
            configurator(factory);
            return Set("columns", factory.Columns);
        }

        public GridBuilder<T> DataSource(Action<DataSourceBuilder<T>> configurator)
        {
            DataSourceBuilder<T> dataSource = new DataSourceBuilder<T>(Html.ViewContext.RequestContext);
            configurator(dataSource);
            return Set("dataSource", dataSource.Options);
        }

        public GridBuilder<T> NoRecords(string text) { return Set("noRecords", new Dictionary<string, object> { { "template", text } }); }

        public GridBuilder<T> Resizable(Action<GridResizingSettingsBuilder> configurator)
        {
            configurator(new GridResizingSettingsBuilder(Options));
            return this;
        }

        public GridBuilder<T> ColumnResizeHandleWidth(int width) { return Set("columnResizeHandleWidth", width); }

        public GridBuilder<T> ClientDetailTemplateId(string id) { DetailTemplateId = id; return this; }

        public GridBuilder<T> Selectable() { return Set("selectable", "row"); }

        public GridBuilder<T> Navigatable() { return Set("navigatable", true); }

        public GridBuilder<T> Sortable(Action<GridSortableSettingsBuilder> configurator)
        {
            Dictionary<string, object> sortable = new Dictionary<string, object> { { "mode", "single" } };
            configurator(new GridSortableSettingsBuilder(sortable));
            return Set("sortable", sortable);
        }

        public GridBuilder<T> Pageable(Action<PageableBuilder> configurator)
        {
            Dictionary<string, object> pageable = new Dictionary<string, object>();
            configurator(new PageableBuilder(pageable));
            return Set("pageable", pageable);
        }

        protected override void Prepare(string hash)
        {
            if (DetailTemplateId != null) Options["detailTemplate"] = new JRaw("kendo.template(jQuery('" + hash + DetailTemplateId + "').html())");
        }

        private GridBuilder<T> Set(string name, object value) { Options[name] = value; return this; }
    }

    public class GridColumnFactory<T> where T : class
    {
        internal readonly List<Dictionary<string, object>> Columns = new List<Dictionary<string, object>>();

        public GridColumnBuilder Bound<TValue>(Expression<Func<T, TValue>> expression)
        {
            return Add("field", Helpers.Member(expression));
        }

        public GridColumnBuilder Command(Action<GridActionCommandFactory> configurator)
        {
            GridActionCommandFactory factory = new GridActionCommandFactory();
            configurator(factory);
            return Add("command", factory.Commands);
        }

        private GridColumnBuilder Add(string name, object value)
        {
            Dictionary<string, object> column = new Dictionary<string, object> { { name, value } };
            Columns.Add(column);
            return new GridColumnBuilder(column);
        }
    }

    public class GridColumnBuilder
    {
        private readonly Dictionary<string, object> Column;

        public GridColumnBuilder(Dictionary<string, object> column) { Column = column; }

        // An empty title is written as a space: kendo shows the field name for an empty one.
        public GridColumnBuilder Title(string title) { return Set("title", title == "" ? " " : title); }

        public GridColumnBuilder Encoded(bool encoded) { return Set("encoded", encoded); }

        public GridColumnBuilder Groupable(bool groupable) { return Set("groupable", groupable); }

        public GridColumnBuilder ClientTemplate(string template) { return Set("template", template); }

        public GridColumnBuilder Width(int width) { return Set("width", width); }

        public GridColumnBuilder IncludeInMenu(bool include) { return Set("menu", include); }

        public GridColumnBuilder Filterable(bool filterable) { return Set("filterable", filterable); }

        public GridColumnBuilder MinResizableWidth(int width) { return Set("minResizableWidth", width); }

        public GridColumnBuilder Format(string format) { return Set("format", format); }

        public GridColumnBuilder HtmlAttributes(object attributes) { return Set("attributes", Helpers.Dictionary(attributes)); }

        public GridColumnBuilder HeaderHtmlAttributes(object attributes) { return Set("headerAttributes", Helpers.Dictionary(attributes)); }

        private GridColumnBuilder Set(string name, object value) { Column[name] = value; return this; }
    }

    public class GridActionCommandFactory
    {
        internal readonly List<Dictionary<string, object>> Commands = new List<Dictionary<string, object>>();

        /// <summary>
        /// Only custom commands exist here; the Kendo.Mvc factory also builds edit, destroy and
        /// select commands.
        /// </summary>
        public GridCustomActionCommandBuilder Custom(string name)
        {
            Dictionary<string, object> command = new Dictionary<string, object> { { "name", name } };
            Commands.Add(command);
            return new GridCustomActionCommandBuilder(command);
        }
    }

    public class GridCustomActionCommandBuilder
    {
        private readonly Dictionary<string, object> Command;

        public GridCustomActionCommandBuilder(Dictionary<string, object> command) { Command = command; }

        public GridCustomActionCommandBuilder Text(string text) { Command["text"] = text; return this; }

        public GridCustomActionCommandBuilder Click(string handler) { Command["click"] = new JRaw(handler); return this; }
    }

    public class GridResizingSettingsBuilder
    {
        private readonly Dictionary<string, object> Options;

        public GridResizingSettingsBuilder(Dictionary<string, object> options) { Options = options; }

        public GridResizingSettingsBuilder Columns(bool resizable) { Options["resizable"] = resizable; return this; }
    }

    public class GridSortableSettingsBuilder
    {
        private readonly Dictionary<string, object> Sortable;

        public GridSortableSettingsBuilder(Dictionary<string, object> sortable) { Sortable = sortable; }

        public GridSortableSettingsBuilder AllowUnsort(bool allow) { Sortable["allowUnsort"] = allow; return this; }

        /// <summary>
        /// The argument is ignored and single is always written; the enum here holds only
        /// SingleColumn, which Kendo.Mvc also writes as single, while its MultipleColumn gives
        /// multiple.
        /// </summary>
        public GridSortableSettingsBuilder SortMode(GridSortMode mode)
        {
            Sortable["mode"] = "single";
            return this;
        }
    }

    public class PageableBuilder
    {
        private readonly Dictionary<string, object> Pageable;

        public PageableBuilder(Dictionary<string, object> pageable) { Pageable = pageable; }

        public PageableBuilder Refresh(bool refresh) { Pageable["refresh"] = refresh; return this; }

        public PageableBuilder PageSizes(int[] sizes) { Pageable["pageSizes"] = sizes; return this; }
    }
}
