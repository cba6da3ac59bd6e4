/*
 * Passes each get, set and remove straight to MAUI's default SecureStorage; Remove is synchronous
 * there, so RemoveAsync returns an already completed task.
 */
using EvtaVex.Shared.Services;
using Microsoft.Maui.Storage;

namespace EvtaVex.Services;

/// <summary>Cihazın güvenli deposu (MAUI SecureStorage) üzerinde anahtar-değer deposu.</summary>
public sealed class SecureStorageService : IStorageService
{
    public Task<string?> GetAsync(string key) => SecureStorage.Default.GetAsync(key);

    public Task SetAsync(string key, string value) => SecureStorage.Default.SetAsync(key, value);

    public Task RemoveAsync(string key)
    {
        SecureStorage.Default.Remove(key);
        return Task.CompletedTask;
    }
}
