/*
 * Supplies file info, MIME types and preview artwork for PDF and several other document formats,
 * building on the shared provider base. Thumbnail and preview requests follow one path: only PDFs
 * get special handling, trying an external thumbnail tool first, then a first-page SVG for
 * generated fixture items, and finally a text SVG marked Unavailable. Every other claimed
 * extension goes straight to the base thumbnail logic. Icon and MIME overrides are both keyed on
 * the normalized extension, so extensions not matched there keep the base values.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Passes the Id constant, a display name, the number 90, the claimed extensions, the capability
/// flags and the default "file-lines" icon to the base; GetFileInfo swaps that icon for some
/// extensions.
/// </summary>
public sealed class DocumentMediaLibraryFileInfoProvider()
    : MediaLibraryFileInfoProviderBase(
        Id,
        "Built-in document provider",
        90,
        [".pdf", ".rtf", ".odt", ".ods", ".odp", ".pages", ".numbers"],
        MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Thumbnail | MediaLibraryFileCapabilities.Preview,
        "file-lines")
{
    public const string Id = "brinorex.media.document";

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(
        MediaLibraryThumbnailRequest request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The comparison ignores case. Any non-PDF extension, such as ".odt", returns the base
        // thumbnail without touching the external tool.
        if (!string.Equals(NormalizeExtension(request.Item.Extension), ".pdf", StringComparison.OrdinalIgnoreCase))
            return await base.GetThumbnailAsync(request, cancellationToken)
                .ConfigureAwait(false);

        // A null result means the tool produced nothing, and the code falls through to the local
        // fallbacks.
        var generated = await MediaLibraryExternalThumbnailTools.TryGenerateAsync(
            request.Item,
            request.Size,
            ProviderId,
            Icon,
            cancellationToken).ConfigureAwait(false);
        if (generated is not null)
            return generated;

        // This is checked only after the tool fails, so a real rendered thumbnail wins even for
        // generated fixture files.
        if (IsGeneratedFixtureItem(request.Item))
            return BuildGeneratedFixturePreview(request.Item, request.Size);

        // The last resort still supplies drawable SVG artwork, but it is flagged Unavailable and
        // IsFallback with an explanatory message, so callers can tell it apart from a real
        // thumbnail.
        var asset = BuildTextSvgPreviewAsset(
            Icon,
            request.Item.Name,
            "PDF document",
            "Open preview to view the file");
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
            ErrorMessage = "PDF thumbnail generation is unavailable; preview falls back to provider artwork."
        };
    }

    /// <summary>
    /// Previews reuse the thumbnail path with the request's item, size and viewport key, so a
    /// preview and a thumbnail of the same size come out the same.
    /// </summary>
    public override ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(
        MediaLibraryPreviewRequest request,
        CancellationToken cancellationToken = default)
        => GetThumbnailAsync(new MediaLibraryThumbnailRequest(
                request.Item,
                request.Size,
                request.ViewportKey),
            cancellationToken);

    /// <summary>
    /// Starts from the base info and replaces only the icon; .pdf, .rtf and .odt keep the base
    /// icon.
    /// </summary>
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var info = base.GetFileInfo(item);
        return NormalizeExtension(item.Extension) switch
        {
            ".ods" or ".numbers" => info with { Icon = "table" },
            ".odp" => info with { Icon = "file-powerpoint" },
            ".pages" => info with { Icon = "file-word" },
            _ => info
        };
    }

    /// <summary>
    /// .pages and .numbers are claimed by this provider but have no entry here, so they resolve to
    /// "application/octet-stream".
    /// </summary>
    protected override string ResolveMimeType(MediaLibraryItem item)
        => NormalizeExtension(item.Extension) switch
        {
            ".pdf" => "application/pdf",
            ".rtf" => "application/rtf",
            ".odt" => "application/vnd.oasis.opendocument.text",
            ".ods" => "application/vnd.oasis.opendocument.spreadsheet",
            ".odp" => "application/vnd.oasis.opendocument.presentation",
            _ => "application/octet-stream"
        };

    /// <summary>
    /// Unlike the artwork fallback, this result is Ready and not a fallback, with fixed 320 by 220
    /// dimensions.
    /// </summary>
    private MediaLibraryPreviewResult BuildGeneratedFixturePreview(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size)
    {
        var asset = BuildPdfFirstPageSvgPreviewAsset(item);
        return new MediaLibraryPreviewResult
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Size = size,
            State = MediaLibraryThumbnailState.Ready,
            Icon = Icon,
            MimeType = "image/svg+xml",
            Uri = asset.Uri,
            WebUri = asset.WebUri,
            InlineSvgMarkup = asset.Markup,
            IsFallback = false,
            Origin = MediaLibraryPreviewOrigin.GeneratedFixture,
            Width = 320,
            Height = 220
        };
    }

    /// <summary>
    /// An item counts as a fixture if its SourceId equals the generated-files id exactly, or if its
    /// non-blank path contains that id in any letter case.
    /// </summary>
    private static bool IsGeneratedFixtureItem(MediaLibraryItem item)
        => string.Equals(item.SourceId, MediaLibrarySource.GeneratedFilesSourceId, StringComparison.Ordinal)
            || (!string.IsNullOrWhiteSpace(item.FullPath) && item.FullPath.Contains(MediaLibrarySource.GeneratedFilesSourceId, StringComparison.OrdinalIgnoreCase));
}
