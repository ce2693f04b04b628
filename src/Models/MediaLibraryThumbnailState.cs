namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// State of a thumbnail or preview; None means no preview was asked for yet.
/// </summary>
public enum MediaLibraryThumbnailState
{
    None,
    Ready,
    Unavailable,
    NeedsIndexing,
    Failed
}
