/*
 * Page for authenticated users to pick a stock product and attach a guide to it, either by
 * uploading a file or by saving a link. On initialization it reads the company and user ids from
 * the auth claims, sets the breadcrumb trail and loads the company's products into both the full
 * and the filtered list. The product modal narrows that list by code or name. Choosing a product
 * fills the link field and clears any chosen file. Saving uploads the file when one is chosen,
 * otherwise stores the trimmed link, and then reloads the product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Alsanex.Storage;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    [Authorize]
    [Microsoft.AspNetCore.Components.Route("/guide-upload")]
    public partial class KilavuzYukle : ComponentBase
    {
        [Inject] private IFileService Files { get; set; } = null!;
        [Inject] private IStockData StockData { get; set; } = null!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = null!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Set from claims at initialization and left empty when a claim is absent; both values are
        /// passed as they are to the data and upload calls.
        /// </summary>
        private string companyId = string.Empty;
        private string userId = string.Empty;

        private string? guideLink = string.Empty;
        private bool isSaving;

        private string productSearch = string.Empty;
        private List<StockCard> allProducts = new();
        private List<StockCard> filteredProducts = new();
        private bool showProductModal;

        /// <summary>
        /// Null until a product is chosen; while it is null, saving does nothing.
        /// </summary>
        private StockCard? selectedProduct;

        private IBrowserFile? guideFile;

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            userId = authState.User.FindFirst("sub")?.Value
                ?? authState.User.FindFirst("sub")?.Value ?? string.Empty;
            BreadcrumbService.Set(
                new(Localizer.Get("Dashboard"), "/"),
                new(Localizer.Get("Operations"), ""),
                new(Localizer.Get("Guide Upload"), null));

            allProducts = await StockData.GetProductsAsync(companyId);
            // Both fields now refer to the same list instance, so filtering assigns a new list to
            // filteredProducts and never changes allProducts.
            filteredProducts = allProducts;
        }

        private void OpenProductModal()
        {
            productSearch = string.Empty;
            filteredProducts = allProducts;
            showProductModal = true;
        }

        private void CloseProductModal() => showProductModal = false;

        /// <summary>
        /// A whitespace-only search restores the full list. Otherwise a product matches when its
        /// code or name contains the text, ignoring case; for example, "ab" matches the code
        /// "XAB-1". Null fields are treated as empty, so they never match a non-empty search.
        /// </summary>
        private void FilterProducts(ChangeEventArgs e)
        {
            productSearch = e.Value?.ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(productSearch))
                filteredProducts = allProducts;
            else
                filteredProducts = allProducts
                    .Where(p => (p.StokKodu ?? "").Contains(productSearch, StringComparison.OrdinalIgnoreCase) ||
                                (p.StokAdi ?? "").Contains(productSearch, StringComparison.OrdinalIgnoreCase))
                    .ToList();
        }

        private void SelectProduct(StockCard p)
        {
            selectedProduct = p;
            // When the stored guide path is a storage object reference, the link field is left
            // empty so the reference is not shown or edited as a link; a plain path is copied in
            // instead.
            guideLink = StorageRef.IsObjectRef(p.GuidePath) ? string.Empty : (p.GuidePath ?? string.Empty);
            // Clearing the file means a save for this product goes through the link branch unless
            // a new file is picked.
            guideFile = null;
            showProductModal = false;
        }

        private void OnGuideFileSelected(InputFileChangeEventArgs e)
        {
            guideFile = e.File;
        }

        private async Task SaveGuideAsync()
        {
            if (selectedProduct is null) return;
            // A save needs either a file or a non-blank link; when both are present, the file
            // wins.
            if (guideFile is null && string.IsNullOrWhiteSpace(guideLink)) return;
            isSaving = true;
            try
            {
                if (guideFile is not null)
                {
                    // The cap is 20 * 1024 * 1024 = 20,971,520 bytes; a larger file throws, and
                    // the catch below shows that as an upload error.
                    using var stream = guideFile.OpenReadStream(maxAllowedSize: 20 * 1024 * 1024);
                    var result = await Files.UploadAsync(
                        stream,
                        guideFile.Name,
                        guideFile.ContentType,
                        "guide",
                        companyId, userId,
                        FileTarget.ForStockGuide(selectedProduct.StokKodu));

                    // On failure the method returns before the product reload, and the finally
                    // block still resets isSaving.
                    if (!result.Success)
                    {
                        NotificationService.ShowError(Localizer.Get("Upload error") + ": " + result.Error);
                        return;
                    }
                    // A queued result still sets the product's guide path to the returned
                    // reference.
                    NotificationService.ShowSuccess(result.Queued ? Localizer.Get("Offline - queued for upload") : Localizer.Get("Guide uploaded successfully."));
                    selectedProduct.GuidePath = result.Ref;
            guideFile = null;
                }
                else
                {
                    // The guard above ensures guideLink is non-blank here, so the null-forgiving
                    // operator holds.
                    var normalized = guideLink!.Trim();
                    var (ok, msg) = await StockData.UpdateStockCardGuideAsync(
                        selectedProduct.StokKodu, companyId, normalized);

                    if (!ok) { NotificationService.ShowError(msg); return; }

                    NotificationService.ShowSuccess(Localizer.Get("Guide uploaded successfully."));
                    selectedProduct.GuidePath = normalized;
                }
                // Only allProducts is replaced here; filteredProducts picks up the new list when
                // the modal is reopened or the search text changes.
                allProducts = await StockData.GetProductsAsync(companyId);
            }
            catch (IOException ex)
            {
                NotificationService.ShowError(Localizer.Get("Upload error") + ": " + ex.Message);
            }
            finally
            {
                // This runs on every exit, including the early returns after an error and the
                // caught IOException.
                isSaving = false;
            }
        }
    }
}
