namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Requested preview size; the thumbnail tools map each size to a pixel box.
/// </summary>
public enum MediaLibraryPreviewSize
{
    Small,
    Medium,
    Large,
    Original,
    Sidebar,
    Thumbnail
}
