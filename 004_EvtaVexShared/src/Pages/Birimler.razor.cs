/*
 * Shows a read-only table of the units that Enumeration.GetBirimListesi lists, with one row for
 * each (code, name) pair. Each row shows the code as it is, the name through Localizer, and
 * "Measured" or "Counted" depending on Enumeration.IsFloatBirim. The page loads no data and keeps
 * no state. The render tree is built by hand, and the breadcrumb is set once when the page is
 * initialized.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// The units the app knows (Enumeration), read-only: nothing stores units, so there is no add or
/// edit.
/// </summary>
[Authorize]
[Route("/units")]
public class Birimler : ComponentBase
{
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The browser title is the localized "Units", set through PageTitle's ChildContent
        // fragment.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Units"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");
        builder.AddAttribute(5, "style", "max-width:520px;");
        builder.OpenElement(6, "table");
        builder.AddAttribute(7, "class", "table table-sm table-bordered table-hover");
        builder.OpenElement(8, "thead");
        builder.OpenElement(9, "tr");
        builder.OpenElement(10, "th");
        builder.AddContent(11, Localizer.Get("Code"));
        builder.CloseElement();
        builder.OpenElement(12, "th");
        builder.AddContent(13, Localizer.Get("Name"));
        builder.CloseElement();
        builder.OpenElement(14, "th");
        builder.AddContent(15, Localizer.Get("Type"));
        builder.CloseElement();
        // This closes the header row and then thead.
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "tbody");
        // Every row reuses sequence numbers 17 to 23, so the diff matches rows by their position
        // in the list.
        foreach (var (kod, ad) in Enumeration.GetBirimListesi())
        {
            builder.OpenElement(17, "tr");
            builder.OpenElement(18, "td");
            // The unit code is shown unlocalized. Only the name goes through Localizer, which
            // returns a name with no resource entry as the name itself.
            builder.AddContent(19, kod);
            builder.CloseElement();
            builder.OpenElement(20, "td");
            builder.AddContent(21, Localizer.Get(ad));
            builder.CloseElement();
            builder.OpenElement(22, "td");
            // A weighed or liquid unit takes a fractional quantity and needs a second, counted unit.
            builder.AddContent(23, Localizer.Get(Enumeration.IsFloatBirim(kod) ? "Measured" : "Counted"));
            builder.CloseElement();
            builder.CloseElement();
        }
        // This closes tbody, then the table, then the container div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The labels are localized once, here. The two later items pass null in place of a link.
    /// </summary>
    protected override void OnInitialized() => BreadcrumbService.Set(
        new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
        new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
        new BreadcrumbService.BreadcrumbItem(Localizer.Get("Units"), null));
}
