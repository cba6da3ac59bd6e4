/*
 * Plain data for a purchasable token pack: code, name, input and output token amounts, USD price
 * and an active flag, with no behaviour.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>An AI token pack on sale (AiTokenPackages).</summary>
    public class AiTokenPackage
    {
        public string PackageCode { get; set; } = string.Empty;
        public string PackageName { get; set; } = string.Empty;
        public int InputTokens { get; set; }
        public int OutputTokens { get; set; }
        public decimal PriceUsd { get; set; }
        public bool IsActive { get; set; }
    }
}
