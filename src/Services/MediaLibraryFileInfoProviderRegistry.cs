/*
 * Routes each media-library operation to one file-info provider chosen per item. The constructor
 * sorts the providers once. Each call then forwards to the first provider whose CanHandle accepts
 * the item, or to a generic fallback when none does. Results, exceptions and cancellation come
 * straight from that provider.
 */
using System.IO;
using System;
using System.Linq;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed class MediaLibraryFileInfoProviderRegistry : IMediaLibraryFileInfoProviderRegistry
{
    private readonly IReadOnlyList<IMediaLibraryFileInfoProvider> _providers;
    private readonly IMediaLibraryFileInfoProvider _fallback;

    public MediaLibraryFileInfoProviderRegistry(IEnumerable<IMediaLibraryFileInfoProvider> providers)
    {
        // Higher Priority comes first, and ties are broken by ordinal ProviderId, so routing does
        // not depend on input order. Example: priorities 50, 10 ("b") and 10 ("a") sort as 50,
        // "a", "b".
        _providers = providers
            .OrderByDescending(static provider => provider.Priority)
            .ThenBy(static provider => provider.ProviderId, StringComparer.Ordinal)
            .ToList();
        // If no supplied provider has this id, a new GenericMediaLibraryFileInfoProvider becomes
        // the fallback.
        _fallback = _providers.FirstOrDefault(static provider => provider.ProviderId == "brinorex.media.generic")
            ?? new GenericMediaLibraryFileInfoProvider();
    }

    /// <summary>
    /// Builds a new descriptor list, in routing order, on every read.
    /// </summary>
    public IReadOnlyList<MediaLibraryFileInfoProviderDescriptor> Providers
        => _providers
            .Select(static provider => new MediaLibraryFileInfoProviderDescriptor(
                provider.ProviderId,
                provider.DisplayName,
                provider.Priority,
                provider.Extensions,
                provider.Capabilities))
            .ToList();

    /// <summary>
    /// CanHandle is asked in sorted order until one provider accepts, so an earlier provider hides
    /// later ones for the same item.
    /// </summary>
    public IMediaLibraryFileInfoProvider ResolveProvider(MediaLibraryItem item)
        => _providers.FirstOrDefault(provider => provider.CanHandle(item))
            ?? _fallback;

    public MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
        => ResolveProvider(item).GetFileInfo(item);

    public ValueTask<MediaLibraryFileInfo> GetFileInfoAsync(
        MediaLibraryItem item,
        CancellationToken cancellationToken = default)
        => ResolveProvider(item).GetFileInfoAsync(item, cancellationToken);

    public ValueTask<MediaLibraryPreviewResult> GetThumbnailAsync(
        MediaLibraryThumbnailRequest request,
        CancellationToken cancellationToken = default)
        => ResolveProvider(request.Item).GetThumbnailAsync(request, cancellationToken);

    public ValueTask<MediaLibraryPreviewResult> GetPreviewAsync(
        MediaLibraryPreviewRequest request,
        CancellationToken cancellationToken = default)
        => ResolveProvider(request.Item).GetPreviewAsync(request, cancellationToken);

    public ValueTask<MediaLibraryPlaybackDescriptor?> GetPlaybackAsync(
        MediaLibraryItem item,
        CancellationToken cancellationToken = default)
        => ResolveProvider(item).GetPlaybackAsync(item, cancellationToken);

    public ValueTask<Stream?> OpenReadAsync(
        MediaLibraryItem item,
        CancellationToken cancellationToken = default)
        => ResolveProvider(item).OpenReadAsync(item, cancellationToken);
}
