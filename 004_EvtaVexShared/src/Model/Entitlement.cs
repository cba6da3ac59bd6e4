/*
 * Immutable set of rights, built once from its constructor values; every other member is derived
 * from those stored values. The computed flags split licences into linked or not, active or
 * read-only, and cloud, custom or other database modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaVex.Shared.Model;

/// <summary>
/// Cihazın doğrulanmış lisansından çıkan haklar. Bağlı lisans yoksa <see cref="None"/>.
/// </summary>
public sealed class Entitlement
{
    /// <summary>
    /// All flags false, empty strings and features, zero users, so every derived flag, including
    /// IsReadOnly and HasCustomDbEntitlement, is false.
    /// </summary>
    public static readonly Entitlement None = new(false, false, string.Empty, 0, string.Empty,
        Array.Empty<string>(), null, false, null);

    /// <summary>
    /// Null plan, database mode or feature list are stored as empty values, so the string and list
    /// members are never null.
    /// </summary>
    public Entitlement(bool licensed, bool active, string plan, int userLimit, string dbMode,
        IReadOnlyList<string> features, DateTime? expiresAt, bool cloudMigrationPending, string? tenantId)
    {
        IsLinked = licensed;
        IsActive = active;
        Plan = plan ?? string.Empty;
        UserLimit = userLimit;
        DbMode = dbMode ?? string.Empty;
        Features = features ?? Array.Empty<string>();
        ExpiresAt = expiresAt;
        CloudMigrationPending = cloudMigrationPending;
        TenantId = tenantId;
    }

    public bool IsLinked { get; }
    public bool IsActive { get; }
    public string Plan { get; }
    public int UserLimit { get; }
    public string DbMode { get; }
    public IReadOnlyList<string> Features { get; }
    public DateTime? ExpiresAt { get; }
    public bool CloudMigrationPending { get; }
    public string? TenantId { get; }

    /// <summary>Bağlı ama süresi dolmuş lisans: veriler salt-okunur.</summary>
    public bool IsReadOnly => IsLinked && !IsActive;
    public bool IsTrial => string.Equals(Plan, "trial", StringComparison.OrdinalIgnoreCase);
    public bool IsMultiUser => UserLimit > 1;
    /// <summary>
    /// Exact, case-sensitive match on two mode strings; any other value, including empty, is not
    /// cloud.
    /// </summary>
    public bool IsCloudDbMode => DbMode is "central-mysql" or "private-mysql";
    public bool IsCloud => IsCloudDbMode;
    public bool IsPrivateCloud => DbMode == "private-mysql";
    public bool CloudMigrationRequired => IsCloud && CloudMigrationPending;

    /// <summary>Müşterinin kendi veritabanı (custom) hakkı; taşıma bekleyen bayrak lisanstan gelir.</summary>
    public bool HasCustomDbEntitlement => IsLinked && DbMode == "custom";
    /// <summary>
    /// This flag and CustomDbMigrated are never both true; both are false without the custom
    /// entitlement.
    /// </summary>
    public bool CustomDbPending => HasCustomDbEntitlement && CloudMigrationPending;
    public bool CustomDbMigrated => HasCustomDbEntitlement && !CloudMigrationPending;

    /// <summary>
    /// Case-insensitive lookup; the feature list is never null.
    /// </summary>
    public bool HasFeature(string feature) => Features.Contains(feature, StringComparer.OrdinalIgnoreCase);
}
