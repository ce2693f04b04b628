/*
 * Builds lookup indexes over the library snapshot, picks a display icon for each source, and
 * schedules preview generation for a window of the visible item list. RebuildItemIndexes fills the
 * sorted list, the per-id, per-source and per-kind maps, and the byte totals. The source icons are
 * built last because ResolveSourceDisplayIcon reads the per-source map. QueuePreviewWindow records
 * a pending request and cancels the previous one under _previewWindowGate, then a fire-and-forget
 * task debounces, rechecks the visible-items version, trims the preview queue and enqueues items
 * by priority. Refreshes of preview results are coalesced through a version counter and a
 * scheduled flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Modules.MediaLibrary.Localization;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed partial class MediaLibraryPageModel : SxPageModel
{
    private void RebuildItemIndexes()
    {
        // Orders items newest first by ResolveSortTimestamp, then by culture-aware
        // case-insensitive name, then by ordinal path, so items with equal timestamps and names
        // still get a repeatable order.
        _sortedItems = _snapshot.Items
            .OrderByDescending(ResolveSortTimestamp)
            .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(item => item.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToList();
        _sortedItemsTotalBytes = _sortedItems.Sum(item => item.SizeBytes);
        // Duplicate ids keep the first item in snapshot order, not sorted order, so a duplicate id
        // never makes ToDictionary throw.
        _itemsById = _snapshot.Items
            .GroupBy(item => item.Id, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.First(),
                StringComparer.Ordinal);
        // Built from _sortedItems, so each source's list keeps the newest-first order.
        _itemsBySourceId = _sortedItems
            .GroupBy(item => item.SourceId, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyList<MediaLibraryItem>)group.ToList(),
                StringComparer.Ordinal);
        _itemsByKind = _sortedItems
            .GroupBy(item => item.Kind)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyList<MediaLibraryItem>)group.ToList());
        _totalBytesBySourceId = _sortedItems
            .GroupBy(item => item.SourceId, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.Sum(item => item.SizeBytes),
                StringComparer.Ordinal);
        _totalBytesByKind = _sortedItems
            .GroupBy(item => item.Kind)
            .ToDictionary(
                group => group.Key,
                group => group.Sum(item => item.SizeBytes));
        // Must run after _itemsBySourceId is rebuilt, because ResolveSourceDisplayIcon reads it.
        // Unlike the item maps, duplicate source ids are not grouped here, so ToDictionary throws
        // on them.
        _sourceDisplayIconById = _snapshot.Sources
            .ToDictionary(
                summary => summary.Source.Id,
                ResolveSourceDisplayIcon,
                StringComparer.Ordinal);
    }

    private string ResolveSourceDisplayIcon(MediaLibrarySourceSummary summary)
    {
        // Demo sources always take their kind icon and skip keyword and content inference.
        if (summary.Source.Kind == MediaLibrarySourceKind.Demo)
        {
            return GetSourceKindIcon(summary.Source.Kind);
        }

        var icon = InferSourceIconFromNameOrLocation(summary.Source);
        // A keyword match counts only when it gives an icon different from the source-kind icon. A
        // match that gives the same icon falls through to the content check.
        if (!string.Equals(icon, GetSourceKindIcon(summary.Source.Kind), StringComparison.Ordinal))
        {
            return icon;
        }

        if (_itemsBySourceId.TryGetValue(summary.Source.Id, out var items) && items.Count > 0)
        {
            // Picks the most frequent item kind, with ties going to the lower enum value. For
            // example, 4 videos, 4 pictures and 1 audio gives whichever of Video and Picture sorts
            // first.
            var dominantKind = items
                .GroupBy(item => item.Kind)
                .Select(group => new
                {
                    group.Key,
                    Count = group.Count()
                })
                .OrderByDescending(entry => entry.Count)
                .ThenBy(entry => entry.Key)
                .Select(entry => (MediaLibraryKind?)entry.Key)
                .FirstOrDefault();
            // A source dominated by Other items keeps the source-kind icon.
            if (dominantKind.HasValue && dominantKind.Value != MediaLibraryKind.Other)
            {
                return GetKindIcon(dominantKind.Value);
            }
        }

        return icon;
    }

    private string InferSourceIconFromNameOrLocation(MediaLibrarySource source)
    {
        // Matches are plain substrings on name plus location, checked in a fixed order: video,
        // audio, picture, document, code. So "Music Videos" gives the video icon, and "resources"
        // matches "source".
        var text = (source.Name + " " + source.Location).ToLowerInvariant();
        if (ContainsAny(text, "movie", "movies", "video", "videos", "film", "films", "dvd", "cinema"))
        {
            return GetKindIcon(MediaLibraryKind.Video);
        }

        if (ContainsAny(text, "music", "audio", "sound", "sounds", "song", "songs", "podcast"))
        {
            return GetKindIcon(MediaLibraryKind.Audio);
        }

        if (ContainsAny(text, "picture", "pictures", "photo", "photos", "image", "images", "camera", "dcim"))
        {
            return GetKindIcon(MediaLibraryKind.Picture);
        }

        if (ContainsAny(text, "book", "books", "document", "documents", "pdf", "office", "ppt", "deck"))
        {
            return GetKindIcon(MediaLibraryKind.Document);
        }

        if (ContainsAny(text, "code", "source", "repo", "script"))
        {
            return GetKindIcon(MediaLibraryKind.Code);
        }

        return GetSourceKindIcon(source.Kind);
    }

    private static bool ContainsAny(string value, params string[] needles)
        => needles.Any(needle => value.Contains(needle, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Linear scan over Sources. A blank id returns null without scanning.
    /// </summary>
    private MediaLibrarySourceSummary? FindSourceSummary(string? sourceId)
        => string.IsNullOrWhiteSpace(sourceId)
            ? null
            : Sources.FirstOrDefault(summary =>
                string.Equals(summary.Source.Id, sourceId, StringComparison.Ordinal));

    /// <summary>
    /// Uses the _itemsById index, so duplicate ids resolve to the first item in snapshot order.
    /// </summary>
    private MediaLibraryItem? FindItem(string? itemId)
        => string.IsNullOrWhiteSpace(itemId)
            ? null
            : _itemsById.TryGetValue(itemId, out var item)
                ? item
                : null;

    private MediaLibrarySmartFilter? FindSmartFilter(string? filterId)
        => string.IsNullOrWhiteSpace(filterId)
            ? null
            : _smartFilters.FirstOrDefault(filter =>
                string.Equals(filter.Id, filterId, StringComparison.Ordinal));

    private void QueuePreviewWindow()
    {
        var previewSize = IsGridView
            ? MediaLibraryPreviewSize.Sidebar
            : MediaLibraryPreviewSize.Thumbnail;
        // The initial window covers at most the first 72 visible items, with Sidebar size in grid
        // view and Thumbnail otherwise.
        QueuePreviewWindow(0, Math.Min(72, _visibleItems.Count), previewSize);
    }

    private void QueuePreviewWindow(int startIndex, int count, MediaLibraryPreviewSize previewSize)
    {
        if (_previewQueue is null || _visibleItems.Count == 0)
        {
            return;
        }

        // Clamps the window into range. For example, with 100 visible items, start 90 and count 40
        // become start 90 and count 10, and start 150 becomes 100 with count 0, which returns
        // early.
        var normalizedStartIndex = Math.Clamp(startIndex, 0, _visibleItems.Count);
        var normalizedCount = Math.Clamp(count, 0, _visibleItems.Count - normalizedStartIndex);
        if (normalizedCount == 0)
        {
            return;
        }

        var request = new PreviewWindowRequest(
            _visibleItemsVersion,
            previewSize,
            normalizedStartIndex,
            normalizedCount);
        // A request equal to the one already pending is dropped, so repeated scroll events for the
        // same window do not restart the debounce.
        if (_pendingPreviewWindowRequest == request)
        {
            return;
        }

        CancellationTokenSource windowCts;
        // Swapping the pending request and cancelling the old token under the lock means only the
        // newest window survives its debounce delay.
        lock (_previewWindowGate)
        {
            _pendingPreviewWindowRequest = request;
            _previewWindowCts?.Cancel();
            windowCts = new CancellationTokenSource();
            _previewWindowCts = windowCts;
        }

        // Not awaited; the async method catches its expected exceptions and disposes its own token
        // source.
        _ = QueuePreviewWindowAsync(request, windowCts);
    }

    private async Task QueuePreviewWindowAsync(PreviewWindowRequest request, CancellationTokenSource windowCts)
    {
        if (_previewQueue is null)
        {
            return;
        }

        try
        {
            var cancellationToken = windowCts.Token;
            // Cancellation during this delay ends in the OperationCanceledException catch, and the
            // finally block still runs.
            await Task.Delay(PreviewWindowDebounceDelay, cancellationToken).ConfigureAwait(false);

            // The indices refer to the list version they were taken from. If the visible list was
            // replaced during the delay, they no longer match it and the request is dropped.
            if (request.VisibleItemsVersion != _visibleItemsVersion)
            {
                return;
            }

            // Reads the list reference once, so clamping and slicing both use the same list.
            var visibleItems = _visibleItems;
            var startIndex = Math.Clamp(request.StartIndex, 0, visibleItems.Count);
            var count = Math.Clamp(request.Count, 0, visibleItems.Count - startIndex);
            if (count == 0)
            {
                return;
            }

            var window = visibleItems
                .Skip(startIndex)
                .Take(count)
                .ToList();
            // The first and last ids make the signature change when the same indices now cover
            // different items.
            var signature = new PreviewWindowSignature(
                request.VisibleItemsVersion,
                request.Size,
                startIndex,
                count,
                window[0].Id,
                window[^1].Id);
            if (_lastQueuedPreviewWindow == signature)
            {
                return;
            }

            var liveItemIds = window
                .Select(item => item.Id)
                .ToHashSet(StringComparer.Ordinal);
            // Trims the queue for the "media-library-main" channel down to this window before
            // adding to it.
            await _previewQueue.TrimToWindowAsync(
                liveItemIds,
                "media-library-main",
                cancellationToken).ConfigureAwait(false);

            foreach (var item in PrioritizePreviewWindow(window))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (ShouldQueuePreview(item))
                {
                    // Passes a default token and does not await, so cancelling this window does
                    // not cancel items already handed to the queue.
                    _previewQueue.EnqueueAsync(item, request.Size, "media-library-main", default);
                }
            }

            // Recorded only once the whole window is queued, so a window that failed or was
            // cancelled part way queues again when it is requested again.
            _lastQueuedPreviewWindow = signature;
            SchedulePreviewResultRefresh();
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
        finally
        {
            lock (_previewWindowGate)
            {
                // Clears the shared state only if no newer request has replaced this token source.
                // Otherwise the newer request's state would be wiped.
                if (ReferenceEquals(_previewWindowCts, windowCts))
                {
                    _previewWindowCts = null;
                    _pendingPreviewWindowRequest = null;
                }
            }

            // Each task disposes only its own token source, including one that was cancelled by a
            // newer request.
            windowCts.Dispose();
        }
    }

    /// <summary>
    /// Stable priority order: virtual items first, then pictures, videos and audio, then the rest,
    /// keeping window order within a priority. For example, [document, photo, virtual] becomes
    /// [virtual, photo, document].
    /// </summary>
    private static IEnumerable<MediaLibraryItem> PrioritizePreviewWindow(IReadOnlyList<MediaLibraryItem> window)
        => window
            .Select((item, index) => new { Item = item, Index = index })
            .OrderBy(entry => ResolvePreviewPriority(entry.Item))
            .ThenBy(entry => entry.Index)
            .Select(entry => entry.Item);

    /// <summary>
    /// Items are queued if they have a thumbnail, preview or text-preview capability, or are disc
    /// images or of kind Other, even with no such flag.
    /// </summary>
    private static bool ShouldQueuePreview(MediaLibraryItem item)
        => item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Thumbnail)
           || item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Preview)
           || item.Capabilities.HasFlag(MediaLibraryFileCapabilities.TextPreview)
           || item.Kind is MediaLibraryKind.DiscImage or MediaLibraryKind.Other;

    private static int ResolvePreviewPriority(MediaLibraryItem item)
    {
        if (item.IsVirtual)
        {
            return 0;
        }

        return item.Kind is MediaLibraryKind.Picture or MediaLibraryKind.Video or MediaLibraryKind.Audio
            ? 1
            : 2;
    }

    private void HandlePreviewQueueChanged()
    {
        SchedulePreviewResultRefresh();
    }

    private void SchedulePreviewResultRefresh()
    {
        if (IsDisposed)
        {
            return;
        }

        // The version is bumped on every call so later work can see that new results arrived. Only
        // the first call while a flush is scheduled starts one.
        lock (_previewRefreshGate)
        {
            _previewRefreshVersion++;
            if (_previewRefreshScheduled)
            {
                return;
            }

            _previewRefreshScheduled = true;
        }

        _ = FlushPreviewResultsSoonAsync();
    }
}
