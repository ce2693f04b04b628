// Stand-in for the host's discovery contracts (BrinoRex.Core.Discovery): the tile provider a module
// implements and the tile it returns.
namespace BrinoRex.Core.Discovery;

public interface IDiscoveryAppTileProvider
{
    int Order { get; }

    IReadOnlyList<DiscoveryTile> GetTiles();
}

public sealed record DiscoveryTile(string Route, string Icon, string Title, string Id);
