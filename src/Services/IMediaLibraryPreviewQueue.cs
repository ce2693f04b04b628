using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Builds thumbnails in the background for the items a view shows.
/// </summary>
public interface IMediaLibraryPreviewQueue
{
    /// <summary>Raised from worker threads whenever an entry changes.</summary>
    event Action? Changed;

    MediaLibraryPreviewQueueSnapshot Snapshot { get; }

    Task<MediaLibraryPreviewResult?> EnqueueAsync(MediaLibraryItem item, MediaLibraryPreviewSize size, string? viewportKey = null, CancellationToken cancellationToken = default);

    Task TrimToWindowAsync(IReadOnlySet<string> visibleItemIds, string? viewportKey = null, CancellationToken cancellationToken = default);
}
