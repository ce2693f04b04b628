/*
 * Builds thumbnails and playback for picture files in three tiers. A readable local file in a
 * format listed in BrowserExtensions is served as itself. Anything else first tries the external
 * thumbnail tools, and if they give nothing, the base class's generated card is used. Playback
 * reuses that thumbnail path at Original size, so it points at whatever the path produced.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Pictures: the image itself is the thumbnail, preview and playback where a browser can show it;
/// other formats get an external tool's thumbnail or a generated card. Playback uses the kind the
/// player shows pictures with, AnimatedImage.
/// </summary>
public sealed class ImageMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.image";

    /// <summary>
    /// The subset of claimed extensions that are passed through unchanged; .heic, .heif, .tif,
    /// .tiff, .raw and .dng are claimed but not listed. Entries are lower case because
    /// NormalizeExtension lowercases before the lookup.
    /// </summary>
    private static readonly HashSet<string> BrowserExtensions = new(StringComparer.Ordinal)
    {
        ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".avif"
    };

    public ImageMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in image provider",
            priority: 105,
            extensions: [".jpg", ".jpeg", ".png", ".gif", ".webp", ".heic", ".heif", ".tif", ".tiff", ".bmp", ".raw", ".dng", ".avif"],
            capabilities: MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Thumbnail | MediaLibraryFileCapabilities.Preview,
            icon: "image")
    {
    }

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var item = request.Item;
        if (IsBrowserImage(item))
        {
            var mimeType = ResolveMimeType(item);
            // Width and Height stay unset on this branch, since the file is not opened to read its
            // dimensions.
            return new MediaLibraryPreviewResult
            {
                ItemId = item.Id,
                ProviderId = ProviderId,
                Size = request.Size,
                State = MediaLibraryThumbnailState.Ready,
                Icon = Icon,
                MimeType = mimeType,
                // IsBrowserImage already found the file readable.
                Uri = new Uri(item.FullPath).AbsoluteUri,
                WebUri = MediaLibraryPreviewAssetStore.RegisterFile(item.FullPath, mimeType),
                Origin = MediaLibraryPreviewOrigin.Source,
            };
        }

        // A null from the tools falls through to the fallback card. For example, a .heic file the
        // tools cannot handle ends up with an "HEIC" card.
        return await MediaLibraryExternalThumbnailTools.TryGenerateAsync(item, request.Size, ProviderId, Icon, cancellationToken).ConfigureAwait(false)
            ?? await base.GetThumbnailAsync(request, cancellationToken).ConfigureAwait(false);
    }

    public override async ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(MediaLibraryItem item, CancellationToken cancellationToken = default)
    {
        // Uses Original size and no viewport key. For a format outside BrowserExtensions, the
        // descriptor can carry a generated card's URI with MimeType "image/svg+xml", and its
        // Origin says which tier answered.
        var picture = await GetThumbnailAsync(new MediaLibraryThumbnailRequest(item, MediaLibraryPreviewSize.Original, null), cancellationToken).ConfigureAwait(false);
        return new MediaLibraryPlaybackDescriptor
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Kind = MediaLibraryPlaybackKind.AnimatedImage,
            Uri = picture.Uri,
            WebUri = picture.WebUri,
            MimeType = picture.MimeType,
            Width = picture.Width,
            Height = picture.Height,
            Origin = picture.Origin,
        };
    }

    /// <summary>
    /// These extensions get fixed types. The rest go through the web content-type table, which
    /// gives application/octet-stream when it has no entry.
    /// </summary>
    protected override string ResolveMimeType(MediaLibraryItem item) => NormalizeExtension(item.Extension) switch
    {
        ".heic" => "image/heic",
        ".heif" => "image/heif",
        ".avif" => "image/avif",
        ".webp" => "image/webp",
        ".dng" => "image/x-adobe-dng",
        ".raw" => "image/x-raw",
        _ => ResolveContentType(item)
    };

    private static bool IsBrowserImage(MediaLibraryItem item) =>
        BrowserExtensions.Contains(NormalizeExtension(item.Extension)) && HasReadableLocalFile(item);
}
