/*
 * Holds a single collapsed flag, starting expanded; every assignment, even to the same value,
 * raises OnChange.
 */
namespace EvtaVex.Shared.Services;

public class NavStateService
{
    private bool _isCollapsed = false;

    public bool IsCollapsed { get => _isCollapsed; private set { _isCollapsed = value; OnChange?.Invoke(); } }

    public event Action? OnChange;

    public void Toggle() => IsCollapsed = !IsCollapsed;
    public void Collapse() => IsCollapsed = true;
    public void Expand() => IsCollapsed = false;
}
