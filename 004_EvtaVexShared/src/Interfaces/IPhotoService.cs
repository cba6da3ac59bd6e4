/*
 * Contract for uploading a photo stream and mapping the returned path or URL back to a physical
 * file path.
 */
namespace EvtaVex.Shared.Interfaces;

public interface IPhotoService
{
    bool IsCloudMode { get; }

    Task<(bool ok, string? pathOrUrl, string? error)> UploadAsync(
        Stream fileStream, string fileName, string contentType);

    string? ResolveToPhysicalPath(string pathOrUrl);
}
