/*
 * Routes customer-order reads and writes to DataLite. Only the produced mark and the per-line
 * package amount go through LocalWrite and yield a SaveResult; the other writes hand back
 * DataLite's own tuples or counts, so callers check each shape differently. Grid reads come in
 * pairs, a page and a total count, which must get the same filters to agree.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="IOrderData"/> over DataLite.</summary>
    public sealed class LocalOrderData : IOrderData
    {
        /// <summary>
        /// One call returns both the page of headers and the total, 20 rows per page by default.
        /// </summary>
        public Task<(List<OrderHeader> Items, int Total)> GetOrderHeadersAsync(
            string companyId, int page = 1, int pageSize = 20, string? filterOrderNo = null, string? filterCustomer = null) =>
            DataLite.GetOrderHeadersAsync(companyId, page, pageSize, filterOrderNo, filterCustomer);

        public Task<List<CustomerOrder>> GetOrderLinesForOrderAsync(string orderNo, string companyId) =>
            DataLite.GetOrderLinesForOrderAsync(orderNo, companyId);

        public Task<List<CustomerOrder>> GetOrderLinesForExportAsync(string companyId, string? filterOrderNo = null, string? filterCustomer = null) =>
            DataLite.GetOrderLinesForExportAsync(companyId, filterOrderNo, filterCustomer);

        /// <summary>
        /// Every filter, orderLine and isProduced included, is passed as a string; keep the
        /// argument values identical to GetTotalCustomersCountAsync so page and count match.
        /// </summary>
        public Task<List<CustomerOrder>> GetCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced) =>
            DataLite.GetCustomersAsync(companyId, pageNumber, pageSize, orderNo, orderLine, customerName, productCode, productName, userName, branch, isProduced);

        public Task<int> GetTotalCustomersCountAsync(string companyId, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced) =>
            DataLite.GetTotalCustomersCountAsync(companyId, orderNo, orderLine, customerName, productCode, productName, userName, branch, isProduced);

        public Task<bool> SiparisExistsAsync(string orderNo, int orderLine) => DataLite.SiparisExistsAsync(orderNo, orderLine);

        public Task<int> GetMaxSiparisSiraAsync(string orderNo) => DataLite.GetMaxSiparisSiraAsync(orderNo);

        /// <summary>
        /// The tuple reports how many orders DataLite inserted, updated, skipped and failed, so
        /// callers must read failed to learn of rows that did not go in.
        /// </summary>
        public async Task<(int inserted, int updated, int skipped, int failed)> SaveCustomerOrdersBulkAsync(List<CustomerOrder> orders) =>
            await DataLite.SaveCustomerOrdersBulkAsync(orders);

        public async Task<(bool success, string error)> UpdateCustomerOrderAsync(CustomerOrder order) =>
            await DataLite.UpdateCustomerOrderAsync(order);

        /// <summary>
        /// A false from DataLite turns into LICENSE_READONLY when the licence is read-only at that
        /// moment, else a generic failure; an IntegrityViolationException keeps its own code.
        /// </summary>
        public Task<SaveResult> SetOrderProducedAsync(string orderNo, int orderLine) =>
            LocalWrite.RunAsync(() => DataLite.SetOrderProducedAsync(orderNo, orderLine));

        public async Task<(bool success, string error)> DeleteCustomerOrderAsync(string orderNo, int orderLine) =>
            await DataLite.DeleteCustomerOrderAsync(orderNo, orderLine);

        /// <summary>
        /// Same pairing rule: the not-shipped page and GetTotalCustomersNotShippedCountAsync need
        /// identical filters.
        /// </summary>
        public Task<List<CustomerOrder>> GetNotShippedCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string customerName, string productCode, string productName, string isProduced) =>
            DataLite.GetNotShippedCustomersAsync(companyId, pageNumber, pageSize, orderNo, customerName, productCode, productName, isProduced);

        public Task<int> GetTotalCustomersNotShippedCountAsync(string companyId, string orderNo, string customerName, string productCode, string productName, string isProduced) =>
            DataLite.GetTotalCustomersNotShippedCountAsync(companyId, orderNo, customerName, productCode, productName, isProduced);

        /// <summary>
        /// pkgPerUnit applies to one order line; the bulk variant below returns an int instead of a
        /// SaveResult and skips LocalWrite.
        /// </summary>
        public Task<SaveResult> UpdatePackageAmountAsync(string orderNo, int orderLine, int pkgPerUnit) =>
            LocalWrite.RunAsync(() => DataLite.UpdatePackageAmountAsync(orderNo, orderLine, pkgPerUnit));

        public Task<int> UpdateAllPackageAmountsAsync(List<CustomerOrder> orders) => DataLite.UpdateAllPackageAmountsAsync(orders);

        public Task<double> GetSiparisMiktarAsync(string orderNo, int orderLine) => DataLite.GetSiparisMiktarAsync(orderNo, orderLine);

        public Task<string> GetCariIsimAsync(string orderNo, int orderLine) => DataLite.GetCariIsimAsync(orderNo, orderLine);

        public Task<string> GetStokAdiAsync(string orderNo, int orderLine) => DataLite.GetStokAdiAsync(orderNo, orderLine);
    }
}
