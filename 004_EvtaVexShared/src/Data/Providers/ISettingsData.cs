/*
 * Declares the settings store contract. Three company-scoped settings groups each have a read
 * keyed by company id and a save that takes the whole object. Column visibility is keyed by
 * company, user and page name. Saves answer either a success flag with error text or a SaveResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Per-company settings (seller/e-invoicing, units, label) and per-user column choices.</summary>
    public interface ISettingsData
    {
        Task<EInvoicingSettings?> GetEInvoicingSettingsAsync(string companyId);
        Task<(bool success, string error)> SaveEInvoicingSettingsAsync(EInvoicingSettings s);
        Task<AppSettings> GetAppSettingsAsync(string companyId);
        Task<(bool success, string error)> SaveAppSettingsAsync(AppSettings s);
        Task<LabelSettings> GetLabelSettingsAsync(string companyId);
        Task<(bool success, string error)> SaveLabelSettingsAsync(LabelSettings s);
        Task<Dictionary<string, bool>> GetColumnPreferencesAsync(string companyId, string userId, string pageName);
        Task<SaveResult> SaveColumnPreferencesAsync(string companyId, string userId, string pageName, Dictionary<string, bool> prefs);
    }
}
