/*
 * A window of items, as start index and count, paired with a preview size.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public readonly record struct MediaLibraryVisibleRange(
    int StartIndex,
    int Count,
    MediaLibraryPreviewSize PreviewSize);
