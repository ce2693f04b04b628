using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Reads file info, thumbnails, previews, playback and content for the items it can handle.
/// </summary>
public interface IMediaLibraryFileInfoProvider
{
    string ProviderId { get; }

    string DisplayName { get; }

    /// <summary>Higher wins when several providers can handle an item.</summary>
    int Priority { get; }

    IReadOnlyList<string> Extensions { get; }

    MediaLibraryFileCapabilities Capabilities { get; }

    bool CanHandle(MediaLibraryItem item);

    MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item);

    ValueTask<MediaLibraryFileInfo> GetFileInfoAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(MediaLibraryPreviewRequest request, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);

    ValueTask<Stream?> OpenReadAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);
}
