/*
 * Claims the items of the built-in demo source and answers them without touching any file. The
 * file info gets an icon chosen from the item's kind, and the thumbnail is a square generated
 * artwork card built from that icon, the item's name and its kind. Everything else, including
 * GetPreviewAsync, comes from the base class, and the base preview path runs through this
 * thumbnail override.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Serves the demo source's virtual items: generated artwork per kind, no file access.
/// </summary>
public sealed class DemoMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.demo";

    /// <summary>
    /// Priority 1000 puts it ahead of every extension provider for the items it claims.
    /// </summary>
    public DemoMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in demo provider",
            priority: 1_000,
            extensions: [],
            capabilities: MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Thumbnail | MediaLibraryFileCapabilities.Preview,
            icon: "file")
    {
    }

    /// <summary>
    /// The extension list is empty, so the base check could never match; items are claimed by the
    /// demo source id or by a path under the demo location. The trailing "/" stops a sibling
    /// location that merely shares the prefix from matching.
    /// </summary>
    public override bool CanHandle(MediaLibraryItem item) =>
        string.Equals(item.SourceId, MediaLibrarySource.DemoSourceId, StringComparison.Ordinal) ||
        item.FullPath.StartsWith(MediaLibrarySource.DemoLocation + "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Copies the base record and replaces only the icon; kinds without an arm keep the generic
    /// "file" icon.
    /// </summary>
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item) =>
        base.GetFileInfo(item) with
        {
            Icon = item.Kind switch
            {
                MediaLibraryKind.Picture => "image",
                MediaLibraryKind.Video => "film",
                MediaLibraryKind.Audio => "music",
                MediaLibraryKind.Document => "file-lines",
                MediaLibraryKind.DiscImage => "compact-disc",
                MediaLibraryKind.Text => "file-lines",
                MediaLibraryKind.Code => "file-code",
                MediaLibraryKind.Project => "diagram-project",
                _ => "file"
            }
        };

    public override ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var icon = GetFileInfo(request.Item).Icon;
        // The kind's enum name becomes the card label, for example "Picture"; the 320 by 320 size
        // reported below matches the artwork canvas that BuildArtworkSvgPreviewAsset draws.
        var asset = BuildArtworkSvgPreviewAsset(icon, request.Item.Name, request.Item.Kind.ToString());
        return ValueTask.FromResult(new MediaLibraryPreviewResult
        {
            ItemId = request.Item.Id,
            ProviderId = ProviderId,
            Size = request.Size,
            State = MediaLibraryThumbnailState.Ready,
            Icon = icon,
            MimeType = "image/svg+xml",
            Uri = asset.Uri,
            WebUri = asset.WebUri,
            InlineSvgMarkup = asset.Markup,
            Origin = MediaLibraryPreviewOrigin.GeneratedFixture,
            Width = 320,
            Height = 320
        });
    }

    protected override string ResolveMimeType(MediaLibraryItem item) => ResolveContentType(item);
}
