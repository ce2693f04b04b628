namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Capability groups a renderer can advertise.
/// </summary>
[Flags]
public enum MediaLibraryFileCapabilities
{
    /// <summary>
    /// Values are single bits so a renderer can combine several, e.g. Thumbnail | Playback is 18.
    /// </summary>
    None = 0,
    Metadata = 1 << 0,
    Thumbnail = 1 << 1,
    Preview = 1 << 2,
    TextPreview = 1 << 3,
    Playback = 1 << 4,
    Seek = 1 << 5,
    CoverArt = 1 << 6,
    AnimatedPreview = 1 << 7,
    PresentationPlayback = 1 << 8
}
