/*
 * Saves uploaded images on the device: each stream is re-encoded as PNG and written to a photos
 * folder under app data, and the full local path is returned as the photo reference, which
 * ResolveToPhysicalPath hands back unchanged.
 */
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Services;
using Microsoft.Maui.Storage;

namespace EvtaVex.Services;

public class MauiPhotoService : IPhotoService
{
    public bool IsCloudMode => false;
    public string ResolveToPhysicalPath(string pathOrUrl) => pathOrUrl;

    public async Task<(bool ok, string? pathOrUrl, string? error)> UploadAsync(Stream fileStream, string fileName, string contentType)
    {
        try
        {
            var pngBytes = await ImageHelper.ConvertToPngAsync(fileStream);
            if (pngBytes == null)
                return (false, string.Empty, "Görsel PNG'ye dönüştürülemedi. Lütfen geçerli bir görsel dosyası seçin.");

            var photosDir = Path.Combine(FileSystem.AppDataDirectory, "photos");
            Directory.CreateDirectory(photosDir);
            
            // Ensure .png extension
            var finalName = Path.ChangeExtension(fileName, ".png");
            var filePath = Path.Combine(photosDir, finalName);
            
            // Overwrites any existing file of that name, so "a.jpg" and "a.gif" both end up as
            // "a.png".
            await File.WriteAllBytesAsync(filePath, pngBytes);
            return (true, filePath, string.Empty);
        }
        catch (Exception ex)
        {
            // Failures come back as the exception message rather than being thrown.
            return (false, string.Empty, ex.Message);
        }
    }
}
