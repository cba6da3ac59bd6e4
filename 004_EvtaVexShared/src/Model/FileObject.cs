namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// A stored file (FileObjects): where its bytes are kept and what they are. One row per
    /// content hash.
    /// </summary>
    public class FileObject
    {
        public string Id { get; set; } = string.Empty;
        public string Sha256 { get; set; } = string.Empty;
        public string StorageKey { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string Mime { get; set; } = string.Empty;
        public long SizeBytes { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Provider { get; set; } = string.Empty;
        public string Bucket { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
        public string CreatedByUserId { get; set; } = string.Empty;
    }
}
