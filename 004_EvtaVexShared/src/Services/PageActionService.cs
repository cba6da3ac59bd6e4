using Microsoft.AspNetCore.Components;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Etkin sayfanın başlığını, geri dönüş hedefini ve araç çubuğunda gösterilen ana eylemini tutar.
/// <c>Set</c> parametresiz çağrıldığında hepsi temizlenir.
/// </summary>
public sealed class PageActionService
{
    private string? _title;
    private string? _backHref;
    private RenderFragment? _primaryAction;

    public string? Title => _title;
    public string? BackHref => _backHref;
    public RenderFragment? PrimaryAction => _primaryAction;

    public event Action? OnChange;

    /// <summary>
    /// Every argument replaces the previous value, so omitted ones are reset to null.
    /// </summary>
    public void Set(string? title = null, string? backHref = null, RenderFragment? primaryAction = null)
    {
        _title = title;
        _backHref = backHref;
        _primaryAction = primaryAction;
        OnChange?.Invoke();
    }

    public void Clear()
    {
        // Nothing is raised when already empty, avoiding needless re-renders.
        if (_title == null && _backHref == null && _primaryAction == null) return;
        _title = null;
        _backHref = null;
        _primaryAction = null;
        OnChange?.Invoke();
    }
}
