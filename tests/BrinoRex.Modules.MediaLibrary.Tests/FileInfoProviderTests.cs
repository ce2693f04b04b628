/*
 * Builds a scanned library of small crafted files, one per file type, and checks what the
 * file-info provider registry reports for each: metadata, icons, MIME types, thumbnails, previews,
 * playback and the background preview queue. xUnit runs InitializeAsync on a fresh instance before
 * each test, so every test sees the same freshly scanned items, looked up by name without
 * extension. The MP3 and ZIP-based files are assembled in memory by the helpers at the end, so
 * each provider gets a known payload to parse.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class FileInfoProviderTests : IAsyncLifetime
{
    /// <summary>
    /// A tiny PNG used as the picture file, the MP3 cover and the EPUB cover; tests compare
    /// extracted covers with it byte for byte.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    private readonly TestLibrary _library = new();
    private IMediaLibraryFileInfoProviderRegistry _registry = null!;
    private IReadOnlyList<MediaLibraryItem> _items = [];

    public async Task InitializeAsync()
    {
        // Item names must stay unique without their extension, because Item looks them up with
        // Single.
        _library.Write("files/song.mp3", BuildMp3());
        _library.Write("files/deck.pptx", Zip(("ppt/slides/slide1.xml", "<p:sld xmlns:p=\"p\" xmlns:a=\"a\"><a:t>Quarterly</a:t><a:t>Growth</a:t></p:sld>")));
        _library.Write("files/letter.docx", Zip(("word/document.xml", "<w:document xmlns:w=\"w\"/>")));
        _library.Write("files/novel.epub", Zip(("OEBPS/chapter.xhtml", "<html/>"), ("OEBPS/images/cover.png", Png)));
        _library.Write("files/report.pdf", "%PDF-1.4\n%%EOF\n");
        _library.Write("files/poster.psd", "8BPS\u0001");
        _library.Write("files/backup.iso", new byte[64]);
        _library.Write("files/notes.txt", "first line\nsecond line");
        _library.Write("files/Program.cs", "class Program {}");
        _library.Write("files/photo.png", Png);
        // Text in an .mp4 gives the video provider a file it cannot decode, for the fallback case.
        _library.Write("files/broken.mp4", "not a video");
        var service = _library.Get<IMediaLibraryService>();
        await service.AddSourceAsync(MediaLibrarySource.Create("Files", MediaLibrarySourceKind.LocalFolder, Path.Combine(_library.Root, "files")));
        _items = (await service.ScanAsync()).Items;
        _registry = _library.Get<IMediaLibraryFileInfoProviderRegistry>();
    }

    public Task DisposeAsync()
    {
        _library.Dispose();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task Mp3_tag_gives_metadata_cover_duration_and_seekable_playback()
    {
        var song = Item("song");

        var info = _registry.GetFileInfo(song);
        var cover = await Thumbnail(song);
        var playback = await _registry.GetPlaybackAsync(song);

        Assert.Equal(("Song", "Artist", "Album"), (info.Metadata["Title"], info.Metadata["Artist"], info.Metadata["Album"]));
        // Ten frames of 417 bytes at 128 kbit/s: 10 × 417 × 8 / 128000 ≈ 0.2606 s, compared to
        // three decimals.
        Assert.Equal(10 * 417 * 8 / 128_000.0, info.Duration!.Value.TotalSeconds, 3);
        Assert.Equal((MediaLibraryPreviewOrigin.DerivedFromFile, "image/png"), (cover.Origin, cover.MimeType));
        Assert.Equal(Png, File.ReadAllBytes(new Uri(cover.Uri!).LocalPath));
        Assert.Equal((MediaLibraryPlaybackKind.Audio, true, "audio/mpeg"), (playback!.Kind, playback.CanSeek, playback.MimeType));
        // The web URI is a relative path under the asset route that the host serves.
        Assert.StartsWith("media-library-assets/", playback.WebUri);
    }

    [Fact]
    public async Task Office_presentation_draws_slide_text_and_other_documents_fall_back()
    {
        var deck = await Thumbnail(Item("deck"));
        var deckPlayback = await _registry.GetPlaybackAsync(Item("deck"));
        var letter = await Thumbnail(Item("letter"));

        Assert.Equal(MediaLibraryPreviewOrigin.GeneratedFromTextContent, deck.Origin);
        Assert.Contains("Quarterly", deck.InlineSvgMarkup);
        Assert.Equal(MediaLibraryPlaybackKind.Presentation, deckPlayback!.Kind);
        // An empty Word body gives no text to draw, so the letter keeps its icon, gets an
        // unavailable thumbnail and has no playback.
        Assert.Equal(("file-word", MediaLibraryThumbnailState.Unavailable), (_registry.GetFileInfo(Item("letter")).Icon, letter.State));
        Assert.Null(await _registry.GetPlaybackAsync(Item("letter")));
    }

    [Fact]
    public async Task Ebook_cover_pdf_design_and_disc_files_each_get_their_provider()
    {
        var cover = await Thumbnail(Item("novel"));
        var pdf = await Thumbnail(Item("report"));
        var poster = await Thumbnail(Item("poster"));

        Assert.Equal((MediaLibraryPreviewOrigin.DerivedFromFile, "image/png"), (cover.Origin, cover.MimeType));
        Assert.Equal(Png, File.ReadAllBytes(new Uri(cover.Uri!).LocalPath));
        // The minimal PDF has nothing to render, so the thumbnail is fallback artwork labelled as
        // a PDF document.
        Assert.Equal((MediaLibraryThumbnailState.Unavailable, true), (pdf.State, pdf.IsFallback));
        Assert.Contains("PDF document", pdf.InlineSvgMarkup);
        Assert.Equal(("image/vnd.adobe.photoshop", "image"), (_registry.GetFileInfo(Item("poster")).MimeType, _registry.GetFileInfo(Item("poster")).Icon));
        Assert.Contains(">PSD<", poster.InlineSvgMarkup);
        Assert.Equal("application/x-iso9660-image", _registry.GetFileInfo(Item("backup")).MimeType);
        // Sixty-four zero bytes with an .iso extension are enough for the scan to pick the
        // disc-image provider.
        Assert.Equal("brinorex.media.disc-image", Item("backup").FileInfoProviderId);
    }

    [Fact]
    public async Task Text_and_code_previews_show_the_first_lines_and_the_file_opens()
    {
        var text = await _registry.GetPreviewAsync(new MediaLibraryPreviewRequest(Item("notes"), MediaLibraryPreviewSize.Large, null));
        var code = await _registry.GetPreviewAsync(new MediaLibraryPreviewRequest(Item("Program"), MediaLibraryPreviewSize.Large, null));
        // Copies the notes record with a new id and path, so the same name and provider meet
        // different content.
        var spaced = Item("notes") with { Id = "spaced", FullPath = _library.Write("other/notes.txt", "first line\n\nsecond line") };
        var spacedText = await _registry.GetPreviewAsync(new MediaLibraryPreviewRequest(spaced, MediaLibraryPreviewSize.Large, null));
        await using var stream = await _registry.OpenReadAsync(Item("notes"));

        Assert.Equal(MediaLibraryPreviewOrigin.GeneratedFromTextContent, text.Origin);
        Assert.Contains("second line", text.InlineSvgMarkup);
        // The same name with a blank line in another place is another preview.
        Assert.NotEqual(text.InlineSvgMarkup, spacedText.InlineSvgMarkup);
        Assert.Contains("class Program {}", code.InlineSvgMarkup);
        Assert.Equal("first line\nsecond line", await new StreamReader(stream!).ReadToEndAsync());
    }

    [Fact]
    public async Task Picture_is_its_own_thumbnail_and_playback()
    {
        var photo = Item("photo");

        var thumbnail = await Thumbnail(photo);
        var playback = await _registry.GetPlaybackAsync(photo);

        // A picture needs no derived image: its thumbnail URI is the file's own absolute file URI.
        Assert.Equal(new Uri(photo.FullPath).AbsoluteUri, thumbnail.Uri);
        Assert.Equal((MediaLibraryPlaybackKind.AnimatedImage, "image/png"), (playback!.Kind, playback.MimeType));
        Assert.Equal(thumbnail.WebUri, playback.WebUri);
    }

    [Fact]
    public async Task Video_thumbnail_is_a_real_frame_and_an_unreadable_video_falls_back()
    {
        var clip = Path.Combine(_library.Root, "clip.mp4");
        // Needs ffmpeg on the PATH; it draws a two-second 160×120 test pattern at ten frames per
        // second into clip.mp4.
        using (var ffmpeg = Process.Start("ffmpeg", ["-v", "error", "-f", "lavfi", "-i", "testsrc=duration=2:size=160x120:rate=10", "-pix_fmt", "yuv420p", clip]))
            await ffmpeg.WaitForExitAsync();
        // Reuses the broken .mp4 record, so the generated clip goes through the same video
        // provider without a rescan.
        var video = Item("broken") with { Id = "clip", Name = "clip", FullPath = clip };

        var frame = await Thumbnail(video);
        var broken = await Thumbnail(Item("broken"));
        var playback = await _registry.GetPlaybackAsync(video);

        Assert.Equal((MediaLibraryThumbnailState.Ready, MediaLibraryPreviewOrigin.DerivedFromFile), (frame.State, frame.Origin));
        // Only the leading four bytes are compared, so the extracted frame must share Png's file
        // signature but not its pixels.
        Assert.Equal(Png[..4], File.ReadAllBytes(new Uri(frame.Uri!).LocalPath)[..4]);
        Assert.Equal((MediaLibraryThumbnailState.Unavailable, MediaLibraryPreviewOrigin.FallbackArtwork), (broken.State, broken.Origin));
        Assert.Equal((MediaLibraryPlaybackKind.Video, true, "video/mp4"), (playback!.Kind, playback.CanSeek, playback.MimeType));
    }

    [Fact]
    public async Task Preview_queue_reports_ready_results_and_trims_items_outside_the_window()
    {
        var queue = _library.Get<IMediaLibraryPreviewQueue>();
        var ready = new TaskCompletionSource();
        // Changed may fire many times; the source completes once both enqueued previews are ready,
        // and TrySetResult ignores later calls.
        queue.Changed += () =>
        {
            if (queue.Snapshot.ReadyCount == 2)
                ready.TrySetResult();
        };

        await queue.EnqueueAsync(Item("notes"), MediaLibraryPreviewSize.Medium, "grid");
        await queue.EnqueueAsync(Item("photo"), MediaLibraryPreviewSize.Medium, "grid");
        await ready.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Enqueuing the photo again after it is ready returns its result, which is checked below.
        var photo = await queue.EnqueueAsync(Item("photo"), MediaLibraryPreviewSize.Medium, "grid");
        // Only the photo's id is in the window for the grid, so the notes entry must be dropped
        // from the queue.
        await queue.TrimToWindowAsync(new HashSet<string> { Item("photo").Id }, "grid");

        Assert.Equal(new Uri(Item("photo").FullPath).AbsoluteUri, photo!.Uri);
        Assert.Equal([Item("photo").Id], queue.Snapshot.Entries.Select(entry => entry.ItemId));
    }

    /// <summary>
    /// Throws unless exactly one scanned item has the name, which is the file name without
    /// extension.
    /// </summary>
    private MediaLibraryItem Item(string name) => _items.Single(item => item.Name == name);

    private async Task<MediaLibraryPreviewResult> Thumbnail(MediaLibraryItem item) =>
        await _registry.GetThumbnailAsync(new MediaLibraryThumbnailRequest(item, MediaLibraryPreviewSize.Medium, null));

    private static byte[] Zip(params (string Name, object Content)[] entries)
    {
        // The archive must be disposed before ToArray, because the ZIP central directory is
        // written only on dispose; reading inside the inner block would give a broken file.
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, content) in entries)
            {
                using var entry = archive.CreateEntry(name).Open();
                // Content is either raw bytes or a string written as UTF-8; any other type fails
                // the cast.
                entry.Write(content as byte[] ?? Encoding.UTF8.GetBytes((string)content));
            }
        }
        return stream.ToArray();
    }

    /// <summary>An ID3v2.3 tag (UTF-8 title, UTF-16 artist and big-endian album, PNG picture) and ten 128 kbit/s frames.</summary>
    private static byte[] BuildMp3()
    {
        // ID3 frame: a four-character id, a four-byte big-endian size (BitConverter's bytes
        // reversed, which gives big-endian on a little-endian machine), two zero flag bytes, then
        // the content.
        static byte[] Frame(string id, byte[] content) =>
            [.. Encoding.ASCII.GetBytes(id), .. BitConverter.GetBytes(content.Length).Reverse(), 0, 0, .. content];

        byte[] frames =
        [
            .. Frame("TIT2", [3, .. Encoding.UTF8.GetBytes("Song")]),
            .. Frame("TPE1", [1, .. Encoding.Unicode.GetPreamble(), .. Encoding.Unicode.GetBytes("Artist")]),
            .. Frame("TALB", [1, .. Encoding.BigEndianUnicode.GetPreamble(), .. Encoding.BigEndianUnicode.GetBytes("Album")]),
            .. Frame("APIC", [0, .. Encoding.ASCII.GetBytes("image/png"), 0, 3, 0, .. Png]),
        ];
        var size = frames.Length;
        // The tag size is stored syncsafe, seven bits per byte: a size of 300 becomes 0, 0, 2, 44.
        byte[] header = [.. "ID3"u8, 3, 0, 0, (byte)(size >> 21 & 0x7F), (byte)(size >> 14 & 0x7F), (byte)(size >> 7 & 0x7F), (byte)(size & 0x7F)];
        // Each audio frame is a four-byte header plus 413 zero bytes, 417 bytes in all.
        var audio = Enumerable.Range(0, 10).SelectMany(_ => new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.Concat(new byte[413]));
        return [.. header, .. frames, .. audio];
    }
}
