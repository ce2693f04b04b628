using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Asks a provider for a preview of one item; the viewport key names the view that asked.
/// </summary>
public sealed record MediaLibraryPreviewRequest(
    MediaLibraryItem Item,
    MediaLibraryPreviewSize Size,
    string? ViewportKey);
