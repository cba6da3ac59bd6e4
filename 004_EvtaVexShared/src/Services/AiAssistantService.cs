/*
 * Manages a user's AI assistant allowance and forwards chat requests to a licensing proxy.
 * SendMessageAsync resolves a tier from the entitlement, refreshes the wallet through
 * GetOrCreateWalletAsync, refuses when either the input or output allowance is spent, then posts
 * the conversation with the stored license token as a bearer credential. The wallet is one SQLite
 * row per user in UserAiWallets. When the server usage endpoint answers, its counters overwrite
 * the local ones; otherwise the local row is used as it stands. Package listing reads
 * AiTokenPackages, and purchase links are built by AiPurchaseUrl.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;
using Alsanex.Storage;

namespace EvtaVex.Shared.Services
{
    public class AiAssistantService : IAiAssistant
    {
        /// <summary>
        /// Fallback host for the usage and chat endpoints when Licensing:BaseUrl is blank;
        /// AiPurchaseUrl reads the same key but falls back to a different host.
        /// </summary>
        private const string DefaultProxyBase = "https://api.vendor.example";

        private readonly IConfiguration _config;
        private readonly IEntitlement _entitlement;
        private readonly IStorageService _storage;

        public AiAssistantService(IConfiguration config, IEntitlement entitlement, IStorageService storage)
        {
            _config = config;
            _entitlement = entitlement;
            _storage = storage;
        }

        /// <summary>
        /// The order of checks decides the tier: an unlinked entitlement is always Trial, ai-elite
        /// wins over ai-premium when both are present, and the plan picks the tier only when
        /// neither feature is present.
        /// </summary>
        public async Task<AiTierConfig> ResolveTierAsync(string companyId)
        {
            var ent = await _entitlement.GetAsync();
            if (!ent.IsLinked) return AiTierConfig.Trial;
            if (ent.HasFeature("ai-elite")) return AiTierConfig.Elite;
            if (ent.HasFeature("ai-premium")) return AiTierConfig.Premium;
            return AiTierConfig.ForPlan(ent.Plan);
        }

        /// <summary>
        /// Returns the wallet for the current month. With a server snapshot the row is rewritten
        /// from it and saved; without one the stored row is returned untouched, or a fresh empty
        /// wallet that is not written to the database.
        /// </summary>
        public async Task<UserAiWallet> GetOrCreateWalletAsync(string userId, string companyId)
        {
            // Fetched before the connection opens; null means no token, a failed request or an
            // unreadable reply.
            var snapshot = await FetchServerUsageAsync();

            await using var conn = DataLite.CreateAuthConnection();
            await conn.OpenAsync();
            var now = DateTime.UtcNow;

            if (snapshot is null)
            {
                var existing = await ReadWalletAsync(conn, userId);
                if (existing is not null) return existing;
                return NewMonthlyWallet(userId, companyId, now);
            }

            var wallet = await ReadWalletAsync(conn, userId);
            var w = wallet ?? NewMonthlyWallet(userId, companyId, now);
            w.UserId = userId;
            w.CompanyId = companyId;
            // PeriodStart is reset to the first of the current UTC month even for an existing row.
            w.PeriodStart = MonthStart(now);
            // A snapshot without a usable periodEnd carries the time of the fetch, which is
            // earlier than now, so the period then ends at the start of next month.
            w.PeriodEnd = snapshot.PeriodEnd > now ? snapshot.PeriodEnd : MonthStart(now).AddMonths(1);
            // Server counts replace the local counters rather than adding to them.
            w.MonthlyInputTokensUsed = snapshot.InputUsed;
            w.MonthlyOutputTokensUsed = snapshot.OutputUsed;
            w.ExtraInputTokens = snapshot.ExtraInput;
            w.ExtraOutputTokens = snapshot.ExtraOutput;
            w.UpdatedAt = now;
            await UpsertWalletAsync(conn, w);
            return w;
        }

        /// <summary>
        /// Reads the license token from storage and asks the usage endpoint for the month's
        /// counters. A missing token, a non-success status or any exception (timeout, bad JSON)
        /// yields null, which the caller treats as having no snapshot.
        /// </summary>
        private async Task<ServerUsage?> FetchServerUsageAsync()
        {
            var token = await _storage.GetAsync("alsanex.license.jwt");
            if (string.IsNullOrEmpty(token)) return null;

            var baseUrl = _config["Licensing:BaseUrl"];
            if (string.IsNullOrEmpty(baseUrl)) baseUrl = DefaultProxyBase;
            var url = baseUrl.TrimEnd('/') + "/api/assistant/usage";

            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                req.Headers.Add("Authorization", "Bearer " + token);
                var resp = await http.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;

                var doc = await resp.Content.ReadFromJsonAsync<JsonElement>();
                // Counters that are missing or not integers become 0 through Num.
                return new ServerUsage
                {
                    InputUsed = Num(doc, "inputUsed"),
                    OutputUsed = Num(doc, "outputUsed"),
                    ExtraInput = Num(doc, "extraInput"),
                    ExtraOutput = Num(doc,"extraOutput"),
                    PeriodEnd = doc.TryGetProperty("periodEnd", out var pe) && pe.TryGetDateTime(out var dt)
                                ? dt : DateTime.UtcNow
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Lists only active packages, cheapest first. Because the query filters on IsActive=1,
        /// every returned item has IsActive true.
        /// </summary>
        public async Task<List<AiTokenPackage>> GetActivePackagesAsync()
        {
            await using var conn = DataLite.CreateAuthConnection();
            await conn.OpenAsync();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT PackageCode,PackageName,InputTokens,OutputTokens,PriceUsd,IsActive FROM AiTokenPackages WHERE IsActive=1 ORDER BY PriceUsd";

            var list = new List<AiTokenPackage>();
            await using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
                list.Add(new AiTokenPackage
                {
                    PackageCode = r.GetString(0),
                    PackageName = r.GetString(1),
                    InputTokens = r.GetInt32(2),
                    OutputTokens = r.GetInt32(3),
                    PriceUsd = r.GetDecimal(4),
                    IsActive = r.GetInt32(5) == 1
                });
            return list;
        }

        public Task<bool> CreditPackageAsync(string userId, string companyId,
                                             string packageCode, string? externalRef = null)
            => Task.FromResult(false);

        public string BuildTokenPurchaseUrl(string packageCode)
            => AiPurchaseUrl.Build(_config, packageCode, product: "logistic");

        public string BuildPlanRenewUrl()
            => AiPurchaseUrl.BuildRenew(_config);

        /// <summary>
        /// Wraps the active package list; CanPurchase and IsOwner are fixed at true for any user or
        /// company.
        /// </summary>
        public async Task<AiPackageCatalog> GetPackageCatalogAsync(string userId, string companyId)
        {
            var packages = await GetActivePackagesAsync();
            return new AiPackageCatalog
            {
                Packages = packages,
                CanPurchase = true,
                IsOwner = true
            };
        }

        public Task<bool> RequestTokensFromAdminAsync(string userId, string companyId, string packageCode)
            => Task.FromResult(false);

        public Task<int> ClaimPurchasedCreditsAsync(string userId, string companyId)
            => Task.FromResult(0);

        /// <summary>
        /// Pulls an errorCode string from a JSON error body. Blank bodies, invalid JSON and
        /// non-string errorCode values all give null, so the caller can choose its default.
        /// </summary>
        private static string? ReadErrorCode(string? body)
        {
            if (string.IsNullOrWhiteSpace(body)) return null;
            try
            {
                using var doc = JsonDocument.Parse(body);
                return doc.RootElement.TryGetProperty("errorCode", out var el)
                    ? el.GetString() : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Checks run in a fixed order, and each one can return a failed result with a code: local
        /// allowance, then license token, then the HTTP call. Tier and model are set on every
        /// result, failures included.
        /// </summary>
        public async Task<AiSendResult> SendMessageAsync(
            string userId,
            string companyId,
            string systemPrompt,
            IReadOnlyList<(string role, string content)> messages)
        {
            var tier   = await ResolveTierAsync(companyId);
            var wallet = await GetOrCreateWalletAsync(userId, companyId);

            // Remaining allowance is the unused monthly quota, floored at zero, plus purchased
            // extra tokens. For example, 1200 used of a 1000 quota with 300 extra gives 0 + 300 =
            // 300.
            long inputRemaining  = TokensRemaining(wallet.MonthlyInputTokensUsed,  tier.MonthlyInputTokenQuota)  + wallet.ExtraInputTokens;
            long outputRemaining = TokensRemaining(wallet.MonthlyOutputTokensUsed, tier.MonthlyOutputTokenQuota) + wallet.ExtraOutputTokens;
            // Either side at zero blocks the request, even when the other side still has tokens.
            if (inputRemaining <= 0 || outputRemaining <= 0)
                return new AiSendResult
                {
                    Ok = false, Tier = tier.Tier, Model = tier.Model,
                    ErrorCode = "QuotaExceeded"
                };

            // Read again because the wallet step does not require a token.
            var token = await _storage.GetAsync("alsanex.license.jwt");
            if (string.IsNullOrEmpty(token))
                return new AiSendResult
                {
                    Ok = false, Tier = tier.Tier, Model = tier.Model,
                    ErrorCode = "NotLinked"
                };

            var baseUrl = _config["Licensing:BaseUrl"];
            if (string.IsNullOrEmpty(baseUrl)) baseUrl = DefaultProxyBase;
            var url = baseUrl.TrimEnd('/') + "/api/assistant/chat";

            try
            {
                // Chat replies can be slow, so this call allows 120 seconds against 20 for the
                // usage fetch.
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
                // lang is the full UI culture name, such as en-US, and maxOutputTokens caps the
                // reply at the tier's per-request limit.
                var body = new
                {
                    product = "logistic",
                    lang    = System.Globalization.CultureInfo.CurrentUICulture.Name,
                    systemPrompt,
                    messages = BuildMessages(messages),
                    maxOutputTokens = tier.MaxOutputTokensPerRequest
                };

                using var req = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = JsonContent.Create(body)
                };
                req.Headers.Add("Authorization", "Bearer " + token);

                var resp = await http.SendAsync(req);

                if (!resp.IsSuccessStatusCode)
                {
                    var body2 = await resp.Content.ReadAsStringAsync();
                    // A 402 lets the server name a specific code through ReadErrorCode, with
                    // QuotaExceeded as the fallback. Any status not listed becomes UpstreamError,
                    // and the raw body is kept as ErrorMessage in every case.
                    var errCode = resp.StatusCode switch
                    {
                        System.Net.HttpStatusCode.Unauthorized        => "InvalidLicense",
                        System.Net.HttpStatusCode.TooManyRequests     => "RateLimited",
                        System.Net.HttpStatusCode.ServiceUnavailable  => "NotConfigured",
                        System.Net.HttpStatusCode.PaymentRequired     => ReadErrorCode(body2) ?? "QuotaExceeded",
                        _                                             => "UpstreamError",
                    };
                    return new AiSendResult { Ok = false, Tier = tier.Tier, Model = tier.Model,
                                              ErrorCode = errCode, ErrorMessage = body2 };
                }

                var doc  = await resp.Content.ReadFromJsonAsync<JsonElement>();
                // A missing or null reply gives empty text rather than a failure.
                var text = doc.TryGetProperty("reply", out var r) ? r.GetString() ?? string.Empty : string.Empty;

                // Usage fields default to 0 when absent. A present value that is not a 32-bit
                // integer throws, and the general catch reports it as UpstreamError.
                int inTok = 0, outTok = 0, cacheRead = 0, cacheCreate = 0;
                if (doc.TryGetProperty("usage", out var u))
                {
                    if (u.TryGetProperty("inputTokens",         out var v)) inTok       = v.GetInt32();
                    if (u.TryGetProperty("outputTokens",        out v))     outTok      = v.GetInt32();
                    if (u.TryGetProperty("cacheReadTokens",     out v))     cacheRead   = v.GetInt32();
                    if (u.TryGetProperty("cacheCreationTokens", out v))     cacheCreate = v.GetInt32();
                }

                // Input is reported as the billable amount computed from the raw, cache-read and
                // cache-creation counts, narrowed to int; output is passed through as reported.
                var billableInput = AiBilling.BillableInput(inTok, cacheRead, cacheCreate);

                return new AiSendResult
                {
                    Ok = true, ReplyText = text,
                    Tier = tier.Tier, Model = tier.Model,
                    InputTokensUsed = (int)billableInput, OutputTokensUsed = outTok
                };
            }
            catch (HttpRequestException hex)
            {
                // HttpRequestException, raised for connection failures, maps to NoInternet. A
                // timeout raises a different exception and ends up in the general catch.
                return new AiSendResult
                {
                    Ok = false, Tier = tier.Tier, Model = tier.Model,
                    ErrorCode = "NoInternet", ErrorMessage = hex.Message
                };
            }
            catch (Exception ex)
            {
                return new AiSendResult
                {
                    Ok = false, Tier = tier.Tier, Model = tier.Model,
                    ErrorCode = "UpstreamError", ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Tuple elements are fields, which System.Text.Json skips by default. Each pair is
        /// therefore copied into an anonymous object whose role and content properties serialize by
        /// name.
        /// </summary>
        private static object[] BuildMessages(IReadOnlyList<(string role, string content)> messages)
        {
            var arr = new object[messages.Count];
            for (int i = 0; i < messages.Count; i++)
                arr[i] = new { role = messages[i].role, content = messages[i].content };
            return arr;
        }

        private static long TokensRemaining(long used, int quota) => Math.Max(0, quota - used);

        private static DateTime MonthStart(DateTime t) => new DateTime(t.Year, t.Month, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A zero-usage wallet spanning the current calendar month; it is not saved here.
        /// </summary>
        private static UserAiWallet NewMonthlyWallet(string userId, string companyId, DateTime now) => new UserAiWallet
        {
            UserId = userId, CompanyId = companyId,
            PeriodStart = MonthStart(now), PeriodEnd = MonthStart(now).AddMonths(1),
            UpdatedAt = now
        };

        /// <summary>
        /// Charges a completed request against the stored wallet and logs a Usage transaction on
        /// the same connection. Input and output are charged separately, each through
        /// ConsumeBuckets.
        /// </summary>
        private async Task ChargeAndRecordAsync(
            string userId, string companyId, AiTierConfig tier,
            int inputBilled, int outputBilled, int cacheRead, int cacheCreate)
        {
            await using var conn = DataLite.CreateAuthConnection();
            await conn.OpenAsync();

            var wallet = await ReadWalletAsync(conn, userId)
                         ?? NewMonthlyWallet(userId, companyId, DateTime.UtcNow);

            long mIn = wallet.MonthlyInputTokensUsed, xIn = wallet.ExtraInputTokens;
            ConsumeBuckets(ref mIn, ref xIn, tier.MonthlyInputTokenQuota, inputBilled);
            wallet.MonthlyInputTokensUsed = mIn; wallet.ExtraInputTokens = xIn;

            long mOut = wallet.MonthlyOutputTokensUsed, xOut = wallet.ExtraOutputTokens;
            ConsumeBuckets(ref mOut, ref xOut, tier.MonthlyOutputTokenQuota, outputBilled);
            wallet.MonthlyOutputTokensUsed = mOut; wallet.ExtraOutputTokens = xOut;

            wallet.UpdatedAt = DateTime.UtcNow;
            await UpsertWalletAsync(conn, wallet);

            await InsertTransactionAsync(conn, new AiTokenTransaction
            {
                UserId = userId, CompanyId = companyId,
                TransactionType = "Usage", Model = tier.Model,
                InputTokens = inputBilled, OutputTokens = outputBilled,
                CacheReadTokens = cacheRead, CacheCreationTokens = cacheCreate,
            });
        }

        /// <summary>
        /// Spends from the monthly quota first and takes only the overflow from the extra balance,
        /// which never goes below zero. Example: quota 1000, used 900, extra 500, amount 300. Then
        /// 100 comes from the quota, making used 1000, and the other 200 leaves extra at 300. A
        /// zero or negative amount changes nothing.
        /// </summary>
        private static void ConsumeBuckets(
            ref long monthlyUsed, ref long extraBalance, int monthlyQuota, int amount)
        {
            if (amount <= 0) return;
            long fromMonthly = Math.Max(0, monthlyQuota - monthlyUsed);
            long useMonthly  = Math.Min(amount, fromMonthly);
            monthlyUsed += useMonthly;
            long remaining = amount - useMonthly;
            if (remaining > 0) extraBalance = Math.Max(0, extraBalance - remaining);
        }

        /// <summary>
        /// Returns null when the user has no row. Dates are stored as round-trip "o" strings and
        /// parsed with RoundtripKind, so a UTC value comes back as UTC.
        /// </summary>
        private static async Task<UserAiWallet?> ReadWalletAsync(SqliteConnection conn, string userId)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
                SELECT UserId,CompanyId,PeriodStart,PeriodEnd,
                       MonthlyInputTokensUsed,MonthlyOutputTokensUsed,
                       ExtraInputTokens,ExtraOutputTokens,UpdatedAt
                FROM UserAiWallets WHERE UserId=@u";
            cmd.Parameters.AddWithValue("@u", userId);
            await using var r = await cmd.ExecuteReaderAsync();
            if (!await r.ReadAsync()) return null;
            return new UserAiWallet
            {
                UserId = r.GetString(0), CompanyId = r.GetString(1),
                PeriodStart = DateTime.Parse(r.GetString(2), null, System.Globalization.DateTimeStyles.RoundtripKind),
                PeriodEnd = DateTime.Parse(r.GetString(3), null, System.Globalization.DateTimeStyles.RoundtripKind),
                MonthlyInputTokensUsed = r.GetInt64(4), MonthlyOutputTokensUsed = r.GetInt64(5),
                ExtraInputTokens = r.GetInt64(6), ExtraOutputTokens = r.GetInt64(7),
                UpdatedAt = DateTime.Parse(r.GetString(8), null, System.Globalization.DateTimeStyles.RoundtripKind)
            };
        }

        /// <summary>
        /// ON CONFLICT(UserId) needs a unique key on UserId and replaces every column, so the
        /// caller must pass a fully filled wallet.
        /// </summary>
        private static async Task UpsertWalletAsync(SqliteConnection conn, UserAiWallet w)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
                INSERT INTO UserAiWallets (UserId,CompanyId,PeriodStart,PeriodEnd,MonthlyInputTokensUsed,MonthlyOutputTokensUsed,ExtraInputTokens,ExtraOutputTokens,UpdatedAt)
                                VALUES (@u,@c,@ps,@pe,@mi,@mo,@xi,@xo,@up)
                                ON CONFLICT(UserId) DO UPDATE SET
                                  CompanyId=excluded.CompanyId,
                                  PeriodStart=excluded.PeriodStart,
                                  PeriodEnd=excluded.PeriodEnd,
                                  MonthlyInputTokensUsed=excluded.MonthlyInputTokensUsed,
                                  MonthlyOutputTokensUsed=excluded.MonthlyOutputTokensUsed,
                                  ExtraInputTokens=excluded.ExtraInputTokens,
                                  ExtraOutputTokens=excluded.ExtraOutputTokens,
                                  UpdatedAt=excluded.UpdatedAt";
            cmd.Parameters.AddWithValue("@u",  w.UserId);
            cmd.Parameters.AddWithValue("@c",  w.CompanyId);
            cmd.Parameters.AddWithValue("@ps", w.PeriodStart.ToString("o"));
            cmd.Parameters.AddWithValue("@pe", w.PeriodEnd.ToString("o"));
            cmd.Parameters.AddWithValue("@mi", w.MonthlyInputTokensUsed);
            cmd.Parameters.AddWithValue("@mo", w.MonthlyOutputTokensUsed);
            cmd.Parameters.AddWithValue("@xi", w.ExtraInputTokens);
            cmd.Parameters.AddWithValue("@xo", w.ExtraOutputTokens);
            cmd.Parameters.AddWithValue("@up", w.UpdatedAt.ToString("o"));
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// A null model, cost, package code or external reference is written as SQL NULL;
        /// TransactionId and CreatedAt are taken from the object as given.
        /// </summary>
        private static async Task InsertTransactionAsync(SqliteConnection conn, AiTokenTransaction t)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"INSERT INTO AiTokenTransactions
                (TransactionId,UserId,CompanyId,TransactionType,Model,InputTokens,OutputTokens,CacheReadTokens,CacheCreationTokens,CostUsd,PackageCode,ExternalRef,CreatedAt)
                VALUES (@id,@u,@c,@tt,@m,@i,@o,@cr,@cc,@cost,@pkg,@ext,@at)";
            cmd.Parameters.AddWithValue("@id",   t.TransactionId);
            cmd.Parameters.AddWithValue("@u",    t.UserId);
            cmd.Parameters.AddWithValue("@c",    t.CompanyId);
            cmd.Parameters.AddWithValue("@tt",   t.TransactionType);
            cmd.Parameters.AddWithValue("@m",    (object?)t.Model    ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@i",    t.InputTokens);
            cmd.Parameters.AddWithValue("@o",    t.OutputTokens);
            cmd.Parameters.AddWithValue("@cr",   t.CacheReadTokens);
            cmd.Parameters.AddWithValue("@cc",   t.CacheCreationTokens);
            cmd.Parameters.AddWithValue("@cost", t.CostUsd ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@pkg",  (object?)t.PackageCode  ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ext",  (object?)t.ExternalRef  ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@at",   t.CreatedAt.ToString("o"));
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Gives 0 when the property is missing or is not an integer that fits in a long.
        /// </summary>
        private static long Num(JsonElement doc, string name)
            => doc.TryGetProperty(name, out var v) && v.TryGetInt64(out var n) ? n : 0;

        private sealed class ServerUsage
        {
            public long     InputUsed  { get; set; }
            public long     OutputUsed { get; set; }
            public long     ExtraInput  { get; set; }
            public long     ExtraOutput { get; set; } 
            public DateTime PeriodEnd  { get; set; }
        }
    }
}
