/*
 * Identifies disc and volume image files (.iso, .dmg, .cue, .nrg and others) for the media library
 * with metadata-only capability. The only override is MIME type resolution, so the base class
 * behaviour applies to everything else.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// File information provider for disc image files.
/// </summary>
public sealed class DiscImageMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.disc-image";

    /// <summary>
    /// Initializes a new instance of the <see cref="DiscImageMediaLibraryFileInfoProvider"/> class.
    /// </summary>
    public DiscImageMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in disc image provider",
            priority: 80,
            extensions: [".iso", ".img", ".dmg", ".toast", ".cue", ".bin", ".mds", ".mdf", ".nrg", ".dvdmedia"],
            capabilities: MediaLibraryFileCapabilities.Metadata,
            icon: "compact-disc")
    {
    }

    /// <inheritdoc />
    protected override string ResolveMimeType(MediaLibraryItem item)
    {
        // Only .iso, .dmg and .cue get a specific type. .toast, .mds, .mdf and .nrg, along with
        // the explicitly listed .img, .bin and .dvdmedia, all come out as
        // application/octet-stream.
        return NormalizeExtension(item.Extension) switch
        {
            ".iso" => "application/x-iso9660-image",
            ".dmg" => "application/x-apple-diskimage",
            ".img" => "application/octet-stream",
            ".cue" => "application/x-cue",
            ".bin" => "application/octet-stream",
            ".dvdmedia" => "application/octet-stream",
            _ => "application/octet-stream"
        };
    }
}
