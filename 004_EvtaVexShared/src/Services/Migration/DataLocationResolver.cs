namespace EvtaVex.Shared.Services.Migration;

/// <summary>Giriş sonrası otomatik akış: yerel veri var + bulut boş → "Migration Pending"; her
/// ikisi doluysa "Completed" (bulut her zaman öncelikli/kanonik — veri asla üzerine yazılmaz).</summary>
public static class DataLocationResolver
{
    /// <summary>Veri olup olmadığı kontrol edilirken sayılan tablolar.</summary>
    public static readonly string[] ProbeTables = { "Customers", "StockCards", "ShipmentOrders", "OrderLines" };

    /// <summary>Herhangi bir tabloda ≥1 satır var mı?</summary>
    public static async Task<bool> HasDataAsync(IMigrationSource source, CancellationToken ct = default)
    {
        // Tables are probed in order and the loop stops at the first non-empty one, so later
        // tables are never counted once data is found.
        foreach (var t in ProbeTables)
        {
            if (await source.CountAsync(t, ct) > 0) return true;
        }

        // Every probe table returned zero, so an empty source reports no data.
        return false;
    }

    /// <summary>(bulutDolu, yerelDolu) → durum (saf, test edilebilir).</summary>
    public static MigrationState Decide(bool cloudHasData, bool localHasData)
        => !cloudHasData && localHasData ? MigrationState.Pending : MigrationState.Completed;
}
