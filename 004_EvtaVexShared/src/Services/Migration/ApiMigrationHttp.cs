/*
 * Holds the HTTP helpers that ApiMigrationSource and ApiMigrationTarget share. These build
 * migration URLs, send GET and POST requests through IDataApiClient's HttpClient, and provide the
 * classes that the data envelope deserialises into. Every call goes through ReadAsync. It turns a
 * non-success status into an HttpRequestException carrying the server's code or message, and it
 * also throws when the envelope carries no data.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EvtaVex.Shared.Data.Providers;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Bulut veri API'sinin taşıma uçları (<c>api/data/migration/...</c>, zarf <c>{data, error}</c>). Okumada da
/// başarısız yanıt istisnadır: reddedilen bir sayım "veri yok" diye okunmamalı.
/// </summary>
internal static class ApiMigrationHttp
{
    /// <summary>
    /// Columns names each position of every Rows element, so row value i belongs to Columns[i].
    /// </summary>
    public sealed class RowsPage { public List<string> Columns { get; set; } = new(); public List<JsonElement[]> Rows { get; set; } = new(); }
    public sealed class KeyList { public List<JsonElement[]> Keys { get; set; } = new(); }
    public sealed class Stats { public long Count { get; set; } public long Bytes { get; set; } }
    public sealed class ObjectList { public List<MigrationObject> Items { get; set; } = new(); }
    public sealed class DeleteResult { public long Deleted { get; set; } }

    /// <summary>
    /// The table name is escaped and the company id comes from DataApiHttp.Co, so every URL is
    /// scoped to the current company.
    /// </summary>
    public static string Url(string what, string table) =>
        $"api/data/migration/{what}?table={DataApiHttp.Esc(table)}&companyId={DataApiHttp.Co()}";

    public static async Task<T> GetAsync<T>(IDataApiClient api, string url, CancellationToken ct) where T : class
    {
        // A client is fetched from the API wrapper for each call, and the response is disposed
        // once its body has been read.
        using var resp = await (await api.GetAsync()).GetAsync(url, ct);
        return await ReadAsync<T>(resp);
    }

    public static async Task<T> PostAsync<T>(IDataApiClient api, string url, object body, CancellationToken ct) where T : class
    {
        using var resp = await (await api.GetAsync()).PostAsJsonAsync(url, body, DataApiHttp.Json, ct);
        return await ReadAsync<T>(resp);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage resp) where T : class
    {
        if (!resp.IsSuccessStatusCode)
        {
            // The refused response's envelope is parsed, and its Code is preferred over its
            // Message as the exception text.
            var refused = await DataApiHttp.WriteAsync(resp);
            throw new HttpRequestException(refused.Code ?? refused.Message);
        }
        // A success status with null data also fails, so a caller never receives null.
        return await DataApiHttp.ReadDataAsync<T>(resp) ?? throw new HttpRequestException($"{resp.RequestMessage?.RequestUri?.AbsolutePath}: no data.");
    }

    /// <summary>JSON değeri veritabanı değerine: metin, tam sayı (long), ondalık (double), bool ya da null.</summary>
    public static object? Value(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null or JsonValueKind.Undefined => null,
        _ => e.GetRawText()
    };
}
