/*
 * Supplies file info, MIME types, thumbnails and presentation playback for word-processing,
 * spreadsheet and presentation formats. A thumbnail request tries the external tool, then a
 * presentation preview, then an SVG labelled with the file extension, so it always returns a
 * result. Previews and playback both go through that thumbnail path; playback exists only for
 * presentation extensions and wraps a large preview in a playback descriptor. The static helpers
 * read slide text from the first slide of a .pptx or from the first text-bearing Index/ or Data/
 * XML entry of a Keynote archive. They parse it as XML with a regex fallback, keep at most six
 * unique runs, and draw them into a fixed 320 by 220 SVG.
 */
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed partial class OfficeMediaLibraryFileInfoProvider()
    : MediaLibraryFileInfoProviderBase(
        Id,
        "Built-in Office document provider",
        120,
        [".doc", ".docx", ".xls", ".xlsx", ".xlsm", ".ppt", ".pptx", ".pps", ".ppsx", ".key"],
        MediaLibraryFileCapabilities.Metadata
        | MediaLibraryFileCapabilities.Thumbnail
        | MediaLibraryFileCapabilities.Preview
        | MediaLibraryFileCapabilities.PresentationPlayback,
        "file-lines")
{
    public const string Id = "brinorex.media.office";

    /// <summary>
    /// The constructor declares PresentationPlayback for the whole provider, so it is cleared here
    /// for every non-presentation extension, e.g. a .docx reports Metadata, Thumbnail and Preview
    /// only.
    /// </summary>
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var info = base.GetFileInfo(item);
        var extension = NormalizeExtension(item.Extension);
        if (extension is not (".ppt" or ".pptx" or ".pps" or ".ppsx" or ".key"))
            info = info with { Capabilities = info.Capabilities & ~MediaLibraryFileCapabilities.PresentationPlayback };

        return extension switch
        {
            ".xls" or ".xlsx" or ".xlsm" => info with { Icon = "file-excel" },
            ".ppt" or ".pps" or ".ppsx" or ".pptx" or ".key" => info with { Icon = "file-powerpoint" },
            ".doc" or ".docx" => info with { Icon = "file-word" },
            _ => info
        };
    }

    public override async ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(
        MediaLibraryItem item,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var extension = NormalizeExtension(item.Extension);
        // This uses the same presentation-extension set as GetFileInfo, so items that don't
        // advertise playback also get null here.
        if (extension is not (".ppt" or ".pptx" or ".pps" or ".ppsx" or ".key"))
            return null;

        // Asks for the Large size with the "presentation-playback" viewport key, and the request
        // goes through GetThumbnailAsync like any other preview.
        var preview = await GetPreviewAsync(
            new MediaLibraryPreviewRequest(item, MediaLibraryPreviewSize.Large, "presentation-playback"),
            cancellationToken).ConfigureAwait(false);
        // The null-conditional reads default the MIME type to SVG and the origin to Unknown if no
        // preview came back; CanSeek is set to true for every presentation.
        return new MediaLibraryPlaybackDescriptor
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Kind = MediaLibraryPlaybackKind.Presentation,
            Uri = preview?.Uri,
            WebUri = preview?.WebUri,
            MimeType = preview?.MimeType ?? "image/svg+xml",
            Width = preview?.Width,
            Height = preview?.Height,
            CanSeek = true,
            Origin = preview?.Origin ?? MediaLibraryPreviewOrigin.Unknown
        };
    }

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(
        MediaLibraryThumbnailRequest request,
        CancellationToken cancellationToken = default)
    {
        // The icon comes from GetFileInfo, so a spreadsheet's generated result carries
        // "file-excel" rather than the provider default.
        var generated = await MediaLibraryExternalThumbnailTools.TryGenerateAsync(
            request.Item,
            request.Size,
            ProviderId,
            GetFileInfo(request.Item).Icon,
            cancellationToken).ConfigureAwait(false);
        if (generated is not null)
            return generated;

        // CreateOfficeFallbackPreview never returns null, so every request ends with a result even
        // when no presentation preview can be built.
        return TryCreatePresentationPreview(request.Item, request.Size, cancellationToken)
            ?? CreateOfficeFallbackPreview(request.Item, request.Size);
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
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".xlsm" => "application/vnd.ms-excel.sheet.macroEnabled.12",
            ".ppt" or ".pps" => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ".ppsx" => "application/vnd.openxmlformats-officedocument.presentationml.slideshow",
            ".key" => "application/vnd.apple.keynote",
            _ => "application/octet-stream"
        };

    /// <summary>
    /// Only the first slide's XML is read; an archive without "ppt/slides/slide1.xml" yields an
    /// empty array.
    /// </summary>
    private static string[] ExtractPptxSlideTextRuns(ZipArchive archive, CancellationToken cancellationToken)
    {
        var entry = archive.GetEntry("ppt/slides/slide1.xml");
        return entry is not null
            ? ExtractXmlEntryTextRuns(entry, cancellationToken)
            : [];
    }

    /// <summary>
    /// Sorting the XML entries by name, ignoring case, makes the chosen entry the same every time
    /// for a given archive.
    /// </summary>
    private static string[] ExtractFirstKeynoteSlideTextRuns(ZipArchive archive, CancellationToken cancellationToken)
    {
        foreach (var entry in archive.Entries
                     .Where(entry => entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                     .OrderBy(entry => entry.FullName, StringComparer.OrdinalIgnoreCase))
        {
            // Entries outside the Index/ and Data/ folders are skipped, whatever their name.
            if (!entry.FullName.StartsWith("Index/", StringComparison.OrdinalIgnoreCase)
                && !entry.FullName.StartsWith("Data/", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The first qualifying entry that yields at least one text run wins; later entries are
            // not read.
            var textRuns = ExtractXmlEntryTextRuns(entry, cancellationToken);
            if (textRuns.Length > 0)
                return textRuns;
        }

        return [];
    }

    /// <summary>
    /// Cancellation is checked once per entry before the whole entry is read into a string.
    /// </summary>
    private static string[] ExtractXmlEntryTextRuns(ZipArchiveEntry entry, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var stream = entry.Open();
        using var reader = new StreamReader(stream);
        return ExtractPresentationTextRuns(reader.ReadToEnd());
    }

    private MediaLibraryPreviewResult CreateOfficeFallbackPreview(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size)
    {
        var info = GetFileInfo(item);
        // The label is the upper-cased extension without its dot, e.g. ".xlsx" becomes "XLSX".
        var extensionLabel = NormalizeExtension(item.Extension).TrimStart('.');
        var asset = BuildSvgPreviewAsset(
            info.Icon,
            item.Name,
            extensionLabel.ToUpperInvariant());

        return new MediaLibraryPreviewResult
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Size = size,
            State = MediaLibraryThumbnailState.Unavailable,
            Icon = info.Icon,
            MimeType = "image/svg+xml",
            Uri = asset.Uri,
            WebUri = asset.WebUri,
            InlineSvgMarkup = asset.Markup,
            IsFallback = true,
            Origin = MediaLibraryPreviewOrigin.FallbackArtwork,
            ErrorMessage = "Office thumbnail generation is unavailable for this item."
        };
    }

    /// <summary>
    /// The XML path keeps elements whose local name is "t" or "text" in any namespace, such as
    /// "a:t" runs in slides. Values are trimmed, blanks are dropped, exact duplicates are removed
    /// and at most six runs are kept, in document order.
    /// </summary>
    private static string[] ExtractPresentationTextRuns(string slideXml)
    {
        try
        {
            var document = XDocument.Parse(slideXml);
            var runs = document.Descendants()
                .Where(element => string.Equals(element.Name.LocalName, "t", StringComparison.Ordinal)
                    || string.Equals(element.Name.LocalName, "text", StringComparison.Ordinal))
                .Select(element => element.Value.Trim())
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .Distinct(StringComparer.Ordinal)
                .Take(6)
                .ToArray();
            // An XML parse that finds no runs also falls through to the regex, just as a parse
            // error does.
            if (runs.Length > 0)
                return runs;
        }
        catch (XmlException)
        {
        }

        // The regex matches only prefixed elements, so "<a:t>Q1 &amp; Q2</a:t>" gives "Q1 & Q2"
        // after HTML decoding, while an unprefixed "<t>" is ignored; the same trim, dedupe and
        // limit of six apply.
        return Regex.Matches(slideXml, "<[^:>]*:t(?:\\s[^>]*)?>(?<text>.*?)</[^:>]*:t>", RegexOptions.Singleline)
            .Select(match => WebUtility.HtmlDecode(match.Groups["text"].Value).Trim())
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.Ordinal)
            .Take(6)
            .ToArray();
    }

    private static string BuildPresentationSvg(string itemName, IReadOnlyList<string> textRuns)
    {
        // The first run becomes the title, falling back to the item name when no runs were found;
        // the title is escaped but not truncated.
        var title = EscapeSvgText(textRuns.FirstOrDefault() ?? itemName);
        var footer = EscapeSvgText(itemName);
        var lines = new StringBuilder();
        lines.AppendLine("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 320 220\" preserveAspectRatio=\"xMidYMid slice\">");
        lines.AppendLine("<rect width=\"320\" height=\"220\" rx=\"18\" fill=\"#1f3d5a\"/>");
        lines.AppendLine("<rect x=\"26\" y=\"28\" width=\"268\" height=\"164\" rx=\"14\" fill=\"#f7fbff\"/>");
        lines.AppendLine("<rect x=\"48\" y=\"56\" width=\"92\" height=\"10\" rx=\"5\" fill=\"#2f6f9f\" opacity=\"0.45\"/>");
        lines.AppendLine($"<text x=\"48\" y=\"98\" font-family=\"system-ui, -apple-system, BlinkMacSystemFont, 'Segoe UI', sans-serif\" font-size=\"26\" font-weight=\"800\" fill=\"#17324d\">{title}</text>");

        var y = 124;
        // Up to three more runs become bullets spaced 18 units apart, from y 124 to 160, clear
        // of the footer at 176.
        foreach (var text in textRuns.Skip(1).Take(3))
        {
            // Each bullet is cut to 34 characters before escaping, so the added entities don't
            // count toward that limit.
            lines.AppendLine($"<text x=\"54\" y=\"{y}\" font-family=\"system-ui, -apple-system, BlinkMacSystemFont, 'Segoe UI', sans-serif\" font-size=\"14\" fill=\"#51677b\">• {EscapeSvgText(Truncate(text, 34))}</text>");
            y += 18;
        }

        lines.AppendLine($"<text x=\"48\" y=\"176\" font-family=\"system-ui, -apple-system, BlinkMacSystemFont, 'Segoe UI', sans-serif\" font-size=\"11\" fill=\"#7890a6\">{footer}</text>");
        lines.AppendLine("</svg>");
        return lines.ToString();
    }

    /// <summary>
    /// A 40-character value with maxLength 34 becomes its first 31 characters plus "...", which is
    /// 34 in total; a maxLength below 3 leaves only "...".
    /// </summary>
    private static string Truncate(string value, int maxLength)
        => value.Length <= maxLength ? value : value[..Math.Max(0, maxLength - 3)] + "...";

    /// <summary>
    /// "&amp;" must be replaced first, otherwise the ampersands in the entities added for "&lt;",
    /// "&gt;" and quotes would be escaped a second time.
    /// </summary>
    private static string EscapeSvgText(string value)
        => value.Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\"", "&quot;", StringComparison.Ordinal);
}
