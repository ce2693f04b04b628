/*
 * Supplies file info, MIME types and thumbnails for ebook and comic-archive formats. A thumbnail
 * request first tries the external thumbnail tool, then an image taken from the item's archive,
 * and only then the base thumbnail. Preview requests go through the same thumbnail path. The
 * private helpers recognise image extensions, map them to MIME types and derive a temp-file path
 * whose name is a hash of the item's and the archive entry's identity.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed partial class EbookMediaLibraryFileInfoProvider()
    : MediaLibraryFileInfoProviderBase(
        Id,
        "Built-in ebook provider",
        115,
        [".epub", ".mobi", ".azw", ".azw3", ".fb2", ".cbz", ".cbr"],
        MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Thumbnail | MediaLibraryFileCapabilities.Preview,
        "book-open")
{
    public const string Id = "brinorex.media.ebook";

    /// <summary>
    /// Comic archives (.cbz, .cbr) get the "book" icon; every other claimed extension keeps the
    /// base icon.
    /// </summary>
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var info = base.GetFileInfo(item);
        return NormalizeExtension(item.Extension) switch
        {
            ".cbz" or ".cbr" => info with { Icon = "book" },
            _ => info
        };
    }

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(
        MediaLibraryThumbnailRequest request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The icon comes from GetFileInfo, so generated results for comic archives carry "book"
        // rather than the provider default.
        var generated = await MediaLibraryExternalThumbnailTools.TryGenerateAsync(
            request.Item,
            request.Size,
            ProviderId,
            GetFileInfo(request.Item).Icon,
            cancellationToken).ConfigureAwait(false);
        if (generated is not null)
            return generated;

        // Archive extraction runs synchronously and yields null when it finds nothing, which hands
        // the request to the base thumbnail.
        return TryExtractFirstArchiveImage(request.Item, request.Size, cancellationToken)
            ?? await base.GetThumbnailAsync(request, cancellationToken).ConfigureAwait(false);
    }

    public override ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(
        MediaLibraryPreviewRequest request,
        CancellationToken cancellationToken = default)
        => GetThumbnailAsync(new MediaLibraryThumbnailRequest(
                request.Item,
                request.Size,
                request.ViewportKey),
            cancellationToken);

    protected override string ResolveMimeType(MediaLibraryItem item)
        => NormalizeExtension(item.Extension) switch
        {
            ".epub" => "application/epub+zip",
            ".mobi" => "application/x-mobipocket-ebook",
            ".azw3" or ".azw" => "application/vnd.amazon.ebook",
            ".fb2" => "application/x-fictionbook+xml",
            ".cbz" => "application/vnd.comicbook+zip",
            ".cbr" => "application/vnd.comicbook-rar",
            _ => "application/octet-stream"
        };

    /// <summary>
    /// The extension is lowered before matching, so ".JPG" also counts; a null extension stays null
    /// and matches none of the patterns.
    /// </summary>
    private static bool IsPreviewImageExtension(string? extension)
        => extension?.ToLowerInvariant() is ".jpg" or ".jpeg" or ".png" or ".webp" or ".gif";

    private static string ResolveImageMimeType(string? extension)
        => extension?.ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            _ => "image/*"
        };

    /// <summary>
    /// The key includes the file's size and last-write ticks, so a modified ebook hashes to a new
    /// path instead of reusing a stale extracted image; when the file is missing, both parts become
    /// "0".
    /// </summary>
    private static string BuildArchivePreviewPath(MediaLibraryItem item, ZipArchiveEntry entry)
    {
        var itemInfo = new FileInfo(item.FullPath);
        var key = string.Join(
            "|",
            item.Id,
            item.FullPath,
            itemInfo.Exists ? itemInfo.Length.ToString(CultureInfo.InvariantCulture) : "0",
            itemInfo.Exists ? itemInfo.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture) : "0",
            entry.FullName,
            entry.Length.ToString(CultureInfo.InvariantCulture));
        // SHA-256 gives 32 bytes, which become 64 lowercase hex characters and keep the file name
        // a fixed length whatever the entry path is.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
        // The entry's own extension is kept, e.g. "images/cover.jpg" yields "<hash>.jpg"; an entry
        // without an extension gives the bare hash.
        var extension = Path.GetExtension(entry.Name);
        return Path.Combine(Path.GetTempPath(), "brinorex-media-library-ebook-previews", hash + extension);
    }
}
