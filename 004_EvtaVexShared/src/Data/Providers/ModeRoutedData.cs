/*
 * Nine routers, one per interface with an API variant, each hold a local and an API provider and
 * forward every member call to whichever DataProviderMode.UseApi selects at that moment. Arguments
 * pass through in order, and the picked provider's task is returned without awaiting, so results,
 * error codes and exceptions are exactly those of the chosen side. Because the decision is made
 * per call, two calls in a row can reach two different stores if the flag changes between them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    // The routers of the I*Data interfaces that have a cloud variant. Each reads
    // DataProviderMode.UseApi on every call, as ModeRoutedObjectStore reads its mode, because the
    // flag is set by EntitlementGate after the services are built.

    /// <summary>Sends each <see cref="IBarcodeData"/> call to ApiBarcodeData or LocalBarcodeData.</summary>
    public sealed class RoutedBarcodeData : IBarcodeData
    {
        /// <summary>
        /// Both providers are held for the router's lifetime, so the one not in use stays ready for
        /// a later switch of mode.
        /// </summary>
        private readonly LocalBarcodeData _local;
        private readonly ApiBarcodeData _api;
        /// <summary>
        /// The constructor asks for the concrete LocalBarcodeData and ApiBarcodeData, so both must
        /// be resolvable as their own types, not only as IBarcodeData.
        /// </summary>
        public RoutedBarcodeData(LocalBarcodeData local, ApiBarcodeData api) { _local = local; _api = api; }
        /// <summary>
        /// Evaluated anew on each access; each member reads it exactly once, so one call never
        /// mixes the two providers.
        /// </summary>
        private IBarcodeData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// Writes keep their SaveResult: on the local side LocalWrite has already turned a false,
        /// or an integrity or licence exception, into a coded result.
        /// </summary>
        public Task<SaveResult> SaveBarcodeAsync(Barcode barcode) =>
            Pick.SaveBarcodeAsync(barcode);
        public Task<List<Barcode>> GetExistingBarcodesForOrderLineAsync(string orderNo, int orderLine) =>
            Pick.GetExistingBarcodesForOrderLineAsync(orderNo, orderLine);
        /// <summary>
        /// Unlike the local class this does not await, so the picked provider's task, including a
        /// faulted one, is handed back as it is.
        /// </summary>
        public Task<Barcode?> GetBarcodeForPackageAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq) =>
            Pick.GetBarcodeForPackageAsync(orderNo, orderLine, unitQtySeq, pkgSeq);
        public Task<SaveResult> RemoveBarcodeAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq) =>
            Pick.RemoveBarcodeAsync(orderNo, orderLine, unitQtySeq, pkgSeq);
        public Task<PackingListInfo> GetPackagingListInfoAsync(string orderNo, int orderLine) =>
            Pick.GetPackagingListInfoAsync(orderNo, orderLine);
        public Task<PackingListInfo> GetPackingListInfoAsync(string orderNo, int orderLine) =>
            Pick.GetPackingListInfoAsync(orderNo, orderLine);
        public Task<int> GetYuklenenPaketMiktarAsync(string orderNo, int orderLine) =>
            Pick.GetYuklenenPaketMiktarAsync(orderNo, orderLine);
    }

    /// <summary>Sends each <see cref="IBranchData"/> call to ApiBranchData or LocalBranchData.</summary>
    public sealed class RoutedBranchData : IBranchData
    {
        /// <summary>
        /// Same two-provider pairing as the barcode router; the fields are assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly LocalBranchData _local;
        private readonly ApiBranchData _api;
        public RoutedBranchData(LocalBranchData local, ApiBranchData api) { _local = local; _api = api; }
        /// <summary>
        /// UseApi true sends the call to ApiBranchData, false to LocalBranchData.
        /// </summary>
        private IBranchData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// A null branch code is forwarded as null, leaving its meaning to the picked provider.
        /// </summary>
        public Task<List<CompanyBranch>> GetCompanyBranchesAsync(string companyId, string? subeKodu = null) =>
            Pick.GetCompanyBranchesAsync(companyId, subeKodu);
        public Task<bool> BranchExistsAsync(string subeKodu, string companyId) =>
            Pick.BranchExistsAsync(subeKodu, companyId);
        /// <summary>
        /// Save and delete answer the provider's flag and message; the router neither checks nor
        /// rewrites them.
        /// </summary>
        public Task<(bool Success, string Message)> SaveCompanyBranchAsync(CompanyBranch b) =>
            Pick.SaveCompanyBranchAsync(b);
        public Task<(bool Success, string Message)> DeleteCompanyBranchAsync(string subeKodu, string companyId) =>
            Pick.DeleteCompanyBranchAsync(subeKodu, companyId);
    }

    /// <summary>Sends each <see cref="ICarrierData"/> call to ApiCarrierData or LocalCarrierData.</summary>
    public sealed class RoutedCarrierData : ICarrierData
    {
        /// <summary>
        /// Holds the carrier providers for both modes; neither is created here, and both come in
        /// through the constructor.
        /// </summary>
        private readonly LocalCarrierData _local;
        private readonly ApiCarrierData _api;
        public RoutedCarrierData(LocalCarrierData local, ApiCarrierData api) { _local = local; _api = api; }
        /// <summary>
        /// Chosen per call: a list taken in local mode and a delete issued after a switch to API
        /// mode go to different stores.
        /// </summary>
        private ICarrierData Pick => DataProviderMode.UseApi ? _api : _local;

        public Task<List<Carrier>> GetCarriersAsync(string companyId, string? code = null, string? name = null) =>
            Pick.GetCarriersAsync(companyId, code, name);
        /// <summary>
        /// No validation happens in the router; a carrier with missing fields reaches the provider
        /// unchanged.
        /// </summary>
        public Task<(bool Success, string Message)> SaveCarrierAsync(Carrier c) =>
            Pick.SaveCarrierAsync(c);
        public Task<(bool Success, string Message)> DeleteCarrierAsync(string carrierCode, string companyId) =>
            Pick.DeleteCarrierAsync(carrierCode, companyId);
    }

    /// <summary>Sends each <see cref="ICustomerData"/> call to ApiCustomerData or LocalCustomerData.</summary>
    public sealed class RoutedCustomerData : ICustomerData
    {
        /// <summary>
        /// Local and API customer providers, both kept so either can serve the next call.
        /// </summary>
        private readonly LocalCustomerData _local;
        private readonly ApiCustomerData _api;
        public RoutedCustomerData(LocalCustomerData local, ApiCustomerData api) { _local = local; _api = api; }
        /// <summary>
        /// Read on every member call, never cached in a field.
        /// </summary>
        private ICustomerData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// The defaults of page 1 and 25 per page apply only when the caller's reference is typed
        /// as RoutedCustomerData; a call through ICustomerData takes whatever defaults that
        /// interface declares, and the router always passes every argument on explicitly.
        /// </summary>
        public Task<(List<Customer> Items, int Total)> GetCustomerMastersPagedAsync(string companyId, int page = 1, int pageSize = 25, string? cariKodu = null, string? cariIsim = null) =>
            Pick.GetCustomerMastersPagedAsync(companyId, page, pageSize, cariKodu, cariIsim);
        public Task<List<Customer>> GetCustomerMastersAsync(string companyId, string? cariKodu = null, string? cariIsim = null) =>
            Pick.GetCustomerMastersAsync(companyId, cariKodu, cariIsim);
        /// <summary>
        /// An existence check reads only the store picked now, so a check made before a mode switch
        /// can disagree with the store the next save reaches.
        /// </summary>
        public Task<bool> CustomerExistsAsync(string cariKodu, string companyId) =>
            Pick.CustomerExistsAsync(cariKodu, companyId);
        public Task<(bool Success, string Message)> SaveCustomerMasterAsync(Customer c) =>
            Pick.SaveCustomerMasterAsync(c);
        public Task<(bool Success, string Message)> DeleteCustomerMasterAsync(string cariKodu, string companyId) =>
            Pick.DeleteCustomerMasterAsync(cariKodu, companyId);
    }

    /// <summary>Sends each <see cref="IDashboardData"/> call to ApiDashboardData or LocalDashboardData.</summary>
    public sealed class RoutedDashboardData : IDashboardData
    {
        private readonly LocalDashboardData _local;
        private readonly ApiDashboardData _api;
        public RoutedDashboardData(LocalDashboardData local, ApiDashboardData api) { _local = local; _api = api; }
        /// <summary>
        /// A dashboard refresh that issues several of these calls re-reads the mode for each, so a
        /// switch mid-refresh can mix local and API figures on one screen.
        /// </summary>
        private IDashboardData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// filterType defaults to "sevk" and companyId to empty when called on this class; both are
        /// then passed on explicitly, so the provider's own defaults never apply.
        /// </summary>
        public Task<DashboardSummary> GetDashboardSummaryAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "") =>
            Pick.GetDashboardSummaryAsync(startDate, endDate, filterType, companyId);
        public Task<DashboardKpis> GetDashboardKpisAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "") =>
            Pick.GetDashboardKpisAsync(startDate, endDate, filterType, companyId);
        public Task<List<TrendPoint>> GetShipmentTrendAsync(DateTime? startDate, DateTime? endDate, string companyId = "") =>
            Pick.GetShipmentTrendAsync(startDate, endDate, companyId);
        /// <summary>
        /// limit defaults to 7 here and is forwarded as given, zero or negative included.
        /// </summary>
        public Task<List<CategoryValue>> GetTopCustomersAsync(DateTime? startDate, DateTime? endDate, string companyId = "", int limit = 7) =>
            Pick.GetTopCustomersAsync(startDate, endDate, companyId, limit);
        public Task<FulfillmentBreakdown> GetFulfillmentBreakdownAsync(string companyId = "") =>
            Pick.GetFulfillmentBreakdownAsync(companyId);
        public Task<List<RecentShipmentRow>> GetRecentShipmentsAsync(string companyId = "", int limit = 8) =>
            Pick.GetRecentShipmentsAsync(companyId, limit);
    }

    /// <summary>Sends each <see cref="IDespatchData"/> call to ApiDespatchData or LocalDespatchData.</summary>
    public sealed class RoutedDespatchData : IDespatchData
    {
        /// <summary>
        /// Local and API despatch providers; the router keeps no despatch state of its own.
        /// </summary>
        private readonly LocalDespatchData _local;
        private readonly ApiDespatchData _api;
        public RoutedDespatchData(LocalDespatchData local, ApiDespatchData api) { _local = local; _api = api; }
        /// <summary>
        /// Selects per call, so saving a note and then reading it back reach the same store only if
        /// the mode has not changed in between.
        /// </summary>
        private IDespatchData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// The despatch number in the returned tuple comes from whichever provider saved the note.
        /// </summary>
        public Task<(bool Success, string Message, string DespatchNo)> SaveDespatchNoteAsync(DespatchNoteMaster m, string userId) =>
            Pick.SaveDespatchNoteAsync(m, userId);
        public Task<(bool Success, string Message)> DeleteDespatchNoteAsync(string despatchNo, string companyId, string userId) =>
            Pick.DeleteDespatchNoteAsync(despatchNo, companyId, userId);
        public Task<List<DespatchNoteMaster>> GetDespatchNotesAsync(string companyId, string? no = null, string? customerName = null, string? status = null) =>
            Pick.GetDespatchNotesAsync(companyId, no, customerName, status);
        public Task<DespatchNoteMaster?> GetDespatchNoteAsync(string companyId, string despatchNo) =>
            Pick.GetDespatchNoteAsync(companyId, despatchNo);
        public Task<List<YuklemeEmriMaster>> GetLoadingOrdersForDespatchAsync(string companyId) =>
            Pick.GetLoadingOrdersForDespatchAsync(companyId);
        /// <summary>
        /// The loading orders and their lines are each read from the store picked at their own
        /// call, so both should be fetched under the same mode.
        /// </summary>
        public Task<List<DespatchNoteLine>> GetDespatchableLinesAsync(string companyId, string loadingNo) =>
            Pick.GetDespatchableLinesAsync(companyId, loadingNo);
    }

    /// <summary>Sends each <see cref="ILoadingData"/> call to ApiLoadingData or LocalLoadingData.</summary>
    public sealed class RoutedLoadingData : ILoadingData
    {
        /// <summary>
        /// Loading providers for both modes, set once by the constructor.
        /// </summary>
        private readonly LocalLoadingData _local;
        private readonly ApiLoadingData _api;
        public RoutedLoadingData(LocalLoadingData local, ApiLoadingData api) { _local = local; _api = api; }
        /// <summary>
        /// Mode is read on each call; a paged list and its count can land on different stores if
        /// UseApi flips between them.
        /// </summary>
        private ILoadingData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// All eight arguments, the optional orderNo and productName included, reach the provider
        /// in order; branch is the only filter that is not nullable.
        /// </summary>
        public Task<List<YuklemeEmriMaster>> GetYuklemeListesiAsync(int pageNumber, int pageSize, string? loadingNo, string? shipmentNo, string? customerName, string branch, string? orderNo = null, string? productName = null) =>
            Pick.GetYuklemeListesiAsync(pageNumber, pageSize, loadingNo, shipmentNo, customerName, branch, orderNo, productName);
        public Task<int> CountYuklemeListesiAsync(string? loadingNo, string? shipmentNo, string? customerName, string branch, string? orderNo = null, string? productName = null) =>
            Pick.CountYuklemeListesiAsync(loadingNo, shipmentNo, customerName, branch, orderNo, productName);
        public Task<List<YuklemeEmriDetay>> GetYuklemeEmriDetaylariAsync(YuklemeEmriMaster master) =>
            Pick.GetYuklemeEmriDetaylariAsync(master);
        public Task<int> DeleteYuklemeEmriAsync(YuklemeEmriMaster yuklemeEmri) =>
            Pick.DeleteYuklemeEmriAsync(yuklemeEmri);
        /// <summary>
        /// Both CheckIfYuklemeExists overloads route independently: one for a whole shipment, one
        /// for a single shipment line.
        /// </summary>
        public Task<int> CheckIfYuklemeExists(string shipmentNo) =>
            Pick.CheckIfYuklemeExists(shipmentNo);
        public Task<int> CheckIfYuklemeExists(string shipmentNo, int shipmentLine) =>
            Pick.CheckIfYuklemeExists(shipmentNo, shipmentLine);
        public Task<List<YuklemeEmriDetay>> GetAllLoadingOrderLinesAsync(string companyId) =>
            Pick.GetAllLoadingOrderLinesAsync(companyId);
        public Task<LoadingListInfo> GetLoadingListInfoAsync(string orderNo, int orderLine) =>
            Pick.GetLoadingListInfoAsync(orderNo, orderLine);
        /// <summary>
        /// A null imagePath is forwarded unchanged; the success flag and error text are the
        /// provider's.
        /// </summary>
        public Task<(bool success, string error)> UpdateLoadingLineImageAsync(string loadingNo, int loadingLine, string companyId, string? imagePath) =>
            Pick.UpdateLoadingLineImageAsync(loadingNo, loadingLine, companyId, imagePath);
    }

    /// <summary>Sends each <see cref="IOrderData"/> call to ApiOrderData or LocalOrderData.</summary>
    public sealed class RoutedOrderData : IOrderData
    {
        /// <summary>
        /// Order providers for both modes; the local one wraps its produced and package-amount
        /// writes in LocalWrite.
        /// </summary>
        private readonly LocalOrderData _local;
        private readonly ApiOrderData _api;
        public RoutedOrderData(LocalOrderData local, ApiOrderData api) { _local = local; _api = api; }
        /// <summary>
        /// Picked per call, so the order grid, its count and any follow-up write each go to the
        /// store active at their own moment.
        /// </summary>
        private IOrderData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// Defaults of page 1 and 20 rows apply only through a RoutedOrderData-typed reference; the
        /// router passes all five arguments explicitly.
        /// </summary>
        public Task<(List<OrderHeader> Items, int Total)> GetOrderHeadersAsync(string companyId, int page = 1, int pageSize = 20, string? filterOrderNo = null, string? filterCustomer = null) =>
            Pick.GetOrderHeadersAsync(companyId, page, pageSize, filterOrderNo, filterCustomer);
        public Task<List<CustomerOrder>> GetOrderLinesForOrderAsync(string orderNo, string companyId) =>
            Pick.GetOrderLinesForOrderAsync(orderNo, companyId);
        public Task<List<CustomerOrder>> GetOrderLinesForExportAsync(string companyId, string? filterOrderNo = null, string? filterCustomer = null) =>
            Pick.GetOrderLinesForExportAsync(companyId, filterOrderNo, filterCustomer);
        public Task<List<CustomerOrder>> GetCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced) =>
            Pick.GetCustomersAsync(companyId, pageNumber, pageSize, orderNo, orderLine, customerName, productCode, productName, userName, branch, isProduced);
        public Task<int> GetTotalCustomersCountAsync(string companyId, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced) =>
            Pick.GetTotalCustomersCountAsync(companyId, orderNo, orderLine, customerName, productCode, productName, userName, branch, isProduced);
        public Task<bool> SiparisExistsAsync(string orderNo, int orderLine) =>
            Pick.SiparisExistsAsync(orderNo, orderLine);
        public Task<int> GetMaxSiparisSiraAsync(string orderNo) =>
            Pick.GetMaxSiparisSiraAsync(orderNo);
        /// <summary>
        /// The inserted, updated, skipped and failed counts are the picked provider's, returned
        /// without summing or checking.
        /// </summary>
        public Task<(int inserted, int updated, int skipped, int failed)> SaveCustomerOrdersBulkAsync(List<CustomerOrder> orders) =>
            Pick.SaveCustomerOrdersBulkAsync(orders);
        public Task<(bool success, string error)> UpdateCustomerOrderAsync(CustomerOrder order) =>
            Pick.UpdateCustomerOrderAsync(order);
        /// <summary>
        /// The SaveResult comes straight from the provider; in local mode a false has already
        /// become LICENSE_READONLY or a generic failure.
        /// </summary>
        public Task<SaveResult> SetOrderProducedAsync(string orderNo, int orderLine) =>
            Pick.SetOrderProducedAsync(orderNo, orderLine);
        public Task<(bool success, string error)> DeleteCustomerOrderAsync(string orderNo, int orderLine) =>
            Pick.DeleteCustomerOrderAsync(orderNo, orderLine);
        public Task<List<CustomerOrder>> GetNotShippedCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string customerName, string productCode, string productName, string isProduced) =>
            Pick.GetNotShippedCustomersAsync(companyId, pageNumber, pageSize, orderNo, customerName, productCode, productName, isProduced);
        public Task<int> GetTotalCustomersNotShippedCountAsync(string companyId, string orderNo, string customerName, string productCode, string productName, string isProduced) =>
            Pick.GetTotalCustomersNotShippedCountAsync(companyId, orderNo, customerName, productCode, productName, isProduced);
        public Task<SaveResult> UpdatePackageAmountAsync(string orderNo, int orderLine, int pkgPerUnit) =>
            Pick.UpdatePackageAmountAsync(orderNo, orderLine, pkgPerUnit);
        /// <summary>
        /// The bulk package update answers an int rather than a SaveResult, and the router passes
        /// it through untouched.
        /// </summary>
        public Task<int> UpdateAllPackageAmountsAsync(List<CustomerOrder> orders) =>
            Pick.UpdateAllPackageAmountsAsync(orders);
        public Task<double> GetSiparisMiktarAsync(string orderNo, int orderLine) =>
            Pick.GetSiparisMiktarAsync(orderNo, orderLine);
        public Task<string> GetCariIsimAsync(string orderNo, int orderLine) =>
            Pick.GetCariIsimAsync(orderNo, orderLine);
        public Task<string> GetStokAdiAsync(string orderNo, int orderLine) =>
            Pick.GetStokAdiAsync(orderNo, orderLine);
    }

    /// <summary>Sends each <see cref="ISettingsData"/> call to ApiSettingsData or LocalSettingsData.</summary>
    public sealed class RoutedSettingsData : ISettingsData
    {
        /// <summary>
        /// Settings providers for both modes, fixed at construction.
        /// </summary>
        private readonly LocalSettingsData _local;
        private readonly ApiSettingsData _api;
        public RoutedSettingsData(LocalSettingsData local, ApiSettingsData api) { _local = local; _api = api; }
        /// <summary>
        /// Read per call: if the mode changes between a save and the next read, the settings are
        /// read back from the other store.
        /// </summary>
        private ISettingsData Pick => DataProviderMode.UseApi ? _api : _local;

        /// <summary>
        /// A null from the picked provider is returned as null; the router does not substitute a
        /// default.
        /// </summary>
        public Task<EInvoicingSettings?> GetEInvoicingSettingsAsync(string companyId) =>
            Pick.GetEInvoicingSettingsAsync(companyId);
        public Task<(bool success, string error)> SaveEInvoicingSettingsAsync(EInvoicingSettings s) =>
            Pick.SaveEInvoicingSettingsAsync(s);
        public Task<AppSettings> GetAppSettingsAsync(string companyId) =>
            Pick.GetAppSettingsAsync(companyId);
        public Task<(bool success, string error)> SaveAppSettingsAsync(AppSettings s) =>
            Pick.SaveAppSettingsAsync(s);
        public Task<LabelSettings> GetLabelSettingsAsync(string companyId) =>
            Pick.GetLabelSettingsAsync(companyId);
        public Task<(bool success, string error)> SaveLabelSettingsAsync(LabelSettings s) =>
            Pick.SaveLabelSettingsAsync(s);
        public Task<Dictionary<string, bool>> GetColumnPreferencesAsync(string companyId, string userId, string pageName) =>
            Pick.GetColumnPreferencesAsync(companyId, userId, pageName);
        /// <summary>
        /// Column preferences return a SaveResult; the router adds no company, user or page checks
        /// before forwarding the dictionary.
        /// </summary>
        public Task<SaveResult> SaveColumnPreferencesAsync(string companyId, string userId, string pageName, Dictionary<string, bool> prefs) =>
            Pick.SaveColumnPreferencesAsync(companyId, userId, pageName, prefs);
    }
}
