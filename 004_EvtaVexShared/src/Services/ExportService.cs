/*
 * Packs the business tables listed in MigrationCatalog.Tables into an in-memory zip, with one CSV
 * or JSON entry per table, reading them through DataLite's current connection.
 * ExportBusinessDataZipAsync opens one connection and skips any table the database lacks. On MySQL
 * it limits rows to the active tenant through DataLiteMigrationSource.TenantWhere, orders rows by
 * primary key, and passes each reader to WriteCsvAsync or WriteJsonAsync. Any exception is caught,
 * its message is stored in LastError and null is returned, so callers check the result instead of
 * catching.
 */
using System.Data.Common;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Services.Migration;

namespace EvtaVex.Shared.Services;

/// <summary>Dışa aktarma biçimi; Csv=0 sayfadaki varsayılan seçimdir.</summary>
public enum ExportFormat
{
    Csv = 0,
    Json
}

/// <summary>İndirilecek zip.</summary>
public sealed record ExportArchive(string FileName, byte[] Bytes);

public interface IExportService
{
    /// <summary>Her iş tablosu zip içinde bir dosya; hata olursa null ve <see cref="LastError"/>.</summary>
    Task<ExportArchive?> ExportBusinessDataZipAsync(ExportFormat format);
    string? LastError { get; }
}

/// <summary>
/// Tüm iş verisini (<see cref="MigrationCatalog.Tables"/>) uygulamanın şu anki veritabanından okuyup
/// tablo başına bir CSV ya da JSON dosyası olarak zipler. MySQL'de etkin kiracının satırları alınır.
/// </summary>
public sealed class ExportService : IExportService
{
    /// <summary>
    /// Cleared at the start of every export call, so it only describes the most recent failed call.
    /// </summary>
    public string? LastError { get; private set; }

    public async Task<ExportArchive?> ExportBusinessDataZipAsync(ExportFormat format)
    {
        LastError = null;
        try
        {
            // Any format other than Json is handled as CSV, both for the entry extension and for
            // the writer.
            var ext = format == ExportFormat.Json ? "json" : "csv";
            using var ms = new MemoryStream();
            // leaveOpen keeps ms readable after the archive is disposed. The zip's central
            // directory is written only on that dispose, so ms.ToArray must run after this block
            // closes.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            {
                await using var conn = DataLite.CreateConnection();
                await conn.OpenAsync();
                foreach (var spec in MigrationCatalog.Tables)
                {
                    if (!await DataLiteMigrationSource.TableExistsAsync(conn, spec.Name)) continue;
                    await using var cmd = conn.CreateCommand();
                    cmd.CommandText = $"SELECT * FROM {spec.Name}{DataLiteMigrationSource.TenantWhere(cmd)} ORDER BY {string.Join(",", spec.Pk)}";
                    await using var rdr = await cmd.ExecuteReaderAsync();
                    var entry = zip.CreateEntry($"{spec.Name}.{ext}", CompressionLevel.Optimal);
                    // Each entry stream is disposed at the end of its loop pass, before the next
                    // entry is created. In Create mode ZipArchive allows only one open entry at a
                    // time.
                    await using var es = entry.Open();
                    if (format == ExportFormat.Json) await WriteJsonAsync(rdr, es);
                    else await WriteCsvAsync(rdr, es);
                }
            }
            // The file name uses the local clock, in the pattern
            // business-data_yyyyMMdd_HHmmss_csv.zip (or _json.zip).
            return new ExportArchive($"business-data_{DateTime.Now:yyyyMMdd_HHmmss}_{ext}.zip", ms.ToArray());
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// Writes a header line of column names, then one line per row. A database NULL becomes an
    /// empty field, and every other value goes through Text and then Csv quoting. Disposing the
    /// writer also closes the entry stream.
    /// </summary>
    private static async Task WriteCsvAsync(DbDataReader rdr, Stream output)
    {
        // UTF-8 with BOM so spreadsheet programs read the letters right.
        await using var w = new StreamWriter(output, new UTF8Encoding(true));
        var n = rdr.FieldCount;
        await w.WriteLineAsync(string.Join(",", Enumerable.Range(0, n).Select(i => Csv(rdr.GetName(i)))));
        while (await rdr.ReadAsync())
            await w.WriteLineAsync(string.Join(",", Enumerable.Range(0, n).Select(i => rdr.IsDBNull(i) ? "" : Csv(Text(rdr.GetValue(i))))));
    }

    private static async Task WriteJsonAsync(DbDataReader rdr, Stream output)
    {
        // Relaxed escaping leaves non-ASCII letters unescaped, so text stays readable in the file.
        // The writer flushes to the entry when it is disposed.
        await using var w = new Utf8JsonWriter(output, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        w.WriteStartArray();
        while (await rdr.ReadAsync())
        {
            w.WriteStartObject();
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                w.WritePropertyName(rdr.GetName(i));
                // The JSON form comes from each value's runtime type, and a database NULL is
                // written as JSON null.
                JsonSerializer.Serialize(w, rdr.IsDBNull(i) ? null : rdr.GetValue(i));
            }
            w.WriteEndObject();
        }
        w.WriteEndArray();
    }

    /// <summary>
    /// Byte arrays become Base64. Numbers and dates use the invariant culture, so 1234.5 is written
    /// "1234.5" whatever the machine's culture decimal separator is.
    /// </summary>
    private static string Text(object v) => v switch
    {
        byte[] b => Convert.ToBase64String(b),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString() ?? string.Empty
    };

    /// <summary>
    /// A field is quoted only if it contains a comma, quote, CR or LF, and inner quotes are
    /// doubled: a"b,c becomes "a""b,c".
    /// </summary>
    private static string Csv(string s) =>
        s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
}
