/*
 * Sends each file call to the cloud or the local file service, choosing again on every access
 * through Current.
 */
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Çalışma moduna göre dosya servisi: <see cref="DataProviderMode.UseApi"/> her çağrıda okunur
/// (kapı modu açılıştan sonra belirler); bulutta <see cref="ApiFileService"/>, değilse
/// <see cref="LocalFileService"/>.
/// </summary>
public sealed class ModeRoutedFileService : IFileService
{
    private readonly LocalFileService _local;
    private readonly IServiceProvider _services;

    public ModeRoutedFileService(LocalFileService local, IServiceProvider services)
    {
        _local = local;
        _services = services;
    }

    /// <summary>
    /// ApiFileService is resolved from the container on each call, while the local service is held
    /// from construction. If the flag changes between calls, an upload and a later read can go to
    /// different backends.
    /// </summary>
    private IFileService Current => DataProviderMode.UseApi ? _services.GetRequiredService<ApiFileService>() : _local;

    /// <summary>
    /// Reflects the mode at the moment it is read.
    /// </summary>
    public string Backend => Current.Backend;

    public Task<FileUploadResult> UploadAsync(
        Stream content, string fileName, string contentType, string kind,
        string companyId, string userId, FileTarget? target = null, CancellationToken ct = default)
        => Current.UploadAsync(content, fileName, contentType, kind, companyId, userId, target, ct);

    public Task<string> ResolveSrcAsync(string? storedRef, CancellationToken ct = default)
        => Current.ResolveSrcAsync(storedRef, ct);

    public Task<Stream?> OpenReadAsync(string? storedRef, CancellationToken ct = default)
        => Current.OpenReadAsync(storedRef, ct);
}
