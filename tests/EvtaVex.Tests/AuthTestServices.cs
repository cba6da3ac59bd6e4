using EvtaVex.Shared.Data;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Licensing;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>
/// The services the sign-in pages inject, on a fresh data folder. Stands in for the app's
/// registration (MauiProgram) until that comes; then the tests take it from there instead.
/// </summary>
public static class AuthTestServices
{
    public static MemoryStorage Register(IServiceCollection services)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Licensing:BaseUrl"] = "http://127.0.0.1:9"
        }).Build();
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(config, Directory.CreateTempSubdirectory("evtavex-auth-").FullName));

        var storage = new MemoryStorage();
        services.AddSingleton<IConfiguration>(config);
        services.AddSingleton<IStorageService>(storage);
        services.AddSingleton<IFormFactor, DesktopFormFactor>();
        services.AddSingleton<ILicenseLinkService, NoLicenseLink>();
        services.AddSingleton<LicenseVerifier>();
        services.AddScoped<IEntitlement, EntitlementService>();
        services.AddScoped<ISeatSecretClient, SeatSecretClient>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<AppAuthStateProvider>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<AppAuthStateProvider>());
        services.AddAuthorizationCore();
        services.AddLogging();
        return storage;
    }

    /// <summary>Device storage kept in memory.</summary>
    public sealed class MemoryStorage : IStorageService
    {
        public Dictionary<string, string> Values { get; } = new();
        public Task<string?> GetAsync(string key) => Task.FromResult(Values.GetValueOrDefault(key));
        public Task SetAsync(string key, string value) { Values[key] = value; return Task.CompletedTask; }
        public Task RemoveAsync(string key) { Values.Remove(key); return Task.CompletedTask; }
    }

    private sealed class DesktopFormFactor : IFormFactor
    {
        public string GetFormFactor() => "Desktop";
        public string GetPlatform() => "Linux";
    }

    /// <summary>A device that cannot link an account.</summary>
    private sealed class NoLicenseLink : ILicenseLinkService
    {
        public bool CanLink => false;
        public Task<LinkResult> LinkAsync() => Task.FromResult(new LinkResult(false));
        public Task UnlinkAsync() => Task.CompletedTask;
        public Task<LinkResult> CompleteCustomDbMigrationAsync() => Task.FromResult(new LinkResult(false));
        public Task<LinkResult> CompleteCloudMigrationAsync() => Task.FromResult(new LinkResult(false));
        public Task<LinkResult> RecordCutoverConsentAsync(string textVersion, string provider) => Task.FromResult(new LinkResult(false));
    }
}
