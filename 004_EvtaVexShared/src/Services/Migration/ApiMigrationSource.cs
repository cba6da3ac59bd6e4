/*
 * Reads business rows and file objects from the cloud data API for a migration, using
 * ApiMigrationHttp's endpoints. Rows and object lists are fetched in offset/limit pages until a
 * page comes back short or empty. OpenObjectAsync streams a single file's content. Only the API
 * client is held, so DisposeAsync has nothing to release.
 */
using System.Runtime.CompilerServices;
using EvtaVex.Shared.Data.Providers;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Okuma tarafı: bulut (veri API'si). Satırlar oturumun kiracısına aittir; yerel tablolarda olmayan
/// tenant_id kolonu atılır. Nesneler <c>api/data/files/{id}</c>'den açılır.
/// </summary>
public sealed class ApiMigrationSource : IMigrationSource
{
    /// <summary>
    /// Page size used when listing objects.
    /// </summary>
    private const int ObjectPage = 500;
    private readonly IDataApiClient _api;

    public ApiMigrationSource(IDataApiClient api) => _api = api;

    public string Name => "Cloud";
    public bool SupportsObjects => true;

    public async Task<long> CountAsync(string table, CancellationToken ct) =>
        (await ApiMigrationHttp.GetAsync<DataApiHttp.CountResult>(_api, ApiMigrationHttp.Url("count", table), ct)).Total;

    public async IAsyncEnumerable<MigrationBatch> ReadBatchesAsync(TableSpec spec, int batchSize, [EnumeratorCancellation] CancellationToken ct)
    {
        // The offset grows by batchSize: with 100 it requests 0, 100, 200 and so on. A page with
        // fewer rows, such as 37, is returned and ends the loop without another request.
        for (long offset = 0; ; offset += batchSize)
        {
            var page = await ApiMigrationHttp.GetAsync<ApiMigrationHttp.RowsPage>(_api,
                ApiMigrationHttp.Url("rows", spec.Name) + $"&offset={offset}&limit={batchSize}", ct);
            if (page.Rows.Count == 0) yield break;
            // Column positions to keep are worked out again for each page from its own Columns.
            // Dropping tenant_id from both the names and the values keeps them aligned.
            var keep = Enumerable.Range(0, page.Columns.Count).Where(i => page.Columns[i] != "tenant_id").ToArray();
            yield return new MigrationBatch(keep.Select(i => page.Columns[i]).ToList(),
                page.Rows.Select(r => keep.Select(i => ApiMigrationHttp.Value(r[i])).ToArray()).ToList());
            if (page.Rows.Count < batchSize) yield break;
        }
    }

    public async Task<ObjectStats> CountObjectsAsync(CancellationToken ct = default)
    {
        var s = await ApiMigrationHttp.GetAsync<ApiMigrationHttp.Stats>(_api, "api/data/migration/objects/stats?companyId=" + DataApiHttp.Co(), ct);
        return new ObjectStats(s.Count, s.Bytes);
    }

    public async IAsyncEnumerable<MigrationObject> ListObjectsAsync([EnumeratorCancellation] CancellationToken ct)
    {
        for (long offset = 0; ; offset += ObjectPage)
        {
            var page = await ApiMigrationHttp.GetAsync<ApiMigrationHttp.ObjectList>(_api,
                $"api/data/migration/objects?companyId={DataApiHttp.Co()}&offset={offset}&limit={ObjectPage}", ct);
            foreach (var o in page.Items) yield return o;
            // If the last page holds exactly 500 items, one more request is made, and it returns
            // empty.
            if (page.Items.Count < ObjectPage) yield break;
        }
    }

    /// <summary>The caller disposes the stream; a missing file gives null.</summary>
    public async Task<Stream?> OpenObjectAsync(MigrationObject obj, CancellationToken ct)
    {
        // ResponseHeadersRead avoids buffering the body. On success the response is left open
        // because the returned stream reads from it; on failure it is disposed and null is
        // returned.
        var resp = await (await _api.GetAsync()).GetAsync($"api/data/files/{DataApiHttp.Esc(obj.InternalId)}", HttpCompletionOption.ResponseHeadersRead, ct);
        if (resp.IsSuccessStatusCode) return await resp.Content.ReadAsStreamAsync(ct);
        resp.Dispose();
        return null;
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
