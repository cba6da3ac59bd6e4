/*
 * Keeps whole binary objects as rows of one MySQL table, looked up by their key. Every public
 * operation opens its own connection through OpenAsync, runs parameterised SQL and disposes the
 * connection when it returns, so no connection is held between calls. PutAsync buffers the whole
 * stream in memory, inserts it, then reads the row back so the result describes what is actually
 * stored. Reads return an in-memory stream over the stored bytes, and no link-based access is
 * offered.
 */
using System.Data;

using MySqlConnector;

using Alsanex.Storage;

namespace Alsanex.Storage.MySql;

/// <summary>
/// Blob'ları MySQL üzerindeki <c>file_blobs</c> tablosunda saklar.
///
/// Bağlantı dizesi her bağlantı açılışında kurucuya verilen
/// sağlayıcıdan okunur; dizge boşsa işlem hata verir.
/// </summary>
public sealed class MySqlObjectStore : IObjectStore
{
    public const string TableName = "file_blobs";

    private readonly Func<string> _connectionStringProvider;

    public string Provider => "mysql-blob";

    public MySqlObjectStore(Func<string> connectionStringProvider)
    {
        _connectionStringProvider = connectionStringProvider ?? throw new ArgumentNullException(nameof(connectionStringProvider));
    }

    /// <summary>
    /// The caller owns the returned open connection and must dispose it; every method here does so
    /// with await using.
    /// </summary>
    private async Task<MySqlConnection> OpenAsync(CancellationToken ct)
    {
        var cs = _connectionStringProvider();
        if (string.IsNullOrWhiteSpace(cs))
        {
            throw new InvalidOperationException(
                "MySqlObjectStore: bağlantı dizesi boş. Veritabanı modu henüz uygulanmamış olabilir.");
        }

        var conn = new MySqlConnection(cs);
        await conn.OpenAsync(ct);
        return conn;
    }

    public async Task<StoredObject> PutAsync(string key, Stream content, string? contentType, CancellationToken ct = default)
    {
        var sha = ShaFromKey(key);

        byte[] data;
        // A MemoryStream is copied from its exposed buffer segment, whatever its current Position.
        // Other streams are rewound only if seekable, so a non-seekable stream is stored from its
        // current position onward.
        if (content is MemoryStream ms && ms.TryGetBuffer(out var seg))
        {
            data = new byte[seg.Count];
            Array.Copy(seg.Array!, seg.Offset, data, 0, seg.Count);
        }
        else
        {
            if (content.CanSeek) content.Position = 0;
            using var copy = new MemoryStream();
            await content.CopyToAsync(copy, ct);
            data = copy.ToArray();
        }

        await using var conn = await OpenAsync(ct);

        await using (var cmd = conn.CreateCommand())
        {
            // Only the constant table name is interpolated into the SQL; the key and all values go
            // in as parameters.
            cmd.CommandText = $@"INSERT IGNORE INTO `{TableName}`
                (obj_key, sha256, content_type, size_bytes, data, created_at)
                VALUES (@k, @sha, @ct, @size, @data, UTC_TIMESTAMP())";
            cmd.Parameters.AddWithValue("@k", key);
            cmd.Parameters.AddWithValue("@sha", sha);
            // A null content type is stored as the generic binary type, and the fallback result
            // below uses the same default.
            cmd.Parameters.AddWithValue("@ct", contentType ?? "application/octet-stream");
            cmd.Parameters.AddWithValue("@size", (long)data.Length);
            cmd.Parameters.AddWithValue("@data", data);
            await cmd.ExecuteNonQueryAsync(ct);
        }

        // INSERT IGNORE mevcut satırı değiştirmez; kayıtlı boyut ve türü geri oku.
        await using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = $"SELECT size_bytes, content_type FROM `{TableName}` WHERE obj_key=@k";
            cmd.Parameters.AddWithValue("@k", key);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                // When a row already existed, its stored size and type win over this call's input.
                // For example, putting 20 bytes under a key already holding 10 returns a size of
                // 10.
                return new StoredObject(key, sha, reader.GetInt64(0), reader.GetString(1));
            }
        }

        // Reached only when the read-back finds no row for the key.
        return new StoredObject(key, sha, data.Length, contentType ?? "application/octet-stream");
    }

    public async Task<Stream?> OpenReadAsync(string key, CancellationToken ct = default)
    {
        await using var conn = await OpenAsync(ct);
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT data FROM `{TableName}` WHERE obj_key=@k";
        cmd.Parameters.AddWithValue("@k", key);

        var raw = await cmd.ExecuteScalarAsync(ct);
        // The scalar is null when no row matches and DBNull when the row's data column is NULL;
        // both mean no content.
        if (raw is null || raw is DBNull) return null;

        // Sütun null değilse byte[] döner; bellek üzerindeki akışı aç
        // ve çağıran tarafından dispose edilmesini bekle.
        return new MemoryStream((byte[])raw, writable: false);
    }

    public async Task<bool> ExistsAsync(string key, CancellationToken ct = default)
    {
        await using var conn = await OpenAsync(ct);
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT 1 FROM `{TableName}` WHERE obj_key=@k";
        cmd.Parameters.AddWithValue("@k", key);
        // This is true whenever a row with the key exists, even if its data column is NULL.
        return (await cmd.ExecuteScalarAsync(ct)) is not null;
    }

    public async Task DeleteAsync(string key, CancellationToken ct = default)
    {
        await using var conn = await OpenAsync(ct);
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = $"DELETE FROM `{TableName}` WHERE obj_key=@k";
        cmd.Parameters.AddWithValue("@k", key);
        // A missing key affects zero rows and raises no error, so repeated deletes are harmless.
        await cmd.ExecuteNonQueryAsync(ct);
    }

    public Task<string?> TryGetPresignedUrlAsync(string key, TimeSpan ttl, CancellationToken ct = default)
        => Task.FromResult<string?>(null);

    private static string ShaFromKey(string key)
    {
        // Uzantısız dosya adı tam 64 karakterse SHA kabul edilir,
        // değilse boş döner.
        var fileName = Path.GetFileNameWithoutExtension(key);
        // Only the length is checked here, not whether the characters are hexadecimal.
        return fileName.Length == 64 ? fileName : string.Empty;
    }
}
