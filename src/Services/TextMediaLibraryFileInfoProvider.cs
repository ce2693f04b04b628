/*
 * Handles plain text, markup and tabular data files for the media library. GetFileInfo refines the
 * icon per kind of document. GetPreviewAsync renders the item's lines into an SVG preview and
 * labels it as real or fallback depending on whether a local file could be read. ResolveMimeType
 * maps extensions to MIME types.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// File information provider for plain text, data, and source-like documents.
/// </summary>
public sealed class TextMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.text";

    /// <summary>
    /// Initializes a new instance of the <see cref="TextMediaLibraryFileInfoProvider"/> class.
    /// </summary>
    public TextMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in text and source provider",
            priority: 70,
            extensions: [".txt", ".md", ".markdown", ".json", ".xml", ".yaml", ".yml", ".csv", ".tsv", ".log"],
            capabilities: MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Preview | MediaLibraryFileCapabilities.TextPreview,
            icon: "file-lines")
    {
    }

    /// <inheritdoc />
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var fileInfo = base.GetFileInfo(item);
        // The four structured-data extensions share a single icon. .txt and any unmatched
        // extension keep the icon from the base result.
        return NormalizeExtension(item.Extension) switch
        {
            ".md" or ".markdown" => fileInfo with { Icon = "markdown" },
            ".json" or ".yaml" or ".xml" or ".yml" => fileInfo with { Icon = "brackets-curly" },
            ".csv" or ".tsv" => fileInfo with { Icon = "table" },
            ".log" => fileInfo with { Icon = "rectangle-list" },
            _ => fileInfo
        };
    }

    /// <inheritdoc />
    public override ValueTask<MediaLibraryPreviewResult?> GetPreviewAsync(MediaLibraryPreviewRequest request, CancellationToken cancellationToken = default)
    {
        // This check runs before reading because the whole method is synchronous and its result is
        // wrapped in a completed ValueTask.
        cancellationToken.ThrowIfCancellationRequested();
        // Lines are read with the same cancellation token. The icon comes from GetFileInfo, so a
        // Markdown file is drawn with the markdown icon.
        var preview = BuildTextSvgPreviewAsset(
            GetFileInfo(request.Item).Icon,
            request.Item.Name,
            ReadPreviewLines(request.Item, cancellationToken));
        // For example, an item without a readable local file produces IsFallback true and Origin
        // GeneratedFallback, while State stays Ready.
        var hasReadableLocalFile = HasReadableLocalFile(request.Item);
        return ValueTask.FromResult<MediaLibraryPreviewResult?>(new MediaLibraryPreviewResult
        {
            ItemId = request.Item.Id,
            ProviderId = ProviderId,
            Size = request.Size,
            State = MediaLibraryThumbnailState.Ready,
            Icon = GetFileInfo(request.Item).Icon,
            MimeType = "image/svg+xml",
            Uri = preview.Uri,
            WebUri = preview.WebUri,
            InlineSvgMarkup = preview.Markup,
            IsFallback = !hasReadableLocalFile,
            Origin = hasReadableLocalFile
                ? MediaLibraryPreviewOrigin.GeneratedFromTextContent
                : MediaLibraryPreviewOrigin.GeneratedFallback
        });
    }

    /// <inheritdoc />
    protected override string ResolveMimeType(MediaLibraryItem item)
    {
        // .yaml, .yml, .tsv, .log and .txt have no case here and come out as text/plain.
        return NormalizeExtension(item.Extension) switch
        {
            ".md" or ".markdown" => "text/markdown",
            ".json" => "application/json",
            ".xml" => "application/xml",
            ".csv" => "text/csv",
            ".html" or ".htm" => "text/html",
            _ => "text/plain"
        };
    }
}
