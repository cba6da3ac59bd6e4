/*
 * Contract for customer master records, resolved to RoutedCustomerData. Lookups are scoped by
 * companyId, and single records are addressed by cariKodu.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Customer master records (cari kartlar).</summary>
    public interface ICustomerData
    {
        /// <summary>
        /// Returns one page of Items with a Total. The defaults ask for page 1 of 25 rows, and both
        /// filters are optional.
        /// </summary>
        Task<(List<Customer> Items, int Total)> GetCustomerMastersPagedAsync(
            string companyId, int page = 1, int pageSize = 25, string? cariKodu = null, string? cariIsim = null);
        Task<List<Customer>> GetCustomerMastersAsync(string companyId, string? cariKodu = null, string? cariIsim = null);
        Task<bool> CustomerExistsAsync(string cariKodu, string companyId);
        Task<(bool Success, string Message)> SaveCustomerMasterAsync(Customer c);
        Task<(bool Success, string Message)> DeleteCustomerMasterAsync(string cariKodu, string companyId);
    }
}
