/*
 * Serves video items. A thumbnail is first sought from the external thumbnail tools; when they
 * return nothing, generated SVG artwork marked as a fallback takes its place. Playback points at
 * the local file through the base class's preview URI helpers, with seeking allowed. MIME types
 * come from ResolveMimeType, which maps two extensions itself and leaves the rest to
 * ResolveContentType.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Videos: a frame taken by an external tool as thumbnail, generated artwork without one, and
/// seekable playback of the local file.
/// </summary>
public sealed class VideoMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.video";

    /// <summary>
    /// Priority 100 is above code at 75, so ".ts" stays a video as the scan classifies it.
    /// </summary>
    public VideoMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in video provider",
            priority: 100,
            extensions: [".mp4", ".m4v", ".mov", ".mkv", ".avi", ".wmv", ".webm", ".mpeg", ".mpg", ".ts", ".vob"],
            capabilities: MediaLibraryFileCapabilities.Metadata |
                MediaLibraryFileCapabilities.Thumbnail |
                MediaLibraryFileCapabilities.Preview |
                MediaLibraryFileCapabilities.Playback |
                MediaLibraryFileCapabilities.Seek,
            icon: "film")
    {
    }

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default)
    {
        // Checked before the external tool starts, so a request that is already cancelled launches
        // nothing.
        cancellationToken.ThrowIfCancellationRequested();
        // A null result means no frame could be taken; the tools receive this provider's id and
        // icon so that a frame they return is attributed to it.
        var frame = await MediaLibraryExternalThumbnailTools.TryGenerateAsync(request.Item, request.Size, ProviderId, Icon, cancellationToken).ConfigureAwait(false);
        if (frame is not null)
            return frame;

        // The fallback is still returned as a result rather than null: State is Unavailable and
        // IsFallback is set, so a caller gets both the artwork and the error message.
        var asset = BuildArtworkSvgPreviewAsset(Icon, request.Item.Name, "Video");
        return new MediaLibraryPreviewResult
        {
            ItemId = request.Item.Id,
            ProviderId = ProviderId,
            Size = request.Size,
            State = MediaLibraryThumbnailState.Unavailable,
            Icon = Icon,
            MimeType = "image/svg+xml",
            Uri = asset.Uri,
            WebUri = asset.WebUri,
            InlineSvgMarkup = asset.Markup,
            IsFallback = true,
            Origin = MediaLibraryPreviewOrigin.FallbackArtwork,
            ErrorMessage = "No frame could be taken from this video.",
        };
    }

    /// <summary>
    /// Completes synchronously through ValueTask.FromResult and returns a descriptor in every case,
    /// even when no local URI could be built.
    /// </summary>
    public override ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(MediaLibraryItem item, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // When this URI is null or whitespace, Origin becomes None while the rest of the
        // descriptor is still filled in.
        var uri = BuildLocalPreviewUri(item);
        return ValueTask.FromResult<MediaLibraryPlaybackDescriptor?>(new MediaLibraryPlaybackDescriptor
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Kind = MediaLibraryPlaybackKind.Video,
            Uri = uri,
            WebUri = BuildLocalPreviewWebUri(item, ResolveMimeType(item)),
            MimeType = ResolveMimeType(item),
            Duration = item.Duration,
            CanSeek = true,
            Origin = string.IsNullOrWhiteSpace(uri) ? MediaLibraryPreviewOrigin.None : MediaLibraryPreviewOrigin.Local,
        });
    }

    /// <summary>
    /// For example, an item with extension .ts yields video/mp2t and .mkv yields video/x-matroska,
    /// while .mp4 falls through to ResolveContentType.
    /// </summary>
    protected override string ResolveMimeType(MediaLibraryItem item) => NormalizeExtension(item.Extension) switch
    {
        ".mkv" => "video/x-matroska",
        ".ts" => "video/mp2t",
        _ => ResolveContentType(item)
    };
}
