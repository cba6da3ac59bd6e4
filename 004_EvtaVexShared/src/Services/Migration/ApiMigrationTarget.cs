/*
 * Writes migrated data to the cloud data API. OpenAsync and CreateSchemaAsync do nothing, because
 * the server owns the schema. EnsureWritableAsync, ClearTableAsync and InsertBatchAsync post
 * through SendAsync, which throws InvalidOperationException when the server refuses. Counts, merge
 * keys, deletes and object checks go through ApiMigrationHttp, which throws HttpRequestException
 * on failure. Objects are buffered in memory and uploaded with UploadApi.PostFileAsync.
 */
using System.Net.Http.Json;
using EvtaVex.Shared.Data.Providers;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Yazma tarafı: bulut (veri API'si). Şema sunucunundur; bağlantı dizesi kullanılmaz. Silme ve temizleme
/// sunucuda oturumun kiracısı/şirketiyle sınırlıdır. Nesneler dosya yükleme ucuyla (<c>api/data/files</c>) gider.
/// </summary>
public sealed class ApiMigrationTarget : IMigrationTarget
{
    private readonly IDataApiClient _api;

    public ApiMigrationTarget(IDataApiClient api) => _api = api;

    public string Name => "Cloud";
    public bool SupportsObjects => true;

    /// <summary>
    /// The connection string is ignored.
    /// </summary>
    public Task OpenAsync(string connectionString) => Task.CompletedTask;

    /// <summary>The server answers whether this account may write its data now (licence, read-only).</summary>
    public Task EnsureWritableAsync() => SendAsync("api/data/migration/begin?companyId=" + DataApiHttp.Co(), new { });

    public Task CreateSchemaAsync() => Task.CompletedTask;

    public Task ClearTableAsync(TableSpec spec) => SendAsync(ApiMigrationHttp.Url("clear", spec.Name), new { });

    public Task InsertBatchAsync(TableSpec spec, IReadOnlyList<string> columns, IReadOnlyList<object?[]> rows) =>
        rows.Count == 0 ? Task.CompletedTask : SendAsync(ApiMigrationHttp.Url("rows", spec.Name), new { columns, rows });

    public async Task<long> CountAsync(string table) =>
        (await ApiMigrationHttp.GetAsync<DataApiHttp.CountResult>(_api, ApiMigrationHttp.Url("count", table), default)).Total;

    public async Task<IReadOnlyCollection<string>> ExistingKeysAsync(TableSpec spec, CancellationToken ct)
    {
        var list = await ApiMigrationHttp.GetAsync<ApiMigrationHttp.KeyList>(_api,
            ApiMigrationHttp.Url("keys", spec.Name) + "&columns=" + DataApiHttp.Esc(string.Join(",", spec.MergeKey)), ct);
        // Each key tuple is turned back into values with ApiMigrationHttp.Value and joined with
        // MigrationKey.Of in spec.MergeKey column order. The set uses ordinal comparison, so
        // callers must build their keys the same way to match.
        return list.Keys.Select(k => MigrationKey.Of(k.Select(ApiMigrationHttp.Value).ToArray())).ToHashSet(StringComparer.Ordinal);
    }

    public async Task<long> DeleteRowsAsync(TableSpec spec, MigrationDeleteScope scope, IReadOnlyList<object?[]> values, CancellationToken ct)
    {
        // No values means nothing to delete: 0 is returned and no request is sent.
        if (values.Count == 0) return 0;
        var r = await ApiMigrationHttp.PostAsync<ApiMigrationHttp.DeleteResult>(_api, ApiMigrationHttp.Url("delete", spec.Name),
            new { columns = MigrationDelete.Columns(spec, scope), values }, ct);
        return r.Deleted;
    }

    public async Task<bool> HasObjectAsync(MigrationObject obj, CancellationToken ct) =>
        (await ApiMigrationHttp.GetAsync<DataApiHttp.ExistsResult>(_api,
            $"api/data/migration/objects/exists?companyId={DataApiHttp.Co()}&sha256={DataApiHttp.Esc(obj.Sha256)}", ct)).Exists;

    public async Task WriteObjectAsync(MigrationObject obj, Stream data, CancellationToken ct)
    {
        // The whole object is copied into memory because the upload takes a byte array, so each
        // upload holds the file's full size in memory.
        using var ms = new MemoryStream();
        await data.CopyToAsync(ms, ct);
        await UploadApi.PostFileAsync(await _api.GetAsync(), ms.ToArray(), obj.Sha256, obj.Mime,
            Path.GetExtension(obj.StorageKey), obj.Kind, DataApiHttp.CompanyResolver?.Invoke() ?? string.Empty, ct);
    }

    private async Task SendAsync(string url, object body)
    {
        var http = await _api.GetAsync();
        // The request is passed as a delegate, so WriteAsync sends it and reads the result
        // envelope.
        var r = await DataApiHttp.WriteAsync(() => http.PostAsJsonAsync(url, body, DataApiHttp.Json));
        if (!r.Ok) throw new InvalidOperationException(r.Code ?? r.Message);
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
