namespace EvtaVex.Shared.Services;

/// <summary>What an export takes out of the app; each scope but <see cref="Document"/> is gated by its module's export permission.</summary>
public enum ExportScope
{
    Customers,
    Carriers,
    Products,
    Branches,
    Orders,
    Reports,
    Database,
    Document,
}

/// <summary>Decides whether the signed-in user may export a scope, and records each export.</summary>
public interface IExportPolicy
{
    /// <summary>True when the user may export the scope.</summary>
    Task<bool> CanExportAsync(ExportScope scope);

    /// <summary>As <see cref="CanExportAsync"/>, and a refusal is written to the export audit.</summary>
    Task<bool> AuthorizeAsync(ExportScope scope);

    /// <summary>Writes an allowed export of <paramref name="rowCount"/> rows to the export audit.</summary>
    Task LogAsync(ExportScope scope, int rowCount);
}

/// <summary>The tenant the app is working in now.</summary>
public interface ITenantState
{
    string? TenantId { get; }
}
