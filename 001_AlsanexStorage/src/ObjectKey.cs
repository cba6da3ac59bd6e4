namespace Alsanex.Storage;

/// <summary>
/// İçerik-adresli nesne anahtarı: <c>t/{tenant}/{kind}/{sha[0..2]}/{sha}{ext}</c>.
/// Aynı içerik aynı anahtarı verir, bu yüzden yazma idempotenttir.
/// </summary>
public static class ObjectKey
{
    public static string For(string tenant, string kind, string sha256, string ext)
        => $"t/{tenant}/{kind}/{sha256[..2]}/{sha256}{ext}";
}
