// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls, .GridView, .Data): RadBusyIndicator, RadButton,
// RadWatermarkTextBox and RadGridView with its columns and Excel XML export, as thin subclasses of WPF controls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Data
{
    internal static class Unused { }     // ExportActivationForm imports this namespace and uses nothing of it
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    /// <summary>A text box whose watermark shows as its tool tip.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public object WatermarkContent { get { return ToolTip; } set { ToolTip = value; } }
    }

    /// <summary>While busy, the content is disabled, the wait cursor shows and BusyContent is the tool tip.</summary>
    public class RadBusyIndicator : ContentControl
    {
        public object BusyContent { get; set; }
        public bool IsBusy
        {
            get { return !IsEnabled; }
            set { IsEnabled = !value; Cursor = value ? Cursors.Wait : null; ToolTip = value ? BusyContent : null; }
        }
    }

    public class RadGridView : GridView.GridViewDataControl { }

    public enum ExportFormat { ExcelML }

    public class GridViewExportOptions
    {
        public ExportFormat Format { get; set; }
        public bool ShowColumnHeaders { get; set; }
        public bool ShowColumnFooters { get; set; }
        public bool ShowGroupFooters { get; set; }
    }

    /// <summary>The grid's columns (the underlying DataGrid's own list), found by UniqueName.</summary>
    public class GridViewColumnCollection : Collection<DataGridColumn>
    {
        internal GridViewColumnCollection(IList<DataGridColumn> grid) : base(grid) { }
        public GridViewDataColumn this[string uniqueName] { get { return this.OfType<GridViewDataColumn>().FirstOrDefault(c => c.UniqueName == uniqueName); } }
    }

    /// <summary>A read-only text column bound through DataMemberBinding, found by UniqueName, hidden or shown by IsVisible.</summary>
    public class GridViewDataColumn : DataGridBoundColumn
    {
        public string UniqueName { get; set; }
        public BindingBase DataMemberBinding { get { return Binding; } set { Binding = value; } }
        public bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>The value the column shows for an item: the bound property read from the item.</summary>
        internal object ValueOf(object item)
        {
            string path = (Binding as Binding)?.Path?.Path;
            return string.IsNullOrEmpty(path) ? item : item?.GetType().GetProperty(path)?.GetValue(item);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return Bound(new TextBlock(), TextBlock.TextProperty);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }

        protected FrameworkElement Bound(FrameworkElement element, DependencyProperty property)
        {
            if (Binding != null) BindingOperations.SetBinding(element, property, Binding);
            return element;
        }
    }

    /// <summary>A column of tick boxes that the user ticks in place.</summary>
    public class GridViewCheckBoxColumn : GridViewDataColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return Bound(new CheckBox { HorizontalAlignment = HorizontalAlignment.Center }, ToggleButton.IsCheckedProperty);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A data grid whose columns are found by UniqueName and which exports its visible columns.</summary>
    public class GridViewDataControl : DataGrid
    {
        private const string ss = "urn:schemas-microsoft-com:office:spreadsheet";

        public GridViewDataControl()
        {
            Columns = new GridViewColumnCollection(base.Columns);
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
        }

        public new GridViewColumnCollection Columns { get; }

        /// <summary>Writes the visible columns of every item as an Excel XML (SpreadsheetML) workbook; footers are not kept.</summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            var cols = Columns.OfType<GridViewDataColumn>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            using (XmlWriter w = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("Workbook", ss);
                w.WriteStartElement("Worksheet", ss);
                w.WriteAttributeString("Name", ss, "Sheet1");
                w.WriteStartElement("Table", ss);
                if (options.ShowColumnHeaders)
                    WriteRow(w, cols.Select(c => c.Header));
                foreach (object item in Items)
                    WriteRow(w, cols.Select(c => c.ValueOf(item)));
                w.WriteEndDocument();
            }
        }

        private static void WriteRow(XmlWriter w, IEnumerable<object> values)
        {
            w.WriteStartElement("Row", ss);
            foreach (object v in values)
            {
                w.WriteStartElement("Cell", ss);
                w.WriteStartElement("Data", ss);
                w.WriteAttributeString("Type", ss, v is int || v is long || v is double || v is decimal ? "Number" : "String");
                w.WriteString(System.Convert.ToString(v, CultureInfo.InvariantCulture) ?? "");
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }
}
