/*
 * Checks that the module's discovery provider yields exactly one tile, equal field by field to the
 * expected record with its route and localized title.
 */
using BrinoRex.Core.Discovery;

namespace BrinoRex.Modules.MediaLibrary.Tests;

public class DiscoveryTileTests
{
    [Fact]
    public void Registered_tile_opens_the_page_with_its_localized_title()
    {
        using var library = new TestLibrary();

        var tile = Assert.Single(library.Get<IDiscoveryAppTileProvider>().GetTiles());

        Assert.Equal(new DiscoveryTile("/media-library", "photo-film", "Media Library", "media-library"), tile);
    }
}
