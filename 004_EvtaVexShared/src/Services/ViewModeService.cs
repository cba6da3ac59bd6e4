using System;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Services
{
    /// <summary>
    /// The list pages' table/card choice, shared by every list in the session and kept on the
    /// device (IStorageService), so the next start opens the same view.
    /// </summary>
    public class ViewModeService
    {
        private const string StorageKey = "evtavex.list.view";

        private readonly IStorageService _storage;

        public ViewModeService(IStorageService storage) => _storage = storage;

        /// <summary>True for the card view, false for the table.</summary>
        public bool IsCard { get; private set; }

        /// <summary>False until the saved choice has been read.</summary>
        public bool IsReady { get; private set; }

        public event Action? Changed;

        /// <summary>Reads the saved choice once; later calls return at once.</summary>
        public async Task EnsureInitializedAsync()
        {
            if (IsReady)
                return;
            try
            {
                IsCard = await _storage.GetAsync(StorageKey) == "card";
            }
            catch
            {
                // An unreadable store leaves the table view.
            }
            IsReady = true;
            Changed?.Invoke();
        }

        public async Task SetIsCardAsync(bool isCard)
        {
            IsReady = true;
            if (IsCard == isCard)
                return;
            IsCard = isCard;
            Changed?.Invoke();
            await _storage.SetAsync(StorageKey, isCard ? "card" : "table");
        }
    }
}
