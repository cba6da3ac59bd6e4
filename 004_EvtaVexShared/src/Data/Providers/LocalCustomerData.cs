/*
 * Forwards customer master reads and writes to DataLite unchanged. The paged read returns one page
 * of items together with the total count, so a caller can size its pager from a single call; the
 * unpaged read takes the same optional code and name filters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="ICustomerData"/> over DataLite.</summary>
    public sealed class LocalCustomerData : ICustomerData
    {
        public Task<(List<Customer> Items, int Total)> GetCustomerMastersPagedAsync(
            string companyId, int page = 1, int pageSize = 25, string? cariKodu = null, string? cariIsim = null) =>
            DataLite.GetCustomerMastersPagedAsync(companyId, page, pageSize, cariKodu, cariIsim);

        public Task<List<Customer>> GetCustomerMastersAsync(string companyId, string? cariKodu = null, string? cariIsim = null) =>
            DataLite.GetCustomerMastersAsync(companyId, cariKodu, cariIsim);

        public Task<bool> CustomerExistsAsync(string cariKodu, string companyId) =>
            DataLite.CustomerExistsAsync(cariKodu, companyId);

        /// <summary>
        /// Save and delete answer DataLite's flag and message directly, not a SaveResult.
        /// </summary>
        public Task<(bool Success, string Message)> SaveCustomerMasterAsync(Customer c) => DataLite.SaveCustomerMasterAsync(c);

        public Task<(bool Success, string Message)> DeleteCustomerMasterAsync(string cariKodu, string companyId) =>
            DataLite.DeleteCustomerMasterAsync(cariKodu, companyId);
    }
}
