/*
 * Blazor page for adding customer records, either by filling in a form or by importing rows from
 * an Excel sheet, with every record stamped with the user's company id from the "company_id"
 * claim. The manual tab binds its inputs into editItem through onchange binders, and SaveAsync
 * checks it before passing it to CustomerData.SaveCustomerMasterAsync. On the import tab,
 * InputFile stores the chosen file in selectedFile. ImportAsync then reads the first sheet, finds
 * columns by header texts taken from resources in three cultures, and saves row by row.
 * DownloadTemplate builds an .xlsx with those localized headers and a sample row and hands its
 * bytes to a JavaScript download function.
 */
using System.Linq;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ExcelDataReader;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    /// <summary>
    /// With Authorize on the Route, only authenticated users reach /customers/add.
    /// </summary>
    [Authorize]
    [Route("/customers/add")]
    public class CariGirisEkle : ComponentBase
    {
        [Inject] private ICustomerData CustomerData { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// Used once, in OnInitializedAsync, to read the company_id claim.
        /// </summary>
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// Used only by DownloadTemplate to call the page's downloadFileFromBytes function.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;

        /// <summary>
        /// Holds "manual" or "import"; any value other than "manual" renders the import branch,
        /// because the render code tests only for "manual".
        /// </summary>
        private string activeTab = "manual";
        /// <summary>
        /// Replaced in OnInitializedAsync by a customer carrying CompanyId; the form's binders
        /// write straight into its properties.
        /// </summary>
        private Model.Customer editItem = new();
        private bool isSaving;
        /// <summary>
        /// Recomputed by ValidateEmail on every email change and before saving; it drives the
        /// is-invalid class and the message under the field.
        /// </summary>
        private bool emailInvalid;
        /// <summary>
        /// Stays empty when the user has no company_id claim, and that empty value is then stamped
        /// on saved customers.
        /// </summary>
        private string companyId = string.Empty;
        private string importMessage = string.Empty;
        /// <summary>
        /// Set by OnFileSelected; while it is null the Import button is disabled and ImportAsync
        /// returns at once.
        /// </summary>
        private IBrowserFile? selectedFile;
        private bool isImporting;
        /// <summary>
        /// Picks green or red styling for importMessage; it is read only when that message is
        /// non-empty.
        /// </summary>
        private bool importSuccess;

        /// <summary>
        /// Render tree built by hand, so each sequence number is a fixed constant for its source
        /// position and the diff can match frames across renders; the two tab branches use separate
        /// number ranges.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Customer Entry"))));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");

            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, "class", "nav nav-tabs");
            builder.OpenElement(8, "li");
            builder.AddAttribute(9, "class", "nav-item");
            builder.OpenElement(10, "button");
            // The tab buttons only assign activeTab; an EventCallback created with this as
            // receiver re-renders the component afterwards, so the active class and the tab body
            // switch together.
            builder.AddAttribute(11, "class", "nav-link " + (activeTab == "manual" ? "active" : ""));
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => activeTab = "manual"));
            builder.AddContent(13, Localizer.Get("Manual Entry"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "li");
            builder.AddAttribute(16, "class", "nav-item");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "nav-link " + (activeTab == "import" ? "active" : ""));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => activeTab = "import"));
            builder.AddContent(20, Localizer.Get("Import"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tab-content border border-top-0 rounded-bottom p-3 bg-white");
            if (activeTab == "manual")
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "row g-2");
                // Each field gets a distinct starting sequence; AddTextField opens a region, so
                // the numbers inside it restart at zero and cannot clash with the outer ones.
                AddTextField(builder, 26, "col-12 col-sm-6 col-md-3", Localizer.Get("Customer Code"), null, true, editItem.CariKodu, v => editItem.CariKodu = v);
                AddTextField(builder, 39, "col-12 col-sm-6 col-md-5", Localizer.Get("Customer Name"), null, true, editItem.CariIsim, v => editItem.CariIsim = v);
                AddTextField(builder, 52, "col-12 col-sm-6 col-md-4", Localizer.Get("Trade Licence No"), null, false, editItem.TradeLicenceNo, v => editItem.TradeLicenceNo = v);
                AddTextField(builder, 63, "col-12 col-sm-6 col-md-3", Localizer.Get("Country of Origin"), null, false, editItem.Country, v => editItem.Country = v);
                AddTextField(builder, 74, "col-12 col-sm-6 col-md-3", Localizer.Get("City"), null, false, editItem.Sehir, v => editItem.Sehir = v);
                AddTextField(builder, 85, "col-12 col-sm-6 col-md-3", Localizer.Get("District"), null, false, editItem.Ilce, v => editItem.Ilce = v);
                AddTextField(builder, 96, "col-12 col-sm-6 col-md-5", Localizer.Get("Address"), null, false, editItem.Address, v => editItem.Address = v);
                // The second address field reuses the "Address" label and appends " 2" as the
                // label suffix.
                AddTextField(builder, 107, "col-12 col-sm-6 col-md-5", Localizer.Get("Address"), " 2", false, editItem.Address2, v => editItem.Address2 = v);
                AddTextField(builder, 119, "col-12 col-sm-6 col-md-4", Localizer.Get("Phone"), null, false, editItem.Phone, v => editItem.Phone = v);

                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "col-12 col-sm-6 col-md-4");
                builder.OpenElement(132, "label");
                builder.AddAttribute(133, "class", "form-label mb-1 small");
                builder.AddContent(134, Localizer.Get("Email"));
                builder.CloseElement();
                builder.OpenElement(136, "input");
                builder.AddAttribute(137, "type", "email");
                builder.AddAttribute(138, "class", "form-control form-control-sm " + (emailInvalid ? "is-invalid" : ""));
                // The email field is built inline rather than through AddTextField because its
                // change handler must also rerun ValidateEmail and its markup depends on
                // emailInvalid.
                builder.AddAttribute(139, "value", BindConverter.FormatValue(editItem.Email));
                builder.AddAttribute(140, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) =>
                {
                    editItem.Email = value;
                    ValidateEmail();
                    return Task.CompletedTask;
                }, editItem.Email));
                // Marks value as the attribute the browser changes, so the renderer keeps the
                // bound value in step with what the user typed.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                // The d-block class forces the feedback text to show; Bootstrap otherwise shows
                // invalid-feedback only beside an is-invalid sibling.
                if (emailInvalid)
                {
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "invalid-feedback d-block");
                    builder.AddContent(143, Localizer.Get("Invalid email"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "d-flex gap-2 mt-3");
                builder.OpenElement(146, "button");
                builder.AddAttribute(147, "class", "btn btn-secondary btn-sm");
                // Relative URI, resolved against the app's base address; editItem is dropped
                // without saving.
                builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("customers")));
                builder.AddContent(149, Localizer.Get("Cancel"));
                builder.CloseElement();
                builder.OpenElement(151, "button");
                builder.AddAttribute(152, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // Disabled and showing a spinner while SaveAsync awaits, so a second click cannot
                // start a parallel save.
                builder.AddAttribute(154, "disabled", isSaving);
                if (isSaving)
                {
                    builder.AddMarkupContent(155, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                builder.AddContent(156, Localizer.Get("Save"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(157, "div");
                builder.AddAttribute(158, "class", "row g-3");

                builder.OpenElement(159, "div");
                builder.AddAttribute(160, "class", "col-12 col-lg-5");
                builder.OpenElement(161, "div");
                builder.AddAttribute(162, "class", "card h-100");
                builder.OpenElement(163, "div");
                builder.AddAttribute(164, "class", "card-header py-2 bg-light");
                builder.OpenElement(165, "strong");
                builder.AddContent(166, Localizer.Get("Import Format"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(168, "div");
                builder.AddAttribute(169, "class", "card-body small");
                builder.OpenElement(170, "p");
                builder.AddAttribute(171, "class", "mb-2");
                builder.AddContent(172, Localizer.Get("Excel file must contain the following columns:"));
                builder.CloseElement();
                builder.OpenElement(174, "ol");
                builder.AddAttribute(175, "class", "mb-0");
                builder.OpenElement(176, "li");
                builder.OpenElement(177, "strong");
                builder.AddContent(178, Localizer.Get("Col.Cust.CariKodu"));
                builder.CloseElement();
                builder.AddContent(179, " ");
                builder.OpenElement(180, "span");
                builder.AddAttribute(181, "class", "text-danger");
                builder.AddContent(182, "*");
                builder.AddContent(183, Localizer.Get("Required"));
                builder.CloseElement();
                builder.CloseElement();
                // Remaining header keys, listed in the same order in which DownloadTemplate writes
                // its header row; reusing sequence 185 on each pass is permitted in a loop.
                foreach (var key in new[] { "Col.Cust.CariIsim", "Col.Cust.Sehir", "Col.Cust.Ilce", "Col.Cust.Adres", "Col.Cust.Ulke", "Col.Cust.Telefon", "Col.Cust.Email" })
                {
                    builder.OpenElement(185, "li");
                    builder.AddContent(186, Localizer.Get(key));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(206, "div");
                builder.AddAttribute(207, "class", "mt-2");
                builder.OpenElement(208, "button");
                builder.AddAttribute(209, "class", "btn btn-outline-success btn-sm");
                builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadTemplate));
                builder.AddMarkupContent(211, "&#8659; ");
                builder.AddContent(212, Localizer.Get("Download Template"));
                builder.AddMarkupContent(213, " (.xlsx)");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(215, "div");
                builder.AddAttribute(216, "class", "col-12 col-lg-7");
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "card h-100");
                builder.OpenElement(219, "div");
                builder.AddAttribute(220, "class", "card-header py-2 bg-light");
                builder.OpenElement(221, "strong");
                builder.AddContent(222, Localizer.Get("Import"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(224, "div");
                builder.AddAttribute(225, "class", "card-body");
                // Selecting a file only calls OnFileSelected; nothing is read until Import is
                // clicked. accept limits the browser picker to .xlsx and .xls.
                builder.OpenComponent<InputFile>(226);
                builder.AddComponentParameter(227, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(228, "accept", ".xlsx,.xls");
                builder.AddComponentParameter(229, "class", "form-control form-control-sm mb-2");
                builder.CloseComponent();
                if (!string.IsNullOrEmpty(importMessage))
                {
                    builder.OpenElement(230, "div");
                    builder.AddAttribute(231, "class", "alert " + (importSuccess ? "alert-success" : "alert-danger") + " py-1 small");
                    builder.AddContent(232, importMessage);
                    builder.CloseElement();
                }
                builder.OpenElement(233, "button");
                builder.AddAttribute(234, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportAsync));
                // Disabled until a file is chosen and while an import runs.
                builder.AddAttribute(236, "disabled", selectedFile == null || isImporting);
                if (isImporting)
                {
                    builder.AddMarkupContent(237, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                builder.AddContent(238, Localizer.Get("Import"));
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
        /// Renders a labelled text input inside its own region: label text, an optional suffix, a
        /// red star when required, then an input whose onchange binder passes the new string to
        /// setter. The current value is both displayed and given to the binder as the existing
        /// value.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string? labelSuffix, bool required, string? value, Action<string?> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label mb-1 small");
            builder.AddContent(4, label);
            if (labelSuffix != null)
            {
                builder.AddContent(5, labelSuffix);
            }
            if (required)
            {
                builder.AddContent(6, " ");
                builder.AddMarkupContent(7, "<span class=\"text-danger\">*</span>");
            }
            builder.CloseElement();
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "class", "form-control form-control-sm");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs before first render: it reads the company claim, creates a fresh customer for that
        /// company and sets the breadcrumb trail; entries with a null link have no target.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            // CompanyId is set here, before any binder or save, so manual saves always carry the
            // claim value, for example "" when the claim is absent.
            editItem = new Model.Customer { CompanyId = companyId };
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Customer"), "customers"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Customer Entry"), null));
        }

        /// <summary>
        /// Order: required fields, then email, then the save call; any failed check shows an error
        /// and leaves the form as it is.
        /// </summary>
        private async Task SaveAsync()
        {
            // Whitespace-only code or name counts as missing.
            if (string.IsNullOrWhiteSpace(editItem.CariKodu) || string.IsNullOrWhiteSpace(editItem.CariIsim))
            {
                NotificationService.ShowError(Localizer.Get("Please fill in required fields."));
                return;
            }
            // Recomputes the flag from the current value instead of trusting the last onchange
            // result.
            ValidateEmail();
            if (emailInvalid)
            {
                NotificationService.ShowError(Localizer.Get("Invalid email"));
                return;
            }
            // Set before the first await, so the render Blazor makes at that await shows the
            // disabled button with its spinner.
            isSaving = true;
            try
            {
                // The data layer reports success and a message as a tuple; on failure that message
                // is shown as-is and the user stays on the page.
                var (ok, msg) = await CustomerData.SaveCustomerMasterAsync(editItem);
                if (ok)
                {
                    NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
                    NavigationManager.NavigateTo("customers");
                }
                else NotificationService.ShowError(msg);
            }
            finally { isSaving = false; }
        }

        /// <summary>
        /// Keeps only the file reference and clears the last import result so a stale message is
        /// not shown for the new file.
        /// </summary>
        private void OnFileSelected(InputFileChangeEventArgs e)
        {
            selectedFile = e.File;
            importMessage = string.Empty;
        }

        private void ValidateEmail()
        {
            // A blank email is accepted as optional; a non-blank one must pass IsValidEmail.
            emailInvalid = !string.IsNullOrWhiteSpace(editItem.Email) && !IsValidEmail(editItem.Email);
        }

        private static bool IsValidEmail(string email) =>
            System.Text.RegularExpressions.Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// The empty entry selects the invariant culture; the others are Turkish and Spanish.
        /// </summary>
        private static readonly string[] _custCultures = ["", "tr", "es"];

        /// <summary>
        /// Looks the resource key up in each culture, drops blank results and removes
        /// case-insensitive duplicates. Duplicates occur when a culture has no own entry and
        /// ResourceManager falls back to the neutral text. Headers written in any of these
        /// languages are then accepted.
        /// </summary>
        private string[] GetCustColNames(string key) =>
            _custCultures.Select(c =>
                string.IsNullOrEmpty(c)
                    ? Resources.Localization.AppResource.ResourceManager.GetString(key, System.Globalization.CultureInfo.InvariantCulture)
                    : Resources.Localization.AppResource.ResourceManager.GetString(key, new System.Globalization.CultureInfo(c))
            ).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()!;

        /// <summary>
        /// Returns the trimmed text of the first listed column the sheet has, or empty when none
        /// exists; an empty cell is DBNull, whose ToString gives "", so it also yields empty.
        /// </summary>
        private static string ReadCol(System.Data.DataRow row, string[] names)
        {
            foreach (var n in names)
                if (row.Table.Columns.Contains(n)) return row[n]?.ToString()?.Trim() ?? string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Reads the whole file into memory, parses the first sheet and saves each valid row on its
        /// own, then reports counts or the error text in importMessage.
        /// </summary>
        private async Task ImportAsync()
        {
            if (selectedFile == null) return;
            isImporting = true;
            importMessage = string.Empty;
            // Requests a render so the spinner shows and the old message disappears before reading
            // starts.
            StateHasChanged();
            try
            {
                // A file above 10 MB (10 * 1024 * 1024 = 10,485,760 bytes) makes the read throw,
                // which the catch turns into an error message.
                using var stream = selectedFile.OpenReadStream(10 * 1024 * 1024);
                using var ms = new MemoryStream();
                // The browser stream is copied into a seekable in-memory stream and rewound so the
                // Excel reader starts at byte zero.
                await stream.CopyToAsync(ms);
                ms.Position = 0;
                // ExcelDataReader on .NET needs the code-page encodings registered to read legacy
                // .xls files.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                using var reader = ExcelReaderFactory.CreateReader(ms);
                // With UseHeaderRow, the first sheet row becomes the column names that ReadCol
                // matches, and data starts at the second row.
                var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
                {
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = true }
                });
                if (dataSet.Tables.Count == 0) { importMessage = Localizer.Get("No table found in file."); return; }

                // Only the first sheet is read; any other sheets are ignored.
                var table      = dataSet.Tables[0];
                var colKodu    = GetCustColNames("Col.Cust.CariKodu");
                var colIsim    = GetCustColNames("Col.Cust.CariIsim");
                var colSehir   = GetCustColNames("Col.Cust.Sehir");
                var colIlce    = GetCustColNames("Col.Cust.Ilce");
                var colAdres   = GetCustColNames("Col.Cust.Adres");
                var colUlke    = GetCustColNames("Col.Cust.Ulke");
                var colTelefon = GetCustColNames("Col.Cust.Telefon");
                var colEmail   = GetCustColNames("Col.Cust.Email");

                int saved = 0, skipped = 0;
                foreach (System.Data.DataRow row in table.Rows)
                {
                    var kodu  = ReadCol(row, colKodu);
                    var isim  = ReadCol(row, colIsim);
                    // A row missing code or name is counted as skipped and never sent to the data
                    // layer.
                    if (string.IsNullOrEmpty(kodu) || string.IsNullOrEmpty(isim)) { skipped++; continue; }
                    var item = new Model.Customer
                    {
                        CompanyId  = companyId,
                        CariKodu   = kodu,
                        CariIsim   = isim,
                        Sehir      = ReadCol(row, colSehir),
                        Ilce       = ReadCol(row, colIlce),
                        Address    = ReadCol(row, colAdres),
                        Country    = ReadCol(row, colUlke),
                        Phone      = ReadCol(row, colTelefon),
                        Email      = ReadCol(row, colEmail),
                    };
                    // Rows are saved one at a time in sheet order, and a failed save counts as
                    // skipped with its message discarded. Example: 10 rows, 2 without a code and 1
                    // failed save give "7 records imported, 3 skipped."
                    var (ok, _) = await CustomerData.SaveCustomerMasterAsync(item);
                    if (ok) saved++; else skipped++;
                }
                importMessage = string.Format(Localizer.Get("{0} records imported, {1} skipped."), saved, skipped);
                importSuccess = true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an oversized or unreadable file, replaces the counts with
                // the exception message.
                importMessage = Localizer.Get("Error") + ": " + ex.Message;
                importSuccess = false;
            }
            finally { isImporting = false; }
        }

        /// <summary>
        /// Builds the workbook in memory, sends it to the browser and reports the result through a
        /// notification.
        /// </summary>
        private async Task DownloadTemplate()
        {
            try
            {
                using var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add(ExcelSheetName.Safe(Localizer.Get("Customer")));
                var headers = new[] { "Col.Cust.CariKodu","Col.Cust.CariIsim","Col.Cust.Sehir","Col.Cust.Ilce","Col.Cust.Adres","Col.Cust.Ulke","Col.Cust.Telefon","Col.Cust.Email" };
                for (int i = 0; i < headers.Length; i++)
                {
                    var cell = ws.Cell(1, i + 1);
                    // Headers use the current UI language, so ImportAsync can read the template
                    // back whenever that language is among those in _custCultures.
                    cell.Value = Localizer.Get(headers[i]);
                    cell.Style.Font.Bold = true;
                    cell.Style.Fill.PatternType = XLFillPatternValues.Solid;
                    // Only the first header, the customer code, gets the yellow fill and the
                    // required note; all others are light blue.
                    cell.Style.Fill.BackgroundColor = i == 0 ? XLColor.FromArgb(255, 255, 230, 153) : XLColor.FromArgb(255, 189, 215, 238);
                    if (i == 0)
                    {
                        var cmt = cell.CreateComment();
                        cmt.AddText(Localizer.Get("Required Columns"));
                    }
                }
                // The sample row sits in row 2, so importing the template unchanged would save it
                // as a real customer.
                ws.Cell(2,1).Value = "C001"; ws.Cell(2,2).Value = "Sample Customer Ltd.";
                ws.Cell(2,3).Value = "Istanbul"; ws.Cell(2,4).Value = "Kadikoy";
                ws.Cell(2,5).Value = "Sample St. No:1"; ws.Cell(2,6).Value = "Turkey";
                ws.Cell(2,7).Value = "+90 212 000 00 00"; ws.Cell(2,8).Value = "sample@customer.com";
                ExcelFit.FitColumns(ws, 8, 60);
                // The page's JavaScript must define downloadFileFromBytes taking a file name and a
                // byte array; if the call fails, the catch shows the error.
                await JS.InvokeVoidAsync("downloadFileFromBytes", Localizer.Get("Template.File.Customers"), ExcelSheetMethods.ToBytes(wb));
                NotificationService.ShowSuccess(Localizer.Get("Template Downloaded"));
            }
            catch (Exception ex) { NotificationService.ShowError(Localizer.Get("Error") + ": " + ex.Message); }
        }
    }
}
