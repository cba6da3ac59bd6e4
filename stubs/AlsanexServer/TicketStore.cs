// Part of the stand-in for the maker's server (see Program.cs): keeps the support tickets it
// receives, one folder per ticket with ticket.json and the attachment beside it.
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace AlsanexServer;

public sealed class TicketStore
{
    public const long MaxAttachmentBytes = 5 * 1024 * 1024;

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    private readonly string _folder;

    public TicketStore(string folder)
    {
        _folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(_folder);
    }

    /// <summary>Stores the ticket (and its attachment, if any) and returns its new id.</summary>
    public async Task<string> SaveAsync(string type, string topic, string message, string email, IFormFile? attachment)
    {
        var id = Guid.NewGuid().ToString("N");
        var dir = Directory.CreateDirectory(Path.Combine(_folder, id)).FullName;

        object? attachmentInfo = null;
        if (attachment != null)
        {
            var fileName = Path.GetFileName(attachment.FileName);
            var ext = new string(Path.GetExtension(fileName).Where(char.IsAsciiLetterOrDigit).ToArray());
            var path = Path.Combine(dir, ext.Length == 0 ? "attachment" : "attachment." + ext);
            await using (var target = File.Create(path))
                await attachment.CopyToAsync(target);
            string sha256;
            await using (var stored = File.OpenRead(path))
                sha256 = Convert.ToHexStringLower(await SHA256.HashDataAsync(stored));
            attachmentInfo = new { fileName, contentType = attachment.ContentType, size = attachment.Length, sha256 };
        }

        var ticket = new
        {
            id,
            status = "received",
            receivedAt = DateTime.UtcNow,
            type,
            topic,
            message,
            email,
            attachment = attachmentInfo
        };
        await File.WriteAllTextAsync(Path.Combine(dir, "ticket.json"), JsonSerializer.Serialize(ticket, Json));
        return id;
    }

    /// <summary>The stored ticket.json, or null when no ticket has this id.</summary>
    public async Task<string?> ReadAsync(string id)
    {
        // Ids are 32 hex digits, so nothing else can reach outside the folder.
        if (!Guid.TryParseExact(id, "N", out _)) return null;
        var path = Path.Combine(_folder, id.ToLowerInvariant(), "ticket.json");
        return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
    }
}
