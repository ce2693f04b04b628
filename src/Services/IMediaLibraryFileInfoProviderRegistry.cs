/*
 * Lets callers ask for file info, thumbnails, previews, playback and a read stream without picking
 * a provider themselves. Each call carries the item, directly or inside a request, and Providers
 * lists what is registered.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Routes file-info requests to the provider that handles each item.
/// </summary>
public interface IMediaLibraryFileInfoProviderRegistry
{
    IReadOnlyList<MediaLibraryFileInfoProviderDescriptor> Providers { get; }

    /// <summary>
    /// The return type is not nullable, so callers get a provider back for any item rather than a
    /// null to check.
    /// </summary>
    IMediaLibraryFileInfoProvider ResolveProvider(MediaLibraryItem item);

    MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item);

    ValueTask<MediaLibraryFileInfo> GetFileInfoAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(MediaLibraryPreviewRequest request, CancellationToken cancellationToken = default);

    ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);

    ValueTask<Stream?> OpenReadAsync(MediaLibraryItem item, CancellationToken cancellationToken = default);
}
