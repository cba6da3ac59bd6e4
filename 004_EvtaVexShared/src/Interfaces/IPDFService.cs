using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Interfaces;

/// <summary>
/// The app's PDF documents. Each returns a <c>data:application/pdf;base64,…</c> address, or "" when
/// the document could not be made.
/// </summary>
public interface IPDFService
{
    /// <summary>Package labels of one order line, 10×15 cm, one page per unit and package.</summary>
    Task<string> PrintOrderToPdf(CustomerOrder customerOrder, Dictionary<string, byte[]> barcodeImageBytes, LabelSettings labelSettings = null, byte[] companyLogoBytes = null, byte[] productPhotoBytes = null, Dictionary<string, byte[]> barcodeQrImageBytes = null);

    /// <summary>The despatch note on one A4 page.</summary>
    Task<string> PrintDespatchToPdf(DespatchNoteMaster d, EInvoicingSettings settings = null, string companyName = "", byte[] companyLogoBytes = null);
}
