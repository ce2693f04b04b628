/*
 * Holds the list of configured sources and edits it by adding, removing or replacing entries. It
 * turns the sources into snapshots either by scanning them or by returning the last stored result.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Keeps the configured sources and scans them into snapshots.
/// </summary>
public interface IMediaLibraryService
{
    Task<IReadOnlyList<MediaLibrarySource>> GetSourcesAsync(CancellationToken cancellationToken = default);

    Task SaveSourcesAsync(IReadOnlyList<MediaLibrarySource> sources, CancellationToken cancellationToken = default);

    Task<MediaLibrarySource> AddSourceAsync(MediaLibrarySource source, CancellationToken cancellationToken = default);

    Task RemoveSourceAsync(string sourceId, CancellationToken cancellationToken = default);

    Task RemoveAllSourcesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Nullable because there may be no stored snapshot yet; ScanAsync's return type is not
    /// nullable.
    /// </summary>
    Task<MediaLibrarySnapshot?> GetCachedSnapshotAsync(CancellationToken cancellationToken = default);

    Task<MediaLibrarySnapshot> ScanAsync(CancellationToken cancellationToken = default);
}
