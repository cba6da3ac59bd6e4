/*
 * Sets each used column's width from its longest formatted cell text, reading at most 2000 rows.
 */
using ClosedXML.Excel;
using System;

namespace EvtaVex.Shared.Helper;

public static class ExcelFit
{
    private const int MaxScanRows = 2000;

    public static void FitColumns(IXLWorksheet? ws, double min = 8, double max = 60)
    {
        var used = ws?.RangeUsed();
        if (used is null) return;

        int firstRow = used.FirstRow().RowNumber();
        // Caps the scan: with firstRow 3, at most rows 3 through 2002 are read.
        int lastRow = Math.Min(used.LastRow().RowNumber(), firstRow + MaxScanRows - 1);

        int firstCol = used.FirstColumn().ColumnNumber();
        int lastCol = used.LastColumn().ColumnNumber();

        for (int c = firstCol; c <= lastCol; c++)
        {
            int maxLen = 0;
            for (int r = firstRow; r <= lastRow; r++)
            {
                var s = ws!.Cell(r, c).GetFormattedString();
                if (s.Length > maxLen) maxLen = s.Length;
            }
            // The 2 adds padding; a 70-character cell is clamped to 60 by default.
            ws!.Column(c).Width = Math.Clamp(maxLen + 2, min, max);
        }
    }
}
