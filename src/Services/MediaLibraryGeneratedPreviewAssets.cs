/*
 * Creates SVG previews on demand and caches them as files in a versioned folder under the system
 * temp directory, one subfolder per sanitized category. The file name joins the category with a
 * short hash of the key parts, so the same inputs always map to the same file. Each result carries
 * the file URI, the store registration value and the markup.
 */
using System.Security.Cryptography;
using System.Text;

namespace BrinoRex.Modules.MediaLibrary.Services;

internal sealed record MediaLibraryGeneratedSvgPreviewAsset(
    string Uri,
    string WebUri,
    string Markup);

internal static class MediaLibraryGeneratedPreviewAssets
{
    /// <summary>
    /// Holds the exists check and the write under one lock, so two callers in this process can't
    /// both generate a file or read one that is half written.
    /// </summary>
    private static readonly object Sync = new();
    private static readonly string RootPath = Path.Combine(
        Path.GetTempPath(),
        "brinorex-media-library-generated-previews",
        "v1");

    public static string GetSvgPreviewUri(
        string category,
        IReadOnlyList<string> keyParts,
        Func<string> svgFactory)
    {
        return GetSvgPreviewAsset(category, keyParts, svgFactory).Uri;
    }

    public static MediaLibraryGeneratedSvgPreviewAsset GetSvgPreviewAsset(
        string category,
        IReadOnlyList<string> keyParts,
        Func<string> svgFactory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(category);
        ArgumentNullException.ThrowIfNull(keyParts);
        ArgumentNullException.ThrowIfNull(svgFactory);

        var safeCategory = SanitizeFileName(category);
        var fileName = $"{safeCategory}-{HashKey(keyParts)}.svg";
        var filePath = Path.Combine(RootPath, safeCategory, fileName);
        string svgMarkup;

        lock (Sync)
        {
            // svgFactory runs only when the file is missing, and an existing file is read back
            // unchanged, so new factory output needs different key parts or a different category.
            if (!File.Exists(filePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
                svgMarkup = svgFactory();
                File.WriteAllText(filePath, svgMarkup, Encoding.UTF8);
            }
            else
            {
                svgMarkup = File.ReadAllText(filePath, Encoding.UTF8);
            }
        }

        var uri = new Uri(filePath).AbsoluteUri;
        var assetRegistration = MediaLibraryPreviewAssetStore.RegisterFile(
            filePath,
            "image/svg+xml");
        return new MediaLibraryGeneratedSvgPreviewAsset(
            uri,
            assetRegistration,
            svgMarkup);
    }

    private static string HashKey(IReadOnlyList<string> parts)
    {
        // Each part is prefixed with its length, so blank parts keep their place and a part that
        // itself contains "|" can't match a different split of the same text.
        var raw = string.Join("|", parts.Select(part => $"{part?.Length}:{part}"));
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // Keeps the first 16 hex digits, which are the first 8 bytes of the SHA-256 digest.
        return Convert.ToHexString(hash).ToLowerInvariant()[..16];
    }

    private static string SanitizeFileName(string value)
    {
        var builder = new StringBuilder(value.Length);
        foreach (var character in value)
        {
            // Any other character becomes '-', so "my icon.v2" becomes "my-icon-v2".
            builder.Append(char.IsLetterOrDigit(character) || character == '-' || character == '_'
                ? character
                : '-');
        }

        return builder.Length == 0 ? "preview" : builder.ToString();
    }
}
