/*
 * Blazor page, open only to signed-in users, that loads one company's label settings, lets the
 * user edit them, and saves them back. Before any markup, OnInitializedAsync reads the company
 * from the user's claims, fetches that company's settings and sets the breadcrumbs. Until then,
 * BuildRenderTree shows a skeleton. After that, it builds the page by hand in two cards: one of
 * visibility switches and one of six row pickers. Each control writes straight into the shared
 * settings object through a setter lambda, so SaveAsync sends exactly what is on screen and
 * reports the outcome through NotificationService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Layout;

namespace EvtaVex.Shared.Pages
{
    [Authorize]
    [Route("/settings/label")]
    public class EtiketAyarlari : ComponentBase
    {
        [Inject] private ISettingsData SettingsData { get; set; } = null!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = null!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Replaced by the loaded object in OnInitializedAsync; every switch and select writes into
        /// whichever instance is current, and SaveAsync sends this instance.
        /// </summary>
        private LabelSettings settings = new();
        /// <summary>
        /// Stays empty when the user has no company_id claim, and is passed to the data layer
        /// unchanged in that case.
        /// </summary>
        private string companyId = string.Empty;
        /// <summary>
        /// Starts true so the render that happens while OnInitializedAsync is still awaiting shows
        /// the skeleton instead of the controls.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving;

        /// <summary>
        /// A new dictionary is built on every access, so each of the six RenderRowSelect calls
        /// builds its own copy on each render. Keys are the stored row values and values are the
        /// visible captions; "PO No" is the only caption not passed through Localizer.
        /// </summary>
        private Dictionary<string, string> RowOptions => new()
        {
            { "Model",        Localizer.Get("Model") },
            { "ProductName",  Localizer.Get("Product Name") },
            { "ProductCode",  Localizer.Get("Product Code") },
            { "Type",         Localizer.Get("Type") },
            { "HSCode",       Localizer.Get("HS Code") },
            { "CustomerName", Localizer.Get("Title") },
            { "SecondTitle",  Localizer.Get("Second Title") },
            { "City",         Localizer.Get("City") },
            { "District",     Localizer.Get("District") },
            { "Address",      Localizer.Get("Address") },
            { "Country",      Localizer.Get("Country") },
            { "Branch",       Localizer.Get("Branch") },
            { "OrderNo",      Localizer.Get("Order No") },
            { "PONo",         "PO No" },
            { "None",         Localizer.Get("None") }
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Label Settings"))));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.AddAttribute(6, "style", "max-width:600px;");

            // Only the sequence numbers inside the chosen branch are emitted, so the skeleton and
            // the form replace each other on the first render after loading.
            if (isLoading)
            {
                builder.OpenComponent<PageSkeleton>(7);
                builder.AddComponentParameter(8, "Kind", PageSkeletonKind.Form);
                builder.CloseComponent();
            }
            else
            {
                // Visibility switches
                builder.OpenRegion(9);
                OpenCard(builder, Localizer.Get("Show / Hide"));
                // The id must differ for each switch because the label's for attribute points at
                // it; reusing an id would make clicking one label toggle another switch.
                RenderSwitch(builder, 20, "showBranch", settings.ShowBranch, v => settings.ShowBranch = v, Localizer.Get("Show Branch"));
                RenderSwitch(builder, 21, "showLogo", settings.ShowCompanyLogo, v => settings.ShowCompanyLogo = v, Localizer.Get("Show Company Logo"));
                RenderSwitch(builder, 22, "showPhoto", settings.ShowProductPhoto, v => settings.ShowProductPhoto = v, Localizer.Get("Show Product Photo"));
                RenderSwitch(builder, 23, "showGuide", settings.ShowProductGuide, v => settings.ShowProductGuide = v, Localizer.Get("Show Product Guide"));
                RenderSwitch(builder, 24, "showBarcodeQr", settings.ShowBarcodeQr, v => settings.ShowBarcodeQr = v, Localizer.Get("Show Barcode QR"),
                    Localizer.Get("Required for scanning with a phone camera."));
                CloseCard(builder);
                builder.CloseRegion();

                // Label row contents
                builder.OpenRegion(10);
                OpenCard(builder, Localizer.Get("Label Rows"));
                RenderRowSelect(builder, 20, Localizer.Get("Label Row 1"), settings.Row1, v => settings.Row1 = v);
                RenderRowSelect(builder, 21, Localizer.Get("Label Row 2"), settings.Row2, v => settings.Row2 = v);
                RenderRowSelect(builder, 22, Localizer.Get("Label Row 3"), settings.Row3, v => settings.Row3 = v);
                RenderRowSelect(builder, 23, Localizer.Get("Label Row 4"), settings.Row4, v => settings.Row4 = v);
                RenderRowSelect(builder, 24, Localizer.Get("Label Row 5"), settings.Row5, v => settings.Row5 = v);
                RenderRowSelect(builder, 25, Localizer.Get("Label Row 6"), settings.Row6, v => settings.Row6 = v);
                CloseCard(builder);
                builder.CloseRegion();

                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "class", "btn btn-primary btn-sm");
                // Passing this as the receiver makes the component re-render when SaveAsync
                // finishes, which clears the spinner.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // Disabling the button while isSaving is true keeps a second click from starting
                // another save before the first returns.
                builder.AddAttribute(14, "disabled", isSaving);
                if (isSaving)
                {
                    builder.AddMarkupContent(15, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                builder.AddContent(16, Localizer.Get("Save Settings"));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Leaves three elements open (card, card-body and the row grid) after closing the header.
        /// Every call must be paired with CloseCard, which closes exactly those three, and the
        /// content between them is rendered as columns of the row.
        /// </summary>
        private static void OpenCard(RenderTreeBuilder builder, string title)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card mb-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header py-2 bg-light");
            builder.OpenElement(4, "strong");
            builder.AddContent(5, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row g-2");
        }

        private static void CloseCard(RenderTreeBuilder builder)
        {
            builder.CloseElement(); // row
            builder.CloseElement(); // card-body
            builder.CloseElement(); // card
        }

        private void RenderSwitch(RenderTreeBuilder builder, int sequence, string id, bool value, Action<bool> setValue, string label, string? hint = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-check form-switch");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "class", "form-check-input");
            builder.AddAttribute(6, "type", "checkbox");
            builder.AddAttribute(7, "id", id);
            builder.AddAttribute(8, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n");
            builder.OpenElement(11, "label");
            builder.AddAttribute(12, "class", "form-check-label small");
            builder.AddAttribute(13, "for", id);
            builder.AddContent(14, label);
            builder.CloseElement();
            builder.CloseElement();

            // With no hint, sequences 15–18 are simply not emitted; gaps are allowed because
            // sequence numbers only need to increase within the region.
            if (hint != null)
            {
                builder.AddMarkupContent(15, "\r\n");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "form-text small");
                builder.AddContent(18, hint);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n");
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses the same binding pattern as RenderSwitch, but for a string. The chosen option's key
        /// goes through setValue into the matching Row property of settings.
        /// </summary>
        private void RenderRowSelect(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-sm-6");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label mb-1 small");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n");

            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "class", "form-select form-select-sm");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            // Every option reuses sequences 10–12 and has no key, so options are diffed by
            // position in the order the dictionary enumerates them.
            foreach (var option in RowOptions)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value", option.Key);
                builder.AddContent(12, option.Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n");
            builder.CloseRegion();
        }

        /// <summary>
        /// If a call here throws, the method stops before isLoading is cleared and the breadcrumbs
        /// are set, so the skeleton stays in place.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var state = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = state.User.FindFirst("company_id")?.Value ?? string.Empty;
            // The loaded object replaces the one created at field initialisation, and all later
            // bindings act on it.
            settings  = await SettingsData.GetLabelSettingsAsync(companyId);
            // Stamping the id after loading makes the object that is later saved carry the current
            // user's company, whatever the loaded object held.
            settings.CompanyId = companyId;
            isLoading = false;

            // The Settings crumb links to the units settings page, not to this page.
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Settings"), "/settings/units"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Label Settings"))
            );
        }

        private async Task SaveAsync()
        {
            // Set before the first await so the render that happens while the save is pending
            // shows the spinner and the disabled button.
            isSaving = true;
            try
            {
                // The data layer reports failure through the tuple, and err is passed to ShowError
                // unchanged. Exceptions are not caught here.
                var (ok, err) = await SettingsData.SaveLabelSettingsAsync(settings);
                if (ok) NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
                else    NotificationService.ShowError(err);
            }
            finally { isSaving = false; }
        }
    }
}
