/*
 * Two plain data classes: a per-user, per-company wallet with a period window and used and extra
 * token counts, and a transaction row recording either usage or a purchase.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>A user's AI token wallet for the current month (UserAiWallets); mirrors the server's counts.</summary>
    public class UserAiWallet
    {
        public string UserId { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
        public long MonthlyInputTokensUsed { get; set; }
        public long MonthlyOutputTokensUsed { get; set; }
        public long ExtraInputTokens { get; set; }
        public long ExtraOutputTokens { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>One usage or purchase row of AiTokenTransactions.</summary>
    public class AiTokenTransaction
    {
        /// <summary>
        /// Each new instance gets a fresh GUID in "N" form, 32 hex digits without hyphens.
        /// </summary>
        public string TransactionId { get; set; } = Guid.NewGuid().ToString("N");
        public string UserId { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
        /// <summary>"Usage" or "Purchase".</summary>
        public string TransactionType { get; set; } = string.Empty;
        public string? Model { get; set; }
        public int InputTokens { get; set; }
        public int OutputTokens { get; set; }
        public int CacheReadTokens { get; set; }
        public int CacheCreationTokens { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no cost.
        /// </summary>
        public decimal? CostUsd { get; set; }
        public string? PackageCode { get; set; }
        public string? ExternalRef { get; set; }
        /// <summary>
        /// Set in UTC when the object is constructed.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
