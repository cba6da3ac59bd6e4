/*
 * Runs an automatic backup check once at start and then hourly on a background task. Each tick
 * resolves BackupService from a fresh DI scope and reads its settings. It backs up only when
 * backups are eligible and enabled and the configured period has passed since the last backup. A
 * successful backup then records its time and prunes old backups. Dispose cancels the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using System.Threading;

namespace EvtaVex.Shared.Services;

/// <summary>Otomatik yedek zamanlayıcı adapter'ı — host (Maui/Desktop App.xaml.cs) IBackupScheduler'ı bununla besler.</summary>
public sealed class BackupScheduler : IBackupScheduler, IDisposable
{
    private readonly IServiceProvider _services;
    private CancellationTokenSource? _cts;
    private int _started;
    private static readonly TimeSpan TickInterval = TimeSpan.FromHours(1);

    public BackupScheduler(IServiceProvider services) => _services = services;

    public Task StartAsync()
    {
        // Exchange returns the previous value, so only the first call starts the loop and later
        // calls return at once.
        if (Interlocked.Exchange(ref _started, 1) == 1) return Task.CompletedTask;
        _cts = new CancellationTokenSource();
        _ = Task.Run(() => RunAsync(_cts.Token));
        return Task.CompletedTask;
    }

    private async Task RunAsync(CancellationToken ct)
    {
        // This first tick runs outside the try, but TickAsync swallows its own exceptions.
        await TickAsync(); // açılışta gecikmiş yedek varsa hemen çalıştır
        try
        {
            using var timer = new PeriodicTimer(TickInterval);
            while (await timer.WaitForNextTickAsync(ct)) await TickAsync();
        }
        catch (OperationCanceledException) { }
    }

    private async Task TickAsync()
    {
        try
        {
            if (!BackupService.IsBackupEligible) return; // yedek uygun değil → atla
            using var scope = _services.CreateScope();
            var backup = scope.ServiceProvider.GetRequiredService<BackupService>();
            var s = await backup.GetSettingsAsync();
            if (!s.IsEnabled) return;
            // The period is clamped to at least one hour, so a PeriodHours of 0 or -5 becomes 1.
            // With 24 hours and a last backup 23 hours ago, the tick skips.
            var period = TimeSpan.FromHours(Math.Max(1, s.PeriodHours));
            if (s.LastBackupAt.HasValue && DateTime.UtcNow - s.LastBackupAt.Value < period) return;
            if (await backup.CreateBackupAsync("sevkiyat"))
            {
                await backup.UpdateLastBackupAtAsync();
                await backup.PruneAsync();
            }
        }
        catch { /* zamanlayıcı sessiz */ }
    }

    public void Dispose() { _cts?.Cancel(); _cts?.Dispose(); }
}
