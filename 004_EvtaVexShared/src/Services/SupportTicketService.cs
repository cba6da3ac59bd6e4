using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>Destek talebi (Yardım → Talep Oluştur).</summary>
public sealed class SupportTicket
{
    /// <summary>"Hata Giderme" ya da "İyileştirme Talebi".</summary>
    public string TicketType { get; set; } = string.Empty;
    /// <summary>Konu anahtarı ("PrintLabel", "Settings", ...).</summary>
    public string Topic { get; set; } = string.Empty;
    /// <summary>Konunun kullanıcının dilindeki adı.</summary>
    public string TopicDisplay { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string UserEmail { get; set; } = string.Empty;
    public byte[]? AttachmentBytes { get; set; }
    public string? AttachmentFileName { get; set; }
}

/// <summary>
/// Talebi <c>Licensing:BaseUrl</c> sunucusuna multipart form olarak gönderir
/// (<c>POST /api/support/tickets</c>: type, topic, message, email, isteğe bağlı "attachment").
/// Hata anahtarı sayfada Localizer'dan geçer.
/// </summary>
public sealed class SupportTicketService
{
    private readonly IConfiguration _config;

    public SupportTicketService(IConfiguration config) => _config = config;

    public async Task<(bool success, string? errorKey)> SendTicketAsync(SupportTicket ticket)
    {
        using var form = new MultipartFormDataContent
        {
            { new StringContent(ticket.TicketType), "type" },
            { new StringContent(ticket.Topic), "topic" },
            { new StringContent(ticket.Message), "message" },
            { new StringContent(ticket.UserEmail), "email" },
        };
        if (ticket.AttachmentBytes is { Length: > 0 } bytes)
        {
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "attachment", ticket.AttachmentFileName ?? "attachment");
        }

        try
        {
            var baseUrl = (_config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            using var resp = await http.PostAsync(baseUrl + "/api/support/tickets", form);
            if (resp.IsSuccessStatusCode) return (true, null);

            string? code = null;
            try { code = (await resp.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString(); } catch { }
            // The server's refusals map to the page's own texts; any other answer gets the page's generic one.
            return (false, code switch
            {
                "MESSAGE_REQUIRED" => "Please fill in topic and message fields.",
                "FILE_TOO_LARGE" => "File size cannot exceed 5MB.",
                _ => null,
            });
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (false, "No internet connection.");
        }
    }
}
