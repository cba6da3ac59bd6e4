using System.Threading.Tasks;

namespace EvtaVex.Shared.Interfaces;

/// <summary>Bir rotayı yeni pencerede açar (masaüstü).</summary>
public interface IWindowLauncher
{
    bool CanOpenNewWindow { get; }
    Task OpenAsync(string route, string title);
}
