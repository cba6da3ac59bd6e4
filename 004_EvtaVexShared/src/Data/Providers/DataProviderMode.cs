namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Chooses where the I*Data routers send each call: the cloud API (Api*Data) when set, else
    /// the local DataLite implementations. EntitlementGate sets it after start, so it is read on
    /// every call rather than when the services are built.
    /// </summary>
    public static class DataProviderMode
    {
        public static bool UseApi { get; set; }
    }
}
