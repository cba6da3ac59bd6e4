using Alsanex.Storage;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Interfaces;

namespace EvtaVex;

/// <summary>
/// The address an uploaded file opens at in the page (KilavuzYukle links a guide at
/// <c>/files/{id}</c>), served from <see cref="IFileService"/>.
/// </summary>
public static class FileEndpoints
{
    public static IEndpointRouteBuilder MapFiles(this IEndpointRouteBuilder app)
    {
        app.MapGet("/files/{id}", ServeAsync);
        return app;
    }

    /// <summary>
    /// The file's bytes, typed by its FileObjects row where this device holds one, else as a
    /// download; 404 when the file cannot be read.
    /// </summary>
    public static async Task<IResult> ServeAsync(string id, IFileService files, CancellationToken ct)
    {
        var stream = await files.OpenReadAsync(StorageRef.Encode(id), ct);
        if (stream is null) return Results.NotFound();
        var mime = (await DataLite.GetFileObjectAsync(id))?.Mime;
        return Results.Stream(stream, string.IsNullOrEmpty(mime) ? "application/octet-stream" : mime);
    }
}
