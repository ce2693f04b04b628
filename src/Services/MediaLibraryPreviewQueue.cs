/*
 * Runs thumbnail generation for media items through the provider registry, with at most two
 * provider calls in flight at once. Requests are grouped by a key built from provider, item,
 * modification time and size, so callers asking for the same key share one task. Each work item's
 * entry moves from Queued to Running and then to Ready, Canceled or Failed, and each of these
 * changes raises Changed. TrimToWindowAsync drops the current viewport's entries whose items are
 * no longer visible and caps how many Ready previews are kept; Snapshot reads the shared
 * dictionary at any time.
 */
using System.Collections.Concurrent;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed class MediaLibraryPreviewQueue(IMediaLibraryFileInfoProviderRegistry providers) : IMediaLibraryPreviewQueue, IDisposable
{
    /// <summary>
    /// Ready entries beyond this count are removed by TrimToWindowAsync, oldest completion first.
    /// </summary>
    private const int MaxCachedEntries = 160;
    /// <summary>
    /// Tasks beyond these two slots wait in RunPreviewAsync until a running preview releases one.
    /// </summary>
    private readonly SemaphoreSlim _concurrency = new(2, 2);
    private readonly ConcurrentDictionary<string, PreviewWorkItem> _entries = new(StringComparer.Ordinal);

    public event Action? Changed;

    public MediaLibraryPreviewQueueSnapshot Snapshot
    {
        get
        {
            // Entries come out newest request first; Canceled and Failed entries are listed but
            // fall into none of the three counts.
            var entries = _entries.Values.Select(static work => work.Entry).OrderByDescending(static entry => entry.RequestedAtUtc).ToList();
            return new MediaLibraryPreviewQueueSnapshot
            {
                QueuedCount = entries.Count(static entry => entry.Status == MediaLibraryPreviewQueueStatus.Queued),
                RunningCount = entries.Count(static entry => entry.Status == MediaLibraryPreviewQueueStatus.Running),
                ReadyCount = entries.Count(static entry => entry.Status == MediaLibraryPreviewQueueStatus.Ready),
                Entries = entries
            };
        }
    }

    public async Task<MediaLibraryPreviewResult?> EnqueueAsync(MediaLibraryItem item, MediaLibraryPreviewSize size, string? viewportKey = null, CancellationToken cancellationToken = default)
    {
        var key = BuildKey(item, size);
        // The viewport key is fixed by whichever call creates the entry; later calls with another
        // viewport reuse it unchanged.
        var work = _entries.GetOrAdd(key, _ => CreateWorkItem(key, item, size, viewportKey));
        var task = work.GetOrStart(() => RunPreviewAsync(work, item));
        cancellationToken.ThrowIfCancellationRequested();
        // A call that starts new work usually gets the entry's current Result, which is null until
        // Ready, so callers learn of completion through Changed. The token is checked only after
        // the work has started, so cancelling it does not stop the preview.
        return task.IsCompleted ? await task.ConfigureAwait(false) : work.Entry.Result;
    }

    public Task TrimToWindowAsync(IReadOnlySet<string> visibleItemIds, string? viewportKey = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var changed = false;
        foreach (var pair in _entries)
        {
            var work = pair.Value;
            // Only entries tagged with this exact viewport key are trimmed, and a null key matches
            // only null.
            if (!string.Equals(work.ViewportKey, viewportKey, StringComparison.Ordinal) || visibleItemIds.Contains(work.ItemId))
                continue;

            if (work.Entry.Status is MediaLibraryPreviewQueueStatus.Queued or MediaLibraryPreviewQueueStatus.Running)
                work.Cancel();
            changed |= _entries.TryRemove(pair.Key, out _);
        }

        // For example, with 170 Ready entries left, the 160 newest by completion time are kept and
        // the 10 oldest are removed.
        foreach (var work in _entries.Values.Where(static work => work.Entry.Status == MediaLibraryPreviewQueueStatus.Ready).OrderByDescending(static work => work.Entry.CompletedAtUtc ?? work.Entry.RequestedAtUtc).Skip(MaxCachedEntries).ToList())
            changed |= _entries.TryRemove(work.Key, out _);

        // One Changed event covers every removal made in both passes.
        if (changed)
            NotifyChanged();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        foreach (var work in _entries.Values)
            work.Cancel();
        _concurrency.Dispose();
    }

    private PreviewWorkItem CreateWorkItem(string key, MediaLibraryItem item, MediaLibraryPreviewSize size, string? viewportKey)
        => new(key, item.Id, size, viewportKey);

    private async Task<MediaLibraryPreviewResult?> RunPreviewAsync(PreviewWorkItem work, MediaLibraryItem item)
    {
        try
        {
            // The wait sits outside the inner try so Release runs only after a slot was taken;
            // work cancelled while still queued never reaches the provider.
            await _concurrency.WaitAsync(work.Cancellation.Token).ConfigureAwait(false);
            try
            {
                // Running is set only once a slot is held, so RunningCount never exceeds the
                // semaphore's two slots.
                work.Entry = work.Entry with { Status = MediaLibraryPreviewQueueStatus.Running };
                NotifyChanged();
                var result = await providers.GetThumbnailAsync(new MediaLibraryThumbnailRequest(item, work.Size, work.ViewportKey), work.Cancellation.Token).ConfigureAwait(false);
                work.Entry = work.Entry with { Status = MediaLibraryPreviewQueueStatus.Ready, Result = result, CompletedAtUtc = DateTimeOffset.UtcNow };
                NotifyChanged();
                return result;
            }
            finally
            {
                _concurrency.Release();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends as a Canceled entry with a null result instead of an exception to
            // the caller.
            work.Entry = work.Entry with { Status = MediaLibraryPreviewQueueStatus.Canceled, CompletedAtUtc = DateTimeOffset.UtcNow };
            NotifyChanged();
            return null;
        }
        catch (Exception ex)
        {
            // Any other provider error is recorded on the entry with its message and also yields
            // null.
            work.Entry = work.Entry with { Status = MediaLibraryPreviewQueueStatus.Failed, ErrorMessage = ex.Message, CompletedAtUtc = DateTimeOffset.UtcNow };
            NotifyChanged();
            return null;
        }
    }

    private void NotifyChanged() => Changed?.Invoke();

    private static string BuildKey(MediaLibraryItem item, MediaLibraryPreviewSize size)
        => string.Join(":", item.FileInfoProviderId, item.Id, item.ModifiedAtUtc.UtcTicks, size);

    private sealed class PreviewWorkItem(string key, string itemId, MediaLibraryPreviewSize size, string? viewportKey)
    {
        private readonly object _gate = new();
        private Task<MediaLibraryPreviewResult?>? _task;

        public string Key { get; } = key;
        public string ItemId { get; } = itemId;
        public MediaLibraryPreviewSize Size { get; } = size;
        public string? ViewportKey { get; } = viewportKey;
        public MediaLibraryPreviewQueueEntry Entry { get; set; } = new()
        {
            Key = key,
            ItemId = itemId,
            Size = size,
            Status = MediaLibraryPreviewQueueStatus.Queued
        };

        public CancellationTokenSource Cancellation { get; } = new();

        public Task<MediaLibraryPreviewResult?> GetOrStart(Func<Task<MediaLibraryPreviewResult?>> taskFactory)
        {
            lock (_gate)
            {
                // The lock lets concurrent callers on the same item share the first task, so the
                // factory runs only once per work item.
                _task ??= taskFactory();
                return _task;
            }
        }

        public void Cancel()
        {
            try
            {
                Cancellation.Cancel();
            }
            catch
            {
                // Best effort only.
            }
        }
    }
}
