/*
 * Supplies a video-frame thumbnail routine that always reports failure and never writes a file.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

internal static class MediaLibraryAppleThumbnailTools
{
    /// <summary>
    /// Completes synchronously with false; the item, outputPath, pixelSize and cancellationToken
    /// are all ignored.
    /// </summary>
    public static ValueTask<bool> TryGenerateVideoFrameAsync(
        MediaLibraryItem item,
        string outputPath,
        int pixelSize,
        CancellationToken cancellationToken)
        => ValueTask.FromResult(false);
}
