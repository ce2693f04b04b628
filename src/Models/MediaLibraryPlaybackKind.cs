namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// How the player presents an item.
/// </summary>
public enum MediaLibraryPlaybackKind
{
    Unsupported,
    Video,
    Audio,
    AnimatedImage,
    Image,
    Illustration,
    Presentation,
    PresentationSlides,
    Pdf,
    Document
}
