using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Gives local files (generated previews, thumbnails, the items themselves) an app-relative URL that
/// the host serves through <c>MapMediaLibraryAssets</c>.
/// </summary>
internal static class MediaLibraryPreviewAssetStore
{
    public const string RoutePrefix = "media-library-assets";

    private static readonly ConcurrentDictionary<string, (string Path, string MimeType)> Files = new(StringComparer.Ordinal);

    /// <summary>
    /// The same path and type always give the same URL; the file name keeps its extension so the
    /// URL stays readable.
    /// </summary>
    public static string RegisterFile(string filePath, string mimeType)
    {
        var fullPath = Path.GetFullPath(filePath);
        var token = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fullPath + "|" + mimeType)))[..24].ToLowerInvariant();
        Files[token] = (fullPath, mimeType);
        return $"{RoutePrefix}/{token}/{Uri.EscapeDataString(Path.GetFileName(fullPath))}";
    }

    public static bool TryGetFile(string token, out string path, out string mimeType)
    {
        var found = Files.TryGetValue(token, out var file);
        (path, mimeType) = file;
        return found && File.Exists(path);
    }
}
