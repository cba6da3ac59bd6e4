namespace Alsanex.Storage;

/// <summary>
/// Nesne deposu sözleşmesi: içerik-adresli anahtarlar altında baytları saklar.
/// </summary>
public interface IObjectStore
{
    /// <summary>Depo türü ("local", "mysql-blob", "api" …).</summary>
    string Provider { get; }

    /// <summary>Anahtar zaten varsa mevcut nesne korunur.</summary>
    Task<StoredObject> PutAsync(string key, Stream content, string? contentType, CancellationToken ct = default);

    /// <summary>Nesne yoksa null döner.</summary>
    Task<Stream?> OpenReadAsync(string key, CancellationToken ct = default);

    Task<bool> ExistsAsync(string key, CancellationToken ct = default);

    Task DeleteAsync(string key, CancellationToken ct = default);

    /// <summary>Süreli doğrudan erişim adresi; desteklemeyen depo null döner.</summary>
    Task<string?> TryGetPresignedUrlAsync(string key, TimeSpan ttl, CancellationToken ct = default);
}
