/*
 * Immutable record describing a preview for an item, with its size, state, icon, optional MIME
 * type, addresses or inline SVG markup, cache key, fallback flag and error text.
 */
namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibraryPreviewResult
{
    public string ItemId { get; init; } = "";

    public string ProviderId { get; init; } = "";

    public required MediaLibraryPreviewSize Size { get; init; }

    /// <summary>
    /// Unless set, a preview counts as Ready with the "file" icon, so any other state must be set
    /// explicitly.
    /// </summary>
    public MediaLibraryThumbnailState State { get; init; } = MediaLibraryThumbnailState.Ready;

    public string Icon { get; init; } = "file";

    public string? MimeType { get; init; }

    public string? Uri { get; init; }

    public string? WebUri { get; init; }

    public string? InlineSvgMarkup { get; init; }

    public string? CacheKey { get; init; }

    public bool IsFallback { get; init; }

    public MediaLibraryPreviewOrigin Origin { get; init; }

    public string? ErrorMessage { get; init; }

    public int? Width { get; init; }

    public int? Height { get; init; }

    /// <summary>
    /// Defaults to the UTC time at construction, and a with-expression copy keeps that value unless
    /// it is reassigned.
    /// </summary>
    public DateTimeOffset GeneratedAtUtc { get; init; } = DateTimeOffset.UtcNow;
}
