// Stands in for Telerik UI for ASP.NET AJAX (Telerik.Web.UI): RadGrid's exports. The grid's
// visible columns and rows become a download: Excel and Word as an HTML table (.xls, .doc), CSV
// with the configured delimiters, PDF as a plain text table. The Excel export raises BiffExporting
// with the table (ExportStructure, 1-based rows, columns and cells) before it is written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using Telerik.Web.UI.ExportInfrastructure;
using Table = Telerik.Web.UI.ExportInfrastructure.Table;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Cell
    {
        public string Text { get; set; }
        public string Format { get; set; }
    }

    public class Row
    {
        public Style Style { get; } = new Style();
    }

    public class Column
    {
        public double Width { get; set; }
    }

    /// <summary>A list indexed from 1.</summary>
    public class OneBasedCollection<T>
    {
        internal readonly List<T> List = new List<T>();
        public T this[int index] => List[index - 1];
        public int Count => List.Count;
    }

    public class Table
    {
        public Table(int columns, int rows)
        {
            for (int c = 0; c < columns; c++) Columns.List.Add(new Column());
            for (int r = 0; r < rows; r++) Rows.List.Add(new Row());
            Cells = new Cell[columns + 1, rows + 1];
            for (int c = 0; c <= columns; c++) for (int r = 0; r <= rows; r++) Cells[c, r] = new Cell { Text = "" };
        }

        public OneBasedCollection<Row> Rows { get; } = new OneBasedCollection<Row>();
        public OneBasedCollection<Column> Columns { get; } = new OneBasedCollection<Column>();
        /// <summary>[column, row], from 1.</summary>
        public Cell[,] Cells { get; }
    }

    public class ExportStructure
    {
        public List<Table> Tables { get; } = new List<Table>();
    }
}

namespace Telerik.Web.UI
{
    public enum GridExcelExportFormat { Biff }
    public enum GridWordExportFormat { Docx }
    public enum GridCsvDelimiter { Comma, Tab, NewLine }
    public enum GridPaperSize { Letter }

    public class GridExcelSettings { public GridExcelExportFormat Format { get; set; } }
    public class GridWordSettings { public GridWordExportFormat Format { get; set; } }

    public class GridCsvSettings
    {
        public GridCsvDelimiter ColumnDelimiter { get; set; } = GridCsvDelimiter.Comma;
        public GridCsvDelimiter RowDelimiter { get; set; } = GridCsvDelimiter.NewLine;
        public string FileExtension { get; set; } = "csv";
    }

    public class GridPdfSettings
    {
        public Unit PageWidth { get; set; } = Unit.Parse("8.5in");
        public Unit PageHeight { get; set; } = Unit.Parse("11in");
        public Unit PageLeftMargin { get; set; } = Unit.Parse("0.5in");
        public Unit PageRightMargin { get; set; } = Unit.Parse("0.5in");
        public Unit PageTopMargin { get; set; } = Unit.Parse("0.5in");
        public Unit PageBottomMargin { get; set; } = Unit.Parse("0.5in");
        public GridPaperSize PaperSize { get; set; }
        public string PageTitle { get; set; }
    }

    public class GridExportSettings
    {
        public bool IgnorePaging { get; set; }
        public bool HideStructureColumns { get; set; }
        public bool ExportOnlyData { get; set; }
        public bool OpenInNewWindow { get; set; }
        public string FileName { get; set; } = "RadGridExport";
        public GridPdfSettings Pdf { get; } = new GridPdfSettings();
        public GridExcelSettings Excel { get; } = new GridExcelSettings();
        public GridWordSettings Word { get; } = new GridWordSettings();
        public GridCsvSettings Csv { get; } = new GridCsvSettings();
    }

    public class GridBiffExportingEventArgs : EventArgs
    {
        public GridBiffExportingEventArgs(ExportStructure exportStructure) { ExportStructure = exportStructure; }
        public ExportStructure ExportStructure { get; }
    }

    public delegate void GridBiffExportingEventHandler(object sender, GridBiffExportingEventArgs e);

    public partial class RadGrid
    {
        public event GridBiffExportingEventHandler BiffExporting;

        /// <summary>Asks for the rows again, writes the file in place of the page and ends the response.</summary>
        void Export(string kind)
        {
            NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
            List<object> rows = SortedRows();
            if (AllowPaging && !ExportSettings.IgnorePaging) rows = rows.Skip(PageIndex * PageSize).Take(PageSize).ToList();
            // Visibility is the only test applied to columns here: HideStructureColumns and
            // ExportOnlyData are never read, while Telerik uses them to drop the grid's structure
            // columns and to strip controls from the exported cells.
            List<GridColumn> columns = MasterTableView.Columns.Where(c => c.Visible).ToList();
            var table = new Table(columns.Count, rows.Count + 1);
            for (int c = 1; c <= columns.Count; c++)
            {
                Unit width = columns[c - 1].HeaderStyle.Width;
                table.Columns[c].Width = width.Type == UnitType.Pixel && !width.IsEmpty ? width.Value : 100;
                table.Cells[c, 1].Text = columns[c - 1].HeaderText;
                for (int r = 0; r < rows.Count; r++)
                    table.Cells[c, r + 2].Text = (columns[c - 1] as GridBoundColumn)?.GetText(rows[r], kind == ExportToWordCommandName) ?? "";
            }
            var structure = new ExportStructure();
            structure.Tables.Add(table);
            if (kind == ExportToExcelCommandName) BiffExporting?.Invoke(this, new GridBiffExportingEventArgs(structure));

            string extension, type;
            byte[] body;
            switch (kind)
            {
                // The Excel Format setting is not read: the file is always an HTML table, where
                // Telerik writes a binary BIFF workbook when Format is Biff.
                case ExportToExcelCommandName: extension = ".xls"; type = "application/vnd.ms-excel"; body = Encoding.UTF8.GetBytes(Html(table, true)); break;
                // Likewise the Word Format is not read: an HTML .doc is written even when Format
                // is Docx, for which Telerik produces an Open XML .docx file.
                case ExportToWordCommandName: extension = ".doc"; type = "application/msword"; body = Encoding.UTF8.GetBytes(Html(table, false)); break;
                case ExportToPdfCommandName: extension = ".pdf"; type = "application/pdf"; body = Pdf(table, ExportSettings.Pdf); break;
                default: extension = "." + ExportSettings.Csv.FileExtension; type = "text/csv"; body = Encoding.UTF8.GetBytes(Csv(table, ExportSettings.Csv)); break;
            }
            HttpResponse response = Context.Response;
            response.Clear();
            response.ContentType = type;
            response.AddHeader("Content-Disposition", (ExportSettings.OpenInNewWindow ? "attachment" : "inline") + "; filename=\"" + ExportSettings.FileName + extension + "\"");
            response.BinaryWrite(body);
            response.End();
        }

