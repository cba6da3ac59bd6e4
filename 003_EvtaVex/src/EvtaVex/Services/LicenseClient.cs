/*
 * Links this device to a license on a remote licensing server through a browser sign-in that
 * returns an authorization code, guarded by a random state value and a PKCE verifier/challenge
 * pair. LinkAsync receives the code through WebAuthenticator, or on Windows through a loopback
 * HTTP listener, then exchanges it for a JWT. It fetches the first signing key from the server's
 * JWKS and stores it with the JWT and the owner's details. A device fingerprint is created once
 * and kept in storage. The migration, consent and unlink calls read the stored JWT's jti claim as
 * the license id and send it with that fingerprint, so they depend on an earlier successful link.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.ApplicationModel;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services;

namespace EvtaVex.Services
{
    /// <summary>Native cihaz ↔ Alsanex lisans bağlama.</summary>
    public sealed class LicenseClient : ILicenseLinkService
    {
        private readonly IConfiguration _config;
        private readonly IStorageService _storage;
        /// <summary>
        /// Storage key for the device fingerprint; GetOrCreateDeviceFpAsync writes it once and
        /// every license call reads it back.
        /// </summary>
        private const string DeviceFpKey = "alsanex.device.fp";
        public LicenseClient(IConfiguration config, IStorageService storage) { _config = config; _storage = storage; }
        /// <summary>WebAuthenticator on every platform except Windows; Windows uses a loopback listener.</summary>
        private static bool UseWebAuthenticator => !OperatingSystem.IsWindows();

        public bool CanLink => true;
        /// <summary>
        /// Trailing slashes are trimmed so appended paths such as /api/... don't produce a double
        /// slash.
        /// </summary>
        private string BaseUrl => (_config["Licensing:BaseUrl"] ?? "https://www.licensing.example").TrimEnd('/');
        private string Product => _config["Licensing:Product"] ?? "logistic";
        /// <summary>
        /// Checks run in order, so Windows is tested first; Mac Catalyst and macOS both map to
        /// "mac", and any other OS sends "unknown".
        /// </summary>
        private static string CurrentPlatform =>
            OperatingSystem.IsWindows() ? "windows" :
            OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS() ? "mac" :
            OperatingSystem.IsIOS() ? "ios" :
            OperatingSystem.IsAndroid() ? "android" : "unknown";

        /// <summary>
        /// Every failure, including exceptions, comes back as an unsuccessful LinkResult with a
        /// message; the license JWT, key and owner are written only after the code exchange and key
        /// fetch have both succeeded.
        /// </summary>
        public async Task<LinkResult> LinkAsync()
        {
            try
            {
                // Read or created before the browser step, so the same value goes into both the
                // authorize URL and the token exchange.
                var deviceFp = await GetOrCreateDeviceFpAsync();
                // The verifier stays local until the token request; only its challenge travels in
                // the authorize URL.
                var (verifier, challenge) = CreatePkce();
                // 16 random bytes become a 22-character base64url state that the callback must
                // echo back unchanged.
                var state = Base64Url(RandomNumberGenerator.GetBytes(16));
                var culture = LanguageService.MapToSupported(CultureInfo.CurrentUICulture.Name);
                string? code, cbError;
                // The URL is built through a delegate because the redirect URI differs by flow:
                // the fixed custom-scheme callback, or a loopback address whose port is known only
                // after a free one is picked.
                if (UseWebAuthenticator)
                    (code, cbError) = await GetCodeViaWebAuthenticatorAsync(r => BuildAuthorizeUrl(deviceFp, r, state, challenge, culture), state);
                else
                    (code, cbError) = await GetCodeViaLoopbackAsync(r => BuildAuthorizeUrl(deviceFp, r, state, challenge, culture), state);
                // A callback error such as a state mismatch, cancellation or timeout is returned
                // as-is, before the missing-code check.
                if (cbError != null) return new LinkResult(false, cbError);
                if (string.IsNullOrEmpty(code)) return new LinkResult(false, "Yetkilendirme kodu alınamadı.");

                // This client serves both the token exchange and the JWKS fetch and is disposed
                // when LinkAsync returns.
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                // The plain PKCE verifier is sent here with the one-time code and the fingerprint.
                var tokenResp = await http.PostAsJsonAsync(BaseUrl + "/api/app-link/token", new { code, code_verifier = verifier, device_fp = deviceFp });
                if (!tokenResp.IsSuccessStatusCode)
                    return new LinkResult(false, $"Token değişimi başarısız ({(int)tokenResp.StatusCode}).");
                var tokenJson = await tokenResp.Content.ReadFromJsonAsync<JsonElement>();
                // GetProperty throws if jwt is absent; the outer catch turns that into a failed
                // result carrying the exception message.
                var jwt = tokenJson.GetProperty("jwt").GetString();
                if (string.IsNullOrEmpty(jwt)) return new LinkResult(false, "Geçersiz lisans yanıtı.");

                // A missing or empty keys array yields null, and the link fails before anything is
                // stored.
                var jwk = await FetchJwkAsync(http);
                if (string.IsNullOrEmpty(jwk)) return new LinkResult(false, "Doğrulama anahtarı alınamadı.");

                // Email falls back to an empty string so the owner comparison below works with a
                // non-null value; first and last names may stay null.
                var owner = new LinkedOwner(GetStr(tokenJson, "email") ?? string.Empty, GetStr(tokenJson, "firstName"), GetStr(tokenJson, "lastName"));
                // A link to another owner first moves the previous account's local data aside.
                var result = new LinkResult(true);
                // The stored owner is read before it is overwritten, so the comparison sees the
                // old account.
                var prevJson = await _storage.GetAsync("alsanex.license.owner");
                var prev = string.IsNullOrEmpty(prevJson) ? null : JsonSerializer.Deserialize<LinkedOwner>(prevJson);
                if (prev != null && !string.Equals(prev.Email, owner.Email, StringComparison.OrdinalIgnoreCase))
                {
                    result = result with { OwnerChanged = true, PreviousOwnerEmail = prev.Email };
                    // An archive failure is recorded on the result rather than aborting, so the
                    // link still succeeds and the new credentials are stored.
                    try { result = result with { ArchivedPath = LocalAccountArchive.Archive(prev.Email, DateTime.UtcNow) }; }
                    catch (Exception ex) { result = result with { ArchiveError = ex.Message }; }
                }
                await _storage.SetAsync("alsanex.license.jwt", jwt);
                await _storage.SetAsync("alsanex.license.jwk", jwk);
                await _storage.SetAsync("alsanex.license.owner", JsonSerializer.Serialize(owner));
                return result;
            }
            catch (Exception ex) { return new LinkResult(false, ex.Message); }
        }

        private string BuildAuthorizeUrl(string deviceFp, string redirectUri, string state, string challenge, string culture) =>
            $"{BaseUrl}/app-link/authorize?product={Uri.EscapeDataString(Product)}" +
            $"&platform={Uri.EscapeDataString(CurrentPlatform)}" +
            $"&device_fp={Uri.EscapeDataString(deviceFp)}" +
            $"&device_name={Uri.EscapeDataString(Environment.MachineName)}" +
            $"&redirect_uri={Uri.EscapeDataString(redirectUri)}" +
            $"&state={Uri.EscapeDataString(state)}" +
            $"&code_challenge={Uri.EscapeDataString(challenge)}" +
            $"&culture={Uri.EscapeDataString(culture)}";

        /// <summary>Özel veritabanı geçişinin tamamlandığını sunucuya bildirir; dönen yeni JWT'yi saklar ve
        /// veri token'ını temizler.</summary>
        public async Task<LinkResult> CompleteCustomDbMigrationAsync()
        {
            var jwt = await _storage.GetAsync("alsanex.license.jwt");
            var deviceFp = await _storage.GetAsync(DeviceFpKey);
            // Without a readable jti or a stored fingerprint the call returns NO_LICENSE without
            // contacting the server.
            var licenseId = string.IsNullOrEmpty(jwt) ? null : ExtractLicenseId(jwt);
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(deviceFp))
                return new LinkResult(false, "NO_LICENSE");
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                // Unlike PostLicenseAsync, this body has no consent field.
                var resp = await http.PostAsJsonAsync(BaseUrl + "/api/license/custom-db/complete",
                    new { licenseId, deviceFp });
                if (!resp.IsSuccessStatusCode)
                    return new LinkResult(false, $"HTTP_{(int)resp.StatusCode}");
                // Reading a replacement JWT is best-effort: a non-JSON body or one without a
                // string jwt leaves the stored JWT in place and the call still succeeds.
                try
                {
                    var dbResp = await resp.Content.ReadFromJsonAsync<JsonElement>();
                    if (dbResp.ValueKind == JsonValueKind.Object && dbResp.TryGetProperty("jwt", out var jwtProp)
                        && jwtProp.ValueKind == JsonValueKind.String)
                    {
                        var newJwt = jwtProp.GetString();
                        if (!string.IsNullOrEmpty(newJwt))
                            await _storage.SetAsync("alsanex.license.jwt", newJwt);
                    }
                }
                catch { }
                // After a successful server call the data token and its expiry are removed, so
                // none from before the migration stays stored.
                await _storage.RemoveAsync("alsanex.data.token");
                await _storage.RemoveAsync("alsanex.data.token.exp");
                return new LinkResult(true);
            }
            catch (Exception ex) { return new LinkResult(false, ex.Message); }
        }

        /// <summary>Buluta taşımanın tamamlandığını sunucuya bildirir; dönen yeni JWT'yi saklar ve veri token'ını temizler.</summary>
        public async Task<LinkResult> CompleteCloudMigrationAsync()
        {
            // On a missing or unparsable body, Body is default with ValueKind Undefined; the
            // ValueKind check below keeps GetStr from throwing on it.
            var (result, body) = await PostLicenseAsync("/api/license/cloud-migration/complete", null);
            if (!result.Success) return result;
            if (body.ValueKind == JsonValueKind.Object && GetStr(body, "jwt") is { Length: > 0 } newJwt)
                await _storage.SetAsync("alsanex.license.jwt", newJwt);
            await _storage.RemoveAsync("alsanex.data.token");
            await _storage.RemoveAsync("alsanex.data.token.exp");
            return result;
        }

        /// <summary>Kullanıcının veritabanı geçişi uyarısını onayladığını (metin sürümü, hedef) sunucuya kaydeder.</summary>
        public async Task<LinkResult> RecordCutoverConsentAsync(string textVersion, string provider)
            => (await PostLicenseAsync("/api/license/cutover-consent", new { textVersion, provider })).Result;

        /// <summary>Lisans kimliği ve cihaz parmak iziyle lisans sunucusuna POST eder; yanıt gövdesini döndürür.</summary>
        private async Task<(LinkResult Result, JsonElement Body)> PostLicenseAsync(string path, object? extra)
        {
            // Same precondition as the custom database call, then a JSON body of licenseId,
            // deviceFp and consent, where consent is the extra object or null.
            var jwt = await _storage.GetAsync("alsanex.license.jwt");
            var deviceFp = await _storage.GetAsync(DeviceFpKey);
            var licenseId = string.IsNullOrEmpty(jwt) ? null : ExtractLicenseId(jwt);
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(deviceFp))
                return (new LinkResult(false, "NO_LICENSE"), default);
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                var resp = await http.PostAsJsonAsync(BaseUrl + path, new { licenseId, deviceFp, consent = extra });
                if (!resp.IsSuccessStatusCode)
                    return (new LinkResult(false, $"HTTP_{(int)resp.StatusCode}"), default);
                // A success with an unreadable body still reports Success true, with Body left at
                // default.
                JsonElement body = default;
                try { body = await resp.Content.ReadFromJsonAsync<JsonElement>(); } catch { }
                return (new LinkResult(true), body);
            }
            catch (Exception ex) { return (new LinkResult(false, ex.Message), default); }
        }

        /// <summary>JWT payload'tan <c>jti</c> claim'ini okur.</summary>
        private static string? ExtractLicenseId(string jwt)
        {
            try
            {
                // Only the payload, the second dot-separated segment, is decoded; fewer than two
                // segments yields null.
                var parts = jwt.Split('.');
                if (parts.Length < 2) return null;
                // Base64url back to base64: swap the URL-safe characters, then pad. Length mod 4
                // of 2 gets "==", 3 gets "=", so a 22-character segment becomes 24; a remainder of
                // 1 makes FromBase64String throw, which the catch turns into null.
                var b64 = parts[1].Replace('-', '+').Replace('_', '/');
                switch (b64.Length % 4) { case 2: b64 += "=="; break; case 3: b64 += "="; break; }
                var bytes = Convert.FromBase64String(b64);
                using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(bytes));
                // A missing jti returns null; a non-string jti makes GetString throw and also ends
                // as null.
                return doc.RootElement.TryGetProperty("jti", out var jti) ? jti.GetString() : null;
            }
            catch { return null; }
        }

        public async Task UnlinkAsync()
        {
            try
            {
                // Server deactivation is tried only when a license id and fingerprint exist; its
                // errors are ignored so the local removal below still runs.
                var jwt = await _storage.GetAsync("alsanex.license.jwt");
                var deviceFp = await _storage.GetAsync(DeviceFpKey);
                var licenseId = string.IsNullOrEmpty(jwt) ? null : ExtractLicenseId(jwt);
                if (!string.IsNullOrEmpty(licenseId) && !string.IsNullOrEmpty(deviceFp))
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                    await http.PostAsJsonAsync(BaseUrl + "/api/license/deactivate", new { licenseId, deviceFp });
                }
            }
            catch { /* lokal temizle devam */ }
            // The license JWT, key, owner and data token keys are cleared, but the device
            // fingerprint is kept, so a later link reuses it.
            await _storage.RemoveAsync("alsanex.license.jwt");
            await _storage.RemoveAsync("alsanex.license.jwk");
            await _storage.RemoveAsync("alsanex.license.owner");
            await _storage.RemoveAsync("alsanex.data.token");
            await _storage.RemoveAsync("alsanex.data.token.exp");
        }

        /// <summary>
        /// Returns null for a missing property or a non-string value; the element must be an
        /// object, since TryGetProperty throws otherwise.
        /// </summary>
        private static string? GetStr(JsonElement obj, string name) =>
            obj.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;

        private async Task<string?> FetchJwkAsync(HttpClient http)
        {
            // Uses the caller's client, so LinkAsync's 30-second timeout applies here.
            var resp = await http.GetAsync(BaseUrl + "/.well-known/license-jwks.json");
            if (!resp.IsSuccessStatusCode) return null;
            var jwks = await resp.Content.ReadFromJsonAsync<JsonElement>();
            if (!jwks.TryGetProperty("keys", out var keys) || keys.GetArrayLength() == 0) return null;
            // The first key's exact JSON text is what LinkAsync stores.
            return keys[0].GetRawText();
        }

        /// <summary>
        /// Passed both as the redirect_uri in the authorize URL and as the callback
        /// WebAuthenticator waits for.
        /// </summary>
        private const string CallbackUrl = "evtavex://applink-callback";

        /// <summary>Non-Windows native flow: WebAuthenticator with the
        /// evtavex:// callback URL.</summary>
        private static async Task<(string? code, string? error)> GetCodeViaWebAuthenticatorAsync(
            Func<string, string> buildAuthorizeUrl, string state)
        {
            // User cancellation surfaces as TaskCanceledException and becomes a cancelled message;
            // other exceptions reach LinkAsync's catch.
            try
            {
                var authUrl = buildAuthorizeUrl(CallbackUrl);
                var result = await WebAuthenticator.Default.AuthenticateAsync(
                    new WebAuthenticatorOptions { Url = new Uri(authUrl), CallbackUrl = new Uri(CallbackUrl) });
                // A missing state leaves cbState null and fails like a wrong value; code is read
                // only after state matches and may be null, which LinkAsync reports as no code.
                result.Properties.TryGetValue("state", out var cbState);
                if (cbState != state) return (null, "Güvenlik doğrulaması başarısız (state).");
                result.Properties.TryGetValue("code", out var code);
                return (code, null);
            }
            catch (TaskCanceledException) { return (null, "Bağlama iptal edildi."); }
        }

        /// <summary>Windows loopback HTTP listener flow.</summary>
        private static async Task<(string? code, string? error)> GetCodeViaLoopbackAsync(
            Func<string, string> buildAuthorizeUrl, string state)
        {
            // The port is chosen before binding, and the same port goes into the redirect URI so
            // the browser's redirect reaches this listener.
            var port = GetFreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The browser opens only after the listener has started, so the redirect cannot arrive
            // before anything is listening.
            await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(new Uri(buildAuthorizeUrl($"http://127.0.0.1:{port}/callback")));
            // Only the first request is taken, raced against a 3-minute delay; on timeout the
            // method returns an error and the listener is disposed.
            var ctxTask = listener.GetContextAsync();
            if (await Task.WhenAny(ctxTask, Task.Delay(TimeSpan.FromMinutes(3))) != ctxTask)
                return (null, "Bağlama zaman aşımına uğradı.");
            var ctx = await ctxTask;
            // Missing query parameters read as null, and a null state fails the comparison.
            var code = ctx.Request.QueryString["code"];
            var returnedState = ctx.Request.QueryString["state"];
            // The closing page is written before the state check, so the browser tab gets a
            // response even when the link then fails.
            await WriteBrowserResponseAsync(ctx);
            if (returnedState != state) return (null, "Güvenlik doğrulaması başarısız (state).");
            return (code, null);
        }

        /// <summary>
        /// Created once as a 32-hex-digit GUID (format N, no dashes) and reused on every later
        /// call, including after unlink.
        /// </summary>
        private async Task<string> GetOrCreateDeviceFpAsync()
        {
            var existing = await _storage.GetAsync(DeviceFpKey);
            if (!string.IsNullOrEmpty(existing)) return existing;
            var fp = Guid.NewGuid().ToString("N");
            await _storage.SetAsync(DeviceFpKey, fp);
            return fp;
        }

        private static (string Verifier, string Challenge) CreatePkce()
        {
            // 32 random bytes give a 43-character verifier; the challenge is base64url of SHA-256
            // over the verifier's ASCII bytes, the S256 transform.
            var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
            var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            return (verifier, challenge);
        }

        /// <summary>
        /// Padding removed, "+" becomes "-" and "/" becomes "_"; e.g. 32 bytes encode to 44
        /// characters with one "=", leaving 43.
        /// </summary>
        private static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>Boş bir loopback port döner.</summary>
        private static int GetFreePort()
        {
            // Port 0 lets the OS assign an unused port, which is read back and released so the
            // HttpListener can bind it.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Tarayıcıya kapatma sayfası döner.</summary>
        private static async Task WriteBrowserResponseAsync(HttpListenerContext ctx)
        {
            // The logo image hides itself if it fails to load, leaving the text heading.
            var html =
                "<html><head><meta charset='utf-8'></head><body style='font-family:sans-serif;text-align:center;padding-top:60px'>" +
                "<div style='display:inline-flex;align-items:center;gap:10px'>" +
                "<img src='https://www.licensing.example/images/logo.png' alt='Alsanex' style='height:36px;width:auto' onerror=\"this.style.display='none'\">" +
                "<h3 style='margin:0'>Alsanex</h3></div>" +
                "<p>Cihaz bağlandı. Bu sekmeyi kapatabilirsiniz.</p></body></html>";
            var buf = Encoding.UTF8.GetBytes(html);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            // Length comes from the encoded byte count, not the string length, because the page
            // text contains non-ASCII characters.
            ctx.Response.ContentLength64 = buf.Length;
            await ctx.Response.OutputStream.WriteAsync(buf);
            ctx.Response.Close();
        }
    }
}
