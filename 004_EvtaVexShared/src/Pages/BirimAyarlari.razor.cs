/*
 * Renders an authorized settings page where a company picks default dimension, currency and weight
 * units, each with a lock switch, plus a default VAT rate and a price-includes-VAT flag.
 * OnInitializedAsync reads the company_id claim, loads that company's AppSettings and clears
 * isLoading, so a form skeleton shows until the data arrives. Every input writes straight into the
 * shared settings object through a setter lambda, so edits stay in memory until SaveAsync sends
 * the whole object back. The three unit sections share RenderOptionSection, and every toggle goes
 * through RenderSwitch.
 */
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
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages;

[Authorize]
[Route("/settings/units")]
public class BirimAyarlari : ComponentBase
{
    [Inject] private ISettingsData                SettingsData           { get; set; } = default!;
    [Inject] private BreadcrumbService            BreadcrumbService      { get; set; } = default!;
    [Inject] private AppAuthStateProvider         AuthStateProvider      { get; set; } = default!;
    [Inject] private NotificationService          NotificationService    { get; set; } = default!;

    /// <summary>
    /// Replaced in OnInitializedAsync; the new() value only keeps the field non-null before loading
    /// finishes.
    /// </summary>
    private AppSettings settings    = new();
    /// <summary>
    /// Stays empty when the user has no company_id claim, and that empty value is still used for
    /// loading and saving.
    /// </summary>
    private string      companyId   = string.Empty;
    /// <summary>
    /// True while SaveAsync awaits the save; it disables the button and shows a spinner, which
    /// blocks a second click during the save.
    /// </summary>
    private bool        isSaving;
    private bool        isLoading   = true;

    /// <summary>
    /// Fixed option lists whose entries serve both as the shown text and as the stored value.
    /// </summary>
    private static readonly string[] DimUnits     = { "cm", "m", "mm", "in", "ft" };
    private static readonly string[] Currencies   = { "USD", "EUR", "TRY", "GBP", "CNY", "JPY", "RUB", "CAD", "AUD", "SAR", "AED", "CHF" };
    private static readonly string[] WeightUnits  = { "kg", "g", "lbs", "oz" };