        static string Html(Table table, bool encode)
        {
            var html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body><table border=\"1\">");
            for (int c = 1; c <= table.Columns.Count; c++) html.Append("<col width=\"" + (int)table.Columns[c].Width + "\">");
            for (int r = 1; r <= table.Rows.Count; r++)
            {
                html.Append(table.Rows[r].Style.Font.Bold ? "<tr style=\"font-weight:bold\">" : "<tr>");
                for (int c = 1; c <= table.Columns.Count; c++)
                {
                    Cell cell = table.Cells[c, r];
                    html.Append(cell.Format == null ? "<td>" : "<td style=\"mso-number-format:'" + HttpUtility.HtmlAttributeEncode(cell.Format) + "'\">");
                    html.Append((encode ? HttpUtility.HtmlEncode(cell.Text) : cell.Text) + "</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }

        static string Delimiter(GridCsvDelimiter delimiter) =>
            delimiter == GridCsvDelimiter.Tab ? "\t" : delimiter == GridCsvDelimiter.NewLine ? "\r\n" : ",";

        static string Csv(Table table, GridCsvSettings settings)
        {
            var csv = new StringBuilder();
            for (int r = 1; r <= table.Rows.Count; r++)
            {
                for (int c = 1; c <= table.Columns.Count; c++)
                    csv.Append((c > 1 ? Delimiter(settings.ColumnDelimiter) : "") + "\"" + table.Cells[c, r].Text.Replace("\"", "\"\"") + "\"");
                csv.Append(Delimiter(settings.RowDelimiter));
            }
            return csv.ToString();
        }

        static double Points(Unit unit) =>
            unit.Value * (unit.Type == UnitType.Inch ? 72 : unit.Type == UnitType.Cm ? 72 / 2.54 : unit.Type == UnitType.Mm ? 72 / 25.4 : unit.Type == UnitType.Point ? 1 : 0.75);

        /// <summary>One line of Helvetica text per row, cut to its column's width; the header row bold.</summary>
        static byte[] Pdf(Table table, GridPdfSettings settings)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            double width = Points(settings.PageWidth), height = Points(settings.PageHeight), left = Points(settings.PageLeftMargin);
            double top = height - Points(settings.PageTopMargin), bottom = Points(settings.PageBottomMargin), y = 0;
            double scale = (width - left - Points(settings.PageRightMargin)) / Math.Max(1, Enumerable.Range(1, table.Columns.Count).Sum(c => table.Columns[c].Width));
            var pages = new List<StringBuilder>();
            for (int r = 1; r <= table.Rows.Count; r++)
            {
                if (pages.Count == 0 || y < bottom)
                {
                    pages.Add(new StringBuilder());
                    y = top - 12;
                    if (!string.IsNullOrEmpty(settings.PageTitle)) { pages.Last().AppendFormat(inv, "BT /F2 12 Tf {0:0.##} {1:0.##} Td ({2}) Tj ET\n", left, y, PdfText(settings.PageTitle)); y -= 20; }
                }
                double x = left;
                for (int c = 1; c <= table.Columns.Count; c++)
                {
                    double cellWidth = table.Columns[c].Width * scale;
                    string text = HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(table.Cells[c, r].Text, @"<br\s*/?>", " "), "<[^>]*>", ""));
                    text = text.Substring(0, Math.Min(text.Length, (int)(cellWidth / 4.2)));
                    pages.Last().AppendFormat(inv, "BT /F{0} 8 Tf {1:0.##} {2:0.##} Td ({3}) Tj ET\n", r == 1 ? 2 : 1, x, y, PdfText(text));
                    x += cellWidth;
                }
                y -= 11;
            }
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>" };
            foreach (StringBuilder page in pages)
            {
                objects.Add(string.Format(inv, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", width, height, objects.Count + 2));
                objects.Add("<< /Length " + page.Length + " >>\nstream\n" + page + "endstream");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++) { offsets.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10", inv) + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.GetEncoding(28591).GetBytes(pdf.ToString());
        }

        /// <summary>A PDF string's content: one byte a character, the delimiters escaped.</summary>
        static string PdfText(string text) =>
            new string(text.Select(ch => ch < 256 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
