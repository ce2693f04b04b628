namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Layout of the item collection; Grid comes first and so is the default.
/// </summary>
public enum MediaLibraryViewMode
{
    Grid,
    List
}
