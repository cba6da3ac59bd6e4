/*
 * Runs a chat with the AI assistant for the signed-in user and company. On initialization it sets
 * the breadcrumb, reads the "sub" and "company_id" claims, and asks IAiAssistant for the tier and
 * the wallet. From these it shows the plan and an approximate count of messages left. Sending adds
 * the user's turn to an in-memory list and posts the whole list with SystemPrompt. On success the
 * reply is appended. On failure the user's turn is taken back into the input box and an error
 * localized from the result's ErrorCode is shown. The conversation lives only as long as this
 * component instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.Yardim
{
    /// <summary>
    /// A chat with the AI assistant (IAiAssistant) for the signed-in user and company; the whole
    /// conversation goes with every message.
    /// </summary>
    [Authorize]
    [Route("/help/assistant")]
    public class Asistan : ComponentBase
    {
        [Inject] private IAiAssistant AiAssistant { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;

        private const string SystemPrompt =
            "You are the assistant of EvtaVex, a logistics app for orders, shipment orders, package labels, " +
            "loading orders and despatch notes. Answer questions about using the app briefly.";

        /// <summary>
        /// The conversation in order, as ("user" or "assistant", text) pairs. The full list goes
        /// with every request.
        /// </summary>
        private readonly List<(string role, string content)> messages = new();
        private string userId = string.Empty, companyId = string.Empty;
        private string input = string.Empty;
        /// <summary>
        /// tier stays null until initialization finishes, and the plan line is hidden until then.
        /// errorMsg is null when no alert should be shown.
        /// </summary>
        private string? tier, errorMsg;
        private int messagesLeft;
        private bool isSending;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid px-0");
            builder.AddAttribute(2, "style", "max-width:680px;");

            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "text-muted small");
            builder.AddContent(5, Localizer.Get("Guide.help-assistant.desc"));
            // tier is assigned after messagesLeft, so whenever the plan line is shown the count
            // has already been computed.
            if (tier != null)
            {
                builder.AddMarkupContent(6, "<br>");
                builder.AddContent(7, $"{Localizer.Get("Current Plan")}: {tier} · ");
                builder.AddContent(8, string.Format(Localizer.Get("About {0} messages left this month."), messagesLeft));
            }
            builder.CloseElement();

            foreach (var (role, content) in messages)
            {
                builder.OpenElement(9, "div");
                // User turns are right-aligned on the primary colour. Every other role is
                // left-aligned on light.
                builder.AddAttribute(10, "class", role == "user"
                    ? "ms-auto mb-2 p-2 rounded bg-primary text-white" : "me-auto mb-2 p-2 rounded bg-light border");
                // pre-wrap keeps the line breaks of multi-line replies.
                builder.AddAttribute(11, "style", "max-width:85%;white-space:pre-wrap;");
                // AddContent encodes the text, so a reply is shown as plain text and never as
                // markup.
                builder.AddContent(12, content);
                builder.CloseElement();
            }

            if (errorMsg != null)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "alert alert-warning py-2");
                builder.AddContent(15, errorMsg);
                builder.CloseElement();
            }

            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "form-label small");
            builder.AddAttribute(18, "for", "aiMessage");
            builder.AddContent(19, Localizer.Get("Your Message"));
            builder.CloseElement();
            builder.OpenElement(20, "textarea");
            builder.AddAttribute(21, "id", "aiMessage");
            builder.AddAttribute(22, "class", "form-control mb-2");
            builder.AddAttribute(23, "rows", "3");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(input, (CultureInfo?)null));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, v => input = v, input, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
            // Disabling the button while a request is running keeps a second send from changing
            // the list mid-request.
            builder.AddAttribute(29, "disabled", isSending);
            if (isSending)
                builder.AddMarkupContent(30, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(31, Localizer.Get("Send"));
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            BreadcrumbService.Set(new[]
            {
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Help"), "/help/ticket"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Assistant"), "/help/assistant"),
            });
            var auth  = await AuthStateProvider.GetAuthenticationStateAsync();
            userId    = auth.User.FindFirst("sub")?.Value ?? string.Empty;
            companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;

            // What is left of the month's quota plus bought tokens, as an approximate message count.
            var t = await AiAssistant.ResolveTierAsync(companyId);
            var w = await AiAssistant.GetOrCreateWalletAsync(userId, companyId);
            // Math.Max keeps an overrun month from eating into bought tokens. For example,
            // Standard's 400,000 input quota minus 150,000 used plus 10,000 extra gives 260,000.
            // Its 120,000 output quota minus 130,000 used clamps to 0, so only the extra output
            // tokens count.
            messagesLeft = AiUsageEstimate.ApproxMessages(
                Math.Max(0, t.MonthlyInputTokenQuota - w.MonthlyInputTokensUsed) + w.ExtraInputTokens,
                Math.Max(0, t.MonthlyOutputTokenQuota - w.MonthlyOutputTokensUsed) + w.ExtraOutputTokens);
            // Assigned last, so the plan line appears only once messagesLeft is ready.
            tier = t.Tier;
        }

        private async Task SendAsync()
        {
            // Blank or whitespace-only input sends nothing and leaves any earlier error on screen.
            if (string.IsNullOrWhiteSpace(input)) return;
            errorMsg = null;
            // The trimmed turn is added before the call, so the request includes it and it shows
            // at once.
            messages.Add(("user", input.Trim()));
            input = string.Empty;
            isSending = true;
            try
            {
                var result = await AiAssistant.SendMessageAsync(userId, companyId, SystemPrompt, messages);
                // The return still runs the finally block, which clears isSending.
                if (result.Ok) { messages.Add(("assistant", result.ReplyText)); return; }
                // An unanswered question goes back to the box, so the conversation sent next stays
                // in turns.
                input = messages[^1].content;
                // The last entry is the turn added above, because the disabled button allows no
                // other send in between.
                messages.RemoveAt(messages.Count - 1);
                // Each message text is a Localizer key. An unknown code, including UpstreamError
                // or null, falls back to the generic message.
                errorMsg = Localizer.Get(result.ErrorCode switch
                {
                    "QuotaExceeded"  => "Your monthly assistant allowance is used up.",
                    "NotLinked"      => "This device is not linked to a Alsanex account.",
                    "InvalidLicense" => "Your licence could not be verified.",
                    "RateLimited"    => "Too many requests. Please wait a minute and try again.",
                    "NotConfigured"  => "The assistant is not available at the moment.",
                    "NoInternet"     => "No internet connection.",
                    _                => "An error occurred. Please try again.",
                });
            }
            finally { isSending = false; }
        }
    }
}
