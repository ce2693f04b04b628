/*
 * Supplies the discovery surface with exactly one tile pointing at the media library route, with
 * its title resolved through the injected localizer each time tiles are requested.
 */
using System.Collections.Generic;
using BrinoRex.Core;
using BrinoRex.Core.Discovery;

namespace BrinoRex.Modules.MediaLibrary.Discovery;

/// <summary>
/// Provider-agnostic app tile for the first visual catalog surface.
/// </summary>
public sealed class MediaLibraryDiscoveryAppTileProvider : IDiscoveryAppTileProvider
{
    private readonly IBrinoRexLocalizer localizer;

    public MediaLibraryDiscoveryAppTileProvider(IBrinoRexLocalizer localizer)
    {
        this.localizer = localizer;
    }

    public int Order => 0;

    public IReadOnlyList<DiscoveryTile> GetTiles()
    {
        // The title is looked up on every call rather than stored when the provider is
        // constructed.
        return
        [
            new DiscoveryTile(
                "/media-library",
                "photo-film",
                localizer["MediaLibrary.PageTitle"],
                "media-library")
        ];
    }
}
