/*
 * Gives the built-in providers one base to build on. An item is matched by its normalised
 * extension, and file info is filled from the item itself. Thumbnails and previews default to a
 * generated SVG card, playback defaults to none, and reading opens the local file. Subclasses
 * override single steps and reuse the protected helpers: the readable-file check guards every disk
 * access, the SVG builders share one skeleton from StartSvg, and ReadWaveDuration and
 * ReadMp3Duration parse just enough of a header to give a duration. GetPreviewAsync routes through
 * GetThumbnailAsync, so overriding the thumbnail also changes the default preview.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Models;
using Microsoft.AspNetCore.StaticFiles;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Shared behaviour of the built-in providers: extension matching, file info from the item, a
/// generated SVG card as thumbnail and preview, and reading the local file.
/// </summary>
public abstract class MediaLibraryFileInfoProviderBase : IMediaLibraryFileInfoProvider
{
    /// <summary>
    /// At most 14 lines are read for a text preview; BuildTextSvgPreviewAsset spaces them 12 units
    /// apart from y=52, so the last sits at y=208 inside the 220-high card.
    /// </summary>
    private const int PreviewLineCount = 14;
    /// <summary>
    /// Longer lines are cut to 72 characters plus an ellipsis.
    /// </summary>
    private const int PreviewLineLength = 72;
    /// <summary>
    /// One shared extension-to-type table, used only through ResolveContentType.
    /// </summary>
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    protected MediaLibraryFileInfoProviderBase(
        string id,
        string displayName,
        int priority,
        IReadOnlyList<string> extensions,
        MediaLibraryFileCapabilities capabilities,
        string icon)
    {
        ProviderId = id;
        DisplayName = displayName;
        Priority = priority;
        // Normalised once here, so CanHandle can compare ordinally; "JPG" is stored as ".jpg".
        Extensions = extensions.Select(NormalizeExtension).ToList();
        Capabilities = capabilities;
        Icon = icon;
    }

    public string ProviderId { get; }

    public string DisplayName { get; }

    public int Priority { get; }

    public IReadOnlyList<string> Extensions { get; }

    public MediaLibraryFileCapabilities Capabilities { get; }

    protected string Icon { get; }

    /// <summary>
    /// A provider with an empty extension list never matches here and must override this.
    /// </summary>
    public virtual bool CanHandle(MediaLibraryItem item) =>
        Extensions.Contains(NormalizeExtension(item.Extension), StringComparer.Ordinal);

    /// <summary>
    /// Dates the scan could not read (MinValue) stay unknown.
    /// </summary>
    public virtual MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item) => new()
    {
        ProviderId = ProviderId,
        DisplayName = DisplayName,
        Icon = Icon,
        MimeType = ResolveMimeType(item),
        Capabilities = Capabilities,
        Duration = item.Duration,
        CreatedAtUtc = item.CreatedAtUtc == DateTimeOffset.MinValue ? null : item.CreatedAtUtc,
        ModifiedAtUtc = item.ModifiedAtUtc == DateTimeOffset.MinValue ? null : item.ModifiedAtUtc,
    };

    public virtual ValueTask<MediaLibraryFileInfo> GetFileInfoAsync(MediaLibraryItem item, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return ValueTask.FromResult(GetFileInfo(item));
    }

    /// <summary>
    /// A generated card with the item's name and extension, marked as a fallback.
    /// </summary>
    public virtual ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default)
    {
        // Rejects an already-cancelled request before any work.
        cancellationToken.ThrowIfCancellationRequested();
        var icon = GetFileInfo(request.Item).Icon;
        // Example: extension "Mp3" gives ".mp3", then "MP3"; a blank extension gives "" and the
        // card reads "FILE".
        var label = NormalizeExtension(request.Item.Extension).TrimStart('.').ToUpperInvariant();
        var asset = BuildSvgPreviewAsset(icon, request.Item.Name, label.Length == 0 ? "FILE" : label);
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
            IsFallback = true,
            Origin = MediaLibraryPreviewOrigin.GeneratedFallback,
        });
    }

    /// <summary>
    /// Same item, size and viewport key, so overriding GetThumbnailAsync also changes the preview
    /// unless a subclass overrides this too.
    /// </summary>
    public virtual ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(MediaLibraryPreviewRequest request, CancellationToken cancellationToken = default) =>
        GetThumbnailAsync(new MediaLibraryThumbnailRequest(request.Item, request.Size, request.ViewportKey), cancellationToken);

    /// <summary>
    /// No playback unless a provider offers one.
    /// </summary>
    public virtual ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(MediaLibraryItem item, CancellationToken cancellationToken = default) =>
        ValueTask.FromResult<MediaLibraryPlaybackDescriptor?>(null);

    public virtual ValueTask<Stream?> OpenReadAsync(MediaLibraryItem item, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Unreadable items yield null rather than an exception, so callers must check for null.
        if (!HasReadableLocalFile(item))
            return ValueTask.FromResult<Stream?>(null);

        using var access = MediaLibraryLocalFileAccessScope.Enter(item);
        // Read-only with FileShare.ReadWrite, so other writers are not locked out; the 81,920-byte
        // buffer and async mode suit streaming. The caller owns and disposes the returned stream.
        return ValueTask.FromResult<Stream?>(new FileStream(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81_920, useAsync: true));
    }

    protected abstract string ResolveMimeType(MediaLibraryItem item);

    /// <summary>
    /// "MP3", "mp3" and ".mp3" all give ".mp3"; blank gives "".
    /// </summary>
    protected static string NormalizeExtension(string? extension)
    {
        // Null and whitespace both become "" before any prefixing.
        var trimmed = extension?.Trim() ?? "";
        if (trimmed.Length == 0)
            return "";

        // Example: " MP3 " is trimmed to "MP3", prefixed to ".MP3", lowered to ".mp3".
        return (trimmed.StartsWith('.') ? trimmed : "." + trimmed).ToLowerInvariant();
    }

    /// <summary>
    /// The type a web server would send for the extension, or octet-stream.
    /// </summary>
    protected static string ResolveContentType(MediaLibraryItem item) =>
        ContentTypes.TryGetContentType("file" + NormalizeExtension(item.Extension), out var contentType)
            ? contentType
            : "application/octet-stream";

    /// <summary>
    /// Virtual items, URLs and missing files are not readable.
    /// </summary>
    protected static bool HasReadableLocalFile(MediaLibraryItem item)
    {
        // The "://" test keeps URL-like paths such as remote links away from File.Exists.
        if (item.IsVirtual || string.IsNullOrWhiteSpace(item.FullPath) || item.FullPath.Contains("://", StringComparison.Ordinal))
            return false;

        using var access = MediaLibraryLocalFileAccessScope.Enter(item);
        return File.Exists(item.FullPath);
    }

    /// <summary>
    /// The first lines of a readable text file, tabs expanded and long lines cut; empty when the
    /// file can't be read.
    /// </summary>
    protected static IReadOnlyList<string> ReadPreviewLines(MediaLibraryItem item, CancellationToken cancellationToken)
    {
        // Returns the empty list before any file is opened.
        if (!HasReadableLocalFile(item))
            return [];

        var lines = new List<string>();
        try
        {
            using var access = MediaLibraryLocalFileAccessScope.Enter(item);
            using var reader = new StreamReader(item.FullPath, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            // Stops after 14 lines or at end of file, whichever comes first; a detected byte-order
            // mark overrides the UTF-8 default.
            while (lines.Count < PreviewLineCount && reader.ReadLine() is { } line)
            {
                // Cancellation is checked per line and is not caught below, so it reaches the
                // caller.
                cancellationToken.ThrowIfCancellationRequested();
                line = line.Replace("\t", "    ", StringComparison.Ordinal);
                // Tabs become four spaces before the length test, so an expanded line of 80
                // characters is shown as its first 72 plus "…".
                lines.Add(line.Length > PreviewLineLength ? line[..PreviewLineLength] + "…" : line);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        // After an IO or access error, the lines read before it are still returned.
        return lines;
    }

    /// <summary>
    /// The cast selects the IEnumerable overload; without it, the call would bind back to this
    /// params method.
    /// </summary>
    private protected static MediaLibraryGeneratedSvgPreviewAsset BuildTextSvgPreviewAsset(string icon, string title, params string[] lines) =>
        BuildTextSvgPreviewAsset(icon, title, (IEnumerable<string>)lines);

    private protected static MediaLibraryGeneratedSvgPreviewAsset BuildTextSvgPreviewAsset(string icon, string title, IEnumerable<string> lines)
    {
        // Materialised once, so the asset key parts and the drawn lines come from the same
        // sequence.
        var text = lines.ToList();
        return MediaLibraryGeneratedPreviewAssets.GetSvgPreviewAsset("text", [icon, title, .. text], () =>
        {
            var svg = StartSvg(icon, 320, 220, "#f7f7f5");
            svg.Append(CultureInfo.InvariantCulture, $"<text x=\"16\" y=\"28\" font-family=\"sans-serif\" font-size=\"15\" font-weight=\"600\" fill=\"#222\">{Escape(title)}</text>");
            for (var index = 0; index < text.Count; index++)
                svg.Append(CultureInfo.InvariantCulture, $"<text x=\"16\" y=\"{52 + (index * 12)}\" font-family=\"monospace\" font-size=\"10\" fill=\"#444\" xml:space=\"preserve\">{Escape(text[index])}</text>");
            return svg.Append("</svg>").ToString();
        });
    }

    /// <summary>
    /// A 320×220 card with the label large in the centre and the title small underneath.
    /// </summary>
    private protected static MediaLibraryGeneratedSvgPreviewAsset BuildSvgPreviewAsset(string icon, string title, string label) =>
        MediaLibraryGeneratedPreviewAssets.GetSvgPreviewAsset("card", [icon, title, label], () =>
            StartSvg(icon, 320, 220, "#eceff3")
                .Append(CultureInfo.InvariantCulture, $"<text x=\"160\" y=\"112\" text-anchor=\"middle\" font-family=\"sans-serif\" font-size=\"40\" font-weight=\"700\" fill=\"#56606c\">{Escape(label)}</text>")
                .Append(CultureInfo.InvariantCulture, $"<text x=\"160\" y=\"190\" text-anchor=\"middle\" font-family=\"sans-serif\" font-size=\"14\" fill=\"#333\">{Escape(title)}</text>")
                .Append("</svg>")
                .ToString());

    private protected static MediaLibraryGeneratedSvgPreviewAsset BuildArtworkSvgPreviewAsset(string icon, string title, string label)
    {
        // The hue follows the title, so different items get different but stable colours.
        var hue = (int)(BinaryPrimitives.ReadUInt32LittleEndian(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(title))) % 360);
        return MediaLibraryGeneratedPreviewAssets.GetSvgPreviewAsset("artwork", [icon, title, label], () =>
            StartSvg(icon, 320, 320, $"hsl({hue},45%,35%)")
                .Append(CultureInfo.InvariantCulture, $"<circle cx=\"160\" cy=\"140\" r=\"72\" fill=\"hsl({(hue + 40) % 360},55%,60%)\"/>")
                .Append(CultureInfo.InvariantCulture, $"<text x=\"160\" y=\"150\" text-anchor=\"middle\" font-family=\"sans-serif\" font-size=\"24\" font-weight=\"700\" fill=\"#fff\">{Escape(label)}</text>")
                .Append(CultureInfo.InvariantCulture, $"<text x=\"160\" y=\"270\" text-anchor=\"middle\" font-family=\"sans-serif\" font-size=\"18\" fill=\"#fff\">{Escape(title)}</text>")
                .Append("</svg>")
                .ToString());
    }

    /// <summary>
    /// A 320×220 drawing of a first page: the item's name as heading over grey text bars.
    /// </summary>
    private protected static MediaLibraryGeneratedSvgPreviewAsset BuildPdfFirstPageSvgPreviewAsset(MediaLibraryItem item) =>
        MediaLibraryGeneratedPreviewAssets.GetSvgPreviewAsset("pdf-first-page", [item.Id, item.Name], () =>
        {
            var svg = StartSvg("file-pdf", 320, 220, "#d9dce1")
                .Append("<rect x=\"90\" y=\"10\" width=\"140\" height=\"200\" fill=\"#fff\"/>")
                .Append(CultureInfo.InvariantCulture, $"<text x=\"100\" y=\"34\" font-family=\"serif\" font-size=\"11\" font-weight=\"700\" fill=\"#111\">{Escape(item.Name)}</text>");
            for (var line = 0; line < 12; line++)
                svg.Append(CultureInfo.InvariantCulture, $"<rect x=\"100\" y=\"{48 + (line * 12)}\" width=\"{(line % 4 == 3 ? 70 : 120)}\" height=\"5\" fill=\"#c4c7cc\"/>");
            return svg.Append("</svg>").ToString();
        });

    /// <summary>
    /// What the local file's own header tells: the duration of WAV and MP3 files.
    /// </summary>
    protected static MediaLibraryLocalMediaMetadata ResolveLocalMediaMetadata(MediaLibraryItem item)
    {
        // Only .wav and .mp3 are parsed; every other extension, an unreadable item and an IO or
        // access error all give a null duration.
        if (!HasReadableLocalFile(item))
            return new MediaLibraryLocalMediaMetadata(null);

        try
        {
            using var access = MediaLibraryLocalFileAccessScope.Enter(item);
            using var stream = File.OpenRead(item.FullPath);
            return new MediaLibraryLocalMediaMetadata(NormalizeExtension(item.Extension) switch
            {
                ".wav" => ReadWaveDuration(stream),
                ".mp3" => ReadMp3Duration(stream),
                _ => null
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new MediaLibraryLocalMediaMetadata(null);
        }
    }

    /// <summary>
    /// The file: URI of a readable local file, otherwise null.
    /// </summary>
    protected static string? BuildLocalPreviewUri(MediaLibraryItem item) =>
        HasReadableLocalFile(item) ? new Uri(item.FullPath).AbsoluteUri : null;

    /// <summary>
    /// Registers the file with the preview asset store only after the readable check; otherwise
    /// null.
    /// </summary>
    protected static string? BuildLocalPreviewWebUri(MediaLibraryItem item, string mimeType) =>
        HasReadableLocalFile(item) ? MediaLibraryPreviewAssetStore.RegisterFile(item.FullPath, mimeType) : null;

    /// <summary>
    /// For files the provider wrote itself, such as extracted or converted previews, where the
    /// item's own checks do not apply.
    /// </summary>
    protected static string? BuildPreviewWebUriFromFile(string path, string mimeType) =>
        File.Exists(path) ? MediaLibraryPreviewAssetStore.RegisterFile(path, mimeType) : null;

    /// <summary>
    /// Returns an open builder holding the svg element and a full-size background rect; every
    /// caller must append "&lt;/svg&gt;". The escaped icon name is kept in a data-icon attribute.
    /// </summary>
    private static StringBuilder StartSvg(string icon, int width, int height, string background) =>
        new StringBuilder()
            .Append(CultureInfo.InvariantCulture, $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\" data-icon=\"{Escape(icon)}\">")
            .Append(CultureInfo.InvariantCulture, $"<rect width=\"{width}\" height=\"{height}\" fill=\"{background}\"/>");

    /// <summary>
    /// Escapes the XML special characters in text placed into the markup; a null result becomes "".
    /// </summary>
    private static string Escape(string text) => SecurityElement.Escape(text) ?? "";

    private static TimeSpan? ReadWaveDuration(Stream stream)
    {
        Span<byte> header = stackalloc byte[12];
        // Needs the 12-byte RIFF header with "RIFF" at 0 and "WAVE" at 8, else no duration.
        if (stream.Read(header) != 12 || !header[..4].SequenceEqual("RIFF"u8) || !header[8..].SequenceEqual("WAVE"u8))
            return null;

        var byteRate = 0;
        Span<byte> chunk = stackalloc byte[8];
        Span<byte> format = stackalloc byte[16];
        // Walks the 8-byte chunk headers (id, then little-endian size) until "data" is found or
        // the stream ends.
        while (stream.Read(chunk) == 8)
        {
            var size = BinaryPrimitives.ReadInt32LittleEndian(chunk[4..]);
            if (chunk[..4].SequenceEqual("fmt "u8))
            {
                if (size < 16 || stream.Read(format) != 16)
                    return null;
                // The byte rate sits 8 bytes into the fmt body. Example: 8,000 Hz mono 16-bit
                // gives 16,000.
                byteRate = BinaryPrimitives.ReadInt32LittleEndian(format[8..]);
                // Skips the rest of a fmt body longer than 16 bytes; odd sizes carry one pad byte.
                stream.Seek(size - 16 + (size & 1), SeekOrigin.Current);
            }
            else if (chunk[..4].SequenceEqual("data"u8))
            {
                // Example: a data size of 8,000 bytes at 16,000 bytes per second gives 0.5 s. If
                // "data" comes before "fmt ", byteRate is still 0 and the result is null.
                return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : null;
            }
            else
            {
                stream.Seek(size + (size & 1), SeekOrigin.Current);
            }
        }

        return null;
    }

    /// <summary>
    /// Skips a leading ID3v2 tag, reads the first MPEG audio frame header, and counts frames from a
    /// Xing/Info header when there is one, else estimates from the constant bitrate.
    /// </summary>
    private static TimeSpan? ReadMp3Duration(Stream stream)
    {
        var buffer = new byte[16_384];
        var read = stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
        var start = 0;
        if (read >= 10 && buffer.AsSpan(0, 3).SequenceEqual("ID3"u8))
        {
            // The ID3v2 size is four 7-bit bytes. Example: bytes 00 00 02 01 give (2<<7)|1 = 257,
            // so audio starts at 10 + 257 = 267. The buffer is then refilled from there, so later
            // offsets are relative to start.
            start = 10 + ((buffer[6] & 0x7F) << 21 | (buffer[7] & 0x7F) << 14 | (buffer[8] & 0x7F) << 7 | (buffer[9] & 0x7F));
            stream.Seek(start, SeekOrigin.Begin);
            read = stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
        }

        for (var offset = 0; offset + 4 <= read; offset++)
        {
            if (buffer[offset] != 0xFF || (buffer[offset + 1] & 0xE6) != 0xE2)
                continue;

            var mpeg1 = (buffer[offset + 1] & 0x08) != 0;
            var bitrateIndex = buffer[offset + 2] >> 4;
            var rateIndex = (buffer[offset + 2] >> 2) & 0x03;
            // Rejects the reserved bitrate and sample-rate indexes, which would otherwise index
            // past the tables or divide by zero.
            if (bitrateIndex is 0 or 15 || rateIndex == 3)
                continue;

            int[] mpeg1Bitrates = [0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320];
            int[] mpeg2Bitrates = [0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160];
            int[] sampleRates = [44_100, 48_000, 32_000];
            // Example: MPEG-1 with bitrate index 9 gives 128 × 1,000 = 128,000 bits per second;
            // MPEG-2 halves the sample rate from the same index.
            var bitrate = (mpeg1 ? mpeg1Bitrates : mpeg2Bitrates)[bitrateIndex] * 1_000;
            var sampleRate = sampleRates[rateIndex] / (mpeg1 ? 1 : 2);
            var samplesPerFrame = mpeg1 ? 1_152 : 576;
            var mono = (buffer[offset + 3] >> 6) == 3;
            // The Xing/Info tag follows the side information, whose length depends on version and
            // mono. Example: an MPEG-1 stereo frame found at offset 0 puts the tag at 36.
            var xing = offset + 4 + (mpeg1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
            // The tag is used only when its frames flag is set and the field lies inside the bytes
            // read.
            if (xing + 12 <= read &&
                (buffer.AsSpan(xing, 4).SequenceEqual("Xing"u8) || buffer.AsSpan(xing, 4).SequenceEqual("Info"u8)) &&
                (buffer[xing + 7] & 0x01) != 0)
            {
                var frames = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(xing + 8, 4));
                // Example: 1,000 frames × 1,152 samples / 44,100 Hz ≈ 26.1 s.
                return TimeSpan.FromSeconds((double)frames * samplesPerFrame / sampleRate);
            }

            // Without the tag, the bytes from this frame to the end are taken at the frame's
            // bitrate. Example: 1,000,000 bytes × 8 / 128,000 = 62.5 s.
            return TimeSpan.FromSeconds((stream.Length - start - offset) * 8.0 / bitrate);
        }

        return null;
    }
}

/// <summary>
/// What a local media file's header tells; null when unknown.
/// </summary>
public sealed record MediaLibraryLocalMediaMetadata(TimeSpan? Duration);
