using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Creates the source over the generated fixture files.
/// </summary>
public interface IMediaLibraryFixtureSourceFactory
{
    Task<MediaLibrarySource> CreateFixtureSourceAsync(MediaLibraryFixtureSourceRequest request, CancellationToken cancellationToken = default);
}
