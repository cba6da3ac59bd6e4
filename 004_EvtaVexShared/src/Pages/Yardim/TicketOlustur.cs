/*
 * Renders a support-ticket form for signed-in users, built by hand with RenderTreeBuilder rather
 * than markup. On initialization it sets the breadcrumb trail, applies any topic and message
 * passed in the query string, and looks up the current user's email to put on the ticket. Every
 * input writes straight into one shared SupportTicket instance: the topic select also refreshes
 * the localized display text, and an optional image is read into memory. SendAsync checks that
 * topic and message are filled, hands the ticket to SupportTicketService, then either switches to
 * a success view or shows the returned error. Reset starts a fresh ticket but keeps the email.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.Yardim
{
    [Authorize]
    [Route("/help/ticket")]
    public class TicketOlustur : ComponentBase
    {
        [Inject] private NotificationService Notify { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private SupportTicketService TicketService { get; set; } = default!;

        /// <summary>
        /// Pre-fill from the calling page, e.g. /help/ticket?topic=Database&amp;message=... from the
        /// database transfer page. A topic outside <see cref="topics"/> is kept as it stands.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "topic")] public string? Topic { get; set; }
        [Parameter, SupplyParameterFromQuery(Name = "message")] public string? Message { get; set; }

        /// <summary>
        /// The one ticket the whole form edits: every binder and the file handler write into it,
        /// SendAsync sends it, and Reset replaces it. Starting with TicketType set to HataGiderme
        /// makes the "Bug Report" radio checked on first render.
        /// </summary>
        private SupportTicket ticket = new() { TicketType = HataGiderme };
        /// <summary>
        /// isSending disables the button and shows the spinner while a send is awaited; sent swaps
        /// the form for the success view until Reset runs.
        /// </summary>
        private bool isSending, sent;
        /// <summary>
        /// errorMsg is shown in the red alert above the button whenever it is non-empty;
        /// attachmentName drives the "selected." hint under the file input.
        /// </summary>
        private string? errorMsg, attachmentName;

        /// <summary>
        /// Blazor matches frames between renders by sequence number, so each number here stays tied
        /// to its source position. The helper methods wrap their frames in a region so their own
        /// numbering can restart at 0 without clashing with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid px-0");
            builder.AddAttribute(2, "style", "max-width:680px;");

            // Only one of the two branches is built, either the success panel or the form; the
            // outer container opened above is closed after the branch in both cases.
            if (sent)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "alert alert-success d-flex align-items-center gap-3");
                builder.AddMarkupContent(5, "<i class=\"bi bi-check-circle-fill fs-3\"></i>\n");
                builder.OpenElement(6, "div");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "fw-bold");
                builder.AddContent(9, Localizer.Get("Ticket Submitted!"));
                builder.CloseElement();
                builder.AddMarkupContent(10, "\n");
                builder.OpenElement(11, "small");
                builder.AddContent(12, Localizer.Get("Support team will contact you soon."));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(13, "\n");
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-outline-primary mt-3");
                // Reset clears the state, and the re-render that follows the handler brings back
                // an empty form.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
                builder.AddContent(17, Localizer.Get("New Ticket"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "card shadow-sm");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "card-body");

                // Topic
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "mb-3");
                AddRequiredLabel(builder, 24, Localizer.Get("Topic"));
                builder.OpenElement(25, "select");
                builder.AddAttribute(26, "class", "form-select");
                builder.AddAttribute(27, "value", BindConverter.FormatValue(ticket.Topic));
                // The binder stores the chosen key in ticket.Topic and then recomputes
                // TopicDisplay, so the two stay in step.
                builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, value =>
                {
                    ticket.Topic = value;
                    OnTopicChanged();
                }, ticket.Topic));
                // Tells the renderer that this onchange updates the value attribute, so the next
                // diff accounts for the change already made in the browser.
                builder.SetUpdatesAttributeName("value");
                // The placeholder carries no topic key, so leaving it selected keeps Topic blank
                // and SendAsync refuses to send.
                builder.OpenElement(29, "option");
                builder.AddAttribute(30, "value");
                builder.AddContent(31, "-- ");
                builder.AddContent(32, Localizer.Get("Select Topic"));
                builder.AddContent(33, " --");
                builder.CloseElement();
                // Option values are the dictionary keys and the text is the localized display
                // name; e.g. key "PrintLabel" is shown as Localizer.Get("Print Label").
                foreach (var t in topics)
                {
                    builder.OpenElement(34, "option");
                    builder.AddAttribute(35, "value", t.Key);
                    builder.AddContent(36, Localizer.Get(t.Value));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Ticket type
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "mb-3");
                AddRequiredLabel(builder, 39, Localizer.Get("Ticket Type"));
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "d-flex gap-3");
                // Each call adds one radio to the shared "ticketType" group. The ticket stores the
                // constant, not the label, so "Bug Report" stores HataGiderme and "Feature
                // Request" stores IyilestirmeTalebi.
                AddTicketTypeOption(builder, 42, "hata", HataGiderme, "bi bi-bug me-1 text-danger", Localizer.Get("Bug Report"));
                AddTicketTypeOption(builder, 43, "iyilestirme", IyilestirmeTalebi, "bi bi-lightbulb me-1 text-warning", Localizer.Get("Feature Request"));
                builder.CloseElement();
                builder.CloseElement();

                // Message
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "mb-3");
                AddRequiredLabel(builder, 46, Localizer.Get("Your Message"));
                builder.OpenElement(47, "textarea");
                builder.AddAttribute(48, "class", "form-control");
                builder.AddAttribute(49, "rows", "6");
                builder.AddAttribute(50, "placeholder", Localizer.Get("Describe your issue or request in detail..."));
                builder.AddAttribute(51, "value", BindConverter.FormatValue(ticket.Message));
                // The textarea commits on change, which browsers fire when focus leaves the field,
                // so ticket.Message holds the text as of the last blur rather than every
                // keystroke.
                builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, value => ticket.Message = value, ticket.Message));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Attachment
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "mb-3");
                builder.OpenElement(55, "label");
                builder.AddAttribute(56, "class", "form-label fw-semibold");
                builder.AddContent(57, Localizer.Get("Attach Image"));
                builder.AddContent(58, " ");
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "text-muted small");
                builder.AddContent(61, "(");
                builder.AddContent(62, Localizer.Get("Optional"));
                builder.AddContent(63, ")");
                builder.CloseElement();
                builder.CloseElement();
                // InputFile is a component, so its settings are passed as component parameters.
                // accept narrows the picker to images, while OnFileSelected itself checks only the
                // size.
                builder.OpenComponent<InputFile>(64);
                builder.AddComponentParameter(65, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(66, "accept", "image/*");
                builder.AddComponentParameter(67, "class", "form-control");
                builder.CloseComponent();
                // The hint appears only after a file has passed the size check, because
                // attachmentName is set at the end of OnFileSelected.
                if (!string.IsNullOrEmpty(attachmentName))
                {
                    builder.OpenElement(68, "small");
                    builder.AddAttribute(69, "class", "text-success mt-1 d-block");
                    builder.AddMarkupContent(70, "<i class=\"bi bi-paperclip me-1\"></i>");
                    builder.AddContent(71, attachmentName);
                    builder.AddContent(72, " ");
                    builder.AddContent(73, Localizer.Get("selected."));
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "alert alert-danger py-2");
                    builder.AddMarkupContent(76, "<i class=\"bi bi-wifi-off me-2\"></i>");
                    builder.AddContent(77, errorMsg);
                    builder.CloseElement();
                }

                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "class", "btn btn-primary w-100");
                builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                // A false value makes Blazor leave out the disabled attribute, so the button is
                // clickable except while a send is in flight.
                builder.AddAttribute(81, "disabled", isSending);
                if (isSending)
                {
                    builder.AddMarkupContent(82, "<span class=\"spinner-border spinner-border-sm me-2\"></span>\n");
                    builder.OpenElement(83, "span");
                    builder.AddContent(84, Localizer.Get("Sending..."));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(85, "<i class=\"bi bi-send me-2\"></i>\n");
                    builder.OpenElement(86, "span");
                    builder.AddContent(87, Localizer.Get("Send"));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a label with a red asterisk for required fields. The region keeps its sequence
        /// numbers 0–4 apart from the caller's, which lets it be called at sequences 24, 39 and 46.
        /// </summary>
        private static void AddRequiredLabel(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "form-label fw-semibold");
            builder.AddContent(2, text);
            builder.AddContent(3, " ");
            builder.AddMarkupContent(4, "<span class=\"text-danger\">*</span>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one radio and its label. The checked state is recomputed from ticket.TicketType
        /// on every render, and the change handler captures this call's type, so picking an option
        /// sets the ticket to exactly that constant. The id links the label's for attribute to the
        /// input, so clicking the label selects the radio.
        /// </summary>
        private void AddTicketTypeOption(RenderTreeBuilder builder, int sequence, string id, string type, string iconClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-check");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-check-input");
            builder.AddAttribute(4, "type", "radio");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "name", "ticketType");
            builder.AddAttribute(7, "value", type);
            builder.AddAttribute(8, "checked", ticket.TicketType == type);
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ticket.TicketType = type));
            builder.CloseElement();
            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "form-check-label");
            builder.AddAttribute(12, "for", id);
            builder.AddMarkupContent(13, $"<i class=\"{iconClass}\"></i>");
            builder.AddContent(14, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Query-string values are applied before the first await, so the first render already
        /// shows the pre-filled topic and message; the email lookup finishes afterwards.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            BreadcrumbService.Set(new[]
            {
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Help"), "/help/ticket"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Create Ticket"), "/help/ticket"),
            });
            if (!string.IsNullOrEmpty(Topic))
            {
                ticket.Topic = Topic;
                // Runs the same display-name update as the select binder, so a pre-filled topic
                // gets its TopicDisplay too.
                OnTopicChanged();
            }
            if (!string.IsNullOrEmpty(Message))
                ticket.Message = Message;

            // The user id comes from the "sub" claim and falls back to an empty id. A null user
            // from the lookup leaves UserEmail as an empty string rather than null.
            var auth    = await AuthStateProvider.GetAuthenticationStateAsync();
            var userId  = auth.User.FindFirst("sub")?.Value
                       ?? auth.User.FindFirst("sub")?.Value
                       ?? string.Empty;
            var user    = await AuthService.GetUserByIdAsync(userId);
            ticket.UserEmail = user?.Email ?? string.Empty;
        }

        /// <summary>
        /// Maps topic keys, which are used as option values and stored in ticket.Topic, to English
        /// display names that are passed through Localizer.
        /// </summary>
        private static readonly Dictionary<string, string> topics = new()
        {
            { "Dashboard",     "Dashboard" },
            { "PrintLabel",    "Print Label" },
            { "DispatchList",  "Dispatch List" },
            { "Loading",       "Loading Order" },
            { "Reports",       "Reports" },
            { "PhotoUpload",   "Photo Upload" },
            { "MasterData",    "Master Data" },
            { "Settings",      "Settings" },
            { "Account",       "Account" },
            { "Other",         "Other" },
        };

        /// <summary>
        /// The stored ticket-type values: used as the radio values, as the initial type, and as the
        /// type after Reset.
        /// </summary>
        private const string HataGiderme      = "Hata Giderme";
        private const string IyilestirmeTalebi = "İyileştirme Talebi";
        /// <summary>
        /// Falls back to the raw topic when it isn't a key: "PrintLabel" gives Localizer.Get("Print
        /// Label"), while a query topic "Database" gives Localizer.Get("Database").
        /// </summary>
        private void OnTopicChanged()
        {
            var tr = topics.TryGetValue(ticket.Topic, out var en) ? en : ticket.Topic;
            ticket.TopicDisplay = Localizer.Get(tr);
        }

        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            var file = e.File;
            // 5 * 1024 * 1024 = 5,242,880 bytes. A larger file is rejected before anything is
            // read, so any image attached earlier stays on the ticket.
            if (file.Size > 5 * 1024 * 1024)
            {
                errorMsg = Localizer.Get("File size cannot exceed 5MB.");
                return;
            }
            using var ms = new MemoryStream();
            // The same limit is passed to OpenReadStream, which would otherwise apply its own
            // smaller default. The whole file is buffered in memory before the bytes are placed on
            // the ticket.
            await file.OpenReadStream(5 * 1024 * 1024).CopyToAsync(ms);
            ticket.AttachmentBytes    = ms.ToArray();
            ticket.AttachmentFileName = file.Name;
            attachmentName            = file.Name;
        }

        private async Task SendAsync()
        {
            // Clears the previous error, so a successful retry doesn't show a stale message.
            errorMsg = null;

            // Only topic and message are checked here: the type always holds one of the two
            // constants, and the attachment is optional.
            if (string.IsNullOrWhiteSpace(ticket.Topic) || string.IsNullOrWhiteSpace(ticket.Message))
            {
                errorMsg = Localizer.Get("Please fill in topic and message fields.");
                return;
            }

            // Blazor re-renders at the await, so the button shows the spinner and stays disabled
            // while the service call runs.
            isSending = true;
            // The service returns a (success, error) pair. An empty error falls back to a generic
            // message; otherwise the error text is used as a Localizer key.
            var (success, error) = await TicketService.SendTicketAsync(ticket);
            isSending = false;

            if (success)
                sent = true;
            else
                errorMsg = string.IsNullOrEmpty(error) ? Localizer.Get("Could not be sent.") : Localizer.Get(error);
        }

        /// <summary>
        /// Builds a fresh ticket with the default type and carries over UserEmail, so the user
        /// lookup from OnInitializedAsync does not need to run again. isSending is already false
        /// here, because the success view appears only after a send has completed.
        /// </summary>
        private void Reset()
        {
            sent              = false;
            errorMsg          = null;
            attachmentName    = null;
            ticket            = new SupportTicket { TicketType = HataGiderme, UserEmail = ticket.UserEmail };
        }
    }
}
