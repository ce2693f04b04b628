/*
 * Builds a text-based SVG preview for presentation archives. It first checks the extension and
 * that the local file is readable, then opens the file as a zip inside the host's folder-access
 * scope and pulls slide text through one of two extractors. The text goes to the generated-asset
 * helper, together with key parts and a builder for the markup, and the result is described as a
 * ready preview. Read failures, non-zip files and empty text all give null.
 */
using System.Globalization;
using System.IO.Compression;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed partial class OfficeMediaLibraryFileInfoProvider
{
    /// <summary>
    /// Draws the first slide's text of a local .pptx, .ppsx or .key archive; null when the file is
    /// not such an archive or holds no slide text.
    /// </summary>
    private MediaLibraryPreviewResult? TryCreatePresentationPreview(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size,
        CancellationToken cancellationToken)
    {
        var extension = NormalizeExtension(item.Extension);
        // .key is accepted next to the Office formats because it is also opened as a zip archive;
        // an item that HasReadableLocalFile rejects stops here, before anything is opened.
        if (extension is not (".pptx" or ".ppsx" or ".key") || !HasReadableLocalFile(item))
            return null;

        string[] textRuns;
        try
        {
            // Using declarations are disposed in reverse order, so the archive closes before the
            // access scope ends and every read the extractors make stays inside the scope.
            using var access = MediaLibraryLocalFileAccessScope.Enter(item);
            using var archive = ZipFile.OpenRead(item.FullPath);
            textRuns = extension == ".key"
                ? ExtractFirstKeynoteSlideTextRuns(archive, cancellationToken)
                : ExtractPptxSlideTextRuns(archive, cancellationToken);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // A file that is not a valid zip raises InvalidDataException from ZipFile.OpenRead
            // and, like I/O and permission failures, gives null; cancellation is not caught and
            // propagates.
            return null;
        }

        if (textRuns.Length == 0)
            return null;

        // The key parts include the modification ticks and the extracted text, so an edited file
        // gives different parts; the markup builder is passed as a lambda rather than as built
        // markup.
        var asset = MediaLibraryGeneratedPreviewAssets.GetSvgPreviewAsset(
            "presentation",
            [item.Id, item.FullPath, item.ModifiedAtUtc.UtcTicks.ToString(CultureInfo.InvariantCulture), .. textRuns],
            () => BuildPresentationSvg(item.Name, textRuns));
        // Width and height are fixed at 320 by 220 whatever size was requested; only Size echoes
        // the request.
        return new MediaLibraryPreviewResult
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Size = size,
            State = MediaLibraryThumbnailState.Ready,
            Icon = GetFileInfo(item).Icon,
            MimeType = "image/svg+xml",
            Uri = asset.Uri,
            WebUri = asset.WebUri,
            InlineSvgMarkup = asset.Markup,
            Origin = MediaLibraryPreviewOrigin.GeneratedFromTextContent,
            Width = 320,
            Height = 220
        };
    }
}
