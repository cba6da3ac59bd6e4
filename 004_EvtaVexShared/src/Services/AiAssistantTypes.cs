using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services
{
    /// <summary>AI assistant: tier, wallet, token packages and chat through the licensing proxy.</summary>
    public interface IAiAssistant
    {
        Task<AiTierConfig> ResolveTierAsync(string companyId);
        Task<UserAiWallet> GetOrCreateWalletAsync(string userId, string companyId);
        Task<List<AiTokenPackage>> GetActivePackagesAsync();
        Task<bool> CreditPackageAsync(string userId, string companyId, string packageCode, string? externalRef = null);
        string BuildTokenPurchaseUrl(string packageCode);
        string BuildPlanRenewUrl();
        Task<AiPackageCatalog> GetPackageCatalogAsync(string userId, string companyId);
        Task<bool> RequestTokensFromAdminAsync(string userId, string companyId, string packageCode);
        Task<int> ClaimPurchasedCreditsAsync(string userId, string companyId);
        Task<AiSendResult> SendMessageAsync(string userId, string companyId, string systemPrompt,
            IReadOnlyList<(string role, string content)> messages);
    }

    /// <summary>
    /// Monthly token quota and per-request limit of an AI tier. Quotas are in the units of
    /// <see cref="AiUsageEstimate"/> (about 2,000 input and 600 output tokens a message).
    /// </summary>
    public sealed class AiTierConfig
    {
        public string Tier { get; init; } = string.Empty;
        public string Model { get; init; } = string.Empty;
        public int MonthlyInputTokenQuota { get; init; }
        public int MonthlyOutputTokenQuota { get; init; }
        public int MaxOutputTokensPerRequest { get; init; }

        /// <summary>An unlinked device: about 20 messages a month.</summary>
        public static readonly AiTierConfig Trial = new()
        { Tier = "Trial", Model = "standard", MonthlyInputTokenQuota = 40_000, MonthlyOutputTokenQuota = 12_000, MaxOutputTokensPerRequest = 1_024 };

        /// <summary>Any paid plan without an AI feature: about 200 messages a month.</summary>
        public static readonly AiTierConfig Standard = new()
        { Tier = "Standard", Model = "standard", MonthlyInputTokenQuota = 400_000, MonthlyOutputTokenQuota = 120_000, MaxOutputTokensPerRequest = 2_048 };

        /// <summary>The "ai-premium" feature: about 1,000 messages a month.</summary>
        public static readonly AiTierConfig Premium = new()
        { Tier = "Premium", Model = "advanced", MonthlyInputTokenQuota = 2_000_000, MonthlyOutputTokenQuota = 600_000, MaxOutputTokensPerRequest = 4_096 };

        /// <summary>The "ai-elite" feature: about 5,000 messages a month.</summary>
        public static readonly AiTierConfig Elite = new()
        { Tier = "Elite", Model = "advanced", MonthlyInputTokenQuota = 10_000_000, MonthlyOutputTokenQuota = 3_000_000, MaxOutputTokensPerRequest = 8_192 };

        /// <summary>A trial plan keeps the trial quota; every other plan gets the standard one.</summary>
        public static AiTierConfig ForPlan(string? plan) =>
            string.Equals(plan, "trial", StringComparison.OrdinalIgnoreCase) ? Trial : Standard;
    }

    /// <summary>Outcome of one chat request; ErrorCode is QuotaExceeded, NotLinked, InvalidLicense, RateLimited, NotConfigured, NoInternet or UpstreamError.</summary>
    public sealed class AiSendResult
    {
        public bool Ok { get; set; }
        public string ReplyText { get; set; } = string.Empty;
        public string Tier { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public int InputTokensUsed { get; set; }
        public int OutputTokensUsed { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>Token packages on sale and whether this user may buy them.</summary>
    public sealed class AiPackageCatalog
    {
        public List<AiTokenPackage> Packages { get; set; } = new();
        public bool CanPurchase { get; set; }
        public bool IsOwner { get; set; }
    }

    /// <summary>How cached prompt tokens count against the input quota.</summary>
    public static class AiBilling
    {
        /// <summary>
        /// Cache reads bill at a tenth and cache writes at one and a quarter of an input token, rounded
        /// up: 1,000 input + 2,000 read + 400 written = 1,000 + 200 + 500 = 1,700.
        /// </summary>
        public static long BillableInput(int inputTokens, int cacheReadTokens, int cacheCreationTokens) =>
            inputTokens + (cacheReadTokens + 9L) / 10 + (cacheCreationTokens * 5L + 3) / 4;
    }
}
