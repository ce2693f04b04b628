namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Item field a smart-filter rule reads.
/// </summary>
public enum MediaLibrarySmartFilterField
{
    Name,
    Extension,
    Kind,
    SizeBytes,
    ModifiedAtUtc
}
