using ClosedXML.Excel;

namespace EvtaVex.Shared.Helper;

/// <summary>
/// The cell, range and picture steps the Excel documents are built from. Every step finds the
/// worksheet by its name; ranges are Excel addresses ("A1:H4", "O27"; spaces are ignored).
/// </summary>
public class ExcelSheetMethods
{
    private static IXLRange Range(XLWorkbook wb, string sheet, string range) =>
        wb.Worksheet(sheet).Range(range.Replace(" ", string.Empty));

    /// <summary>
    /// Places a picture with its top-left corner on the cell at row <paramref name="headerFooterIndex"/>
    /// and column <paramref name="contentIndex"/>, sized in pixels.
    /// </summary>
    public void InsertImage(XLWorkbook wb, string sheet, string path, string name, int contentIndex, int headerFooterIndex, int pictureWidth, int pictureHeight)
    {
        var ws = wb.Worksheet(sheet);
        ws.AddPicture(path).MoveTo(ws.Cell(headerFooterIndex, contentIndex))
            .WithSize(pictureWidth, pictureHeight).Name = name;
    }

    /// <summary>A width of 0 hides the column.</summary>
    public void SetColumnWidth(XLWorkbook wb, string sheet, int column, double width)
    {
        var col = wb.Worksheet(sheet).Column(column);
        if (width <= 0) col.Hide(); else col.Width = width;
    }

    public void SetRowHeight(XLWorkbook wb, string sheet, int row, double height) =>
        wb.Worksheet(sheet).Row(row).Height = height;

    public void MergeAndCenterCells(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Merge().Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center).Alignment.SetVertical(XLAlignmentVerticalValues.Center);

    public void MergeAndLeftAlignCells(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Merge().Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);

    public void MergeAndRightAlignCells(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Merge().Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

    public void CenterCells(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center).Alignment.SetVertical(XLAlignmentVerticalValues.Center);

    public void RightAlignCells(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);

    /// <summary>Thin borders around and inside every cell of the range.</summary>
    public void AddBorder(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin).Border.SetInsideBorder(XLBorderStyleValues.Thin);

    public void AddBottomBorder(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Style.Border.SetBottomBorder(XLBorderStyleValues.Thin);

    public void AddBottomBorderThick(XLWorkbook wb, string sheet, string range) =>
        Range(wb, sheet, range).Style.Border.SetBottomBorder(XLBorderStyleValues.Thick);

    /// <summary>Writes the text as a string (null as empty) in the given font, size, colour and weight.</summary>
    public void WriteTextToCell(XLWorkbook wb, string sheet, string cell, string? text, string font, double size, string hexColor, bool bold)
    {
        var c = wb.Worksheet(sheet).Cell(cell.Replace(" ", string.Empty));
        c.Value = text ?? string.Empty;
        c.Style.Font.SetFontName(font).Font.SetFontSize(size).Font.SetFontColor(ParseHtmlColor(hexColor)).Font.SetBold(bold);
    }

    public void TextWrap(XLWorkbook wb, string sheet, string range, bool value) =>
        Range(wb, sheet, range).Style.Alignment.WrapText = value;

    public void ShrinkToFit(XLWorkbook wb, string sheet, string range, bool value) =>
        Range(wb, sheet, range).Style.Alignment.ShrinkToFit = value;

    public void FontBold(XLWorkbook wb, string sheet, string range, bool value) =>
        Range(wb, sheet, range).Style.Font.Bold = value;

    public void SetCellBackgroundColor(XLWorkbook wb, string sheet, string range, string hexColor) =>
        Range(wb, sheet, range).Style.Fill.SetPatternType(XLFillPatternValues.Solid).Fill.SetBackgroundColor(ParseHtmlColor(hexColor));

    /// <summary>Writes the column names on <paramref name="startRow"/> and the rows below it.</summary>
    public void ExportDataToExcel(System.Data.DataTable data, XLWorkbook wb, string sheet, int startRow, int startColumn)
    {
        var ws = wb.Worksheet(sheet);
        for (int c = 0; c < data.Columns.Count; c++)
            ws.Cell(startRow, startColumn + c).Value = data.Columns[c].ColumnName;
        for (int r = 0; r < data.Rows.Count; r++)
            for (int c = 0; c < data.Columns.Count; c++)
                SetCellObject(ws.Cell(startRow + 1 + r, startColumn + c), data.Rows[r][c]);
    }

    public static byte[] ToBytes(XLWorkbook wb)
    {
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    /// <summary>"#RRGGBB" (or a colour name) to a ClosedXML colour.</summary>
    public static XLColor ParseHtmlColor(string color) => XLColor.FromHtml(color);

    /// <summary>Writes a value with its own type: numbers, dates and booleans stay typed; null and DBNull leave the cell empty.</summary>
    public static void SetCellObject(IXLCell cell, object? value)
    {
        cell.Value = value switch
        {
            null or DBNull => Blank.Value,
            string s => s,
            bool b => b,
            DateTime d => d,
            TimeSpan t => t,
            int or long or short or byte or double or float or decimal => Convert.ToDouble(value),
            _ => value.ToString(),
        };
    }
}
