using System.Threading.Tasks;

namespace EvtaVex.Shared.Services;

/// <summary>Cihazda kalıcı anahtar-değer deposu (lisans, tokenlar, bağlantı dizeleri).</summary>
public interface IStorageService
{
    Task<string?> GetAsync(string key);
    Task SetAsync(string key, string value);
    Task RemoveAsync(string key);
}
