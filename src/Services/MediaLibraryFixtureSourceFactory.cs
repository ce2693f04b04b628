/*
 * Materialises the fixture library as real files under one root folder and returns a source record
 * pointing there. Files are produced by cycling through a fixed table of nine templates, each with
 * its own folder, name, extension and content builder. Each builder receives the file's 1-based
 * number. Files that already exist are left untouched, so repeated calls only add what is missing,
 * and changing a builder does not rewrite old files.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using BrinoRex.Modules.MediaLibrary.Models;
using Microsoft.Extensions.Options;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Writes a folder of small real files, one kind after another, and describes it as the generated
/// fixture source that <see cref="MediaLibraryService"/> recognises.
/// </summary>
public sealed class MediaLibraryFixtureSourceFactory(IOptions<MediaLibraryOptions>? options = null) : IMediaLibraryFixtureSourceFactory
{
    /// <summary>
    /// Template order decides which kinds appear first: with exactly nine items, the folder gets
    /// one file of each.
    /// </summary>
    private static readonly (string Folder, string Name, string Extension, Func<int, byte[]> Content)[] Templates =
    [
        ("Pictures", "Fixture Picture", "bmp", BuildBitmap),
        ("Music", "Fixture Tone", "wav", BuildWave),
        ("Documents", "Fixture Document", "pdf", BuildPdf),
        ("Notes", "Fixture Note", "md", index => Encoding.UTF8.GetBytes($"# Fixture note {index}\n\nGenerated sample text.\n")),
        ("Source", "FixtureSource", "cs", index => Encoding.UTF8.GetBytes($"public static class FixtureSource{index}\n{{\n    public const int Value = {index};\n}}\n")),
        ("Data", "Fixture Data", "json", index => Encoding.UTF8.GetBytes($"{{\"fixture\": {index}}}\n")),
        ("Archives", "Fixture Disc", "iso", BuildIso),
        ("Projects", "Fixture Timeline", "prproj", BuildProject),
        ("Inbox", "Fixture Asset", "assetbin", index => BitConverter.GetBytes(index)),
    ];

    /// <summary>
    /// Without injected options the defaults are used, including DemoItemCount.
    /// </summary>
    private readonly MediaLibraryOptions _options = options?.Value ?? new MediaLibraryOptions();

    public Task<MediaLibrarySource> CreateFixtureSourceAsync(MediaLibraryFixtureSourceRequest request, CancellationToken cancellationToken = default)
    {
        var root = ResolveRootPath(_options);
        // The request's ItemCount overrides the configured count; files are written synchronously
        // before the completed task is returned.
        EnsureFixtureFiles(root, request.ItemCount ?? _options.DemoItemCount, cancellationToken);
        return Task.FromResult(new MediaLibrarySource
        {
            Id = MediaLibrarySource.GeneratedFilesSourceId,
            Name = string.IsNullOrWhiteSpace(request.Name) ? "Generated media files" : request.Name.Trim(),
            Kind = MediaLibrarySourceKind.LocalFolder,
            Location = root,
            ProviderId = "local_fs",
            StableSourceKey = MediaLibrarySource.GeneratedFilesStableSourceKey,
            NativeIdentifier = MediaLibrarySource.GeneratedFilesNativeIdentifier,
            IsFixture = true,
            Enabled = request.Enabled,
            CreatedAtUtc = DateTimeOffset.UtcNow
        });
    }

    /// <summary>
    /// The folder carries the fixture source id as its name, which document previews use to
    /// recognise fixture files.
    /// </summary>
    public static string ResolveRootPath(MediaLibraryOptions options) =>
        Path.GetFullPath(string.IsNullOrWhiteSpace(options.FixtureRootPath)
            ? Path.Combine(Path.GetTempPath(), MediaLibrarySource.GeneratedFilesSourceId)
            : options.FixtureRootPath);

    /// <summary>
    /// Writes the files that are missing, so the folder holds at least one file per template and
    /// itemCount files in all.
    /// </summary>
    public static void EnsureFixtureFiles(string rootPath, int itemCount, CancellationToken cancellationToken)
    {
        // Never fewer than one file per template. Example: an itemCount of 3 still writes 9 files.
        var count = Math.Max(itemCount, Templates.Length);
        for (var index = 0; index < count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Example: index 10 gives template 10 % 9 = 1 (Music) and number 10 / 9 + 1 = 2, so
            // "Music/Fixture Tone 002.wav".
            var template = Templates[index % Templates.Length];
            var number = (index / Templates.Length) + 1;
            var path = Path.Combine(rootPath, template.Folder, $"{template.Name} {number:000}.{template.Extension}");
            if (File.Exists(path))
                continue;

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The builder receives the 1-based number, not the loop index, so the content matches
            // the name, as in "Fixture note 2".
            File.WriteAllBytes(path, template.Content(number));
        }
    }

    private static byte[] BuildBitmap(int index)
    {
        // A 24-bit row of 32 pixels is 96 bytes, already a multiple of 4, so no row padding is
        // written.
        const int width = 32, height = 24;
        var pixels = width * height * 3;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write((byte)'B');
        writer.Write((byte)'M');
        // BMP file header: total size, reserved zero and a pixel offset of 54 (14 header bytes
        // plus 40 info bytes).
        writer.Write(54 + pixels);
        writer.Write(0);
        writer.Write(54);
        // Info header: 40 bytes, width, height, one plane, 24 bits, no compression, the image
        // size, then 16 zero bytes for resolution and palette counts.
        writer.Write(40);
        writer.Write(width);
        writer.Write(height);
        writer.Write((short)1);
        writer.Write((short)24);
        writer.Write(0);
        writer.Write(pixels);
        writer.Write(new byte[16]);
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
                writer.Write([(byte)(index * 40), (byte)(y * 10), (byte)(x * 8)]);
        return stream.ToArray();
    }

    private static byte[] BuildWave(int index)
    {
        const int sampleRate = 8_000;
        // Half a second of 8,000 Hz mono 16-bit audio: 4,000 samples, 8,000 data bytes.
        var samples = sampleRate / 2;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        // RIFF size is the 36 bytes after this field up to the data, plus the data.
        writer.Write(36 + (samples * 2));
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(sampleRate);
        // Byte rate 16,000 and block align 2, which ReadWaveDuration turns into 0.5 s.
        writer.Write(sampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(samples * 2);
        // Each file number gets its own tone, for example 220 Hz for number 1 and 440 Hz for
        // number 2, at an amplitude of 8,000.
        var frequency = 220.0 * index;
        for (var sample = 0; sample < samples; sample++)
            writer.Write((short)(Math.Sin(2 * Math.PI * frequency * sample / sampleRate) * 8_000));
        return stream.ToArray();
    }

    private static byte[] BuildPdf(int index)
    {
        // Draws the text at 40,120 in 18-point Helvetica on a 320×220 page.
        var content = $"BT /F1 18 Tf 40 120 Td (Fixture document {index}) Tj ET";
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 320 220] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        ];
        // All text is ASCII, so the builder's character count equals the byte offset the xref
        // table needs.
        var builder = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var number = 1; number <= objects.Length; number++)
        {
            // Records where each object begins before it is appended.
            offsets.Add(builder.Length);
            builder.Append(CultureInfo.InvariantCulture, $"{number} 0 obj\n{objects[number - 1]}\nendobj\n");
        }

        var xref = builder.Length;
        // Entry 0 is the required free entry; each object then gets a 10-digit offset.
        builder.Append(CultureInfo.InvariantCulture, $"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            builder.Append(CultureInfo.InvariantCulture, $"{offset:0000000000} 00000 n \n");
        // startxref points back at the xref keyword, and the trailer names object 1 as the
        // catalog.
        builder.Append(CultureInfo.InvariantCulture, $"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(builder.ToString());
    }

    /// <summary>
    /// System area of 16 empty sectors, then a primary volume descriptor and the set terminator.
    /// </summary>
    private static byte[] BuildIso(int index)
    {
        const int sector = 2_048;
        // Eighteen 2,048-byte sectors: sectors 0–15 stay zero, 16 holds the primary descriptor and
        // 17 the terminator.
        var image = new byte[sector * 18];
        var primary = image.AsSpan(sector * 16, sector);
        primary[0] = 1;
        "CD001"u8.CopyTo(primary[1..]);
        primary[6] = 1;
        // The volume identifier at offset 40 is padded with spaces to 32 characters, for example
        // "FIXTURE_003".
        Encoding.ASCII.GetBytes($"FIXTURE_{index:000}".PadRight(32)).CopyTo(primary[40..]);
        var terminator = image.AsSpan(sector * 17, sector);
        terminator[0] = 255;
        "CD001"u8.CopyTo(terminator[1..]);
        terminator[6] = 1;
        return image;
    }

    private static byte[] BuildProject(int index)
    {
        using var stream = new MemoryStream();
        // The inner using closes the gzip stream before ToArray, so its trailer is flushed;
        // ToArray still works on the closed MemoryStream.
        using (var gzip = new GZipStream(stream, CompressionLevel.Fastest))
            gzip.Write(Encoding.UTF8.GetBytes($"<?xml version=\"1.0\"?><Project><Name>Fixture timeline {index}</Name></Project>"));
        return stream.ToArray();
    }
}
