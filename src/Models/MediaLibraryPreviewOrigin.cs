namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Where a preview or playback asset came from.
/// </summary>
public enum MediaLibraryPreviewOrigin
{
    Unknown,
    None,
    Local,
    Source,
    Dynamic,
    DerivedFromFile,
    GeneratedFromTextContent,
    GeneratedFallback,
    GeneratedFixture,
    FallbackArtwork
}
