/*
 * Stores files through the data API and falls back to a local upload queue when the server cannot
 * be reached. UploadAsync prepares the bytes (hash, type, extension), posts them, optionally
 * attaches the result to a target, and returns an encoded reference. OpenReadAsync and
 * ResolveSrcAsync turn such references back into content, checking the queue before the network so
 * that queued files can still be shown offline.
 */
using Alsanex.Storage;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services.Upload;

namespace EvtaVex.Shared.Services;

public sealed class ApiFileService : IFileService
{
    private readonly IDataApiClient _api;
    private readonly IImagePipeline _images;
    private readonly IUploadQueue _queue;

    public string Backend => "api";

    public ApiFileService(IDataApiClient api, IImagePipeline images, IUploadQueue queue)
    {
        _api = api;
        _images = images;
        _queue = queue;
    }

    public async Task<FileUploadResult> UploadAsync(
        Stream content, string fileName, string contentType, string kind,
        string companyId, string userId, FileTarget? target = null, CancellationToken ct = default)
    {
        PreparedUpload prepared;
        try
        {
            prepared = await FileUploadPrep.PrepareAsync(content, fileName, contentType, kind, _images, ct);
        }
        catch (Exception exPrep)
        {
            // Preparation failures, whether thrown or reported, end as a plain failure and are
            // never queued.
            return FileUploadResult.Fail(exPrep.Message);
        }

        if (!prepared.Success)
            return FileUploadResult.Fail(prepared.Error);

        var bytes = prepared.Bytes;
        var sha = prepared.Sha256;
        var mime = prepared.ContentType;
        var ext = prepared.Extension;

        try
        {
            var http = await _api.GetAsync();
            var fileId = await UploadApi.PostFileAsync(
                http, bytes, sha, mime, ext, kind, companyId, ct);
            var reference = StorageRef.Encode(fileId);

            if (target is not null)
                await UploadApi.ApplyTargetAsync(http, target, companyId, reference, ct);

            return FileUploadResult.Ok(reference);
        }
        catch (UploadRejectedException ex)
        {
            // A rejection from the server is final and does not go to the queue.
            return FileUploadResult.Fail(ex.Message);
        }
        catch (Exception)
        {
            // Queue it for later delivery.
            var p = new PendingUpload
            {
                Sha256 = sha, Bytes = bytes, Mime = mime, Extension = ext, Kind = kind,
                CompanyId = companyId, UserId = userId, Target = target
            };
            // Any other error, including one from ApplyTargetAsync after the file was already
            // posted, queues the whole upload with its target. The returned reference then points
            // at the local queue path rather than a server file id.
            var localPath = await _queue.EnqueueAsync(p, ct);
            var local = StorageRef.Encode(localPath);
            return FileUploadResult.QueuedOffline(local);
        }
    }

    /// <summary>
    /// External and data: URLs are returned unchanged. Other references are read in full and
    /// inlined as a base64 data URL labelled image/jpeg, whatever the real type. Unreadable or
    /// empty content gives an empty string.
    /// </summary>
    public async Task<string> ResolveSrcAsync(string storedRef, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(storedRef)) return string.Empty;
        if (StorageRef.IsExternalUrl(storedRef) || storedRef.StartsWith("data:")) return storedRef;
        await using var stream = await OpenReadAsync(storedRef, ct);
        if (stream is null) return string.Empty;
        using var ms = new MemoryStream();
        await stream.CopyToAsync(ms, ct);
        var bytes = ms.ToArray();
        if (bytes.Length == 0) return string.Empty;
        return "data:image/jpeg;base64," + Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Returns null when the reference holds no file id, the server answers with an error status,
    /// or the request throws.
    /// </summary>
    public async Task<Stream?> OpenReadAsync(string storedRef, CancellationToken ct = default)
    {
        var fileId = StorageRef.TryGetFileId(storedRef);
        if (fileId is null) return null;

        // Not-yet-uploaded files live in the upload queue — serve from there.
        var localStream = await _queue.TryOpenLocalAsync(fileId, ct);
        if (localStream is not null) return localStream;

        try
        {
            var ep = await _api.GetAsync();
            var resp = await ep.GetAsync($"api/data/files/{fileId}", ct);
            if (!resp.IsSuccessStatusCode) return null;
            return await resp.Content.ReadAsStreamAsync(ct);
        }
        catch
        {
            return null;
        }
    }
}
