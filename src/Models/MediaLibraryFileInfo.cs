/*
 * Holds one item's file details as an init-only record; a null property leaves that detail
 * unknown, while Icon and Metadata begin with defaults.
 */
namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// What a file-info provider knows about one item; null means unknown.
/// </summary>
public sealed record MediaLibraryFileInfo
{
    public string ProviderId { get; init; } = "";

    public string? DisplayName { get; init; }

    /// <summary>
    /// Stays "file" unless the provider sets another icon.
    /// </summary>
    public string Icon { get; init; } = "file";

    public string? MimeType { get; init; }

    public MediaLibraryFileCapabilities Capabilities { get; init; }

    public TimeSpan? Duration { get; init; }

    public DateTimeOffset? CreatedAtUtc { get; init; }

    public DateTimeOffset? ModifiedAtUtc { get; init; }

    /// <summary>
    /// Each instance starts with its own empty dictionary, so Metadata is null only if a caller
    /// explicitly sets it to null.
    /// </summary>
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    public int? Width { get; init; }

    public int? Height { get; init; }

    public string? VideoCodec { get; init; }

    public string? AudioCodec { get; init; }

    public int? VideoStreamCount { get; init; }

    public int? AudioStreamCount { get; init; }

    public int? ChannelCount { get; init; }

    public int? PageCount { get; init; }

    public double? FrameRate { get; init; }

    public long? Bitrate { get; init; }

    public int? SampleRate { get; init; }
}
