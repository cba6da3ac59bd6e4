// Stand-in for the maker's (Alsanex) server at Licensing:BaseUrl: device linking, licence, seat
// secret, AI assistant proxy, cloud data API and support tickets, as the app's callers use them.
// It listens on 127.0.0.1 only, on the port of "Urls" (appsettings.json, or --urls).
//
// No licence can be had here, so every licence call is refused, in the shape its caller reads:
//   GET  /app-link/authorize?...               403 text/html page; no redirect to redirect_uri, so
//                                              the device's sign-in ends as one the user closed
//   POST /api/app-link/token                   403 {"error":"NO_LICENSE","message":"..."}
//   GET  /.well-known/license-jwks.json        403 {"error":"NO_LICENSE","message":"..."}
//   POST /api/license/custom-db/complete       403 {"error":"NO_LICENSE","message":"..."}
//   POST /api/license/deactivate               403 {"error":"NO_LICENSE","message":"..."}
//   POST /api/license/seat-secret              403 {"error":"NO_LICENSE","message":"..."}
//   GET  /api/assistant/usage                  401 {"error":"NO_LICENSE","message":"..."}
//   POST /api/assistant/chat                   401 {"error":"NO_LICENSE","message":"..."} (read as InvalidLicense)
//   any  /api/data/{**}                        403 {"error":"NO_LICENSE","message":"..."} (cloud data API, files)
//   any  /api/{**} (every other /api route:    403 {"error":"NO_LICENSE","message":"..."}
//        heartbeat, data token, consent, migrations, account deletion, data wipe, ...)
//
// Support tickets are stored in Support:TicketFolder (default: AlsanexServer/tickets under the
// user's local application data), one folder per ticket holding ticket.json and the attachment:
//   POST /api/support/tickets                  multipart form: type, topic, message, email, optional
//                                              file "attachment" (at most 5 MB)
//        200 {"id":"<32 hex>","status":"received"}
//        400 {"error":"FORM_REQUIRED"|"MESSAGE_REQUIRED"|"FILE_TOO_LARGE","message":"..."}
//   GET  /api/support/tickets/{id}             200 {"id","status","receivedAt","type","topic","message",
//                                              "email","attachment":null|{"fileName","contentType","size","sha256"}}
//        404 {"error":"NOT_FOUND","message":"..."}
using System.Net;
using AlsanexServer;

var builder = WebApplication.CreateBuilder(args);

// Whatever host "Urls" names, only the loopback address is bound, on the port it names.
builder.WebHost.UseUrls((builder.Configuration["urls"] ?? "http://127.0.0.1:5080")
    .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
    .Select(u => new Uri(u.Replace("://*", "://0.0.0.0").Replace("://+", "://0.0.0.0")).Port)
    .Distinct()
    .Select(port => $"http://{IPAddress.Loopback}:{port}")
    .ToArray());

var ticketFolder = builder.Configuration["Support:TicketFolder"];
if (string.IsNullOrWhiteSpace(ticketFolder))
    ticketFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AlsanexServer", "tickets");
builder.Services.AddSingleton(new TicketStore(ticketFolder));

var app = builder.Build();

const string RefusedText = "No licence can be issued or checked by this server.";
IResult Refused() => Results.Json(new { error = "NO_LICENSE", message = RefusedText }, statusCode: StatusCodes.Status403Forbidden);

app.MapGet("/app-link/authorize", () => Results.Content(
    "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Alsanex</title></head>" +
    "<body style=\"font-family:sans-serif;text-align:center;padding-top:60px\"><h3>Alsanex</h3>" +
    "<p>" + RefusedText + " This device cannot be linked. You can close this window.</p></body></html>",
    "text/html; charset=utf-8", statusCode: StatusCodes.Status403Forbidden));
app.MapPost("/api/app-link/token", Refused);
app.MapGet("/.well-known/license-jwks.json", Refused);
app.MapPost("/api/license/custom-db/complete", Refused);
app.MapPost("/api/license/deactivate", Refused);
app.MapPost("/api/license/seat-secret", Refused);
app.MapMethods("/api/assistant/{**rest}", ["GET", "POST"], () =>
    Results.Json(new { error = "NO_LICENSE", message = RefusedText }, statusCode: StatusCodes.Status401Unauthorized));
app.Map("/api/data/{**rest}", Refused);

app.MapPost("/api/support/tickets", async (HttpRequest request, TicketStore store) =>
{
    if (!request.HasFormContentType)
        return Results.BadRequest(new { error = "FORM_REQUIRED", message = "Send the ticket as a multipart form." });
    var form = await request.ReadFormAsync();
    var message = form["message"].ToString();
    if (string.IsNullOrWhiteSpace(message))
        return Results.BadRequest(new { error = "MESSAGE_REQUIRED", message = "The ticket has no message." });
    var file = form.Files.GetFile("attachment");
    if (file is { Length: > TicketStore.MaxAttachmentBytes })
        return Results.BadRequest(new { error = "FILE_TOO_LARGE", message = "The attachment is larger than 5 MB." });
    var id = await store.SaveAsync(form["type"].ToString(), form["topic"].ToString(), message, form["email"].ToString(), file);
    return Results.Ok(new { id, status = "received" });
});
app.MapGet("/api/support/tickets/{id}", async (string id, TicketStore store) =>
    await store.ReadAsync(id) is { } json
        ? Results.Text(json, "application/json; charset=utf-8")
        : Results.NotFound(new { error = "NOT_FOUND", message = "No ticket with this id." }));

app.Map("/api/{**rest}", Refused);

app.Run();
