// Stand-in for the ExcelDataReader.DataSet package (AsDataSet, ExcelDataSetConfiguration,
// ExcelDataTableConfiguration), with only the members the import pages call
// (004_EvtaVexShared/src/Pages/{CustomerImport,SubeGirisEkle,UrunGirisEkle}.razor.cs):
// reader.AsDataSet(new ExcelDataSetConfiguration { ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = ... } }).
// It reads the workbook through IExcelDataReader (ExcelDataReader 3.6.0) into one DataTable per sheet.
using System.Data;
using System.Globalization;

namespace ExcelDataReader;

/// <summary>How <see cref="ExcelDataReaderExtensions.AsDataSet"/> builds the DataSet.</summary>
public class ExcelDataSetConfiguration
{
    /// <summary>Called once per sheet, with the reader on that sheet; not set means the defaults.</summary>
    public Func<IExcelDataReader, ExcelDataTableConfiguration>? ConfigureDataTable { get; set; }
}

/// <summary>How one sheet becomes a DataTable.</summary>
public class ExcelDataTableConfiguration
{
    /// <summary>
    /// True: the sheet's first row names the columns and is not a data row. False: columns are
    /// named Column0, Column1, … and every row is a data row.
    /// </summary>
    public bool UseHeaderRow { get; set; }
}

public static class ExcelDataReaderExtensions
{
    /// <summary>
    /// Reads every sheet from the reader's position on into a DataTable named after the sheet.
    /// Cells keep the reader's values (text, number, date, bool); an empty cell is DBNull.
    /// </summary>
    public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(self);
        var dataSet = new DataSet();
        do
        {
            var tableConfig = configuration?.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
            var table = new DataTable(UniqueName(dataSet, string.IsNullOrEmpty(self.Name) ? "Sheet" + (dataSet.Tables.Count + 1) : self.Name));
            var headerPending = tableConfig.UseHeaderRow;
            while (self.Read())
            {
                var count = self.FieldCount;
                if (headerPending)
                {
                    headerPending = false;
                    for (var i = 0; i < count; i++)
                        AddColumn(table, Convert.ToString(self.GetValue(i), CultureInfo.CurrentCulture));
                    continue;
                }
                while (table.Columns.Count < count)
                    AddColumn(table, null);
                var row = table.NewRow();
                for (var i = 0; i < count; i++)
                    row[i] = self.GetValue(i) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            dataSet.Tables.Add(table);
        }
        while (self.NextResult());
        return dataSet;
    }

    /// <summary>A blank name becomes Column{n}; a repeated one gets _2, _3, … appended.</summary>
    private static void AddColumn(DataTable table, string? name)
    {
        var baseName = string.IsNullOrEmpty(name) ? "Column" + table.Columns.Count : name;
        var unique = baseName;
        for (var n = 2; table.Columns.Contains(unique); n++)
            unique = baseName + "_" + n;
        table.Columns.Add(unique, typeof(object));
    }

    private static string UniqueName(DataSet dataSet, string name)
    {
        var unique = name;
        for (var n = 2; dataSet.Tables.Contains(unique); n++)
            unique = name + " (" + n + ")";
        return unique;
    }
}
