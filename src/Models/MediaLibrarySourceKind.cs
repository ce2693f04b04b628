namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Kind of configured source. The names are persisted and build localization keys, so they stay
/// as they are.
/// </summary>
public enum MediaLibrarySourceKind
{
    LocalFolder,
    RemovableFolder,
    NetworkShare,
    CloudDrive,
    Demo
}
