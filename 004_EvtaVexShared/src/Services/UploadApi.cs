/*
 * Uploads file bytes as a multipart form and returns the server's fileId. It then links an
 * uploaded file reference to a target record with a body-less PUT whose data is all in the query
 * string. On a failed response, both calls read the JSON "error" code. Codes listed by IsPermanent
 * become UploadRejectedException, carrying a user-facing message. Every other failure becomes
 * HttpRequestException, so callers can tell retryable failures from final ones.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Dosya yükleme:
/// POST /api/data/files multipart (file + sha256 + kind + companyId) → fileId;
/// hedef kaydın Relative* alanına PUT /api/data/{entity} yazılır (Dosya ≠ Veritabanı).
/// </summary>
public static class UploadApi
{
    /// <summary>Dosyayı sunucuya yükler; başarıda fileId döner. Kalıcı red → UploadRejectedException.</summary>
    public static async Task<string> PostFileAsync(
        HttpClient http, byte[] bytes, string sha256, string mime, string extension,
        string kind, string companyId, CancellationToken ct)
    {
        using var form = new MultipartFormDataContent();
        using var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new MediaTypeHeaderValue(mime);
        form.Add(content, "file", sha256 + extension);      // ad yalnız kaba adlandırma için
        // The hash is also sent as its own field, matching the SHA_MISMATCH code treated as
        // permanent.
        form.Add(new StringContent(sha256), "sha256");
        form.Add(new StringContent(kind), "kind");
        form.Add(new StringContent(companyId), "companyId");

        using var resp = await http.PostAsync("api/data/files", form, ct);
        if (!resp.IsSuccessStatusCode)
        {
            var error = await ReadErrorAsync(resp, ct);
            // An unreadable error body gives a null code, which counts as not permanent and so
            // produces HttpRequestException.
            if (IsPermanent(error))
                throw new UploadRejectedException(error);   // bayt aynıyla tekrar denenemez — fail-fast
            throw new HttpRequestException($"Dosya yüklenemedi ({(int)resp.StatusCode}).");
        }

        var root = await resp.Content.ReadFromJsonAsync<JsonElement>(cancellationToken: ct);
        // Expects a body shaped like {"data":{"fileId":"..."}}; a missing data object, a missing
        // fileId or an empty value all end in HttpRequestException.
        var fileId = root.TryGetProperty("data", out var d) && d.TryGetProperty("fileId", out var fid)
            ? fid.GetString() : null;
        return string.IsNullOrWhiteSpace(fileId)
            ? throw new HttpRequestException("Geçersiz yükleme yanıtı (fileId yok).") : fileId!;
    }

    /// <summary>Kalıcı red kodları — yeniden denemeden en erken gözlemle (kota/lisans/tür/boyut/bütünlük).</summary>
    private static bool IsPermanent(string? error) => error is
        "QUOTA_EXCEEDED" or "LICENSE_READONLY" or "FEATURE_NOT_LICENSED"
        or "FILE_TOO_LARGE" or "UNSUPPORTED_MEDIA_TYPE" or "SHA_MISMATCH";

    /// <summary>Yüklenen dosyayı hedef kaydın Relative* alanına yazar.</summary>
    public static async Task ApplyTargetAsync(HttpClient http, FileTarget target,
        string companyId, string reference, CancellationToken ct)
    {
        // The company, key and reference values are URL-escaped, while Key2 is inserted as it is.
        var enc = Uri.EscapeDataString(companyId);
        var key = Uri.EscapeDataString(target.Key1);
        var rel = Uri.EscapeDataString(reference);
        // Entity picks the endpoint and its query parameter names. Stock targets use only Key1,
        // while shipment and loading line images also use Key2. An unknown entity throws before
        // any request is sent.
        var url = target.Entity switch
        {
            "stock-image" => $"api/data/stock-image?productCode={key}&companyId={enc}&imagePath={rel}",
            "stock-guide" => $"api/data/stock-guide?productCode={key}&companyId={enc}&guidePath={rel}",
            "shipment-line-image" => $"api/data/shipment-line-image?shipmentNo={key}&shipmentLine={target.Key2}&companyId={enc}&imagePath={rel}",
            "loading-line-image" => $"api/data/loading-line-image?loadingNo={key}&loadingLine={target.Key2}&companyId={enc}&imagePath={rel}",
            _ => throw new InvalidOperationException("Bilinmeyen dosya hedefi: " + target.Entity)
        };
        using var resp = await http.PutAsync(url, null, ct);
        if (!resp.IsSuccessStatusCode)
        {
            var error = await ReadErrorAsync(resp, ct);
            if (IsPermanent(error))
                throw new UploadRejectedException(error);
            // Failures here follow the same permanent-versus-transient split as PostFileAsync.
            throw new HttpRequestException($"Kayıt güncellenemedi ({(int)resp.StatusCode}).");
        }
    }

    /// <summary>ApiResponse hata sözleşmesinden `error` alanını çıkarır (yoksa null).</summary>
    private static async Task<string?> ReadErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try
        {
            var root = await resp.Content.ReadFromJsonAsync<JsonElement>(cancellationToken: ct);
            return root.TryGetProperty("error", out var e) ? e.GetString() : null;
        }
        catch { return null; }
    }
}

/// <summary>Sunucunun dosyayı reddetmesi — UI kullanıcı-dostu mesajı için.</summary>
public sealed class UploadRejectedException : Exception
{
    public string Code { get; }
    /// <summary>
    /// Code keeps the raw server code, or "UPLOAD_REJECTED" when null; a null code falls to the
    /// default message.
    /// </summary>
    public UploadRejectedException(string code) : base(MessageFor(code)) { Code = code ?? "UPLOAD_REJECTED"; }

    /// <summary>
    /// SHA_MISMATCH has no entry, so it gets the generic message while Code still holds
    /// "SHA_MISMATCH".
    /// </summary>
    private static string MessageFor(string code) => code switch
    {
        "QUOTA_EXCEEDED" => "Depolama kotanız doldu. Plan yükseltin veya eski dosyaları silin.",
        "LICENSE_READONLY" => "Lisans süresi dolmuş — veri salt-okunur.",
        "FEATURE_NOT_LICENSED" => "Bu özellik planınıza dahil değil.",
        "FILE_TOO_LARGE" => "Dosya çok büyük.",
        "UNSUPPORTED_MEDIA_TYPE" => "Desteklenmeyen dosya türü.",
        _ => "Dosya yüklenemedi."
    };
}
