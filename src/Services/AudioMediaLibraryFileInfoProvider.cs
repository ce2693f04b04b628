/*
 * Supplies metadata, thumbnails, previews and playback descriptors for audio files, using a small
 * hand-written ID3v2 reader for .mp3 files. GetFileInfo adds a duration from local metadata and
 * the text fields found in the tag. Thumbnails are tried in a fixed order: a picture embedded in
 * the tag, which is written once to a temp-folder cache keyed by a SHA-256 hash; then an image
 * file with a common name beside the audio file; then an externally generated thumbnail; and last
 * an SVG placeholder marked as a fallback. Previews go through the same thumbnail chain.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Provides file info and preview data for audio files.
/// </summary>
public sealed class AudioMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    public const string Id = "brinorex.media.audio";
    /// <summary>
    /// Base names are tried in this order. The outer loop runs over names and the inner loop over
    /// extensions, so cover.png is found before folder.jpg, and cover.jpg is found before
    /// cover.png.
    /// </summary>
    private static readonly string[] AlbumArtworkFileNames =
    [
        "cover",
        "folder",
        "front",
        "album",
        "artwork"
    ];
    /// <summary>
    /// These extensions also go through ResolveArtworkMimeType. ".jpeg" reaches its default branch
    /// and becomes image/jpeg.
    /// </summary>
    private static readonly string[] AlbumArtworkExtensions = [".jpg", ".jpeg", ".png", ".webp"];

    public AudioMediaLibraryFileInfoProvider()
        : base(Id, "Built-in audio provider",
            100,
            [
                ".mp3", ".m4a", ".aac", ".flac", ".wav",
                ".aiff", ".aif", ".ogg", ".opus", ".wma", ".alac",
            ],
            MediaLibraryFileCapabilities.Metadata |
            MediaLibraryFileCapabilities.Thumbnail |
            MediaLibraryFileCapabilities.Playback |
            MediaLibraryFileCapabilities.Seek |
            MediaLibraryFileCapabilities.CoverArt,
            "music")
    {
    }

    /// <summary>
    /// Keeps the duration from the base info when it has one and otherwise takes the duration from
    /// local metadata. Metadata is replaced rather than merged, so a non-mp3 file or an untagged
    /// file ends up with an empty dictionary.
    /// </summary>
    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var info = base.GetFileInfo(item);
        var localMetadata = ResolveLocalMediaMetadata(item);
        var id3Metadata = TryReadId3Metadata(item);

        return info with
        {
            Duration = info.Duration ?? localMetadata.Duration,
            Metadata = id3Metadata,
        };
    }

    public override async ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(
        MediaLibraryThumbnailRequest request,
        CancellationToken cancellationToken = default)
    {
        // The token is checked only here and inside the external tool call; the embedded and album
        // artwork lookups are synchronous and do not observe it.
        cancellationToken.ThrowIfCancellationRequested();

        // Reads the tag again with artwork enabled, separately from the text-only pass in
        // GetFileInfo.
        if (TryBuildEmbeddedArtworkPreview(request.Item, request.Size, out var artworkPreview))
            return artworkPreview!;

        if (TryBuildAlbumArtworkPreview(request.Item, request.Size, out var fileArtworkPreview))
            return fileArtworkPreview!;

        // This step is reached only when neither the embedded picture nor an album image file was
        // found.
        var externalPreview = await MediaLibraryExternalThumbnailTools.TryGenerateAsync(
            request.Item,
            request.Size,
            ProviderId,
            Icon,
            cancellationToken).ConfigureAwait(false);
        if (externalPreview is not null)
            return externalPreview;

        // The result still carries a URI and inline markup, but its State is Unavailable and it is
        // flagged with IsFallback so callers can tell it from real artwork.
        var fallbackAsset = BuildArtworkSvgPreviewAsset(Icon, request.Item.Name, "Audio");
        return new MediaLibraryPreviewResult
        {
            ItemId = request.Item.Id,
            ProviderId = ProviderId,
            Size = request.Size,
            State = MediaLibraryThumbnailState.Unavailable,
            Icon = Icon,
            MimeType = "image/svg+xml",
            Uri = fallbackAsset.Uri,
            WebUri = fallbackAsset.WebUri,
            InlineSvgMarkup = fallbackAsset.Markup,
            IsFallback = true,
            Origin = MediaLibraryPreviewOrigin.FallbackArtwork,
            ErrorMessage = "No embedded cover artwork is available for this audio file.",
        };
    }

    public override ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(
        MediaLibraryPreviewRequest request,
        CancellationToken cancellationToken = default)
    {
        // The viewport key and size are passed through, so previews and thumbnails produce the
        // same results.
        return GetThumbnailAsync(
            new MediaLibraryThumbnailRequest(request.Item, request.Size, request.ViewportKey),
            cancellationToken);
    }

    public override ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(
        MediaLibraryItem item,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var previewUri = BuildLocalPreviewUri(item);
        var previewWebUri = BuildLocalPreviewWebUri(item, ResolveMimeType(item));
        var localMetadata = ResolveLocalMediaMetadata(item);

        // Duration prefers item.Duration here, while GetFileInfo prefers the base info. Origin is
        // None when no local preview URI could be built, and CanSeek is always true.
        return ValueTask.FromResult<MediaLibraryPlaybackDescriptor?>(new MediaLibraryPlaybackDescriptor
        {
            ItemId = item.Id,
            ProviderId = ProviderId,
            Kind = MediaLibraryPlaybackKind.Audio,
            Uri = previewUri,
            WebUri = previewWebUri,
            MimeType = ResolveMimeType(item),
            Duration = item.Duration ?? localMetadata.Duration,
            CanSeek = true,
            Origin = string.IsNullOrWhiteSpace(previewUri)
                ? MediaLibraryPreviewOrigin.None
                : MediaLibraryPreviewOrigin.Local,
        });
    }

    protected override string ResolveMimeType(MediaLibraryItem item)
    {
        return NormalizeExtension(item.Extension) switch
        {
            ".mp3" => "audio/mpeg",
            ".m4a" => "audio/mp4",
            ".aac" => "audio/aac",
            ".flac" => "audio/flac",
            ".wav" => "audio/wav",
            ".ogg" => "audio/ogg",
            ".opus" => "audio/opus",
            _ => "audio/*",
        };
    }

    /// <summary>
    /// Only the text frames are wanted here, so artwork decoding is turned off. Any failure gives a
    /// new empty dictionary.
    /// </summary>
    private IReadOnlyDictionary<string, string> TryReadId3Metadata(MediaLibraryItem item)
    {
        return TryReadId3v2Tag(item, readArtwork: false, out var tag)
            ? tag.Metadata
            : new Dictionary<string, string>();
    }

    private bool TryBuildEmbeddedArtworkPreview(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size,
        out MediaLibraryPreviewResult? preview)
    {
        preview = null;

        // TryReadId3v2Tag also succeeds when a tag has text fields but no picture, so the null
        // check on Artwork is still needed.
        if (!TryReadId3v2Tag(item, readArtwork: true, out var tag) || tag.Artwork is null)
            return false;

        try
        {
            using var localAccessScope = MediaLibraryLocalFileAccessScope.Enter(item);
            var fileInfo = new FileInfo(item.FullPath);
            var extension = ResolveArtworkExtension(tag.Artwork.MimeType);
            // A change in path, file length, last-write time, artwork byte count or requested size
            // gives a different key, and so a new cached file.
            var cacheSource = string.Join('|',
                "audio-id3-artwork-v1",
                item.Id,
                item.FullPath,
                fileInfo.Length.ToString(CultureInfo.InvariantCulture),
                fileInfo.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture),
                tag.Artwork.Data.Length.ToString(CultureInfo.InvariantCulture),
                size.ToString());
            // The key is the SHA-256 of the joined string as 64 lowercase hex characters, which
            // keeps it safe to use as a file name whatever the path contains.
            var cacheKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(cacheSource))).ToLowerInvariant();
            var root = Path.Combine(Path.GetTempPath(), "brinorex-media-library-audio-artwork");
            Directory.CreateDirectory(root);

            var path = Path.Combine(root, cacheKey + extension);
            // An existing cache file is reused without being rewritten, and nothing here deletes
            // old entries.
            if (!File.Exists(path))
                File.WriteAllBytes(path, tag.Artwork.Data);

            preview = new MediaLibraryPreviewResult
            {
                ItemId = item.Id,
                ProviderId = ProviderId,
                Size = size,
                State = MediaLibraryThumbnailState.Ready,
                Icon = Icon,
                MimeType = tag.Artwork.MimeType,
                Uri = new Uri(path).AbsoluteUri,
                WebUri = MediaLibraryPreviewAssetStore.RegisterFile(path, tag.Artwork.MimeType),
                CacheKey = cacheKey,
                IsFallback = false,
                Origin = MediaLibraryPreviewOrigin.DerivedFromFile,
            };
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or ArgumentException)
        {
            preview = null;
            return false;
        }
    }

    private bool TryBuildAlbumArtworkPreview(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size,
        out MediaLibraryPreviewResult? preview)
    {
        preview = null;
        // Gives up unless the base class reports a readable local file with a non-blank path.
        if (!HasReadableLocalFile(item) || string.IsNullOrWhiteSpace(item.FullPath))
            return false;

        try
        {
            using var localAccessScope = MediaLibraryLocalFileAccessScope.Enter(item);
            var directory = Path.GetDirectoryName(item.FullPath);
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                return false;

            // Returns on the first existing candidate. For example, with both folder.png and
            // album.jpg present, folder.png wins because "folder" comes before "album".
            foreach (var fileName in AlbumArtworkFileNames)
            {
                foreach (var extension in AlbumArtworkExtensions)
                {
                    var artworkPath = Path.Combine(directory, fileName + extension);
                    if (!File.Exists(artworkPath))
                        continue;

                    var mimeType = ResolveArtworkMimeType(extension);
                    preview = new MediaLibraryPreviewResult
                    {
                        ItemId = item.Id,
                        ProviderId = ProviderId,
                        Size = size,
                        State = MediaLibraryThumbnailState.Ready,
                        Icon = Icon,
                        MimeType = mimeType,
                        Uri = new Uri(artworkPath).AbsoluteUri,
                        WebUri = BuildPreviewWebUriFromFile(artworkPath, mimeType),
                        CacheKey = "album-art:" + artworkPath,
                        IsFallback = false,
                        Origin = MediaLibraryPreviewOrigin.DerivedFromFile,
                    };
                    return true;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            preview = null;
        }

        return false;
    }

    /// <summary>
    /// Any MIME type not listed, including image/jpeg and malformed values, is saved with a .jpg
    /// extension.
    /// </summary>
    private static string ResolveArtworkExtension(string mimeType)
    {
        return mimeType.ToLowerInvariant() switch
        {
            "image/png" => ".png",
            "image/webp" => ".webp",
            "image/gif" => ".gif",
            _ => ".jpg",
        };
    }

    private static string ResolveArtworkMimeType(string extension)
    {
        return extension.ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            _ => "image/jpeg",
        };
    }

    /// <summary>
    /// Reads only files whose normalized extension is .mp3, so formats such as .m4a or .flac never
    /// yield tag metadata. On every failure the out value is AudioId3Tag.Empty.
    /// </summary>
    private static bool TryReadId3v2Tag(MediaLibraryItem item, bool readArtwork, out AudioId3Tag tag)
    {
        tag = AudioId3Tag.Empty;
        if (!HasReadableLocalFile(item) ||
            string.IsNullOrWhiteSpace(item.FullPath) ||
            !string.Equals(NormalizeExtension(item.Extension), ".mp3", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            using var localAccessScope = MediaLibraryLocalFileAccessScope.Enter(item);
            using var stream = File.OpenRead(item.FullPath);
            // The ID3v2 header is 10 bytes: "ID3", the major and revision version bytes, a flags
            // byte, and a 4-byte synchsafe tag size. Only the major version and the size are used.
            Span<byte> header = stackalloc byte[10];
            if (stream.Read(header) != header.Length ||
                header[0] != (byte)'I' ||
                header[1] != (byte)'D' ||
                header[2] != (byte)'3')
            {
                return false;
            }

            var majorVersion = header[3];
            // The size counts the bytes after the header. For example, size bytes 00 00 02 01
            // decode to 2×128+1 = 257.
            var tagSize = DecodeSynchsafeInt(header.Slice(6, 4));
            // Tags of zero size, or of more than 16 MiB, are rejected before the buffer is
            // allocated.
            if (tagSize <= 0 || tagSize > 16 * 1024 * 1024)
                return false;

            var tagData = new byte[tagSize];
            // A file shorter than the declared size throws EndOfStreamException, which is an
            // IOException, so it is caught below and returns false.
            stream.ReadExactly(tagData);
            tag = ParseId3Frames(tagData, majorVersion, readArtwork);
            // Success means at least one mapped text field or a decoded picture.
            return tag.Metadata.Count > 0 || tag.Artwork is not null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or ArgumentException)
        {
            tag = AudioId3Tag.Empty;
            return false;
        }
    }

    /// <summary>
    /// Walks the frames in order. Each frame has a 4-byte ASCII id, a 4-byte size and 2 flag bytes,
    /// followed by its content.
    /// </summary>
    private static AudioId3Tag ParseId3Frames(byte[] tagData, byte majorVersion, bool readArtwork)
    {
        var metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        AudioArtwork? artwork = null;
        var offset = 0;

        while (offset + 10 <= tagData.Length)
        {
            var frameId = Encoding.ASCII.GetString(tagData, offset, 4);
            // An all-zero id marks the padding after the last frame.
            if (frameId.All(ch => ch == '\0'))
                break;

            // Version 4 stores frame sizes as synchsafe integers, while earlier versions use a
            // plain big-endian Int32.
            var frameSize = majorVersion >= 4
                ? DecodeSynchsafeInt(tagData.AsSpan(offset + 4, 4))
                : BinaryPrimitives.ReadInt32BigEndian(tagData.AsSpan(offset + 4, 4));

            // Stops at a size of zero or less, which includes a big-endian value with the high bit
            // set, and at a frame that would run past the tag. Frames read before that point are
            // kept.
            if (frameSize <= 0 || offset + 10 + frameSize > tagData.Length)
                break;

            var content = tagData.AsSpan(offset + 10, frameSize);
            if (TryMapTextFrame(frameId, out var key) &&
                TryDecodeId3Text(content, out var value))
            {
                // A later frame overwrites an earlier one under the same key, so when both TDRC
                // and TYER are present, whichever comes last supplies Year.
                metadata[key] = value;
            }
            else if (readArtwork &&
                     artwork is null &&
                     string.Equals(frameId, "APIC", StringComparison.Ordinal) &&
                     TryDecodeApicFrame(content, out var decodedArtwork))
            {
                artwork = decodedArtwork;
            }

            offset += 10 + frameSize;
        }

        return new AudioId3Tag(metadata, artwork);
    }

    /// <summary>
    /// Maps a fixed set of text frame ids to display keys. The empty string means the frame is not
    /// mapped.
    /// </summary>
    private static bool TryMapTextFrame(string frameId, out string key)
    {
        key = frameId switch
        {
            "TIT2" => "Title",
            "TPE1" => "Artist",
            "TPE2" => "Album Artist",
            "TALB" => "Album",
            "TRCK" => "Track",
            "TPOS" => "Disc",
            "TDRC" or "TYER" => "Year",
            "TCON" => "Genre",
            "TCOM" => "Composer",
            _ => "",
        };
        return key.Length > 0;
    }

    private static bool TryDecodeId3Text(ReadOnlySpan<byte> content, out string value)
    {
        value = "";
        // A text frame needs its encoding byte plus at least one byte of text.
        if (content.Length <= 1)
            return false;

        var encoding = content[0];
        // Trimming removes terminating nulls and surrounding whitespace. A value that is empty
        // after trimming is treated as absent.
        value = DecodeId3String(encoding, content[1..]).Trim('\0', ' ', '\t', '\r', '\n');
        return value.Length > 0;
    }

    /// <summary>
    /// APIC content is an encoding byte, a null-terminated Latin-1 MIME type, a picture-type byte,
    /// a description in the frame's encoding with its terminator, and then the image bytes.
    /// </summary>
    private static bool TryDecodeApicFrame(ReadOnlySpan<byte> content, out AudioArtwork? artwork)
    {
        artwork = null;
        if (content.Length < 5)
            return false;

        var encoding = content[0];
        // The index is relative to content[1..]. For content 00 'image/png' 00 03 00 followed by
        // the image, mimeTerminator is 9, the picture type is at 11, the description starts at 12
        // and is empty, and the data starts at 13.
        var mimeTerminator = content[1..].IndexOf((byte)0);
        if (mimeTerminator < 0)
            return false;

        var mimeType = Encoding.Latin1.GetString(content.Slice(1, mimeTerminator)).Trim();
        var pictureTypeOffset = 1 + mimeTerminator + 1;
        if (pictureTypeOffset >= content.Length)
            return false;

        var descriptionStart = pictureTypeOffset + 1;
        var descriptionTerminator = FindId3StringTerminator(content[descriptionStart..], encoding);
        if (descriptionTerminator < 0)
            return false;

        // Skips the description terminator, which is two bytes for the UTF-16 encodings and one
        // byte otherwise.
        var dataStart = descriptionStart + descriptionTerminator + TerminatorLength(encoding);
        if (dataStart >= content.Length)
            return false;

        var data = content[dataStart..].ToArray();
        if (data.Length == 0)
            return false;

        artwork = new AudioArtwork(NormalizeArtworkMimeType(mimeType, data), data);
        return true;
    }

    /// <summary>
    /// Encoding byte 0 is Latin-1, 1 is UTF-16 with an optional byte-order mark, 2 is UTF-16
    /// big-endian and 3 is UTF-8. Any other value is read as Latin-1.
    /// </summary>
    private static string DecodeId3String(byte encoding, ReadOnlySpan<byte> data)
    {
        return encoding switch
        {
            0 => Encoding.Latin1.GetString(data),
            // A byte-order mark picks the byte order of encoding 1 and is not part of the text.
            1 when data.StartsWith((ReadOnlySpan<byte>)[0xFE, 0xFF]) => Encoding.BigEndianUnicode.GetString(data[2..]),
            1 => Encoding.Unicode.GetString(data.StartsWith((ReadOnlySpan<byte>)[0xFF, 0xFE]) ? data[2..] : data),
            2 => Encoding.BigEndianUnicode.GetString(data),
            3 => Encoding.UTF8.GetString(data),
            _ => Encoding.Latin1.GetString(data),
        };
    }

    /// <summary>
    /// For UTF-16 the search steps two bytes at a time, so a zero pair that straddles two
    /// characters is not taken as the terminator. Returns -1 when no terminator exists.
    /// </summary>
    private static int FindId3StringTerminator(ReadOnlySpan<byte> data, byte encoding)
    {
        if (encoding is 1 or 2)
        {
            for (var i = 0; i + 1 < data.Length; i += 2)
            {
                if (data[i] == 0 && data[i + 1] == 0)
                    return i;
            }

            return -1;
        }

        return data.IndexOf((byte)0);
    }

    private static int TerminatorLength(byte encoding)
    {
        return encoding is 1 or 2 ? 2 : 1;
    }

    /// <summary>
    /// A declared MIME type containing a slash is used as is. A value without one, such as a bare
    /// "PNG", is replaced by sniffing the start of the data for the PNG and RIFF/WEBP signatures,
    /// and anything else defaults to JPEG.
    /// </summary>
    private static string NormalizeArtworkMimeType(string mimeType, ReadOnlySpan<byte> data)
    {
        if (!string.IsNullOrWhiteSpace(mimeType) && mimeType.Contains('/', StringComparison.Ordinal))
            return mimeType;

        if (data.Length >= 8 &&
            data[0] == 0x89 &&
            data[1] == 0x50 &&
            data[2] == 0x4E &&
            data[3] == 0x47)
        {
            return "image/png";
        }

        if (data.Length >= 12 &&
            data[0] == 0x52 &&
            data[1] == 0x49 &&
            data[2] == 0x46 &&
            data[8] == 0x57 &&
            data[9] == 0x45 &&
            data[10] == 0x42 &&
            data[11] == 0x50)
        {
            return "image/webp";
        }

        return "image/jpeg";
    }

    /// <summary>
    /// Each byte gives its low 7 bits, so the largest result is 2^28−1. Short input returns 0,
    /// which both callers treat as invalid.
    /// </summary>
    private static int DecodeSynchsafeInt(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length < 4)
            return 0;

        return ((bytes[0] & 0x7F) << 21) |
               ((bytes[1] & 0x7F) << 14) |
               ((bytes[2] & 0x7F) << 7) |
               (bytes[3] & 0x7F);
    }

    private sealed record AudioArtwork(string MimeType, byte[] Data);

    /// <summary>
    /// Holds the parsed text fields and the optional picture. Empty is a single shared instance
    /// used as the out value whenever reading fails.
    /// </summary>
    private sealed record AudioId3Tag(
        IReadOnlyDictionary<string, string> Metadata,
        AudioArtwork? Artwork)
    {
        public static AudioId3Tag Empty { get; } = new(new Dictionary<string, string>(), null);
    }
}
