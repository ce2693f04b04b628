/*
 * Serves source, script and markup files for the media library. GetFileInfo picks an icon per
 * language family. GetPreviewAsync uses base-class helpers to render lines read from the file into
 * an SVG preview, and ResolveMimeType maps extensions to text-oriented MIME types. The preview
 * path calls GetFileInfo for its icon, so an icon change here also shows up in previews.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// File information provider for source code files.
/// </summary>
public sealed class CodeMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.code";

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeMediaLibraryFileInfoProvider"/> class.
    /// </summary>
    public CodeMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in code provider",
            priority: 75,
            extensions: [".cs", ".razor", ".fs", ".vb", ".js", ".ts", ".tsx", ".jsx", ".css", ".scss", ".html", ".htm", ".sql", ".py", ".java", ".kt", ".swift", ".go", ".rs", ".cpp", ".c", ".h", ".hpp", ".sh"],
            capabilities: MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Preview | MediaLibraryFileCapabilities.TextPreview,
            icon: "file-code")
    {
    }

    /// <inheritdoc />
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var fileInfo = base.GetFileInfo(item);
        // Only the icon changes. Extensions without a case, such as .cs, .py or .go, keep the icon
        // from the base result.
        return NormalizeExtension(item.Extension) switch
        {
            ".razor" => fileInfo with { Icon = "window" },
            ".html" or ".htm" => fileInfo with { Icon = "code" },
            ".scss" or ".css" => fileInfo with { Icon = "palette" },
            ".sql" => fileInfo with { Icon = "database" },
            ".sh" => fileInfo with { Icon = "terminal" },
            _ => fileInfo
        };
    }

    /// <inheritdoc />
    public override ValueTask<MediaLibraryPreviewResult?> GetPreviewAsync(MediaLibraryPreviewRequest request, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before any work because the method runs synchronously and
        // returns an already completed ValueTask. ReadPreviewLines also receives the token.
        cancellationToken.ThrowIfCancellationRequested();
        // The SVG is built from three inputs: the per-extension icon, the item's name and the
        // lines read from the item.
        var preview = BuildTextSvgPreviewAsset(
            GetFileInfo(request.Item).Icon,
            request.Item.Name,
            ReadPreviewLines(request.Item, cancellationToken));
        // This flag decides how the preview is labelled. For example, an item with no readable
        // local file gets IsFallback true and Origin GeneratedFallback.
        var hasReadableLocalFile = HasReadableLocalFile(request.Item);
        // State is Ready in both cases, so callers have to check IsFallback or Origin to tell real
        // content from a fallback.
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
        // All four script extensions share text/javascript. Code extensions without a case, such
        // as .cs, .go or .rs, fall through to text/plain.
        return NormalizeExtension(item.Extension) switch
        {
            ".html" or ".htm" => "text/html",
            ".css" => "text/css",
            ".scss" => "text/x-scss",
            ".tsx" or ".jsx" or ".js" or ".ts" => "text/javascript",
            ".json" => "application/json",
            ".sql" => "application/sql",
            ".sh" => "text/x-shellscript",
            _ => "text/plain"
        };
    }
}
