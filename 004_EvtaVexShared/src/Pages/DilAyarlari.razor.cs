/*
 * Lets the user choose the company's saved language from three fixed options and save it. On
 * initialization the page reads the company from the "company_id" claim and loads AppSettings. It
 * shows the saved language, or the language in use when none is saved, passed through
 * LanguageService.MapToSupported. A form skeleton is shown until loading finishes. Saving reads
 * the settings row again, changes only Language, and writes the row back. On success it applies
 * the language through LanguageService and rebuilds the breadcrumb. Rendering depends only on
 * isLoading, isSaving and language.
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
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// The company's saved language (AppSettings.Language), which MainLayout applies at sign-in before
/// the browser's language.
/// </summary>
[Authorize]
[Route("/settings/language")]
public class DilAyarlari : ComponentBase
{
    [Inject] private ISettingsData        SettingsData        { get; set; } = default!;
    [Inject] private BreadcrumbService    BreadcrumbService   { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider   { get; set; } = default!;
    [Inject] private NotificationService  NotificationService { get; set; } = default!;
    [Inject] private LanguageService      LangService         { get; set; } = default!;

    /// <summary>The languages LanguageService.MapToSupported knows, each under its own name.</summary>
    private static readonly (string Code, string Name)[] Languages = { ("en-US", "English"), ("tr-TR", "Türkçe"), ("es-ES", "Español") };

    /// <summary>
    /// This is filled from the company_id claim during initialization and is empty when that claim
    /// is absent. Both the load and the save use it.
    /// </summary>
    private string companyId = string.Empty;
    /// <summary>
    /// This holds a culture code such as "tr-TR". The select writes the chosen option's value here
    /// when it changes.
    /// </summary>
    private string language  = string.Empty;
    private bool   isSaving;
    /// <summary>
    /// This starts as true, so the first render, which happens before OnInitializedAsync's awaits
    /// finish, shows the skeleton and not an empty select.
    /// </summary>
    private bool   isLoading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Language Settings"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");
        builder.AddAttribute(5, "style", "max-width:520px;");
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
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mb-4");
            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "class", "form-label mb-1 small");
            builder.AddContent(16, Localizer.Get("Language"));
            builder.CloseElement();
            builder.OpenElement(17, "select");
            builder.AddAttribute(18, "class", "form-select form-select-sm");
            // The value attribute, the onchange binder and SetUpdatesAttributeName form a two-way
            // binding. A change in the browser sets language, and a re-render puts language back
            // into the select.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(language, (CultureInfo?)null));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, v => language = v, language, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            foreach (var (code, name) in Languages)
            {
                builder.OpenElement(21, "option");
                builder.AddAttribute(22, "value", code);
                builder.AddContent(23, name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-primary btn-sm");
            // The EventCallback re-renders the page when SaveAsync first yields and again when it
            // finishes, so the spinner and the disabled state are visible during the save.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // Disabling the button while a save is running keeps a second click from starting
            // another save.
            builder.AddAttribute(27, "disabled", isSaving);
            if (isSaving)
                builder.AddMarkupContent(28, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(29, Localizer.Get("Save Settings"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;
        var saved = (await SettingsData.GetAppSettingsAsync(companyId)).Language;
        // Without a saved language the one in use is shown.
        language  = LanguageService.MapToSupported(string.IsNullOrEmpty(saved) ? LangService.CurrentLanguage : saved);
        // Clearing the flag swaps the skeleton for the form on the render that follows
        // initialization.
        isLoading = false;
        SetBreadcrumb();
    }

    private void SetBreadcrumb() => BreadcrumbService.Set(new[]
    {
        new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
        new BreadcrumbService.BreadcrumbItem(Localizer.Get("Language Settings"), null),
    });

    private async Task SaveAsync()
    {
        isSaving = true;
        try
        {
            // The unit settings page saves the same row, so it is read afresh and only the language
            // changes.
            var settings = await SettingsData.GetAppSettingsAsync(companyId);
            // The company id is set on the loaded object, so the row is saved under this company
            // even if that object carried no id.
            settings.CompanyId = companyId;
            settings.Language  = language;
            var (ok, err) = await SettingsData.SaveAppSettingsAsync(settings);
            // On failure the language is neither applied nor shown as saved. The finally block
            // still clears isSaving.
            if (!ok) { NotificationService.ShowError(err); return; }
            // The breadcrumb is rebuilt after the language is applied, because its labels are
            // localized strings fixed at the moment they were set.
            LangService.SetLanguage(language);
            SetBreadcrumb();
            NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
        }
        finally { isSaving = false; }
    }
}
