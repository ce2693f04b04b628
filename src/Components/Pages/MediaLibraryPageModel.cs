/*
 * Page model for a media library workspace. It keeps a snapshot of sources, items and folders from
 * IMediaLibraryService, together with filter, selection, dialog, playback and preview state, and
 * exposes that state to the UI and to agents as read-only properties. On initialization it starts
 * a background load that reads the source configuration and, only when sources exist, runs a
 * refresh. A refresh shows any cached snapshot first, then scans on a thread-pool thread and swaps
 * in the result. After each snapshot swap it rebuilds item indexes, selection, filters and both
 * trees in the same order, then queues previews. Virtualized list and grid callbacks pass their
 * visible range into preview queuing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using BrinoRex.App.CloudStorage;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core;
using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

[SxAgentObject("Media Library", Name = "media-library", Description = "Live media library workspace object.")]
[SxAgentRoute("/media-library", DisplayName = "Media Library")]
public sealed partial class MediaLibraryPageModel : SxPageModel
{
    /// <summary>
    /// Cap on an item's text preview: 256 × 1024 = 262,144.
    /// </summary>
    private const int ItemTextPreviewMaxCharacters = 256 * 1024;
    /// <summary>
    /// Buffer size used with the text preview cap: 8 × 1024 = 8,192.
    /// </summary>
    private const int ItemTextPreviewBufferSize = 8 * 1024;

    private readonly IMediaLibraryService _library;
    private readonly IBrinoRexLocalizer _l;
    /// <summary>
    /// Optional services stay null when they are not supplied, and members test for null before
    /// using them. For example, CanBrowseFolders is false without a folder picker, and the file
    /// info properties return null without a provider registry.
    /// </summary>
    private readonly IMauiFolderPicker? _folderPicker;
    private readonly ICloudStorageProviderRegistry? _cloudStorage;
    private readonly IMediaLibraryPreviewQueue? _previewQueue;
    private readonly IMediaLibraryFileInfoProviderRegistry? _fileInfoProviders;
    private readonly IMediaLibraryFixtureSourceFactory? _fixtureSourceFactory;
    /// <summary>
    /// Starts as an empty snapshot, so counts and lists read as empty before the first load
    /// finishes.
    /// </summary>
    private MediaLibrarySnapshot _snapshot = new();
    /// <summary>
    /// Holds the snapshot that was shown before a scan started, so a cancelled scan can restore it.
    /// It is cleared once a scan completes.
    /// </summary>
    private MediaLibrarySnapshot? _snapshotBeforeActiveScan;
    private bool _isLoading;
    private string _searchText = "";
    private MediaLibraryKind _kindFilter = MediaLibraryKind.All;
    private string? _selectedSmartFilterId;
    private readonly List<MediaLibrarySmartFilter> _smartFilters = [];
    private readonly HashSet<MediaLibraryKind> _hiddenPresetFilters = [];
    private bool _isAddSourceOpen;
    private string? _errorMessage;
    private string? _addSourceError;
    private string? _editingSourceId;
    private bool _isSourcePropertiesOpen;
    private string? _sourcePropertiesId;
    private bool _isRemoveSourceConfirmOpen;
    private string? _removeSourceConfirmId;
    private bool _isRemoveAllSourcesConfirmOpen;
    private bool _isItemPropertiesOpen;
    private string? _itemPropertiesId;
    private bool _isItemPlayerOpen;
    private string? _itemPlayerId;
    /// <summary>
    /// Ordered item ids that the player steps through. The previous/next checks depend on the
    /// current item's position in this list.
    /// </summary>
    private IReadOnlyList<string> _itemPlayerSequenceIds = Array.Empty<string>();
    private bool _isFilterEditorOpen;
    private string? _editingFilterId;
    private MediaLibraryKind _filterEditorKind = MediaLibraryKind.All;
    private string _filterEditorName = "";
    private string _filterEditorKeyword = "";
    private string? _filterEditorError;
    private bool _filtersCollapsed;
    private bool _sourcesCollapsed;
    private bool _foldersCollapsed;
    private MediaLibraryViewMode _viewMode;
    private string? _selectedSourceId;
    private string? _selectedFolderPath;
    private List<MediaLibraryItem> _visibleItems = [];
    private long _visibleItemsVersion;
    private long _visibleTotalBytes;
    /// <summary>
    /// Items and byte totals grouped per source id and per kind, with ordinal string keys so ids
    /// must match exactly.
    /// </summary>
    private Dictionary<string, IReadOnlyList<MediaLibraryItem>> _itemsBySourceId = new(StringComparer.Ordinal);
    private Dictionary<MediaLibraryKind, IReadOnlyList<MediaLibraryItem>> _itemsByKind = new();
    private IReadOnlyList<SxTreeItemData> _filterTreeItems = Array.Empty<SxTreeItemData>();
    private IReadOnlyList<SxTreeItemData> _sourceTreeItems = Array.Empty<SxTreeItemData>();
    private IReadOnlyList<SxTreeItemData> _folderTreeItems = Array.Empty<SxTreeItemData>();
    /// <summary>
    /// Separate sets record folders the user expanded and folders the user collapsed. Both use
    /// ordinal ids.
    /// </summary>
    private readonly HashSet<string> _expandedFolderIds = new(StringComparer.Ordinal);
    private readonly HashSet<string> _collapsedFolderIds = new(StringComparer.Ordinal);
    private readonly HashSet<string> _favoriteItemIds = new(StringComparer.Ordinal);
    private readonly HashSet<string> _selectedItemIds = new(StringComparer.Ordinal);
    private Dictionary<string, MediaLibraryItem> _itemsById = new(StringComparer.Ordinal);
    /// <summary>
    /// Maps an item id to its position in _visibleItems. GetVisibleItemIndex returns -1 for ids not
    /// in the current filtered list.
    /// </summary>
    private Dictionary<string, int> _visibleItemIndexById = new(StringComparer.Ordinal);
    private IReadOnlyList<MediaLibraryItem> _sortedItems = Array.Empty<MediaLibraryItem>();
    private string? _selectionAnchorItemId;
    private bool _selectionMode;
    private Dictionary<string, long> _totalBytesBySourceId = new(StringComparer.Ordinal);
    private Dictionary<MediaLibraryKind, long> _totalBytesByKind = new();
    private long _sortedItemsTotalBytes;
    private Dictionary<string, string> _sourceDisplayIconById = new(StringComparer.Ordinal);
    /// <summary>
    /// Finished previews, keyed by the string BuildPreviewKey builds from an item id and a preview
    /// size. The same item can therefore have one entry per size.
    /// </summary>
    private Dictionary<string, MediaLibraryPreviewResult> _previewResultsByKey = new(StringComparer.Ordinal);
    private MediaLibraryPlaybackDescriptor? _itemPlayback;
    private MediaLibraryPlaybackDescriptor? _inlinePlayback;
    private string? _inlinePlaybackItemId;
    private string? _itemTextPreviewContent;
    private string? _itemTextPreviewError;
    private bool _itemTextPreviewTruncated;
    /// <summary>
    /// Lock object for _previewRefreshScheduled. Dispose also resets the flag under this lock.
    /// </summary>
    private readonly object _previewRefreshGate = new();
    private bool _previewRefreshScheduled;
    private long _previewRefreshVersion;
    private readonly object _previewWindowGate = new();
    private PreviewWindowSignature? _lastQueuedPreviewWindow;
    private PreviewWindowRequest? _pendingPreviewWindowRequest;
    /// <summary>
    /// One source each for the initial load, the running scan and the current preview window.
    /// Dispose cancels all three.
    /// </summary>
    private CancellationTokenSource? _initialScanCts;
    private CancellationTokenSource? _activeScanCts;
    private CancellationTokenSource? _previewWindowCts;

    public string NewSourceName { get; set; } = "";
    public string NewSourceLocation { get; set; } = "";
    public string NewSourceProviderId { get; set; } = "";
    public string NewSourceProviderAccessKey { get; set; } = "";
    public string NewSourceAccessToken { get; set; } = "";
    public string NewSourceStableSourceKey { get; set; } = "";
    public string NewSourceProviderContainer { get; set; } = "";
    public string NewSourceProviderAccount { get; set; } = "";
    public string NewSourceProviderRootRelativePath { get; set; } = "";
    public string NewSourceNativeIdentifier { get; set; } = "";
    /// <summary>
    /// Only the model can change the kind; the UI can read it.
    /// </summary>
    public MediaLibrarySourceKind NewSourceKind { get; private set; }
    public bool NewSourceEnabled { get; set; } = true;

    /// <summary>
    /// Only the library service and the localizer are required. Every other dependency defaults to
    /// null and turns its feature off.
    /// </summary>
    public MediaLibraryPageModel(
        IMediaLibraryService library,
        IBrinoRexLocalizer l,
        IMauiFolderPicker? folderPicker = null,
        ICloudStorageProviderRegistry? cloudStorage = null,
        IMediaLibraryPreviewQueue? previewQueue = null,
        IMediaLibraryFileInfoProviderRegistry? fileInfoProviders = null,
        IMediaLibraryFixtureSourceFactory? fixtureSourceFactory = null)
    {
        _library = library;
        _l = l;
        _folderPicker = folderPicker;
        _cloudStorage = cloudStorage;
        _previewQueue = previewQueue;
        _fileInfoProviders = fileInfoProviders;
        _fixtureSourceFactory = fixtureSourceFactory;

        if (_previewQueue is not null)
        {
            // The handler is detached on dispose, so the queue stops calling into a disposed
            // model.
            _previewQueue.Changed += HandlePreviewQueueChanged;
            OnDispose(() => _previewQueue.Changed -= HandlePreviewQueueChanged);
        }
    }

    [SxAgentState("Current media search text.", Name = "search-text", Domain = "media-library")]
    public string SearchText => _searchText;

    [SxAgentState("Currently selected media kind filter.", Name = "kind-filter", Domain = "media-library")]
    public string KindFilterName => _kindFilter.ToString();

    [SxAgentState("Current media library view mode.", Name = "view-mode", Domain = "media-library")]
    public string ViewModeName => _viewMode.ToString();

    [SxAgentState("Number of visible media items after filters.", Name = "visible-item-count", Domain = "media-library")]
    public int VisibleItemCount => _visibleItems.Count;

    public int TotalItemCount => _snapshot.Items.Count;

    public long VisibleTotalBytes => _visibleTotalBytes;

    [SxAgentState("Number of configured media sources.", Name = "source-count", Domain = "media-library")]
    public int SourceCount => _snapshot.Sources.Count;

    [SxAgentState("Number of offline media sources.", Name = "offline-source-count", Domain = "media-library")]
    public int OfflineSourceCount => _snapshot.OfflineSourceCount;

    [SxAgentState("Whether the add source dialog is open.", Name = "add-source-open", Domain = "media-library")]
    public bool IsAddSourceOpen => _isAddSourceOpen;

    public bool IsEditingSource => !string.IsNullOrWhiteSpace(_editingSourceId);

    public bool IsSourcePropertiesOpen => _isSourcePropertiesOpen;

    public bool IsRemoveSourceConfirmOpen => _isRemoveSourceConfirmOpen;

    public bool IsRemoveAllSourcesConfirmOpen => _isRemoveAllSourcesConfirmOpen;

    public bool IsItemPropertiesOpen => _isItemPropertiesOpen;

    public bool IsItemPlayerOpen => _isItemPlayerOpen;

    public bool IsFilterEditorOpen => _isFilterEditorOpen;

    public bool IsEditingFilter => !string.IsNullOrWhiteSpace(_editingFilterId);

    public bool FiltersCollapsed => _filtersCollapsed;

    public bool SourcesCollapsed => _sourcesCollapsed;

    public bool FoldersCollapsed => _foldersCollapsed;

    public bool IsLoading => _isLoading;

    public string? ErrorMessage => _errorMessage;

    public string? AddSourceError => _addSourceError;

    public MediaLibraryViewMode ViewMode => _viewMode;

    public MediaLibraryKind KindFilter => _kindFilter;

    public MediaLibraryKind FilterEditorKind => _filterEditorKind;

    public string FilterEditorName
    {
        get => _filterEditorName;
        // Null input from bindings becomes an empty string, so the value is never null.
        set => _filterEditorName = value ?? "";
    }

    public string FilterEditorKeyword
    {
        get => _filterEditorKeyword;
        set => _filterEditorKeyword = value ?? "";
    }

    public string? FilterEditorError => _filterEditorError;

    public string FilterEditorTitle => IsEditingFilter ? _l["MediaLibrary.Filter.Edit"] : _l["MediaLibrary.Filter.Create"];

    public string FilterEditorActionText => IsEditingFilter ? _l["MediaLibrary.Save"] : _l["MediaLibrary.Create"];

    public string? SelectedSourceId => _selectedSourceId;

    public string? SelectedFolderPath => _selectedFolderPath;

    public IReadOnlyList<MediaLibrarySourceSummary> Sources => _snapshot.Sources;

    public IReadOnlyList<MediaLibraryFolderNode> Folders => _snapshot.Folders;

    public IReadOnlyList<SxTreeItemData> FilterTreeItems => _filterTreeItems;

    public IReadOnlyList<SxTreeItemData> SourceTreeItems => _sourceTreeItems;

    public IReadOnlyList<SxTreeItemData> FolderTreeItems => _folderTreeItems;

    public IReadOnlyList<MediaLibraryItem> VisibleItems => _visibleItems;

    public ICollection<MediaLibraryItem> VisibleItemCollection => _visibleItems;

    public long VisibleItemsVersion => _visibleItemsVersion;

    public int FavoriteItemCount => _favoriteItemIds.Count;

    [SxAgentState("Whether media item selection mode is active.", Name = "selection-mode", Domain = "media-library")]
    public bool SelectionMode => _selectionMode;

    [SxAgentState("Number of selected media items.", Name = "selected-item-count", Domain = "media-library")]
    public int SelectedItemCount => _selectedItemIds.Count;

    public bool HasSelectedItems => _selectedItemIds.Count > 0;

    public bool CanPreviewSelection => GetPreviewSelectionStartItem() is not null;

    /// <summary>
    /// A previous item exists only when the current item sits after the first position. A result of
    /// -1 or 0 gives false.
    /// </summary>
    public bool CanPreviewPreviousItem => GetCurrentPlayerSequenceIndex() > 0;

    public bool CanPreviewNextItem
    {
        get
        {
            var index = GetCurrentPlayerSequenceIndex();
            // With 5 sequence ids, index 3 gives true and index 4 gives false. An index of -1
            // gives false.
            return index >= 0 && index < _itemPlayerSequenceIds.Count - 1;
        }
    }

    public bool IsGridView => _viewMode == MediaLibraryViewMode.Grid;

    public bool IsListView => _viewMode == MediaLibraryViewMode.List;

    public bool HasSources => SourceCount > 0;

    /// <summary>
    /// Any one of these five conditions counts as an active filter.
    /// </summary>
    public bool HasActiveFilters => _kindFilter != MediaLibraryKind.All
        || !string.IsNullOrWhiteSpace(_searchText)
        || !string.IsNullOrWhiteSpace(_selectedSmartFilterId)
        || _selectedSourceId is not null
        || !string.IsNullOrWhiteSpace(_selectedFolderPath);

    public bool CanBrowseFolders => _folderPicker is not null;

    public bool CanConnectCloudProviders => _cloudStorage is not null;

    /// <summary>
    /// Without a preview queue, this reports a snapshot with all counts at zero rather than null.
    /// </summary>
    public MediaLibraryPreviewQueueSnapshot PreviewQueueSnapshot => _previewQueue?.Snapshot ?? new MediaLibraryPreviewQueueSnapshot { QueuedCount = 0, RunningCount = 0, ReadyCount = 0 };

    public int PreviewResultCount => _previewResultsByKey.Count;

    public MediaLibraryPreviewResult? GetPreviewResult(MediaLibraryItem item, MediaLibraryPreviewSize size)
    {
        // Returns null until a preview for this exact item and size has been stored.
        return _previewResultsByKey.TryGetValue(BuildPreviewKey(item.Id, size), out var result)
            ? result
            : null;
    }

    public int GetVisibleItemIndex(string itemId)
    {
        return _visibleItemIndexById.TryGetValue(itemId, out var index) ? index : -1;
    }

    public bool IsItemSelected(string itemId) => _selectedItemIds.Contains(itemId);

    public bool IsInlinePlaybackItem(string itemId) => string.Equals(_inlinePlaybackItemId, itemId, StringComparison.Ordinal);

    public MediaLibrarySourceSummary? SourcePropertiesSummary => FindSourceSummary(_sourcePropertiesId);

    public MediaLibrarySourceSummary? RemoveSourceConfirmSummary => FindSourceSummary(_removeSourceConfirmId);

    public MediaLibraryItem? ItemPropertiesItem => FindItem(_itemPropertiesId);

    public MediaLibraryItem? ItemPlayerItem => FindItem(_itemPlayerId);

    public MediaLibraryPlaybackDescriptor? ItemPlayback => _itemPlayback;

    /// <summary>
    /// Null when the player item is not found or when no file info provider registry was supplied.
    /// </summary>
    public MediaLibraryFileInfo? ItemPlayerInfo => ItemPlayerItem is { } item ? _fileInfoProviders?.GetFileInfo(item) : null;

    public MediaLibraryPlaybackDescriptor? InlinePlayback => _inlinePlayback;

    public string? InlinePlaybackItemId => _inlinePlaybackItemId;

    public string? ItemTextPreviewContent => _itemTextPreviewContent;

    public string? ItemTextPreviewError => _itemTextPreviewError;

    public bool ItemTextPreviewTruncated => _itemTextPreviewTruncated;

    public MediaLibraryFileInfo? ItemPropertiesInfo => ItemPropertiesItem is { } item ? _fileInfoProviders?.GetFileInfo(item) : null;

    public string PageSubtitle => _l["MediaLibrary.CountSummary", VisibleItemCount, SourceCount, OfflineSourceCount];

    public string SourceEditorTitle => IsEditingSource ? _l["MediaLibrary.Source.Edit"] : _l["MediaLibrary.AddSource"];

    public string SourceEditorActionText => IsEditingSource ? _l["MediaLibrary.Source.Save"] : _l["MediaLibrary.Source.Add"];

    public string EmptyStateText => HasSources ? _l["MediaLibrary.Empty"] : _l["MediaLibrary.NoSources"];

    /// <summary>
    /// Items provider for a virtualized list. It clamps the requested window to the filtered list
    /// and reports the full total so the scroll extent stays correct.
    /// </summary>
    public ValueTask<ItemsProviderResult<MediaLibraryItem>> ProvideListItemsAsync(ItemsProviderRequest request)
    {
        var total = _visibleItems.Count;
        // With 100 visible items, a StartIndex of 95 and a Count of 10 give startIndex 95 and
        // count 5. A StartIndex of 150 clamps to 100 and yields 0 items. A Count of zero or less
        // also yields 0.
        var startIndex = Math.Clamp(request.StartIndex, 0, total);
        var count = request.Count <= 0 ? 0 : Math.Min(request.Count, total - startIndex);
        var items = new MediaLibraryItem[count];

        for (var i = 0; i < count; i++)
        {
            items[i] = _visibleItems[startIndex + i];
        }

        // Every window the list asks for also queues small previews for the same range.
        QueuePreviewWindow(startIndex, count, MediaLibraryPreviewSize.Small);
        return ValueTask.FromResult(new ItemsProviderResult<MediaLibraryItem>(items, total));
    }

    public Task HandleGridVisibleRangeChangedAsync(SxResponsiveGridVisibleRange range)
    {
        // The grid queues medium previews for the range it reports.
        QueuePreviewWindow(range.StartIndex, range.Count, MediaLibraryPreviewSize.Medium);
        return Task.CompletedTask;
    }

    public Task HandleVirtualVisibleRangeChangedAsync(MediaLibraryVisibleRange range)
    {
        QueuePreviewWindow(range.StartIndex, range.Count, range.PreviewSize);
        // Stops inline playback when the playing item has scrolled out of the reported range.
        StopInlinePlaybackIfOutside(range.StartIndex, range.Count);
        return Task.CompletedTask;
    }

    public string SelectionSummary
    {
        get
        {
            // Ordinal match on the source id. While SelectedSourceId is null nothing matches, and
            // the all-sources text is returned.
            var selectedSource = Sources.FirstOrDefault(s => string.Equals(s.Source.Id, SelectedSourceId, StringComparison.Ordinal));

            if (selectedSource is null)
            {
                return _l["MediaLibrary.Selection.AllSources"];
            }

            if (string.IsNullOrWhiteSpace(SelectedFolderPath))
            {
                return _l["MediaLibrary.Selection.Source", selectedSource.Source.Name];
            }

            return _l["MediaLibrary.Selection.Folder", selectedSource.Source.Name, SelectedFolderPath];
        }
    }

    protected override async ValueTask OnInitializeAsync(
        SxPresentationModelContext context,
        CancellationToken cancellationToken)
    {
        // Keep source configuration lookup off the first render so opening the page
        // does not block the app's first SX frame on persistence IO.
        _initialScanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The load is not awaited, so initialization returns at once. LoadInitialLibraryAsync
        // catches its own failures and reports them through ErrorMessage.
        _ = LoadInitialLibraryAsync(_initialScanCts.Token);
        await ValueTask.CompletedTask;
    }

    protected override ValueTask DisposeAsyncCore()
    {
        // Each token source is cancelled before it is disposed and cleared, so pending loads and
        // scans see cancellation instead of a disposed source.
        _initialScanCts?.Cancel();
        _initialScanCts?.Dispose();
        _initialScanCts = null;

        _activeScanCts?.Cancel();
        _activeScanCts?.Dispose();
        _activeScanCts = null;

        // Cancels any preview window work still in progress.
        _previewWindowCts?.Cancel();
        _previewWindowCts = null;

        lock (_previewRefreshGate)
        {
            _previewRefreshScheduled = false;
        }

        return base.DisposeAsyncCore();
    }

    private async Task LoadInitialLibraryAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Yielding makes the rest of the load run after OnInitializeAsync has returned, which
            // keeps the first render from waiting on persistence IO.
            await Task.Yield();
            cancellationToken.ThrowIfCancellationRequested();

            var sources = await _library.GetSourcesAsync(cancellationToken);
            // Publishes the configured sources without the loading flag before any scan begins.
            ApplyPendingSources(sources, false);

            // With no sources there is nothing to scan, so the page stays on its empty state.
            if (sources.Count > 0)
            {
                await RefreshLibraryAsync(cancellationToken, showLoading: true);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Page left before the initial scan started or configuration loaded.
        }
        catch (Exception ex)
        {
            // Any other failure is shown as the page error, and the loading flag is cleared so the
            // UI does not stay busy.
            _errorMessage = ex.Message;
            _isLoading = false;
            NotifyChanged();
        }
    }

    [SxAgentAction("Refresh the media library scan.", Name = "refresh-library", Domain = "media-library", Risk = BrinoRex.AI.Abstractions.BrinoRexToolRiskLevel.Low)]
    public Task RefreshLibraryAsync()
    {
        // Agent entry point. It has no caller token, so only a newer refresh or dispose can stop
        // this scan.
        return RefreshLibraryAsync(CancellationToken.None);
    }

    public async Task RefreshLibraryAsync(CancellationToken cancellationToken)
    {
        await RefreshLibraryAsync(cancellationToken, showLoading: true);
    }

    private async Task RefreshLibraryAsync(CancellationToken cancellationToken, bool showLoading)
    {
        // Clears the previous error so a successful refresh does not keep showing it.
        _errorMessage = null;

        var sources = await _library.GetSourcesAsync(cancellationToken);

        // With no sources, this applies the empty list and clears loading without touching the
        // cache or scanning.
        if (sources.Count == 0)
        {
            ApplyPendingSources(sources, isLoading: false);
            return;
        }

        // Saved so that a cancelled scan can put this snapshot back.
        _snapshotBeforeActiveScan = _snapshot;

        // A cached snapshot, when one exists, is shown at once while the full scan runs.
        var cachedSnapshot = await _library.GetCachedSnapshotAsync(cancellationToken);

        if (cachedSnapshot is not null)
        {
            _snapshot = cachedSnapshot;
            RebuildItemIndexes();
            NormalizeSelection();
            ApplyFilters();
            RebuildControlTreeItems();
            RebuildFolderTreeItems();
            QueuePreviewWindow();
            NotifyChanged();
        }

        // The showLoading argument decides whether the page shows as busy during the scan.
        ApplyPendingSources(sources, showLoading);
        CancellationTokenSource? scanCts = null;

        try
        {
            // Starting a new refresh cancels the scan that is still running, so the newest refresh
            // wins.
            _activeScanCts?.Cancel();
            _activeScanCts?.Dispose();
            // A linked source, so both the caller's token and a later refresh can stop this scan.
            scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _activeScanCts = scanCts;
            var snapshot = await ScanLibraryOnBackgroundThreadAsync(scanCts.Token);
            _snapshot = snapshot;
            _snapshotBeforeActiveScan = null;

            RebuildItemIndexes();
            NormalizeSelection();
            ApplyFilters();
            // The source rows carry the scanned status, so the control tree is rebuilt with the
            // folder tree.
            RebuildControlTreeItems();
            RebuildFolderTreeItems();
            QueuePreviewWindow();
        }
        catch (OperationCanceledException)
        {
            // On cancellation, the snapshot saved before the scan is restored.
            RestoreSnapshotAfterStoppedScan();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors become the page error. Other exceptions propagate, but the
            // finally block still runs.
            _errorMessage = ex.Message;
        }
        finally
        {
            // Only the refresh that still owns _activeScanCts clears loading and notifies. A
            // superseded refresh leaves that to the newer one.
            if (scanCts is not null && ReferenceEquals(_activeScanCts, scanCts))
            {
                _isLoading = false;
                _activeScanCts = null;
                NotifyChanged();
            }

            // Each refresh disposes its own token source whether or not it still owns the slot.
            scanCts?.Dispose();
        }
    }

    private Task<MediaLibrarySnapshot> ScanLibraryOnBackgroundThreadAsync(CancellationToken cancellationToken)
    {
        // Task.Run moves the scan onto the thread pool. Passing the token means a cancellation
        // that arrives before the scan starts cancels the task without running it.
        return Task.Run(() => _library.ScanAsync(cancellationToken), cancellationToken);
    }
}
