using BrinoRex.Core.Discovery;
using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.Components.Pages;
using BrinoRex.Modules.MediaLibrary.Discovery;
using BrinoRex.Modules.MediaLibrary.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BrinoRex.Modules.MediaLibrary.App;

/// <summary>
/// Joins the module's services. The host supplies IUserPreferences and IBrinoRexLocalizer, and may
/// supply the cloud storage registry and the folder picker and access services.
/// </summary>
public static class MediaLibraryServiceCollectionExtensions
{
    public static IServiceCollection AddMediaLibrary(this IServiceCollection services, Action<MediaLibraryOptions>? configure = null)
    {
        services.AddOptions<MediaLibraryOptions>();
        if (configure is not null)
            services.Configure(configure);

        foreach (var provider in MediaLibraryBuiltInFileInfoProviders.CreateDefault())
            services.AddSingleton(provider);
        services.TryAddSingleton<IMediaLibraryFileInfoProviderRegistry>(serviceProvider =>
        {
            MediaLibraryLocalFileAccessScope.FolderAccess = serviceProvider.GetService<IMauiFolderAccessScopeService>();
            return new MediaLibraryFileInfoProviderRegistry(serviceProvider.GetServices<IMediaLibraryFileInfoProvider>());
        });
        services.TryAddSingleton<IMediaLibraryService, MediaLibraryService>();
        services.TryAddSingleton<IMediaLibraryPreviewQueue, MediaLibraryPreviewQueue>();
        services.TryAddSingleton<IMediaLibraryFixtureSourceFactory, MediaLibraryFixtureSourceFactory>();
        services.AddSingleton<IDiscoveryAppTileProvider, MediaLibraryDiscoveryAppTileProvider>();
        // One model per page instance; the page disposes it.
        services.TryAddTransient<MediaLibraryPageModel>();
        return services;
    }

    /// <summary>
    /// Serves the files the module registers for previews and playback, with range requests so
    /// video and audio can seek.
    /// </summary>
    public static IEndpointConventionBuilder MapMediaLibraryAssets(this IEndpointRouteBuilder endpoints) =>
        endpoints.MapGet($"/{MediaLibraryPreviewAssetStore.RoutePrefix}/{{token}}/{{name}}", (string token) =>
            MediaLibraryPreviewAssetStore.TryGetFile(token, out var path, out var mimeType)
                ? Results.File(path, mimeType, enableRangeProcessing: true)
                : Results.NotFound());
}
