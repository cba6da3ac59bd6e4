using System;
using System.Collections.Generic;

namespace EvtaVex.Shared.Model;

/// <summary>Lisans JWT'sinden okunan alanlar (LicenseVerifier).</summary>
public sealed record LicenseClaims(
    string CustomerId,
    string Jti,
    string ProductId,
    string Variant,
    string Plan,
    List<string> Features,
    int UserLimit,
    int DeviceLimit,
    string DbMode,
    DateTime ExpiresUtc,
    DateTime? HeartbeatDueUtc,
    bool CloudMigrationPending,
    string TenantId);
