namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Comparison a smart-filter rule applies to its field.
/// </summary>
public enum MediaLibrarySmartFilterOperator
{
    Equals,
    Contains,
    GreaterThanOrEqual,
    LessThanOrEqual
}
