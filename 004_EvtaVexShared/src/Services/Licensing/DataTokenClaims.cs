namespace EvtaVex.Shared.Services.Licensing;

/// <summary>Bulut veri erişim tokeninden okunan alanlar (DataTokenVerifier).</summary>
public sealed record DataTokenClaims(
    string Sub,
    string TenantId,
    string Role,
    string DbMode,
    string ProductId,
    string Fp,
    bool IsReadonly);
