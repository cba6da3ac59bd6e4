using Alsanex.Storage;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services.Upload;
using System;
using System.IO;
using System.Threading.Tasks;
namespace EvtaVex.Shared.Services;

/// <summary>
/// Yerel IFileService. Akıştan gelen baytlar <see cref="FileUploadPrep"/> ile hazırlanır ve
/// seçili nesne deposuna yazılır. Dönen referans <see cref="Alsanex.Storage.StorageRef"/> biçimindedir;
/// çözümleme dosya kaydı üzerinden yapılır.
/// </summary>
public sealed class LocalFileService : IFileService
{
    private readonly IObjectStore _store;
    private readonly IImagePipeline _images;
    private readonly string? _urlPrefix;

    /// <summary>Etkin depolama arka ucu.</summary>
    public string Backend => _store.Provider;

    // Nesne anahtarındaki kiracı bölümü; kiracı yoksa "local".
    private static string TenantSegment => DataLite.CurrentTenant ?? "local";

    /// <param name="urlPrefix">
    /// Verilirse <see cref="ResolveSrcAsync"/> dosya baytlarını data-URI'ye göndermek yerine
    /// bu önek + dosya Id'si biçiminde döndürür (web: <c>/file</c>).
    /// Null ise (masaüstü) veri-URI davranışı korunur.
    /// </param>
    public LocalFileService(IObjectStore store, IImagePipeline images, string? urlPrefix = null)
    {
        _store = store;
        _images = images;
        _urlPrefix = urlPrefix?.TrimEnd('/');
    }

