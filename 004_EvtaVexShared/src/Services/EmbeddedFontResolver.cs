/*
 * Supplies PdfSharp with Open Sans font bytes read from resources embedded in this assembly.
 * ResolveTypeface maps any request to a bold or regular face name, ignoring family and italic, and
 * PdfSharp then passes that name to GetFont, which loads and caches the matching file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using PdfSharp.Fonts;

namespace EvtaVex.Shared.Services;

/// <summary>Fontlar Shared/Resources/Fonts altindan gomulu kaynak olarak okunur.</summary>
public sealed class EmbeddedFontResolver : IFontResolver
{
    public const string FamilyName = "Open Sans";
    private const string RegularFace = "OpenSans#Regular";
    private const string BoldFace = "OpenSans#Bold";

    /// <summary>
    /// Static, so each face's bytes are loaded once and shared by all instances.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte[]> _cache = new();

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => new(isBold ? BoldFace : RegularFace);

    public byte[] GetFont(string faceName)
        => _cache.GetOrAdd(faceName, face =>
        {
            // Any face name other than the bold one falls back to the regular file.
            var res = face == BoldFace
                ? "EvtaVex.Shared.Resources.Fonts.OpenSans-Bold.ttf"
                : "EvtaVex.Shared.Resources.Fonts.OpenSans-Regular.ttf";
            using var s = typeof(EmbeddedFontResolver).GetTypeInfo().Assembly
                .GetManifestResourceStream(res)
                ?? throw new InvalidOperationException("Gomulu font bulunamadi: " + res
                    + ". Shared.csproj'daki EmbeddedResource girdisi silinmis olabilir.");
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        });
}
