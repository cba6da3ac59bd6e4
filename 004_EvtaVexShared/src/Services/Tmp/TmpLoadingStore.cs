using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Tmp
{
    /// <summary>
    /// Routes TMP loading carts to wherever they belong.
    ///
    ///   SAVE   — try the ERP (system DB) first. If it is unreachable, cache the cart
    ///            in the phone's own SQLite.
    ///   LIST   — system carts plus local drafts on this phone.
    ///   GET    — by origin: System → the system store, Local → the phone's SQLite.
    ///   DELETE — by origin to whichever DB holds it.
    ///
    /// The system path is `ITmpLoadingData`. The local path is `ITmpLocalStore` (SQLite).
    ///
    /// The local schema is ensured before a local save.
    /// </summary>
    public sealed class TmpLoadingStore
    {
        private readonly ITmpLoadingData _system;
        private readonly ITmpLocalStore _local;

        public TmpLoadingStore(ITmpLoadingData system, ITmpLocalStore local)
        {
            _system = system;
            _local = local;
        }

        /// <summary>True when the system store is the same database as the phone cache.</summary>
        public bool SystemIsLocal => _local.IsSameAsSystemDb;

        // ───────────────────────── SAVE ─────────────────────────

        /// <summary>Save a cart. System first; on connection error fall back to local.</summary>
        public async Task<TmpSaveOutcome> SaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages)
        {
            SaveResult sys = await SafeSystemSaveAsync(lines, packages);
            if (sys.Ok)
                return TmpSaveOutcome.Saved(TmpOrigin.System);

            // Only offline failures fall back; a cart the server rejected must not be parked
            // locally and retried later.
            if (!SaveResultMessage.IsOffline(sys))
                return TmpSaveOutcome.Failed(sys); // real validation error from the server — surface it

            // Offline: cache locally when the ERP is gone.
            if (SystemIsLocal)
                return TmpSaveOutcome.Failed(sys); // the system store already is the local DB

            try
            {
                // Schema is ensured right before the first local write, since a phone that never
                // went offline may not have the tables yet.
                await _local.EnsureSchemaAsync();
                bool ok = await _local.SaveAsync(lines, packages);
                return ok
                    ? TmpSaveOutcome.Saved(TmpOrigin.Local)
                    : TmpSaveOutcome.Failed(SaveResult.Failed("local write failed"));
            }
            catch (Exception ex)
            {
                // Local write errors are returned as a failed outcome, so SaveAsync never throws
                // for the fallback path.
                return TmpSaveOutcome.Failed(SaveResult.Failed(ex.Message));
            }
        }

        // ───────────────────────── LIST ─────────────────────────

        /// <summary>Merged list, system first then local. If the system DB is unreachable we
        /// still surface what the phone holds locally.</summary>
        public async Task<List<TmpLoadingSummary>> ListAsync(string companyId)
        {
            var all = new List<TmpLoadingSummary>();
            // Any exception from the system store is swallowed so the phone's drafts still appear;
            // callers cannot tell an empty ERP list from an unreachable one.
            try { all.AddRange(await _system.ListAsync(companyId)); } catch { /* ERP unreachable → local only */ }
            // When the system store is the phone DB, reading local as well would list every cart
            // twice.
            if (!SystemIsLocal)
            {
                try { all.AddRange(await _local.ListAsync(companyId)); } catch { /* local store unavailable */ }
            }
            // Newest first across both stores, so local drafts interleave with system carts by
            // CreatedAt rather than trailing them.
            return all.OrderByDescending(x => x.CreatedAt).ToList();
        }

        // ───────────────────────── GET ─────────────────────────

        public Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetAsync(string tmpNo, TmpOrigin origin)
            => origin == TmpOrigin.Local ? _local.GetAsync(tmpNo) : _system.GetAsync(tmpNo);

        // ───────────────────────── DELETE ─────────────────────────

        public async Task<bool> DeleteAsync(string tmpNo, TmpOrigin origin)
        {
            if (origin == TmpOrigin.Local)
                return await _local.DeleteAsync(tmpNo);

            // System deletes report through SaveResult; only Ok is passed on.
            return (await _system.DeleteAsync(tmpNo)).Ok;
        }

        // ───────────────────── PROMOTE LOCAL → SYSTEM ─────────────────────

        /// <summary>
        /// Pushes a cart that lives on the phone up to the system store.
        /// On success the local row is removed.
        ///
        /// On failure (still offline, or something else broke) the local row is untouched.
        /// </summary>
        public async Task<TmpSaveOutcome> PromoteToSystemAsync(string tmpNo)
        {
            if (SystemIsLocal)
                return TmpSaveOutcome.Failed(SaveResult.Failed("system is already local"));

            var (lines, packages) = await _local.GetAsync(tmpNo);
            // A draft with no lines is treated as missing; an empty cart is never pushed up.
            if (lines.Count == 0)
                return TmpSaveOutcome.Failed(SaveResult.Failed("draft not found"));

            SaveResult sys = await SafeSystemSaveAsync(lines, packages);
            if (!sys.Ok)
                return TmpSaveOutcome.Failed(sys);

            // The local row is deleted only after the system save succeeds, so a failure leaves
            // the draft to retry. If this delete fails, the cart exists in both stores.
            await _local.DeleteAsync(tmpNo);
            return TmpSaveOutcome.Saved(TmpOrigin.System);
        }

        // ───────────────────────── INTERNAL ─────────────────────────

        private async Task<SaveResult> SafeSystemSaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages)
        {
            // Every exception becomes an "OFFLINE" failure, which SaveAsync treats as the signal
            // to fall back to the local store.
            try { return await _system.SaveAsync(lines, packages); }
            catch (Exception ex) { return SaveResult.Fail("OFFLINE", ex.Message); }
        }

        /// <summary>
        /// Generate the id and number for a fresh cart: a GUID id and a
        /// `GK-YYYYMMDD-HHmm` number.
        /// </summary>
        public static (string tmpId, string tmpNo) NewDraftId(DateTime now)
            => (Guid.NewGuid().ToString("N"), $"GK-{now:yyyyMMdd-HHmm}");
    }
}
