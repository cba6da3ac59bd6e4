using Bunit;
using EvtaVex.Shared.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace EvtaVex.Tests;

/// <summary>
/// What the start does, on a fresh data folder: the app's settings, DatabaseConfig.Initialize, and
/// the app's own registration (MauiProgram.RegisterServices) in a bUnit context.
/// </summary>
public static class TestHost
{
    public static IConfiguration Start(Dictionary<string, string?>? settings = null)
    {
        var dir = Directory.CreateTempSubdirectory("evtavex-app-").FullName;
        FileSystem.AppDataDirectory = dir;
        var config = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(settings ?? new())
            .Build();
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(config, dir));
        return config;
    }

    public static BunitContext NewContext(IConfiguration config)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        MauiProgram.RegisterServices(ctx.Services, config);
        // bUnit puts a placeholder in front of the authorization service that AuthorizeView asks.
        ctx.Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        return ctx;
    }
}
