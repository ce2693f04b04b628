namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Scan status of a source; the names are persisted in the scan cache.
/// </summary>
public enum MediaLibrarySourceStatus
{
    Online,
    Offline,
    Scanning,
    Error,
    Ready,
    Disabled
}
