/*
 * Immutable record holding what is needed to play an item: its kind, optional addresses and MIME
 * type, duration, dimensions and whether seeking is allowed.
 */
namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibraryPlaybackDescriptor
{
    public string ItemId { get; init; } = "";

    public string ProviderId { get; init; } = "";

    /// <summary>
    /// Kind is required, so every object initializer must set it; the ids default to empty strings.
    /// </summary>
    public required MediaLibraryPlaybackKind Kind { get; init; }

    public string? Uri { get; init; }

    public string? WebUri { get; init; }

    public string? MimeType { get; init; }

    public TimeSpan? Duration { get; init; }

    public int? Width { get; init; }

    public int? Height { get; init; }

    public bool CanSeek { get; init; }

    public MediaLibraryPreviewOrigin Origin { get; init; }
}
