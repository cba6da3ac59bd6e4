/*
 * Shows the signed-in user's dashboard at "/" and "/dashboard". On initialization it reads the
 * company_id claim, clears the breadcrumbs and calls LoadAsync, which fetches KPIs, a shipment
 * trend, top customers, recent shipments and a fulfillment breakdown from IDashboardData. The
 * filter select and the date inputs only write to fields, and nothing is fetched again until the
 * Filter button calls LoadAsync. The render tree shows a skeleton until KPIs exist, then KPI
 * cards, three ApexCharts and a table. Each chart or table falls back to an empty-state block when
 * it has nothing positive to show, and renderKey forces the charts to rebuild after every
 * successful load.
 */
using ApexCharts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Pages
{
    /// <summary>
    /// Only authorized users reach this component, and both route attributes map to the same
    /// instance type.
    /// </summary>
    [Authorize]
    [Route("/")]
    [Route("/dashboard")]
    public class Home : ComponentBase
    {
        // Bileşene özel stil kapsamı (Home.razor.css)
        private const string CssScope = "b-098ulh8do8";

        /// <summary>
        /// These services are filled in by dependency injection before OnInitializedAsync runs, and
        /// default! only silences the nullable warning until then.
        /// </summary>
        [Inject] private IDashboardData DashboardData { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;

        // Filtre (Sevk/Yükleme + tarih aralığı)
        private DateTime? startDate = DateTime.Today.AddMonths(-1);
        /// <summary>
        /// With startDate, the default range runs from one month before today up to today, computed
        /// once when the component is created. Clearing a date input sets the field to null, and
        /// the header then shows an empty side of the range.
        /// </summary>
        private DateTime? endDate = DateTime.Today;
        /// <summary>
        /// The select only offers these two values. Only the KPI query receives filterType; the
        /// trend, top customers, recent rows and fulfillment calls do not.
        /// </summary>
        private string filterType = "sevk";   // "sevk" | "yukleme"
        /// <summary>
        /// Stays empty when the user has no company_id claim, and the value is passed unchanged to
        /// every data call.
        /// </summary>
        private string companyId = string.Empty;
        /// <summary>
        /// True while LoadAsync runs, which disables the Filter button and shows the spinner inside
        /// it.
        /// </summary>
        private bool loading;
        // Veri her yüklendiğinde artırılır; grafiklerin anahtarı değiştiği için yeniden kurulurlar.
        private int renderKey = 0;

        // Veriler
        private DashboardKpis? kpis;
        /// <summary>
        /// The lists start empty so that the Any and Count checks in BuildRenderTree work before
        /// the first load. LoadAsync replaces each list with a new instance rather than changing it
        /// in place.
        /// </summary>
        private List<TrendPoint> trend = new();
        private List<CategoryValue> topCustomers = new();
        /// <summary>
        /// Built in LoadAsync from the breakdown as four fixed slices, in the order the donut
        /// colors are applied.
        /// </summary>
        private List<CategoryValue> fulfillment = new();
        /// <summary>
        /// Rendered as table rows, with an empty-state block when the list has no items.
        /// </summary>
        private List<RecentShipmentRow> recent = new();

        // ApexCharts seçenekleri
        private ApexChartOptions<TrendPoint> trendOptions = new()
        {
            Chart = new Chart { Toolbar = new Toolbar { Show = false } },
            Colors = new List<string> { "#1b6ec2", "#26b050" },
            Stroke = new Stroke { Curve = Curve.Smooth },
            DataLabels = new DataLabels { Enabled = false },
            Legend = new Legend { Position = LegendPosition.Top },
        };
        /// <summary>
        /// Horizontal bars with value labels; the legend is hidden because the chart has a single
        /// series.
        /// </summary>
        private ApexChartOptions<CategoryValue> barOptions = new()
        {
            Chart = new Chart { Toolbar = new Toolbar { Show = false } },
            Colors = new List<string> { "#1b6ec2" },
            PlotOptions = new PlotOptions { Bar = new PlotOptionsBar { Horizontal = true, BorderRadius = 4 } },
            DataLabels = new DataLabels { Enabled = true },
            Legend = new Legend { Show = false },
        };
        /// <summary>
        /// The four colors go to the donut slices by position: Not Produced, Pending, Total Shipped
        /// and Total Loaded, in the order LoadAsync builds them.
        /// </summary>
        private ApexChartOptions<CategoryValue> donutOptions = new()
        {
            Chart = new Chart { Toolbar = new Toolbar { Show = false } },
            Colors = new List<string> { "#6c757d", "#ff9800", "#1b6ec2", "#26b050" },
            Legend = new Legend { Position = LegendPosition.Bottom },
        };

        /// <summary>
        /// Runs once per component instance, reading the claim first because every query in
        /// LoadAsync is scoped by companyId.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The claim is read from the current authentication state, and a missing claim leaves
            // companyId empty rather than throwing.
            var state = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = state.User.FindFirst("company_id")?.Value ?? string.Empty;
            BreadcrumbService.Clear();   // üst menü / sekme çubuğu dashboard'da gösterilmez
            // While this await is pending, Blazor renders with kpis still null, so the skeleton
            // appears first.
            await LoadAsync();
        }

        /// <summary>
        /// The calls run one after another, each awaited before the next starts. If any call
        /// throws, the fields assigned before it keep their new values, the later ones keep their
        /// old values, and renderKey does not change. For example, a failure in
        /// GetTopCustomersAsync leaves the new kpis and trend next to the previous topCustomers,
        /// recent and fulfillment.
        /// </summary>
        private async Task LoadAsync()
        {
            // Set before the first await so that the render Blazor performs when the click handler
            // yields already shows the button as disabled.
            loading = true;
            try
            {
                // The only call that receives filterType and the date range together.
                kpis = await DashboardData.GetDashboardKpisAsync(startDate, endDate, filterType, companyId);
                trend = await DashboardData.GetShipmentTrendAsync(startDate, endDate, companyId);
                topCustomers = await DashboardData.GetTopCustomersAsync(startDate, endDate, companyId, 7);
                // Recent shipments and the fulfillment breakdown are requested by company only,
                // without the date range.
                recent = await DashboardData.GetRecentShipmentsAsync(companyId, 8);
                var fb = await DashboardData.GetFulfillmentBreakdownAsync(companyId);
                // The labels are localized here, so the donut legend follows the UI language. The
                // fixed order of the slices decides which color each one gets.
                fulfillment = new List<CategoryValue>
                {
                    new() { Label = Localizer.Get("Not Produced"), Value = fb.NotProduced },
                    new() { Label = Localizer.Get("Pending"), Value = fb.ProducedPending },
                    new() { Label = Localizer.Get("Total Shipped"), Value = fb.Shipped },
                    new() { Label = Localizer.Get("Total Loaded"), Value = fb.Loaded },
                };
                // Reached only when every call succeeded. Each chart key embeds this counter, so
                // for example "trend1" becomes "trend2" on the next Filter, and Blazor then
                // discards each chart instance and builds a new one instead of updating it.
                renderKey++;
            }
            catch (Exception)
            {
                // Every exception type ends here as the same localized toast, and the page keeps
                // whatever data it already had.
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
            finally
            {
                // Runs on success and failure alike, so the Filter button is enabled again even
                // after an error.
                loading = false;
            }
        }

        /// <summary>
        /// Used by the table rows; every row goes to the same reports page.
        /// </summary>
        private void GoToReports() => Nav.NavigateTo("/reports");

        // ---------- Sayfa düzeni ----------

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // PageTitle sets the browser tab title to the localized "Dashboard" text.
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Dashboard"))));
            __builder.CloseComponent();

            // The sequence numbers passed to the builder are constants that Blazor's diff uses to
            // match frames between renders, so each call site must keep its own number.
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "dash container-fluid mt-3");
            // Every element this component emits gets the CssScope attribute without a value, so
            // the scoped stylesheet's selectors match only here.
            __builder.AddAttribute(5, CssScope);

            // Başlık + filtre satırı
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "d-flex flex-wrap align-items-end justify-content-between gap-3 mb-3");
            __builder.AddAttribute(8, CssScope);

            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, CssScope);
            __builder.OpenElement(11, "h4");
            __builder.AddAttribute(12, "class", "mb-0 fw-bold");
            __builder.AddAttribute(13, CssScope);
            __builder.AddContent(14, Localizer.Get("Dashboard"));
            __builder.CloseElement();
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "text-muted small");
            __builder.AddAttribute(17, CssScope);
            // Dates are shown as dd.MM.yyyy. A null date adds no text, leaving only the dash.
            __builder.AddContent(18, startDate?.ToString("dd.MM.yyyy"));
            __builder.AddMarkupContent(19, " – ");
            __builder.AddContent(20, endDate?.ToString("dd.MM.yyyy"));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "d-flex flex-wrap align-items-end gap-2");
            __builder.AddAttribute(23, CssScope);

            // Sevk / Yükleme seçimi
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, CssScope);
            __builder.OpenElement(26, "label");
            __builder.AddAttribute(27, "class", "form-label mb-1 small text-muted");
            __builder.AddAttribute(28, CssScope);
            __builder.AddContent(29, Localizer.Get("Filter By"));
            __builder.CloseElement();
            __builder.OpenElement(30, "select");
            __builder.AddAttribute(31, "class", "form-select form-select-sm");
            // Two-way binding: the value is formatted for the DOM, the binder writes the choice
            // back into filterType, and SetUpdatesAttributeName marks "value" as changed by the
            // browser. Changing the selection does not reload data.
            __builder.AddAttribute(32, "value", BindConverter.FormatValue(filterType));
            __builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => filterType = value, filterType));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(34, CssScope);
            __builder.OpenElement(35, "option");
            __builder.AddAttribute(36, "value", "sevk");
            __builder.AddAttribute(37, CssScope);
            __builder.AddContent(38, Localizer.Get("Shipment Order"));
            __builder.CloseElement();
            __builder.OpenElement(39, "option");
            __builder.AddAttribute(40, "value", "yukleme");
            __builder.AddAttribute(41, CssScope);
            __builder.AddContent(42, Localizer.Get("Loading Order"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // Başlangıç tarihi
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, CssScope);
            __builder.OpenElement(45, "label");
            __builder.AddAttribute(46, "class", "form-label mb-1 small text-muted");
            __builder.AddAttribute(47, CssScope);
            __builder.AddContent(48, Localizer.Get("Start Date"));
            __builder.CloseElement();
            __builder.OpenElement(49, "input");
            __builder.AddAttribute(50, "type", "date");
            __builder.AddAttribute(51, "class", "form-control form-control-sm");
            // A date input needs yyyy-MM-dd in invariant culture. The binder parses the same
            // format back, and an empty input becomes null.
            __builder.AddAttribute(52, "value", BindConverter.FormatValue(startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            __builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => startDate = value, startDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(54, CssScope);
            __builder.CloseElement();
            __builder.CloseElement();

            // Bitiş tarihi
            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, CssScope);
            __builder.OpenElement(57, "label");
            __builder.AddAttribute(58, "class", "form-label mb-1 small text-muted");
            __builder.AddAttribute(59, CssScope);
            __builder.AddContent(60, Localizer.Get("End Date"));
            __builder.CloseElement();
            __builder.OpenElement(61, "input");
            __builder.AddAttribute(62, "type", "date");
            __builder.AddAttribute(63, "class", "form-control form-control-sm");
            // Mirrors the start-date binding. Nothing here checks that the end date is after the
            // start date.
            __builder.AddAttribute(64, "value", BindConverter.FormatValue(endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            __builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => endDate = value, endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(66, CssScope);
            __builder.CloseElement();
            __builder.CloseElement();

            // Filtrele
            __builder.OpenElement(67, "button");
            __builder.AddAttribute(68, "class", "btn btn-primary btn-sm");
            // The callback awaits LoadAsync, and Blazor renders again when the task completes,
            // which shows the new data.
            __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            // Disabling the button while loading keeps a second click from starting another
            // LoadAsync before the first finishes.
            __builder.AddAttribute(70, "disabled", loading);
            __builder.AddAttribute(71, CssScope);
            if (loading)
            {
                // The spinner markup carries the scope attribute by hand because it is raw markup
                // and not a built element.
                __builder.AddMarkupContent(72, "<span class=\"spinner-border spinner-border-sm me-1\" b-098ulh8do8></span>");
            }
            __builder.AddMarkupContent(73, "<i class=\"bi bi-funnel me-1\" b-098ulh8do8></i>");
            __builder.AddContent(74, Localizer.Get("Filter"));
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();

            // kpis is null only until a KPI fetch succeeds. A failed reload later keeps the old
            // cards, while a failed first load keeps the skeleton until a later Filter succeeds.
            if (kpis == null)
            {
                __builder.OpenComponent<PageSkeleton>(75);
                __builder.AddComponentParameter(76, "Kind", PageSkeletonKind.Dashboard);
                __builder.CloseComponent();
            }
            else
            {
                // KPI kartları
                __builder.OpenElement(77, "div");
                __builder.AddAttribute(78, "class", "row g-3 mb-4");
                __builder.AddAttribute(79, CssScope);
                // The first three cards pass a null delta and show no change badge, and their
                // subtitles are composed text such as "Open Orders: 1,234" (N0 follows the current
                // culture).
                __builder.AddContent(80, KpiCard("bi-card-checklist", "primary", Localizer.Get("Total Order Quantity"), kpis.TotalSiparis, null,
                    Localizer.Get("Open Orders") + ": " + kpis.AcikSiparis.ToString("N0")));
                // The percent sign comes before the number, and N0 rounds, so a ratio of 87.6
                // shows as "%88 Produced".
                __builder.AddContent(81, KpiCard("bi-check2-circle", "success", Localizer.Get("Total Produced"), kpis.TotalUretilen, null,
                    "%" + kpis.UretilenOrani.ToString("N0") + " " + Localizer.Get("Produced")));
                __builder.AddContent(82, KpiCard("bi-hourglass-split", "secondary", Localizer.Get("Open Orders"), kpis.AcikSiparis, null,
                    Localizer.Get("Pending")));
                // The last three cards get a delta from DashboardKpis.Delta, comparing the current
                // value with the previous-period value, and KpiCard shows it as an up or down
                // badge.
                __builder.AddContent(83, KpiCard("bi-truck", "warning", Localizer.Get("Total Shipped"), kpis.TotalSevk,
                    DashboardKpis.Delta(kpis.TotalSevk, kpis.PrevTotalSevk), Localizer.Get("vs previous period")));
                __builder.AddContent(84, KpiCard("bi-box-seam", "info", Localizer.Get("Total Loaded"), kpis.TotalYuklenen,
                    DashboardKpis.Delta(kpis.TotalYuklenen, kpis.PrevTotalYuklenen), Localizer.Get("vs previous period")));
                // The title gets a fixed " (kg)" suffix, and the subtitle shows CBM with one
                // decimal, so 12.34 becomes "12.3".
                __builder.AddContent(85, KpiCard("bi-speedometer2", "dark", Localizer.Get("Shipped Weight") + " (kg)", kpis.SevkAgirlik,
                    DashboardKpis.Delta(kpis.SevkAgirlik, kpis.PrevSevkAgirlik), Localizer.Get("Total CBM") + ": " + kpis.SevkCbm.ToString("N1")));
                __builder.CloseElement();

                // Trend + sipariş karşılama
                __builder.OpenElement(86, "div");
                __builder.AddAttribute(87, "class", "row g-3 mb-4");
                __builder.AddAttribute(88, CssScope);

                __builder.OpenElement(89, "div");
                __builder.AddAttribute(90, "class", "col-12 col-lg-8");
                __builder.AddAttribute(91, CssScope);
                __builder.OpenElement(92, "div");
                __builder.AddAttribute(93, "class", "card dash-card h-100");
                __builder.AddAttribute(94, CssScope);
                __builder.OpenElement(95, "div");
                __builder.AddAttribute(96, "class", "card-header bg-white border-0 fw-semibold");
                __builder.AddAttribute(97, CssScope);
                __builder.AddMarkupContent(98, "<i class=\"bi bi-graph-up-arrow text-primary me-2\" b-098ulh8do8></i>");
                __builder.AddContent(99, Localizer.Get("Shipment Trend"));
                __builder.CloseElement();
                __builder.OpenElement(100, "div");
                __builder.AddAttribute(101, "class", "card-body pt-0");
                __builder.AddAttribute(102, CssScope);
                // The chart is drawn only if some day has shipped or loaded above zero. An
                // all-zero or empty trend shows the empty-state block instead.
                if (trend.Any(t => t.Shipped > 0 || t.Loaded > 0))
                {
                    __builder.OpenComponent<ApexChart<TrendPoint>>(103);
                    __builder.AddComponentParameter(104, "Height", 300);
                    __builder.AddComponentParameter(105, "Options", trendOptions);
                    __builder.AddAttribute(106, "ChildContent", (RenderFragment)(series =>
                    {
                        series.OpenComponent<ApexPointSeries<TrendPoint>>(107);
                        series.AddComponentParameter(108, "Items", trend);
                        series.AddComponentParameter(109, "Name", Localizer.Get("Total Shipped"));
                        series.AddComponentParameter(110, "SeriesType", SeriesType.Area);
                        // Both series share Day as the x value, and the counts are cast to decimal
                        // because the series expects decimal? y values.
                        series.AddComponentParameter(111, "XValue", (Func<TrendPoint, object>)(t => t.Day));
                        series.AddComponentParameter(112, "YValue", (Func<TrendPoint, decimal?>)(t => (decimal)t.Shipped));
                        series.CloseComponent();
                        series.OpenComponent<ApexPointSeries<TrendPoint>>(113);
                        series.AddComponentParameter(114, "Items", trend);
                        series.AddComponentParameter(115, "Name", Localizer.Get("Total Loaded"));
                        series.AddComponentParameter(116, "SeriesType", SeriesType.Area);
                        series.AddComponentParameter(117, "XValue", (Func<TrendPoint, object>)(t => t.Day));
                        series.AddComponentParameter(118, "YValue", (Func<TrendPoint, decimal?>)(t => (decimal)t.Loaded));
                        series.CloseComponent();
                    }));
                    // The key is set on the open chart component, so it changes with every
                    // successful load and forces a new chart.
                    __builder.SetKey($"trend{renderKey}");
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.AddContent(119, EmptyState());
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(120, "div");
                __builder.AddAttribute(121, "class", "col-12 col-lg-4");
                __builder.AddAttribute(122, CssScope);
                __builder.OpenElement(123, "div");
                __builder.AddAttribute(124, "class", "card dash-card h-100");
                __builder.AddAttribute(125, CssScope);
                __builder.OpenElement(126, "div");
                __builder.AddAttribute(127, "class", "card-header bg-white border-0 fw-semibold");
                __builder.AddAttribute(128, CssScope);
                __builder.AddMarkupContent(129, "<i class=\"bi bi-pie-chart text-primary me-2\" b-098ulh8do8></i>");
                __builder.AddContent(130, Localizer.Get("Order Fulfillment"));
                __builder.CloseElement();
                __builder.OpenElement(131, "div");
                __builder.AddAttribute(132, "class", "card-body pt-0");
                __builder.AddAttribute(133, CssScope);
                // The donut is shown only when at least one of the four slices is positive.
                if (fulfillment.Any(f => f.Value > 0))
                {
                    __builder.OpenComponent<ApexChart<CategoryValue>>(134);
                    __builder.AddComponentParameter(135, "Height", 300);
                    __builder.AddComponentParameter(136, "Options", donutOptions);
                    __builder.AddAttribute(137, "ChildContent", (RenderFragment)(series =>
                    {
                        series.OpenComponent<ApexPointSeries<CategoryValue>>(138);
                        series.AddComponentParameter(139, "Items", fulfillment);
                        series.AddComponentParameter(140, "Name", Localizer.Get("Order Fulfillment"));
                        series.AddComponentParameter(141, "SeriesType", SeriesType.Donut);
                        series.AddComponentParameter(142, "XValue", (Func<CategoryValue, object>)(f => f.Label));
                        series.AddComponentParameter(143, "YValue", (Func<CategoryValue, decimal?>)(f => (decimal)f.Value));
                        series.CloseComponent();
                    }));
                    // Like the trend key, this key makes the donut rebuild after each successful
                    // load.
                    __builder.SetKey($"donut{renderKey}");
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.AddContent(144, EmptyState());
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();

                // En iyi müşteriler + son sevkiyatlar
                __builder.OpenElement(145, "div");
                __builder.AddAttribute(146, "class", "row g-3");
                __builder.AddAttribute(147, CssScope);

                __builder.OpenElement(148, "div");
                __builder.AddAttribute(149, "class", "col-12 col-lg-5");
                __builder.AddAttribute(150, CssScope);
                __builder.OpenElement(151, "div");
                __builder.AddAttribute(152, "class", "card dash-card h-100");
                __builder.AddAttribute(153, CssScope);
                __builder.OpenElement(154, "div");
                __builder.AddAttribute(155, "class", "card-header bg-white border-0 fw-semibold");
                __builder.AddAttribute(156, CssScope);
                __builder.AddMarkupContent(157, "<i class=\"bi bi-people text-primary me-2\" b-098ulh8do8></i>");
                __builder.AddContent(158, Localizer.Get("Top Customers"));
                __builder.CloseElement();
                __builder.OpenElement(159, "div");
                __builder.AddAttribute(160, "class", "card-body pt-0");
                __builder.AddAttribute(161, CssScope);
                // Customers are drawn only if at least one has a positive value; otherwise the
                // empty-state block is shown.
                if (topCustomers.Any(c => c.Value > 0))
                {
                    __builder.OpenComponent<ApexChart<CategoryValue>>(162);
                    __builder.AddComponentParameter(163, "Height", 320);
                    __builder.AddComponentParameter(164, "Options", barOptions);
                    __builder.AddAttribute(165, "ChildContent", (RenderFragment)(series =>
                    {
                        series.OpenComponent<ApexPointSeries<CategoryValue>>(166);
                        series.AddComponentParameter(167, "Items", topCustomers);
                        series.AddComponentParameter(168, "Name", Localizer.Get("Total Shipped"));
                        series.AddComponentParameter(169, "SeriesType", SeriesType.Bar);
                        series.AddComponentParameter(170, "XValue", (Func<CategoryValue, object>)(c => c.Label));
                        series.AddComponentParameter(171, "YValue", (Func<CategoryValue, decimal?>)(c => (decimal)c.Value));
                        series.CloseComponent();
                    }));
                    // Like the trend key, this key makes the bar chart rebuild after each
                    // successful load.
                    __builder.SetKey($"bar{renderKey}");
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.AddContent(172, EmptyState());
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(173, "div");
                __builder.AddAttribute(174, "class", "col-12 col-lg-7");
                __builder.AddAttribute(175, CssScope);
                __builder.OpenElement(176, "div");
                __builder.AddAttribute(177, "class", "card dash-card h-100");
                __builder.AddAttribute(178, CssScope);
                __builder.OpenElement(179, "div");
                __builder.AddAttribute(180, "class", "card-header bg-white border-0 fw-semibold d-flex justify-content-between align-items-center");
                __builder.AddAttribute(181, CssScope);
                __builder.OpenElement(182, "span");
                __builder.AddAttribute(183, CssScope);
                __builder.AddMarkupContent(184, "<i class=\"bi bi-clock-history text-primary me-2\" b-098ulh8do8></i>");
                __builder.AddContent(185, Localizer.Get("Recent Shipments"));
                __builder.CloseElement();
                __builder.OpenElement(186, "a");
                __builder.AddAttribute(187, "class", "btn btn-sm btn-outline-primary");
                // A plain link to the same page GoToReports opens, so it works without a C#
                // handler.
                __builder.AddAttribute(188, "href", "/reports");
                __builder.AddAttribute(189, CssScope);
                __builder.AddContent(190, Localizer.Get("Reports"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(191, "div");
                __builder.AddAttribute(192, "class", "card-body pt-0");
                __builder.AddAttribute(193, CssScope);
                // The table, headers included, is built only when there is at least one row.
                if (recent.Count > 0)
                {
                    __builder.OpenElement(194, "div");
                    __builder.AddAttribute(195, "class", "table-responsive");
                    __builder.AddAttribute(196, CssScope);
                    __builder.OpenElement(197, "table");
                    __builder.AddAttribute(198, "class", "table table-hover align-middle mb-0 dash-table");
                    __builder.AddAttribute(199, CssScope);

                    __builder.OpenElement(200, "thead");
                    __builder.AddAttribute(201, CssScope);
                    __builder.OpenElement(202, "tr");
                    __builder.AddAttribute(203, "class", "text-muted small");
                    __builder.AddAttribute(204, CssScope);
                    __builder.OpenElement(205, "th");
                    __builder.AddAttribute(206, CssScope);
                    __builder.AddContent(207, Localizer.Get("Shipment Order"));
                    __builder.CloseElement();
                    __builder.OpenElement(208, "th");
                    __builder.AddAttribute(209, CssScope);
                    __builder.AddContent(210, Localizer.Get("Start Date"));
                    __builder.CloseElement();
                    __builder.OpenElement(211, "th");
                    __builder.AddAttribute(212, CssScope);
                    __builder.AddContent(213, Localizer.Get("Customer"));
                    __builder.CloseElement();
                    __builder.OpenElement(214, "th");
                    __builder.AddAttribute(215, "class", "text-end");
                    __builder.AddAttribute(216, CssScope);
                    __builder.AddContent(217, Localizer.Get("Total Shipped"));
                    __builder.CloseElement();
                    __builder.OpenElement(218, "th");
                    __builder.AddAttribute(219, "class", "text-end");
                    __builder.AddAttribute(220, CssScope);
                    __builder.AddContent(221, Localizer.Get("Total Loaded"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.OpenElement(222, "tbody");
                    __builder.AddAttribute(223, CssScope);
                    // Every row reuses the same sequence numbers and has no key, so Blazor matches
                    // rows by position from one render to the next.
                    foreach (var row in recent)
                    {
                        __builder.OpenElement(224, "tr");
                        __builder.AddAttribute(225, "role", "button");
                        // The click handler ignores which row was clicked, and every row opens the
                        // same reports page.
                        __builder.AddAttribute(226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToReports()));
                        __builder.AddAttribute(227, CssScope);
                        __builder.OpenElement(228, "td");
                        __builder.AddAttribute(229, "class", "fw-semibold");
                        __builder.AddAttribute(230, CssScope);
                        __builder.AddContent(231, row.ShipmentNo);
                        __builder.CloseElement();
                        __builder.OpenElement(232, "td");
                        __builder.AddAttribute(233, CssScope);
                        // The value is added as-is under the "Start Date" header, so its text
                        // comes from the row's Date value and not from a format here.
                        __builder.AddContent(234, row.Date);
                        __builder.CloseElement();
                        __builder.OpenElement(235, "td");
                        __builder.AddAttribute(236, CssScope);
                        __builder.AddContent(237, row.CustomerName);
                        __builder.CloseElement();
                        __builder.OpenElement(238, "td");
                        __builder.AddAttribute(239, "class", "text-end");
                        __builder.AddAttribute(240, CssScope);
                        // Qty sits under the "Total Shipped" header, formatted with N0 like the
                        // loaded column beside it.
                        __builder.AddContent(241, row.Qty.ToString("N0"));
                        __builder.CloseElement();
                        __builder.OpenElement(242, "td");
                        __builder.AddAttribute(243, "class", "text-end");
                        __builder.AddAttribute(244, CssScope);
                        __builder.AddContent(245, row.Loaded.ToString("N0"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.AddContent(246, EmptyState());
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
            }

            // Closes the outer dashboard container opened at the top of the method.
            __builder.CloseElement();
        }

        // ---------- Yardımcı fragment'ler ----------

        private RenderFragment KpiCard(string icon, string color, string title, double value, double? delta, string subtitle) =>
            __builder =>
            {
                // Each fragment has its own sequence-number space, so numbering starts at 0 again
                // here. The column classes fit two cards per row on small screens, three on medium
                // and six on extra large.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "col-6 col-md-4 col-xl-2");
                __builder.AddAttribute(2, CssScope);
                __builder.OpenElement(3, "div");
                // The color name feeds both kpi-{color} and text-{color}, so "warning" yields the
                // classes kpi-warning and text-warning.
                __builder.AddAttribute(4, "class", "card dash-card kpi kpi-" + color + " h-100");
                __builder.AddAttribute(5, CssScope);
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "card-body py-3");
                __builder.AddAttribute(8, CssScope);

                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "d-flex justify-content-between align-items-start mb-1");
                __builder.AddAttribute(11, CssScope);
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "kpi-icon text-" + color);
                __builder.AddAttribute(14, CssScope);
                __builder.OpenElement(15, "i");
                __builder.AddAttribute(16, "class", "bi " + icon);
                __builder.AddAttribute(17, CssScope);
                __builder.CloseElement();
                __builder.CloseElement();
                // A null delta leaves out the badge entirely, while the icon span is always
                // rendered.
                if (delta != null)
                {
                    __builder.OpenElement(18, "span");
                    // Zero counts as up. A delta of -12.4 gets the "down" class, the down arrow
                    // and "12%", because Math.Abs drops the sign before N0 rounds.
                    __builder.AddAttribute(19, "class", "kpi-delta " + (delta.Value >= 0 ? "up" : "down"));
                    __builder.AddAttribute(20, CssScope);
                    __builder.OpenElement(21, "i");
                    __builder.AddAttribute(22, "class", "bi " + (delta.Value >= 0 ? "bi-arrow-up-short" : "bi-arrow-down-short"));
                    __builder.AddAttribute(23, CssScope);
                    __builder.CloseElement();
                    __builder.AddContent(24, Math.Abs(delta.Value).ToString("N0"));
                    __builder.AddMarkupContent(25, "%");
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "kpi-value text-" + color);
                __builder.AddAttribute(28, CssScope);
                // The value is rounded to a whole number, so 1234.5 shows as 1,235 under en-US
                // formatting.
                __builder.AddContent(29, value.ToString("N0"));
                __builder.CloseElement();
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "kpi-title text-muted small text-truncate");
                // The full title is repeated as a tooltip because text-truncate can cut the
                // visible text short.
                __builder.AddAttribute(32, "title", title);
                __builder.AddAttribute(33, CssScope);
                __builder.AddContent(34, title);
                __builder.CloseElement();
                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "kpi-sub text-muted text-truncate");
                __builder.AddAttribute(37, "title", subtitle);
                __builder.AddAttribute(38, CssScope);
                __builder.AddContent(39, subtitle);
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };

        /// <summary>
        /// One shared placeholder used by all three charts and the recent-shipments table when they
        /// have nothing to show.
        /// </summary>
        private RenderFragment EmptyState() =>
            __builder =>
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "text-center text-muted py-5");
                __builder.AddAttribute(2, CssScope);
                __builder.AddMarkupContent(3, "<i class=\"bi bi-inbox fs-2 d-block mb-2 opacity-50\" b-098ulh8do8></i>");
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, CssScope);
                __builder.AddContent(6, Localizer.Get("No data"));
                __builder.CloseElement();
                __builder.CloseElement();
            };
    }
}
