/*
 * Blazor page, open only to signed-in users, where a company owner or administrator edits the
 * seller details used in e-despatch and invoice documents. OnInitializedAsync reads the company id
 * and role from the user's claims and loads the stored settings into the shared object s, or a new
 * one if none exist. BuildRenderTree draws a skeleton while loading, a warning for anyone who is
 * not an admin, and otherwise a form whose inputs write straight into s. SaveAsync normalises the
 * prefixes, sends s to the settings store and reports the result as a notification.
 */
namespace EvtaVex.Shared.Pages
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using EvtaVex.Shared.Data.Providers;
    using EvtaVex.Shared.Layout;
    using EvtaVex.Shared.Model;
    using EvtaVex.Shared.Resources.Localization;
    using EvtaVex.Shared.Services;

    [Authorize]
    [Route("/settings/seller")]
    public class SaticiBilgileri : ComponentBase
    {
        [Inject] private ISettingsData SettingsData { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;

        /// <summary>
        /// The single settings object that every input writes into. It is replaced once on load and
        /// sent whole on save.
        /// </summary>
        private EvtaVex.Shared.Model.EInvoicingSettings s = new EvtaVex.Shared.Model.EInvoicingSettings();
        /// <summary>
        /// Comes from the "company_id" claim and is empty when that claim is missing; it is stamped
        /// onto s after loading and again before each save.
        /// </summary>
        private string companyId = string.Empty;
        /// <summary>
        /// Gates both the form in the render tree and SaveAsync itself.
        /// </summary>
        private bool isAdmin;
        /// <summary>
        /// Starts true so renders before OnInitializedAsync finishes show the skeleton instead of
        /// an empty form.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sequence numbers are fixed constants tied to source position, which lets the
            // renderer diff the tree; they must not be computed from loop counters or shifted
            // between renders.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Seller Info"))));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.AddAttribute(6, "style", "max-width:720px;");
            if (isLoading)
            {
                builder.OpenComponent<PageSkeleton>(7);
                builder.AddComponentParameter(8, "Kind", PageSkeletonKind.Form);
                builder.CloseComponent();
            }
            else if (!isAdmin)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "alert alert-warning");
                builder.AddContent(11, Localizer.Get("Only the company owner or an administrator can access this page."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "card");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-body");

                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "class", "text-muted small mb-3");
                builder.AddContent(18, Localizer.Get("These details fill the SELLER block of the e-Despatch (XML) and the printed despatch note."));
                builder.CloseElement();

                builder.OpenElement(20, "h6");
                builder.AddAttribute(21, "class", "card-subtitle mb-2 text-muted");
                builder.AddContent(22, Localizer.Get("Taxpayer Info"));
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "row g-2 mb-3");
                // Each RenderField call uses seq through seq+9, and the next call starts 12
                // higher. For example, 26 to 35 is used here and the next field starts at 38. A
                // new field needs a start value whose range does not overlap its neighbours.
                RenderField(builder, 26, "col-12", "Company Title", "255", s.CompanyTitle, v => s.CompanyTitle = v);
                RenderField(builder, 38, "col-6 col-md-4", "Tax / ID Number", "11", s.TaxpayerNumber, v => s.TaxpayerNumber = v);
                RenderField(builder, 50, "col-6 col-md-4", "Tax Office", "128", s.TaxOffice, v => s.TaxOffice = v);
                RenderField(builder, 62, "col-6 col-md-4", "Country Code", "4", s.CountryCode, v => s.CountryCode = v);
                RenderField(builder, 74, "col-6 col-md-4", "MERSIS No", "32", s.MersisNo, v => s.MersisNo = v);
                RenderField(builder, 86, "col-6 col-md-4", "Trade Registry No", "32", s.RegistrationNo, v => s.RegistrationNo = v);
                builder.CloseElement();

                builder.OpenElement(98, "h6");
                builder.AddAttribute(99, "class", "card-subtitle mb-2 text-muted");
                builder.AddContent(100, Localizer.Get("Address"));
                builder.CloseElement();
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "row g-2 mb-3");
                RenderField(builder, 104, "col-12", "Address", "500", s.Address, v => s.Address = v);
                RenderField(builder, 116, "col-6 col-md-4", "District", "128", s.District, v => s.District = v);
                RenderField(builder, 128, "col-6 col-md-4", "City", "128", s.City, v => s.City = v);
                RenderField(builder, 140, "col-6 col-md-4", "Postal Code", "16", s.PostalCode, v => s.PostalCode = v);
                builder.CloseElement();

                builder.OpenElement(152, "h6");
                builder.AddAttribute(153, "class", "card-subtitle mb-2 text-muted");
                builder.AddContent(154, Localizer.Get("Document Prefixes"));
                builder.CloseElement();
                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "row g-2 mb-3");
                // The text-uppercase class only changes how the text looks; the stored value is
                // upper-cased in SaveAsync.
                RenderField(builder, 158, "col-4", "Despatch Prefix", "3", s.DespatchPrefix, v => s.DespatchPrefix = v, "form-control form-control-sm text-uppercase");
                RenderField(builder, 170, "col-4", "Invoice Prefix", "3", s.InvoicePrefix, v => s.InvoicePrefix = v, "form-control form-control-sm text-uppercase");
                RenderField(builder, 182, "col-4", "Archived Invoice Prefix", "3", s.ArchivedInvoicePrefix, v => s.ArchivedInvoicePrefix = v, "form-control form-control-sm text-uppercase");
                builder.CloseElement();

                builder.OpenElement(194, "button");
                builder.AddAttribute(195, "class", "btn btn-primary btn-sm");
                // The disabled attribute is left out when isSaving is false, so the button only
                // blocks clicks while a save is running.
                builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddAttribute(197, "disabled", isSaving);
                if (isSaving)
                    builder.AddMarkupContent(198, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                builder.AddContent(199, Localizer.Get("Save Settings"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a labelled input with hand-written two-way binding. The value is formatted for
        /// display, and the change binder passes the new string to setter, so s is updated when the
        /// browser fires change, not on each keystroke.
        /// </summary>
        private void RenderField(RenderTreeBuilder builder, int seq, string columnClass, string label, string maxLength,
            string? value, Action<string?> setter, string inputClass = "form-control form-control-sm")
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", columnClass);
            builder.OpenElement(seq + 2, "label");
            builder.AddAttribute(seq + 3, "class", "form-label mb-1 small");
            builder.AddContent(seq + 4, Localizer.Get(label));
            builder.CloseElement();
            builder.OpenElement(seq + 5, "input");
            builder.AddAttribute(seq + 6, "class", inputClass);
            // The length limit is only a browser attribute; nothing in this page checks lengths
            // before saving.
            builder.AddAttribute(seq + 7, "maxlength", maxLength);
            builder.AddAttribute(seq + 8, "value", BindConverter.FormatValue(value, (CultureInfo?)null));
            builder.AddAttribute(seq + 9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, (CultureInfo?)null));
            // Marks value as changed by the browser itself, so the renderer keeps the input's live
            // value in step when re-rendering.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Set before the try block so the breadcrumb appears even when loading fails; only the
            // Dashboard entry has a link.
            BreadcrumbService.Set(new[]
            {
                new EvtaVex.Shared.Services.BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new EvtaVex.Shared.Services.BreadcrumbService.BreadcrumbItem(Localizer.Get("Settings"), null),
                new EvtaVex.Shared.Services.BreadcrumbService.BreadcrumbItem(Localizer.Get("Seller Info"), null)
            });
            try
            {

                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var principal = authState.User;
                companyId = principal.FindFirst("company_id")?.Value ?? string.Empty;
                // The standard role claim is checked first and the plain "role" claim second. Only
                // the first matching claim is read, so a user with several roles is judged by one.
                var role = principal.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value
                           ?? principal.FindFirst("role")?.Value ?? string.Empty;

                // Exact, case-sensitive match; any other role, or none, leaves the warning shown
                // and saving disabled.
                isAdmin = role == "CompanyAdmin" || role == "SystemAdmin";
                if (isAdmin)
                {
                    var existing = await SettingsData.GetEInvoicingSettingsAsync(companyId);
                    // With no stored settings, the form starts blank for this company.
                    s = existing ?? new EInvoicingSettings { CompanyId = companyId };
                }

                s.CompanyId = companyId;
            }
            catch
            {
                // Any load failure is reported but not rethrown. The form is then hidden and
                // saving is blocked, so partly loaded settings are never saved.
                isAdmin = false;
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
            finally
            {
                // Runs after success or failure, so the skeleton is always replaced by either the
                // form or the warning.
                isLoading = false;
            }
        }

        private async Task SaveAsync()
        {
            // Re-checked here because the method can run whenever it is invoked, not only from the
            // visible button.
            if (!isAdmin)
                return;
            s.CompanyId = companyId;
            // Null becomes empty, and spaces are trimmed before upper-casing with invariant rules;
            // for example " ab " is saved as "AB".
            s.DespatchPrefix = (s.DespatchPrefix ?? string.Empty).Trim().ToUpperInvariant();
            s.InvoicePrefix = (s.InvoicePrefix ?? string.Empty).Trim().ToUpperInvariant();
            s.ArchivedInvoicePrefix = (s.ArchivedInvoicePrefix ?? string.Empty).Trim().ToUpperInvariant();

            // Because the method runs through an EventCallback, the component re-renders at the
            // first await, so the spinner and the disabled button show while the store call is
            // pending.
            isSaving = true;
            try
            {
                // A false result shows the store's own message. An exception is not caught here,
                // so it propagates after finally has reset isSaving.
                var (ok, message) = await SettingsData.SaveEInvoicingSettingsAsync(s);
                if (ok)
                    NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
                else
                    NotificationService.ShowError(message);
            }
            finally
            {
                isSaving = false;
            }
        }
    }
}
