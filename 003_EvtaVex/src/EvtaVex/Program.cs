using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using EvtaVex;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui.Storage;

// The start: what MAUI's App/MainPage would do, as a web host whose page shows the same Routes.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

var dataDirectory = builder.Configuration["App:DataDirectory"];
if (!string.IsNullOrWhiteSpace(dataDirectory)) FileSystem.AppDataDirectory = dataDirectory;

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddScoped<Microsoft.AspNetCore.Components.Server.Circuits.CircuitHandler, CircuitCulture>();
MauiProgram.RegisterServices(builder.Services, builder.Configuration);

var app = builder.Build();

DatabaseConfig.Initialize(builder.Configuration, FileSystem.AppDataDirectory);
// MySQL tables carry the licence's tenant id; SQLite ones carry none (DataLite.TenantResolver).
var entitlement = app.Services.GetRequiredService<IEntitlement>();
DataLite.LicenceTenantResolver = () => entitlement.GetAsync().GetAwaiter().GetResult().TenantId;
// The cloud data API is asked for the signed-in user's company (the company_id of the access token).
var storage = app.Services.GetRequiredService<IStorageService>();
DataApiHttp.CompanyResolver = () => storage.GetAsync("auth_token").GetAwaiter().GetResult() is { Length: > 0 } token
    ? new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == "company_id")?.Value
    : null;
Localizer.SetCultureResolver(CircuitCulture.Resolve);

app.MapStaticAssets();
app.UseStaticFiles();
// Bootstrap, Bootstrap Icons and the barcode decoder come from npm (node_modules), under /lib.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib",
});
// The browser's language is the device language of this host: en-US, tr-TR or es-ES.
app.UseRequestLocalization(new RequestLocalizationOptions()
    .SetDefaultCulture("en-US")
    .AddSupportedCultures("en-US", "tr-TR", "es-ES")
    .AddSupportedUICultures("en-US", "tr-TR", "es-ES"));
app.UseRouting();
app.MapFiles();
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");
app.Run();
