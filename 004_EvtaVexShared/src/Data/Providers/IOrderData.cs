/*
 * Contract for customer order lines, resolved to RoutedOrderData, covering lists, export, bulk
 * save, edits and package amounts. Most calls that address one line take orderNo and an int
 * orderLine.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Customer order lines (siparişler): lists, import, edits and package amounts.</summary>
    public interface IOrderData
    {
        /// <summary>
        /// Returns a page of headers with a Total. The defaults ask for page 1 of 20 rows, and both
        /// filters are optional.
        /// </summary>
        Task<(List<OrderHeader> Items, int Total)> GetOrderHeadersAsync(
            string companyId, int page = 1, int pageSize = 20, string? filterOrderNo = null, string? filterCustomer = null);
        Task<List<CustomerOrder>> GetOrderLinesForOrderAsync(string orderNo, string companyId);
        Task<List<CustomerOrder>> GetOrderLinesForExportAsync(string companyId, string? filterOrderNo = null, string? filterCustomer = null);
        /// <summary>
        /// All filters arrive as strings, orderLine and isProduced included. The count call below
        /// takes the same set minus paging.
        /// </summary>
        Task<List<CustomerOrder>> GetCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced);
        Task<int> GetTotalCustomersCountAsync(string companyId, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced);
        Task<bool> SiparisExistsAsync(string orderNo, int orderLine);
        /// <summary>
        /// Takes only orderNo, so it spans every line of that order.
        /// </summary>
        Task<int> GetMaxSiparisSiraAsync(string orderNo);
        /// <summary>
        /// Reports four tallies instead of one outcome, so a partly applied batch stays visible to
        /// the caller.
        /// </summary>
        Task<(int inserted, int updated, int skipped, int failed)> SaveCustomerOrdersBulkAsync(List<CustomerOrder> orders);
        Task<(bool success, string error)> UpdateCustomerOrderAsync(CustomerOrder order);
        Task<SaveResult> SetOrderProducedAsync(string orderNo, int orderLine);
        Task<(bool success, string error)> DeleteCustomerOrderAsync(string orderNo, int orderLine);
        /// <summary>
        /// This list and its count share filters apart from paging. Unlike the full list, they have
        /// no orderLine, userName or branch filter.
        /// </summary>
        Task<List<CustomerOrder>> GetNotShippedCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string customerName, string productCode, string productName, string isProduced);
        Task<int> GetTotalCustomersNotShippedCountAsync(string companyId, string orderNo, string customerName, string productCode, string productName, string isProduced);
        /// <summary>
        /// Returns a SaveResult for one line, while the list form below returns only an int.
        /// </summary>
        Task<SaveResult> UpdatePackageAmountAsync(string orderNo, int orderLine, int pkgPerUnit);
        Task<int> UpdateAllPackageAmountsAsync(List<CustomerOrder> orders);
        /// <summary>Ordered quantity of the line; -1 when it could not be read.</summary>
        Task<double> GetSiparisMiktarAsync(string orderNo, int orderLine);
        /// <summary>
        /// Name lookups by line return a plain string, not a nullable one.
        /// </summary>
        Task<string> GetCariIsimAsync(string orderNo, int orderLine);
        Task<string> GetStokAdiAsync(string orderNo, int orderLine);
    }
}
