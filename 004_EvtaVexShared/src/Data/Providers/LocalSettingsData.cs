/*
 * Reads and saves company settings and per-user column choices through DataLite. The three
 * settings groups save with a success flag and error text. Only column preferences go through
 * LocalWrite and answer a SaveResult, so a read-only licence there surfaces as LICENSE_READONLY.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="ISettingsData"/> over DataLite.</summary>
    public sealed class LocalSettingsData : ISettingsData
    {
        /// <summary>
        /// The nullable result lets a company without e-invoicing settings come back as null; the
        /// app and label reads are non-null by signature.
        /// </summary>
        public Task<EInvoicingSettings?> GetEInvoicingSettingsAsync(string companyId) => DataLite.GetEInvoicingSettingsAsync(companyId);

        public Task<(bool success, string error)> SaveEInvoicingSettingsAsync(EInvoicingSettings s) => DataLite.SaveEInvoicingSettingsAsync(s);

        public Task<AppSettings> GetAppSettingsAsync(string companyId) => DataLite.GetAppSettingsAsync(companyId);

        public Task<(bool success, string error)> SaveAppSettingsAsync(AppSettings s) => DataLite.SaveAppSettingsAsync(s);

        public Task<LabelSettings> GetLabelSettingsAsync(string companyId) => DataLite.GetLabelSettingsAsync(companyId);

        public Task<(bool success, string error)> SaveLabelSettingsAsync(LabelSettings s) => DataLite.SaveLabelSettingsAsync(s);

        public Task<Dictionary<string, bool>> GetColumnPreferencesAsync(string companyId, string userId, string pageName) =>
            DataLite.GetColumnPreferencesAsync(companyId, userId, pageName);

        public Task<SaveResult> SaveColumnPreferencesAsync(string companyId, string userId, string pageName, Dictionary<string, bool> prefs) =>
            LocalWrite.RunAsync(() => DataLite.SaveColumnPreferencesAsync(companyId, userId, pageName, prefs));
    }
}
