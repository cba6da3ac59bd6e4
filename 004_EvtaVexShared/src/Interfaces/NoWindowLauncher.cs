/*
 * A launcher that reports no new-window support and whose open call does nothing.
 */
using System.Threading.Tasks;

namespace EvtaVex.Shared.Interfaces;

public sealed class NoWindowLauncher : IWindowLauncher
{
    public bool CanOpenNewWindow => false;
    public Task OpenAsync(string route, string title) => Task.CompletedTask;
}
