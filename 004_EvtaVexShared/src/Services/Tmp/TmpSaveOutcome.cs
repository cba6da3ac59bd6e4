using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Tmp
{
    /// <summary>Result of saving or promoting a draft cart through <see cref="TmpLoadingStore"/>.</summary>
    public sealed class TmpSaveOutcome
    {
        public bool Ok { get; private init; }
        /// <summary>Where the cart now is; null when nothing was saved.</summary>
        public TmpOrigin? Origin { get; private init; }
        /// <summary>Never null; on success a successful result.</summary>
        public SaveResult Error { get; private init; } = SaveResult.Success();
        /// <summary>The system could not be reached and the cart was kept on this device.</summary>
        public bool FellBackToLocal => Ok && Origin == TmpOrigin.Local;

        public static TmpSaveOutcome Saved(TmpOrigin origin) => new() { Ok = true, Origin = origin };
        public static TmpSaveOutcome Failed(SaveResult error) => new() { Error = error };
    }
}
