namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Outcome of a write through an I*Data provider. Code is the machine code that
    /// Helper/SaveResultMessage turns into the user's message (OVER_SHIPMENT, OVER_LOADING,
    /// LICENSE_READONLY, RATE_LIMITED, OFFLINE); null when the failure has no code.
    /// </summary>
    public sealed class SaveResult
    {
        public bool Ok { get; private init; }
        public string? Code { get; private init; }
        public string? Message { get; private init; }

        public static SaveResult Success() => new() { Ok = true };

        public static SaveResult Fail(string? code, string? message = null) => new() { Code = code, Message = message };

        /// <summary>A failure without a code; SaveResultMessage shows the caller's fallback text.</summary>
        public static SaveResult Failed(string message) => new() { Message = message };
    }
}
