namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Runtime service request for adding one registered fixture media source.
/// </summary>
/// <param name="Name">Optional source name.</param>
/// <param name="Enabled">Whether the source should be enabled immediately.</param>
/// <param name="ItemCount">Optional fixture item-count override.</param>
public sealed record MediaLibraryFixtureSourceRequest(
    string? Name = null,
    bool Enabled = true,
    int? ItemCount = null);