    /// <summary>
    /// Never throws for failures inside the body: preparation errors, licence read-only mode and
    /// any other exception all come back as a failed FileUploadResult.
    /// </summary>
    public async Task<FileUploadResult> UploadAsync(
        Stream content, string fileName, string contentType, string kind,
        string companyId, string userId, FileTarget? target = null, System.Threading.CancellationToken ct = default)
    {
        try
        {
            // Preparation happens before anything is written, so a rejected file leaves neither an
            // object nor a file row behind.
            var prep = await FileUploadPrep.PrepareAsync(content, fileName, contentType, kind, _images, ct);
            if (!prep.Success) return FileUploadResult.Fail(prep.Error);

            // tenant/kind/<sha>.ext — deterministik; aynı dosya iki kez yüklendiğinde nesne tek kalır.
            var key = ObjectKey.For(TenantSegment, kind, prep.Sha256, prep.Extension);
            // The prepared bytes are uploaded, not the caller's stream, so the stored object
            // matches the hash and size recorded in the row.
            using var upload = new MemoryStream(prep.Bytes, writable: false);
            var stored = await _store.PutAsync(key, upload, prep.ContentType, ct);

            // Upsert rather than insert, so a repeated upload of the same content reuses the
            // existing row and its Id.
            var row = await DataLite.UpsertFileObjectAsync(new FileObject
            {
                Sha256 = prep.Sha256,
                StorageKey = stored.Key,
                Kind = kind,
                Mime = prep.ContentType,
                SizeBytes = prep.Bytes.Length,
                Width = prep.Width,
                Height = prep.Height,
                Provider = _store.Provider,
                Bucket = string.Empty,
                CompanyId = companyId,
                CreatedByUserId = userId,
            });

            // Callers receive an encoded row Id, not the storage key, so resolution always goes
            // through the file row.
            var reference = StorageRef.Encode(row.Id);

            if (target != null)
            {
                // The object and row are already saved when this runs; a failed target update
                // returns Fail but leaves them in place.
                var (ok, error) = await ApplyTargetAsync(target, companyId, reference);
                if (!ok) return FileUploadResult.Fail(error);
            }

            return FileUploadResult.Ok(reference);
        }
        catch (DataLite.ReadOnlyLicenseException)
        {
            return FileUploadResult.Fail("Lisans süresi dolmuş — veri salt-okunur.");
        }
        catch (Exception ex)
        {
            return FileUploadResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Web (<c>urlPrefix</c> verilmiş): dosya Id'si çözülebiliyorsa <c>{prefix}/{Id}</c> döner.
    /// Masaüstü: dosya baytları veri-URI olarak döner.
    /// </summary>
    public async Task<string> ResolveSrcAsync(string? storedRef, System.Threading.CancellationToken ct = default)
    {
        // Null, empty or whitespace references resolve to an empty string, never to an exception.
        if (string.IsNullOrWhiteSpace(storedRef)) return string.Empty;

        // Zaten tarayıcı dostu (harici URL, kök yolu, data-URI) → değiştirilmez.
        if (StorageRef.IsExternalUrl(storedRef) || storedRef.StartsWith('/') || storedRef.StartsWith("data:"))
            return storedRef;

        // A prefix only applies to references carrying a file Id; legacy disk paths fall through
        // to the data-URI path even on web.
        if (_urlPrefix != null)
        {
            var id = StorageRef.TryGetFileId(storedRef);
            if (id != null) return $"{_urlPrefix}/{id}";
        }

        // Masaüstü ya da Id'siz referans: veri-URI.
        await using var stream = await OpenReadAsync(storedRef, ct);
        // A missing row, object or file gives an empty string, the same as an empty reference.
        if (stream == null) return string.Empty;

        // The whole file is buffered in memory and base64 grows it by about a third, e.g.
        // 3,000,000 bytes become 4,000,000 characters.
        using var ms = new MemoryStream();
        await stream.CopyToAsync(ms, ct);

        // This looks the file row up a second time after OpenReadAsync already did.
        var mime = await ResolveMimeAsync(storedRef, ct);
        return $"data:{mime};base64,{Convert.ToBase64String(ms.ToArray())}";
    }

    /// <summary>
    /// Saklanan referansı okunabilir akışa çevirir: dosya Id'li referanslar nesne deposundan,
    /// eski tam dosya yolları diskten okunur.
    /// </summary>
    public async Task<Stream?> OpenReadAsync(string? storedRef, System.Threading.CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(storedRef)) return null;

        var fileId = StorageRef.TryGetFileId(storedRef);
        // File-Id references are tried first; a reference that yields an Id never falls back to
        // disk, even when its row is missing.
        if (fileId != null)
        {
            var row = await DataLite.GetFileObjectAsync(fileId);
            if (row == null) return null;

            var obj = await _store.OpenReadAsync(row.StorageKey, ct);
            if (obj == null) return null;

            return obj;
        }

        // Only references recognised as legacy paths are opened from disk; anything else gives
        // null.
        if (StorageRef.IsLegacyPath(storedRef) && File.Exists(storedRef))
            return new FileStream(storedRef, FileMode.Open, FileAccess.Read, FileShare.Read);

        return null;
    }

    /// <summary>
    /// Only these four entity names are accepted; any other value fails without touching data.
    /// </summary>
    private static Task<(bool ok, string error)> ApplyTargetAsync(FileTarget target, string companyId, string reference) =>
        target.Entity switch
        {
            "stock-image"          => DataLite.UpdateStockCardImageAsync(target.Key1, companyId, reference),
            "stock-guide"          => DataLite.UpdateStockCardGuideAsync(target.Key1, companyId, reference),
            "shipment-line-image"  => DataLite.UpdateShipmentLineImageAsync(target.Key1, target.Key2, companyId, reference),
            "loading-line-image"   => DataLite.UpdateLoadingLineImageAsync(target.Key1, target.Key2, companyId, reference),
            _ => Task.FromResult<(bool, string)>((false, $"Bilinmeyen dosya hedefi: {target.Entity}"))
        };

    /// <summary>Data-URI MIME türü: önce FileObject kaydındaki Mime, yoksa dosya uzantısı.</summary>
    private async Task<string> ResolveMimeAsync(string storedRef, System.Threading.CancellationToken ct)
    {
        var fileId = StorageRef.TryGetFileId(storedRef);
        if (fileId != null)
        {
            var row = await DataLite.GetFileObjectAsync(fileId);
            if (!string.IsNullOrWhiteSpace(row?.Mime)) return row!.Mime;
        }

        // The extension fallback defaults to image/jpeg, so an unknown or missing extension is
        // still served as an image.
        var ext = Path.GetExtension(storedRef).TrimStart('.').ToLowerInvariant();
        return ext switch
        {
            "png"  => "image/png",
            "gif"  => "image/gif",
            "webp" => "image/webp",
            "pdf"  => "application/pdf",
            _      => "image/jpeg"
        };
    }
}
