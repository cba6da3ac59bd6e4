using Alsanex.Storage;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Helper
{
    /// <summary>The text a label's guide QR carries for a product's guide reference.</summary>
    public static class GuideLink
    {
        /// <summary>
        /// An uploaded guide (<c>obj:{id}</c>) becomes the app's own <c>files/{id}</c> address under
        /// <paramref name="baseUri"/>; a web link or an old file path is carried as it is; none gives "".
        /// </summary>
        public static string ForQr(string? guidePath, IConfiguration cfg, string baseUri)
        {
            if (string.IsNullOrWhiteSpace(guidePath)) return string.Empty;
            var id = StorageRef.TryGetFileId(guidePath);
            if (id == null) return guidePath;
            return baseUri.TrimEnd('/') + "/files/" + Uri.EscapeDataString(id);
        }
    }
}