    /// <summary>
    /// Sequence numbers are literal constants so the renderer can match frames across renders; the
    /// loading and loaded branches use separate numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Unit Settings"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");
        builder.AddAttribute(5, "style", "max-width:520px;");
        // While loading, only the skeleton renders, so no input is bound to the placeholder
        // settings object.
        if (isLoading)
        {
            builder.OpenComponent<PageSkeleton>(6);
            builder.AddComponentParameter(7, "Kind", PageSkeletonKind.Form);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-body");

            // Each section receives the current value plus a setter lambda writing into settings;
            // the lock flag decides which of the two hint strings appears.
            builder.AddContent(12, RenderOptionSection(
                Localizer.Get("Dimension Unit"), Localizer.Get("Default Dim. Unit"),
                DimUnits, settings.DefaultDimensionUnit, v => settings.DefaultDimensionUnit = v,
                "lockDimUnit", settings.LockDimensionUnit, v => settings.LockDimensionUnit = v,
                Localizer.Get("Lock on: dropdowns will be disabled and always use this unit."),
                Localizer.Get("Lock off: user can change the unit per product.")));
            builder.AddMarkupContent(13, "<hr>");

            builder.AddContent(14, RenderOptionSection(
                Localizer.Get("Currency"), Localizer.Get("Default Currency"),
                Currencies, settings.DefaultCurrency, v => settings.DefaultCurrency = v,
                "lockCurrency", settings.LockCurrency, v => settings.LockCurrency = v,
                Localizer.Get("Lock on: dropdowns will be disabled and always use this currency."),
                Localizer.Get("Lock off: user can change the currency per product.")));
            builder.AddMarkupContent(15, "<hr>");

            builder.AddContent(16, RenderOptionSection(
                Localizer.Get("Weight Unit"), Localizer.Get("Default Weight Unit"),
                WeightUnits, settings.DefaultWeightUnit, v => settings.DefaultWeightUnit = v,
                "lockWeightUnit", settings.LockWeightUnit, v => settings.LockWeightUnit = v,
                Localizer.Get("Lock on: dropdowns will be disabled and always use this weight unit."),
                Localizer.Get("Lock off: user can change the weight unit per product.")));
            builder.AddMarkupContent(17, "<hr>");

            builder.AddContent(18, RenderVatSection());

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "btn btn-primary btn-sm");
            // Passing this as the receiver makes the component rerender after SaveAsync finishes,
            // which removes the spinner.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddAttribute(22, "disabled", isSaving);
            if (isSaving)
                builder.AddMarkupContent(23, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(24, Localizer.Get("Save Settings"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one select-and-lock row. The fragment captures selected and locked when it is
    /// created, and each render calls this again, so it always reflects the values from that
    /// render.
    /// </summary>
    private RenderFragment RenderOptionSection(
        string title, string label, string[] options, string selected, Action<string> setValue,
        string lockId, bool locked, Action<bool> setLock, string lockedHint, string unlockedHint) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4");

        builder.OpenElement(2, "h6");
        builder.AddAttribute(3, "class", "card-subtitle mb-2 text-muted");
        builder.AddContent(4, title);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row g-2 align-items-center");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-8");
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "form-label mb-1 small");
        builder.AddContent(11, label);
        builder.CloseElement();
        builder.OpenElement(12, "select");
        builder.AddAttribute(13, "class", "form-select form-select-sm");
        // FormatValue and CreateBinder form a two-way binding: value shows the current string, and
        // onchange hands the new string to setValue.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(selected, (CultureInfo?)null));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, setValue!, selected, (CultureInfo?)null));
        // Tells the renderer that the browser itself changes value, so the next diff compares
        // against the user's choice.
        builder.SetUpdatesAttributeName("value");
        // The sequence numbers inside the loop repeat for every option, so options are matched by
        // position between renders.
        foreach (var option in options)
        {
            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", option);
            builder.AddContent(18, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddContent(19, RenderSwitch(lockId, Localizer.Get("Lock"), locked, setLock));

        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "form-text text-muted");
        // The hint follows the lock value captured at render time, so toggling the switch changes
        // the text on the next render.
        builder.AddContent(22, locked ? lockedHint : unlockedHint);
        builder.CloseElement();

        builder.CloseElement();
    };

    private RenderFragment RenderVatSection() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4");

        builder.OpenElement(2, "h6");
        builder.AddAttribute(3, "class", "card-subtitle mb-2 text-muted");
        builder.AddContent(4, Localizer.Get("VAT %"));
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row g-2 align-items-center");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-8");
        builder.OpenElement(9, "label");
        builder.AddAttribute(10, "class", "form-label mb-1 small");
        builder.AddContent(11, Localizer.Get("Default VAT Rate"));
        builder.CloseElement();
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "number");
        builder.AddAttribute(14, "step", "0.01");
        builder.AddAttribute(15, "min", "0");
        builder.AddAttribute(16, "max", "100");
        builder.AddAttribute(17, "class", "form-control form-control-sm");
        // Invariant culture keeps a dot as the decimal separator, which a number input expects;
        // for example 18.5 renders as "18.5" and never as "18,5".
        builder.AddAttribute(18, "value", BindConverter.FormatValue(settings.DefaultVatRate, CultureInfo.InvariantCulture));
        // The setter stores the parsed value as is; the min and max attributes are not checked
        // here.
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (double v) => settings.DefaultVatRate = v, settings.DefaultVatRate, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Uses the same switch layout as the lock toggles, with its own fixed id.
        builder.AddContent(20, RenderSwitch("defPiv", Localizer.Get("Price Includes VAT"), settings.DefaultPriceIncludesVat, v => settings.DefaultPriceIncludesVat = v));

        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "form-text text-muted");
        builder.AddContent(23, Localizer.Get("Applied as the default for new despatch notes; can be changed per document."));
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// Emits the col-4 cell beside the col-8 field. The id links the label to the checkbox, so ids
    /// must be unique on the page, which the fixed ids lockDimUnit, lockCurrency, lockWeightUnit
    /// and defPiv are.
    /// </summary>
    private RenderFragment RenderSwitch(string id, string label, bool value, Action<bool> setValue) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-4 d-flex align-items-end pb-1");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-check form-switch ms-2");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "form-check-input");
        builder.AddAttribute(6, "type", "checkbox");
        builder.AddAttribute(7, "id", id);
        // The checked attribute receives the formatted bool, and onchange passes the new state to
        // setValue.
        builder.AddAttribute(8, "checked", BindConverter.FormatValue(value, (CultureInfo?)null));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "form-check-label small");
        builder.AddAttribute(12, "for", id);
        builder.AddContent(13, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    protected override async Task OnInitializedAsync()
    {
        // The company comes from the signed-in user's claims and not from the route.
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        // A missing claim yields an empty company id instead of an exception.
        companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;
        settings  = await SettingsData.GetAppSettingsAsync(companyId);
        // Stamps the company id onto the loaded object, so SaveAsync, which sends only settings,
        // saves under the same company.
        settings.CompanyId = companyId;
        // Clearing the flag swaps the skeleton for the form when the component renders after this
        // method completes.
        isLoading = false;

        // Dashboard links to the root, and the current page entry has a null link.
        BreadcrumbService.Set(new[]
        {
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Unit Settings"), null),
        });
    }

    private async Task SaveAsync()
    {
        // Set before the await, so the render that happens at the first await already shows the
        // disabled button and spinner.
        isSaving = true;
        // The finally block resets isSaving even if the save throws, so the button does not stay
        // disabled; the exception still propagates.
        try
        {
            // The save returns a success flag and an error message, and on failure that message is
            // shown as is.
            var (ok, err) = await SettingsData.SaveAppSettingsAsync(settings);
            if (ok) NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
            else    NotificationService.ShowError(err);
        }
        finally { isSaving = false; }
    }
}
