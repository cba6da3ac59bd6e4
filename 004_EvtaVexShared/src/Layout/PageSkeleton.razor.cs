/*
 * Renders a loading placeholder shaped like a page layout, using Bootstrap placeholder spans
 * inside a wrapper marked with role status and aria-busy. BuildRenderTree picks one of four
 * layouts by Kind. Form, Table and Document use the Rows and Columns parameters, while Dashboard
 * draws fixed counts. Document reuses the table layout by nesting another PageSkeleton with Kind
 * set to Table, and the table cells vary their widths through CellWidth.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaVex.Shared.Layout
{
    /// <summary>Вид заглушки: форма, таблица, документ или дашборд.</summary>
    public enum PageSkeletonKind
    {
        /// <summary>Форма: заголовок + строки «подпись / поле» + кнопка.</summary>
        Form,
        /// <summary>Общая таблица-заглушка.</summary>
        Table,
        /// <summary>
        /// Has no branch of its own; BuildRenderTree renders it with the table layout, like every
        /// value it does not match.
        /// </summary>
        Bralevo,
        /// <summary>Документ: заголовок + поля в две колонки + таблица.</summary>
        Document,
        /// <summary>
        /// Also falls through to the table layout.
        /// </summary>
        Splitter,
        /// <summary>Дашборд: ряд KPI-карточек + ряд графиков.</summary>
        Dashboard,
    }

    /// <summary>
    /// Заглушка страницы пока идёт первичная загрузка данных: повторяет реальный
    /// каркас страницы (шапка + таблица/поля), а не показывает «Данные
    /// загружаются». Разные страницы дают разный вид загрузки (bootstrap placeholder).
    /// </summary>
    public class PageSkeleton : ComponentBase
    {
        /// <summary>Атрибут изоляции CSS компонента.</summary>
        private const string CssScope = "b-fmf5tx7yvj";

        /// <summary>Вид заглушки.</summary>
        [Parameter] public PageSkeletonKind Kind { get; set; }

        /// <summary>Число строк-заглушек.</summary>
        [Parameter] public int Rows { get; set; } = 6;

        /// <summary>Число колонок-заглушек.</summary>
        [Parameter] public int Columns { get; set; } = 5;

        /// <summary>Случайная-но-повторяемая ширина полоски по индексам строки/колонки.</summary>
        private static string CellWidth(int row, int col) => ((row + col) % 4) switch
        {
            0 => "col-8",
            1 => "col-6",
            2 => "col-10",
            _ => "col-7",
        };

        /// <summary>
        /// An unset Kind is Form, the enum's first value, so a component given no Kind renders the
        /// form layout.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The wrapper is always rendered; role status with aria-busy set to true marks the
            // area as loading for assistive technology.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-skeleton placeholder-glow");
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "aria-busy", "true");
            builder.AddAttribute(4, CssScope);

            // Only Form, Dashboard and Document have their own branches; Table, Bralevo, Splitter
            // and any other value render the table.
            if (Kind == PageSkeletonKind.Form)
                RenderForm(builder);
            else if (Kind == PageSkeletonKind.Dashboard)
                RenderDashboard(builder);
            else if (Kind == PageSkeletonKind.Document)
                RenderDocument(builder);
            else
                RenderTable(builder);

            builder.CloseElement();
        }

        /// <summary>
        /// Draws a title bar, then one label and field row per Rows, then a button bar; Rows of
        /// zero or less leaves only the title and the button.
        /// </summary>
        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenRegion(5);
            builder.AddMarkupContent(0, "<div class=\"page-skeleton-title mb-3\" b-fmf5tx7yvj><span class=\"placeholder col-4\" b-fmf5tx7yvj></span></div>");
            for (int row = 0; row < Rows; row++)
            {
                // Each loop pass reuses sequence 1, as is usual for loops in a render tree; the
                // rows are then matched by position.
                builder.AddMarkupContent(1, "<div class=\"row mb-3\" b-fmf5tx7yvj><div class=\"col-md-3 mb-1\" b-fmf5tx7yvj><span class=\"placeholder col-7\" b-fmf5tx7yvj></span></div>\n                <div class=\"col-md-9\" b-fmf5tx7yvj><span class=\"placeholder col-12 page-skeleton-field\" b-fmf5tx7yvj></span></div></div>");
            }
            builder.AddMarkupContent(2, "<span class=\"placeholder col-2 page-skeleton-button\" b-fmf5tx7yvj></span>");
            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it reads no parameters: there are always six KPI cards in the first row
        /// and two chart cards of seven bars each, whatever Rows and Columns are.
        /// </summary>
        private static void RenderDashboard(RenderTreeBuilder builder)
        {
            builder.OpenRegion(8);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row g-3 mb-4");
            builder.AddAttribute(2, CssScope);
            for (int card = 0; card < 6; card++)
            {
                // col-xl-2 fits all six cards on one line at xl width, three per line at lg and
                // two at md.
                builder.AddMarkupContent(3, "<div class=\"col-xl-2 col-lg-4 col-md-6\" b-fmf5tx7yvj><div class=\"card page-skeleton-kpi\" b-fmf5tx7yvj><div class=\"card-body\" b-fmf5tx7yvj><span class=\"placeholder col-7 d-block mb-2\" b-fmf5tx7yvj></span>\n                            <span class=\"placeholder col-4 d-block mb-2 page-skeleton-kpi-value\" b-fmf5tx7yvj></span>\n                            <span class=\"placeholder col-9 d-block\" b-fmf5tx7yvj></span></div></div></div>");
            }
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row g-3");
            builder.AddAttribute(6, CssScope);
            for (int chart = 0; chart < 2; chart++)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "col-lg-6");
                builder.AddAttribute(9, CssScope);
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "card");
                builder.AddAttribute(12, CssScope);
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "card-body");
                builder.AddAttribute(15, CssScope);
                builder.AddMarkupContent(16, "<span class=\"placeholder col-5 d-block mb-3\" b-fmf5tx7yvj></span>\n                            ");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "page-skeleton-chart d-flex align-items-end gap-2");
                builder.AddAttribute(19, CssScope);
                for (int bar = 0; bar < 7; bar++)
                {
                    builder.AddMarkupContent(20, "<span class=\"placeholder page-skeleton-bar\" b-fmf5tx7yvj></span>");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Draws six label and field pairs in two columns (col-md-6 each), followed by a nested
        /// table skeleton.
        /// </summary>
        private void RenderDocument(RenderTreeBuilder builder)
        {
            builder.OpenRegion(29);
            builder.AddMarkupContent(0, "<div class=\"page-skeleton-title mb-3\" b-fmf5tx7yvj><span class=\"placeholder col-5\" b-fmf5tx7yvj></span></div>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row mb-4");
            builder.AddAttribute(3, CssScope);
            for (int field = 0; field < 6; field++)
            {
                builder.AddMarkupContent(4, "<div class=\"col-md-6 mb-3\" b-fmf5tx7yvj><span class=\"placeholder col-5 d-block mb-1\" b-fmf5tx7yvj></span>\n                    <span class=\"placeholder col-12 page-skeleton-field\" b-fmf5tx7yvj></span></div>");
            }
            builder.CloseElement();

            // Passes Rows and Columns through, so the document's table matches a plain Table
            // skeleton; the nested component renders its own status wrapper inside this one.
            builder.OpenComponent<PageSkeleton>(5);
            builder.AddComponentParameter(6, nameof(Kind), PageSkeletonKind.Table);
            builder.AddComponentParameter(7, nameof(Rows), Rows);
            builder.AddComponentParameter(8, nameof(Columns), Columns);
            builder.CloseComponent();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a header row of Columns cells, then Rows body rows of Columns cells each. With
        /// Columns of zero the rows are empty, and with Rows of zero only the header shows.
        /// </summary>
        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenRegion(38);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-responsive");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "table table-sm table-bordered record-table page-skeleton-table");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "thead");
            builder.AddAttribute(7, CssScope);
            builder.OpenElement(8, "tr");
            builder.AddAttribute(9, CssScope);
            for (int col = 0; col < Columns; col++)
            {
                // Header cells all use the same width; only the body cells vary.
                builder.AddMarkupContent(10, "<th b-fmf5tx7yvj><span class=\"placeholder col-8\" b-fmf5tx7yvj></span></th>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(11, "\n                ");
            builder.OpenElement(12, "tbody");
            builder.AddAttribute(13, CssScope);
            for (int row = 0; row < Rows; row++)
            {
                builder.OpenElement(14, "tr");
                builder.AddAttribute(15, CssScope);
                for (int col = 0; col < Columns; col++)
                {
                    builder.OpenElement(16, "td");
                    builder.AddAttribute(17, CssScope);
                    builder.OpenElement(18, "span");
                    // CellWidth cycles through four widths by (row + col) % 4, so the pattern
                    // shifts diagonally and repeats identically on each render. Example: row 0
                    // across five columns gives col-8, col-6, col-10, col-7, col-8, and row 1
                    // starts at col-6.
                    builder.AddAttribute(19, "class", "placeholder " + CellWidth(row, col));
                    builder.AddAttribute(20, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Closes the table, then the table-responsive wrapper.
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
