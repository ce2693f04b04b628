namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// High-level kinds assigned to media library files.
/// </summary>
public enum MediaLibraryKind
{
    /// <summary>
    /// All comes first and so has the default value 0.
    /// </summary>
    All,
    Video,
    Audio,
    Picture,
    Document,
    DiscImage,
    Text,
    Code,
    Project,
    Other
}
