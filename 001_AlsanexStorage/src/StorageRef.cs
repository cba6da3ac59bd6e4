namespace Alsanex.Storage;

/// <summary>
/// Kayıtlarda saklanan dosya referansı: <c>obj:{id}</c>. Id bir FileObjects satırının Id'si ya da
/// çevrimdışı kuyruğa alınmış bir yüklemenin yerel yoludur. Harici URL'ler ve eski tam dosya yolları
/// referans olmadan olduğu gibi saklanır.
/// </summary>
public static class StorageRef
{
    private const string Prefix = "obj:";

    public static string Encode(string id) => Prefix + id;

    public static string? TryGetFileId(string? r)
        => IsObjectRef(r) && r!.Length > Prefix.Length ? r[Prefix.Length..] : null;

    public static bool IsObjectRef(string? r)
        => r != null && r.StartsWith(Prefix, StringComparison.Ordinal);

    public static bool IsExternalUrl(string r)
        => r.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
        || r.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

    /// <summary>Referanslardan önceki kayıtlar: diskteki tam dosya yolu.</summary>
    public static bool IsLegacyPath(string r)
        => !IsObjectRef(r) && !IsExternalUrl(r) && Path.IsPathFullyQualified(r);
}
