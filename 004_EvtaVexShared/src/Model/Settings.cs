/*
 * Three per-company settings records: unit, currency and VAT defaults with lock flags, the
 * seller's e-invoicing identity and document number prefixes, and which items a package label
 * shows. Every field has a default, so a new instance is usable before any saved values are
 * loaded.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>Per-company defaults and locks for units, currency and VAT (AppSettings).</summary>
    public class AppSettings
    {
        public string CompanyId { get; set; } = string.Empty;
        public string DefaultDimensionUnit { get; set; } = "cm";
        /// <summary>
        /// Each Lock flag sits beside the default it belongs to and does not change that value
        /// itself.
        /// </summary>
        public bool LockDimensionUnit { get; set; }
        public string DefaultCurrency { get; set; } = "USD";
        public bool LockCurrency { get; set; }
        public string DefaultWeightUnit { get; set; } = "kg";
        public bool LockWeightUnit { get; set; }
        /// <summary>
        /// A plain number, 20 unless set.
        /// </summary>
        public double DefaultVatRate { get; set; } = 20;
        /// <summary>
        /// False by default, so prices are taken as excluding VAT unless changed.
        /// </summary>
        public bool DefaultPriceIncludesVat { get; set; }
        /// <summary>Saved UI language; empty means the browser's.</summary>
        public string Language { get; set; } = string.Empty;
    }

    /// <summary>The seller's e-invoicing identity and document prefixes (EInvoicingSettings).</summary>
    public class EInvoicingSettings
    {
        public string CompanyId { get; set; } = string.Empty;
        public string CompanyTitle { get; set; } = string.Empty;
        public string TaxpayerNumber { get; set; } = string.Empty;
        public string TaxOffice { get; set; } = string.Empty;
        public string MersisNo { get; set; } = string.Empty;
        public string RegistrationNo { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string District { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to "TR"; the three prefixes below default to "SEV", "FAT" and "ARS".
        /// </summary>
        public string CountryCode { get; set; } = "TR";
        public string DespatchPrefix { get; set; } = "SEV";
        public string InvoicePrefix { get; set; } = "FAT";
        public string ArchivedInvoicePrefix { get; set; } = "ARS";
    }

    /// <summary>What a package label shows (LabelSettings); Row1..Row6 name the text of each row.</summary>
    public class LabelSettings
    {
        public string CompanyId { get; set; } = string.Empty;
        public bool ShowBranch { get; set; } = true;
        public bool ShowCompanyLogo { get; set; } = true;
        public bool ShowProductPhoto { get; set; } = true;
        public bool ShowProductGuide { get; set; } = true;
        /// <summary>
        /// The one display flag that starts off; the other four start on.
        /// </summary>
        public bool ShowBarcodeQr { get; set; }
        /// <summary>
        /// Row1 to Row6 hold item names as strings, starting with Model, ProductName, CustomerName,
        /// SecondTitle, City and District.
        /// </summary>
        public string Row1 { get; set; } = "Model";
        public string Row2 { get; set; } = "ProductName";
        public string Row3 { get; set; } = "CustomerName";
        public string Row4 { get; set; } = "SecondTitle";
        public string Row5 { get; set; } = "City";
        public string Row6 { get; set; } = "District";
    }
}
