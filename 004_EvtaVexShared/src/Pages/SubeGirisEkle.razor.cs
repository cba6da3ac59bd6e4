/*
 * Renders an authorized page for adding company branches, either one at a time through a form or
 * in bulk from an Excel sheet, and builds a matching Excel template for download. Both paths build
 * CompanyBranch objects stamped with the company id that OnInitializedAsync reads from the
 * signed-in user's "company_id" claim, and both persist through
 * IBranchData.SaveCompanyBranchAsync. BuildRenderTree reads the private state fields, and the
 * event handlers change them, so what is on screen follows each handler's state changes. The
 * import path needs OnFileSelected to run before ImportAsync, which returns at once when no file
 * is selected.
 */
using System.Data;
using ExcelDataReader;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    [Authorize]
    [Route("/branches/add")]
    public class SubeGirisEkle : ComponentBase
    {
        [Inject] private IBranchData BranchData { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;

        /// <summary>
        /// True while SaveAsync awaits the data layer; the render then disables the Save button and
        /// shows a spinner.
        /// </summary>
        private bool isSaving;
        /// <summary>
        /// Holds "manual" or "import"; BuildRenderTree tests only for "manual", so any other value
        /// shows the import panel.
        /// </summary>
        private string activeTab = "manual";
        /// <summary>
        /// Bound to the manual-entry inputs; OnInitializedAsync replaces it with an instance that
        /// already carries the company id.
        /// </summary>
        private CompanyBranch editItem = new();
        /// <summary>
        /// Stays empty when the user has no "company_id" claim, and branches are then saved with an
        /// empty CompanyId.
        /// </summary>
        private string companyId = string.Empty;
        /// <summary>
        /// Set by OnFileSelected and kept after an import, so the same file can be imported again.
        /// </summary>
        private IBrowserFile? selectedFile;
        private bool isImporting;
        /// <summary>
        /// An empty message hides the result alert; importSuccess picks its green or red styling.
        /// </summary>
        private string importMessage = string.Empty;
        private bool importSuccess;

        /// <summary>
        /// Sequence numbers are literals that ascend in source order and let Blazor's diffing match
        /// frames between renders; new frames need unused literal numbers rather than computed
        /// ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Branch Entry"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container-fluid");

            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "nav nav-tabs");
            builder.OpenElement(7, "li");
            builder.AddAttribute(8, "class", "nav-item");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "nav-link " + (activeTab == "manual" ? "active" : ""));
            // An EventCallback created with this component as receiver re-renders it after the
            // handler, so assigning activeTab is enough to swap the panels.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { activeTab = "manual"; }));
            builder.AddContent(12, Localizer.Get("Manual Entry"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(13, "li");
            builder.AddAttribute(14, "class", "nav-item");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "nav-link " + (activeTab == "import" ? "active" : ""));
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { activeTab = "import"; }));
            builder.AddContent(18, Localizer.Get("Import"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tab-content border border-top-0 rounded-bottom p-3 bg-white");
            if (activeTab == "manual")
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "row g-2");
                builder.AddAttribute(23, "style", "max-width:480px;");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "col-12 col-sm-6");
                builder.OpenElement(26, "label");
                builder.AddAttribute(27, "class", "form-label mb-1 small");
                builder.AddContent(28, Localizer.Get("Branch Code"));
                builder.AddContent(29, " ");
                builder.AddMarkupContent(30, "<span class=\"text-danger\">*</span>");
                builder.CloseElement();
                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "class", "form-control form-control-sm");
                builder.AddAttribute(33, "placeholder", Localizer.Get("Required"));
                // The value, onchange binder and SetUpdatesAttributeName together act like @bind:
                // a change event writes the text into editItem.SubeKodu, and "value" is marked as
                // updated by the browser.
                builder.AddAttribute(34, "value", BindConverter.FormatValue(editItem.SubeKodu));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => editItem.SubeKodu = value, editItem.SubeKodu));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "col-12 col-sm-6");
                builder.OpenElement(38, "label");
                builder.AddAttribute(39, "class", "form-label mb-1 small");
                builder.AddContent(40, Localizer.Get("Branch Name"));
                builder.CloseElement();
                builder.OpenElement(41, "input");
                builder.AddAttribute(42, "class", "form-control form-control-sm");
                builder.AddAttribute(43, "value", BindConverter.FormatValue(editItem.SubeAdi));
                builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => editItem.SubeAdi = value, editItem.SubeAdi));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "d-flex gap-2 mt-3");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "class", "btn btn-secondary btn-sm");
                // Leaves for the branch list without saving; any typed input is discarded.
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("branches")));
                builder.AddContent(50, Localizer.Get("Cancel"));
                builder.CloseElement();
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "btn btn-primary btn-sm");
                // The component re-renders while the returned task is pending, so the disabled
                // state and spinner show during the save.
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddAttribute(54, "disabled", isSaving);
                if (isSaving)
                {
                    builder.AddMarkupContent(55, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                builder.AddContent(56, Localizer.Get("Save"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "row g-3");

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "col-12 col-lg-5");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "card h-100");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "card-header py-2 bg-light");
                builder.OpenElement(65, "strong");
                builder.AddContent(66, Localizer.Get("Import Format"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "card-body small");
                builder.OpenElement(69, "p");
                builder.AddAttribute(70, "class", "mb-2");
                builder.AddContent(71, Localizer.Get("The Excel file must contain the following columns:"));
                builder.CloseElement();
                builder.OpenElement(72, "table");
                builder.AddAttribute(73, "class", "table table-sm table-bordered mb-3");
                builder.OpenElement(74, "thead");
                builder.AddAttribute(75, "class", "table-secondary");
                builder.OpenElement(76, "tr");
                builder.OpenElement(77, "th");
                builder.AddContent(78, Localizer.Get("Column"));
                builder.CloseElement();
                builder.OpenElement(79, "th");
                builder.AddContent(80, Localizer.Get("Description"));
                builder.CloseElement();
                builder.OpenElement(81, "th");
                builder.AddContent(82, Localizer.Get("Required"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(83, "tbody");
                builder.OpenElement(84, "tr");
                builder.OpenElement(85, "td");
                builder.OpenElement(86, "strong");
                builder.AddContent(87, Localizer.Get("Branch Code"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(88, "td");
                builder.AddContent(89, Localizer.Get("Branch Code"));
                builder.CloseElement();
                // The asterisk marks the required column, matching the " *" suffix used by
                // template headers and import aliases.
                builder.AddMarkupContent(90, "<td><span class=\"text-danger fw-bold\">*</span></td>");
                builder.CloseElement();
                builder.OpenElement(91, "tr");
                builder.OpenElement(92, "td");
                builder.AddContent(93, Localizer.Get("Branch Name"));
                builder.CloseElement();
                builder.OpenElement(94, "td");
                builder.AddContent(95, Localizer.Get("Branch Name"));
                builder.CloseElement();
                builder.AddMarkupContent(96, "<td></td>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(97, "button");
                builder.AddAttribute(98, "class", "btn btn-outline-success btn-sm");
                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadTemplate));
                builder.AddMarkupContent(100, "<span>&#8659;</span> ");
                builder.AddContent(101, Localizer.Get("Download Template"));
                builder.AddMarkupContent(102, " (.xlsx)");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "col-12 col-lg-7");
                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "card h-100");
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "card-header py-2 bg-light");
                builder.OpenElement(109, "strong");
                builder.AddContent(110, Localizer.Get("Import"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(111, "div");
                builder.AddAttribute(112, "class", "card-body");
                builder.OpenComponent<InputFile>(113);
                // Fires when the user picks a file and hands it to OnFileSelected.
                builder.AddComponentParameter(114, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                // accept only filters the browser's file picker; another file type still reaches
                // ImportAsync and fails inside its try block.
                builder.AddComponentParameter(115, "accept", ".xlsx,.xls");
                builder.AddComponentParameter(116, "class", "form-control form-control-sm mb-2");
                builder.CloseComponent();
                // OnFileSelected and ImportAsync both clear the message, which hides this alert.
                if (!string.IsNullOrEmpty(importMessage))
                {
                    builder.OpenElement(117, "div");
                    builder.AddAttribute(118, "class", "alert " + (importSuccess ? "alert-success" : "alert-danger") + " py-1 small");
                    builder.AddContent(119, importMessage);
                    builder.CloseElement();
                }
                builder.OpenElement(120, "button");
                builder.AddAttribute(121, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportAsync));
                // Stays disabled until a file is chosen and while an import runs.
                builder.AddAttribute(123, "disabled", selectedFile == null || isImporting);
                if (isImporting)
                {
                    builder.AddMarkupContent(124, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                builder.AddContent(125, Localizer.Get("Import"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Loads the company id and resets the form item before the first full render uses them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            editItem = new CompanyBranch { CompanyId = companyId };
            // Entries with a null link are not navigable trail items.
            BreadcrumbService.Set(
                new(Localizer.Get("Dashboard"), "/"),
                new(Localizer.Get("Master Data"), null),
                new(Localizer.Get("Branch"), "branches"),
                new(Localizer.Get("Branch Entry"), null)
            );
        }

        /// <summary>
        /// Validates the form item, saves it, and on success returns to the branch list; on failure
        /// the form keeps its input and shows the data layer's error text.
        /// </summary>
        private async Task SaveAsync()
        {
            // A whitespace-only code counts as missing; the branch name is optional.
            if (string.IsNullOrWhiteSpace(editItem.SubeKodu))
            {
                NotificationService.ShowError(Localizer.Get("Please fill in required fields."));
                return;
            }
            isSaving = true;
            try
            {
                // Re-stamps the company id loaded at initialization right before the save.
                editItem.CompanyId = companyId;
                var (ok, err) = await BranchData.SaveCompanyBranchAsync(editItem);
                if (ok) { NotificationService.ShowSuccess(Localizer.Get("Saved successfully.")); NavigationManager.NavigateTo("branches"); }
                else { NotificationService.ShowError(err); }
            }
            finally { isSaving = false; }
        }

        /// <summary>
        /// Without a "multiple" parameter InputFile yields one file; clearing the message hides any
        /// earlier import result.
        /// </summary>
        private void OnFileSelected(InputFileChangeEventArgs e)
        {
            selectedFile = e.File;
            importMessage = string.Empty;
        }

        /// <summary>
        /// Reads the first sheet of the chosen workbook and saves one branch per data row, counting
        /// saved and skipped rows into a summary message.
        /// </summary>
        private async Task ImportAsync()
        {
            if (selectedFile == null) return;
            isImporting = true;
            importMessage = string.Empty;
            // Forces a render now so the spinner and cleared message show before the file is read.
            StateHasChanged();
            // Any exception from reading or saving replaces the message with its text under a red
            // alert; rows saved before it stay saved.
            try
            {
                // Files over 10 MB (10 * 1024 * 1024 bytes) make this call throw, which the catch
                // block reports.
                using var stream = selectedFile.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
                // ExcelDataReader reads synchronously from a seekable stream, so the browser
                // stream is buffered in memory first.
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                // CopyToAsync leaves the position at the end; without the rewind the reader would
                // see no data.
                ms.Position = 0;
                // ExcelDataReader on .NET needs the code-page encodings registered to read legacy
                // .xls files.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                using var reader = ExcelReaderFactory.CreateReader(ms);
                // UseHeaderRow turns the first sheet row into column names, so the data rows begin
                // at the second sheet row.
                var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
                {
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = true }
                });
                // Reports a workbook with no sheets as a failure without saving anything.
                if (dataSet.Tables.Count == 0) { importMessage = Localizer.Get("No table found in the file."); importSuccess = false; return; }
                // Only the first sheet is imported; further sheets are ignored.
                var dt = dataSet.Tables[0];
                // Header names accepted for each field; the " *" suffix on the code aliases is
                // also stripped during lookup, so headers with or without the asterisk match.
                string[] subeKoduAliases = { "Branch Code *", "Şube Kodu *", "Codigo de Sucursal *", "SubeKodu *" };
                string[] subeAdiAliases = { "Branch Name", "Şube Adı", "Nombre de Sucursal", "SubeAdi" };
                int saved = 0, skipped = 0;
                // Rows are saved one at a time, each awaited before the next.
                foreach (DataRow row in dt.Rows)
                {
                    string? subeKodu = FindColumnValue(row, subeKoduAliases);
                    // An empty cell gives DBNull, whose ToString is an empty string, so that row
                    // is counted as skipped.
                    if (string.IsNullOrEmpty(subeKodu)) { skipped++; continue; }
                    var branch = new CompanyBranch
                    {
                        CompanyId = companyId,
                        SubeKodu = subeKodu,
                        SubeAdi = FindColumnValue(row, subeAdiAliases) ?? string.Empty
                    };
                    // A failed save counts as skipped and its error text is dropped.
                    var saveResult = await BranchData.SaveCompanyBranchAsync(branch);
                    if (saveResult.Item1) saved++; else skipped++;
                }
                // Reported as success even when every row was skipped.
                importMessage = string.Format(Localizer.Get("{0} records imported, {1} skipped."), saved, skipped);
                importSuccess = true;
            }
            catch (Exception ex) { importMessage = "Hata: " + ex.Message; importSuccess = false; }
            finally { isImporting = false; }
        }

        /// <summary>
        /// Returns the trimmed cell text of the first alias whose column exists, or null when none
        /// exist. Each alias is tried first without trailing asterisks and spaces, then as written:
        /// "Branch Code *" matches a "Branch Code" column before a "Branch Code *" one. A matching
        /// column ends the search even when its cell is empty, so later aliases are not tried.
        /// </summary>
        private static string? FindColumnValue(DataRow row, string[] aliases)
        {
            foreach (var alias in aliases)
            {
                var col = alias.TrimEnd('*', ' ');
                if (row.Table.Columns.Contains(col)) return row[col]?.ToString()?.Trim();
                if (row.Table.Columns.Contains(alias)) return row[alias]?.ToString()?.Trim();
            }
            return null;
        }

        /// <summary>
        /// Builds a one-sheet workbook with a header row and two sample rows and sends its bytes to
        /// the browser through a JavaScript function.
        /// </summary>
        private async Task DownloadTemplate()
        {
            try
            {
                // The " *" suffix marks the required column; in English this header matches the
                // "Branch Code *" import alias.
                var headers = new[] { Localizer.Get("Branch Code") + " *", Localizer.Get("Branch Name") };
                var sample1 = new object[] { "SB001", "Merkez Şube" };
                var sample2 = new object[] { "SB002", "İstanbul Şube" };
                using var pkg = new ClosedXML.Excel.XLWorkbook();
                var ws = pkg.Worksheets.Add(ExcelSheetName.Safe(Localizer.Get("Branch")));
                // ClosedXML cells are 1-based, so header c goes to row 1, column c + 1.
                for (int c = 0; c < headers.Length; c++)
                {
                    var cell = ws.Cell(1, c + 1);
                    cell.Value = headers[c];
                    cell.Style.Font.Bold = true;
                    cell.Style.Fill.PatternType = ClosedXML.Excel.XLFillPatternValues.Solid;
                    // Headers containing " *" get one fill colour and the rest another, marking
                    // required columns.
                    var isReq = headers[c].Contains(" *");
                    cell.Style.Fill.BackgroundColor = EvtaVex.Shared.Helper.ExcelSheetMethods.ParseHtmlColor(isReq ? "#FFE699" : "#C6E0B4");
                }
                // Sample rows go to sheet rows 2 and 3, below the header.
                for (int c = 0; c < sample1.Length; c++) ExcelSheetMethods.SetCellObject(ws.Cell(2, c + 1), sample1[c]);
                for (int c = 0; c < sample2.Length; c++) ExcelSheetMethods.SetCellObject(ws.Cell(3, c + 1), sample2[c]);
                ExcelFit.FitColumns(ws, 8d, 60d);
                // Passes the localized file name and the workbook bytes to the page's
                // "downloadFileFromBytes" function.
                await JS.InvokeVoidAsync("downloadFileFromBytes", Localizer.Get("Template.File.Branches"), ExcelSheetMethods.ToBytes(pkg));
                NotificationService.ShowSuccess(Localizer.Get("Template Downloaded"));
            }
            catch (Exception ex) { NotificationService.ShowError(Localizer.Get("Import error") + ": " + ex.Message); }
        }
    }
}
