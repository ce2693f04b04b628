using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Last-resort file information provider for any item with source data.
/// </summary>
public sealed class GenericMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.generic";

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericMediaLibraryFileInfoProvider"/> class.
    /// </summary>
    public GenericMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in generic file provider",
            priority: -100,
            extensions: [],
            capabilities: MediaLibraryFileCapabilities.Metadata,
            icon: "file")
    {
    }

    /// <inheritdoc />
    protected override string ResolveMimeType(MediaLibraryItem item)
    {
        // The generic provider has no extensions and priority -100, so it passes through the
        // item's own MIME type. Only a null, empty or whitespace value becomes
        // "application/octet-stream".
        return string.IsNullOrWhiteSpace(item.MimeType)
            ? "application/octet-stream"
            : item.MimeType;
    }
}
