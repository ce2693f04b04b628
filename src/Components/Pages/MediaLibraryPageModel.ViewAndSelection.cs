/*
 * Drives the media library page's view mode, filter resets, item selection, inline playback and
 * the preview player, all working on shared page state held in private fields. Clicks reach
 * SelectItemCore, which edits _selectedItemIds and _selectionAnchorItemId against _visibleItems
 * and _visibleItemIndexById. The preview path fills _itemPlayback, _itemPlayerId and
 * _itemPlayerSequenceIds, and PreviewPreviousItemAsync and PreviewNextItemAsync step through that
 * sequence. ApplyPendingSources replaces the snapshot with a provisional one built from a new
 * source list. Most public mutators finish with NotifyChanged.
 */
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using System.Collections.Concurrent;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed partial class MediaLibraryPageModel : SxPageModel
{
	/// <summary>
	/// Builds a provisional snapshot from a source list. With isLoading it keeps earlier items
	/// whose source is still enabled and earlier folders whose source is still listed, even if
	/// disabled. Without it, items, folders, counts and bytes are all empty or zero. Example: with
	/// sources A (enabled) and B (now disabled) while loading, A's items stay, B's items go, and
	/// both sources' folders stay.
	/// </summary>
	private void ApplyPendingSources(IReadOnlyList<MediaLibrarySource> sources, bool isLoading)
	{
		var now = DateTimeOffset.UtcNow;
		var previousSnapshot = _snapshot;
		// Ordinal sets and dictionary, so source ids match case-sensitively.
		var sourceIds = sources.Select(source => source.Id).ToHashSet(StringComparer.Ordinal);
		var enabledSourceIds = sources
			.Where(source => source.Enabled)
			.Select(source => source.Id)
			.ToHashSet(StringComparer.Ordinal);
		// ToDictionary throws if the previous snapshot holds two summaries with the same source
		// id.
		var previousSourceSummaries = previousSnapshot.Sources.ToDictionary(
			summary => summary.Source.Id,
			StringComparer.Ordinal);
		var preservedItems = isLoading
			? previousSnapshot.Items.Where(item => enabledSourceIds.Contains(item.SourceId)).ToList()
			: [];
		var preservedFolders = isLoading
			? previousSnapshot.Folders.Where(folder => sourceIds.Contains(folder.SourceId)).ToList()
			: [];

		_snapshot = new MediaLibrarySnapshot
		{
			Sources = [.. sources.Select(source =>
			{
				// A source with no earlier summary leaves previousSummary null, so the ??
				// fallbacks below apply.
				previousSourceSummaries.TryGetValue(source.Id, out var previousSummary);
				var sourceItems = preservedItems.Where(item => string.Equals(item.SourceId, source.Id, StringComparison.Ordinal)).ToList();
				// Status is Scanning when loading and enabled, Ready when enabled and not loading,
				// else Disabled. ItemCount prefers the earlier summary's count over a recount of
				// preserved items, so a source new while loading with nothing preserved shows 0.
				return new MediaLibrarySourceSummary
				{
					Source = source,
					Status = isLoading && source.Enabled
						? MediaLibrarySourceStatus.Scanning
						: source.Enabled
							? MediaLibrarySourceStatus.Ready
							: MediaLibrarySourceStatus.Disabled,
					ItemCount = isLoading ? previousSummary?.ItemCount ?? sourceItems.Count : 0,
					TotalBytes = isLoading ? previousSummary?.TotalBytes ?? sourceItems.Sum(item => item.SizeBytes) : 0,
					LastScanStartedAtUtc = isLoading ? now : previousSummary?.LastScanStartedAtUtc,
					LastScanCompletedAtUtc = previousSummary?.LastScanCompletedAtUtc,
					LastScannedAtUtc = previousSummary?.LastScannedAtUtc,
					OfflineCachedItemCount = previousSummary?.OfflineCachedItemCount ?? 0,
					LastError = previousSummary?.LastError,
					ScanCursor = previousSummary?.ScanCursor,
					ResumeState = previousSummary?.ResumeState,
					Detail = isLoading && source.Enabled ? _l["MediaLibrary.SourceStatus.Scanning"] : null
				};
			})],
			Items = preservedItems,
			Folders = preservedFolders,
			StartedAtUtc = now,
			CompletedAtUtc = now
		};
		// Item indexes are rebuilt right after the snapshot is replaced and before selection,
		// filters and trees are recomputed below.
		RebuildItemIndexes();

		_isLoading = isLoading;
		NormalizeSelection();
		ApplyFilters();
		RebuildControlTreeItems();
		RebuildFolderTreeItems();
		NotifyChanged();
	}

	/// <summary>
	/// Public and agent entry point; unlike the internal variant it also queues a preview window.
	/// </summary>
	[SxAgentAction("Switch the media library to grid view.", Name = "set-grid-view", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public void SetGridView()
	{
		SetGridViewCore(queuePreviewWindow: true);
	}

	/// <summary>
	/// Used when the visible range drives previews, so no preview window is queued here.
	/// </summary>
	internal void SetGridViewForVisibleRangeDrivenPreview()
	{
		SetGridViewCore(queuePreviewWindow: false);
	}

	/// <summary>
	/// Only records the mode: no preview queueing and no NotifyChanged.
	/// </summary>
	internal void SetViewModeForVirtualViewport(MediaLibraryViewMode viewMode)
	{
		if (_viewMode == viewMode)
		{
			return;
		}

		_viewMode = viewMode;
	}

	/// <summary>
	/// Returning early when already in grid mode means neither the preview queue nor NotifyChanged
	/// runs.
	/// </summary>
	private void SetGridViewCore(bool queuePreviewWindow)
	{
		if (_viewMode == MediaLibraryViewMode.Grid)
		{
			return;
		}

		_viewMode = MediaLibraryViewMode.Grid;
		if (queuePreviewWindow)
		{
			QueuePreviewWindow();
		}
		NotifyChanged();
	}

	[SxAgentAction("Switch the media library to list view.", Name = "set-list-view", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public void SetListView()
	{
		SetListViewCore(queuePreviewWindow: true);
	}

	internal void SetListViewForVisibleRangeDrivenPreview()
	{
		SetListViewCore(queuePreviewWindow: false);
	}

	private void SetListViewCore(bool queuePreviewWindow)
	{
		if (_viewMode == MediaLibraryViewMode.List)
		{
			return;
		}

		_viewMode = MediaLibraryViewMode.List;
		if (queuePreviewWindow)
		{
			QueuePreviewWindow();
		}
		NotifyChanged();
	}

	/// <summary>
	/// Resets kind, search text, smart filter, source and folder together, then rebuilds all three
	/// derived views.
	/// </summary>
	[SxAgentAction("Clear media library filters and tree selection.", Name = "clear-filters", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public void ClearFilters()
	{
		_kindFilter = MediaLibraryKind.All;
		_searchText = "";
		_selectedSmartFilterId = null;
		_selectedSourceId = null;
		_selectedFolderPath = null;
		ApplyFilters();
		RebuildControlTreeItems();
		RebuildFolderTreeItems();
		NotifyChanged();
	}

	public void ToggleFiltersCollapsed()
	{
		_filtersCollapsed = !_filtersCollapsed;
		NotifyChanged();
	}

	public void ToggleSourcesCollapsed()
	{
		_sourcesCollapsed = !_sourcesCollapsed;
		NotifyChanged();
	}

	public void ToggleFoldersCollapsed()
	{
		_foldersCollapsed = !_foldersCollapsed;
		NotifyChanged();
	}

	[SxAgentAction("Toggle media item selection mode.", Name = "toggle-selection-mode", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public void ToggleSelectionMode()
	{
		SetSelectionMode(!_selectionMode);
	}

	/// <summary>
	/// Turning the mode off trims a multi-selection down to one item. Turning it on leaves the
	/// selection as it is.
	/// </summary>
	public void SetSelectionMode(bool enabled)
	{
		if (_selectionMode == enabled)
		{
			return;
		}

		_selectionMode = enabled;
		if (!enabled)
		{
			KeepOnlyCurrentSelectionCore();
		}

		NotifyChanged();
	}

	public Task SelectItemAsync(MediaLibraryItemSelectionRequest request)
	{
		SelectItemCore(request);
		NotifyChanged();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Replaces the selection with every visible item and sets the anchor to the first visible one.
	/// Selection mode is switched on if anything got selected but never switched off. An empty
	/// visible list clears the selection and nulls the anchor.
	/// </summary>
	public Task SelectAllVisibleItemsAsync()
	{
		_selectedItemIds.Clear();
		foreach (var item in _visibleItems)
		{
			_selectedItemIds.Add(item.Id);
		}

		_selectionMode = _selectedItemIds.Count > 0 || _selectionMode;
		_selectionAnchorItemId = _visibleItems.FirstOrDefault()?.Id;
		NotifyChanged();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Notifies only when the selection, the anchor or the mode actually changed.
	/// </summary>
	public Task ClearSelectedItemsAsync()
	{
		var changed = ClearSelectedItemsCore();
		if (_selectionMode)
		{
			_selectionMode = false;
			changed = true;
		}

		if (changed)
		{
			NotifyChanged();
		}

		return Task.CompletedTask;
	}

	public Task PreviewSelectedItemsAsync()
	{
		// The start item is the first selected item in visible order. If no selected item is
		// visible, it falls back to any selected id FindItem can resolve.
		if (GetPreviewSelectionStartItem() is { } item)
		{
			return PreviewItemAsync(item, useSelectionSequence: true);
		}

		return Task.CompletedTask;
	}

	public Task PreviewPreviousItemAsync()
	{
		// -1 means no player item or one missing from the sequence, so <= 0 covers both that and
		// being at the first entry.
		var currentIndex = GetCurrentPlayerSequenceIndex();
		if (currentIndex <= 0)
		{
			return Task.CompletedTask;
		}

		var previous = FindItem(_itemPlayerSequenceIds[currentIndex - 1]);
		return previous == null
			? Task.CompletedTask
			: PreviewItemAsync(previous, useSelectionSequence: false, preservePlayerSequence: true);
	}

	public Task PreviewNextItemAsync()
	{
		var currentIndex = GetCurrentPlayerSequenceIndex();
		// Example: with a three-item sequence at index 2 there is no next item, so nothing
		// happens.
		if (currentIndex < 0 || currentIndex >= _itemPlayerSequenceIds.Count - 1)
		{
			return Task.CompletedTask;
		}

		var next = FindItem(_itemPlayerSequenceIds[currentIndex + 1]);
		return next == null
			? Task.CompletedTask
			: PreviewItemAsync(next, useSelectionSequence: false, preservePlayerSequence: true);
	}

	/// <summary>
	/// Handles one click. Shift extends a range from the anchor. Ctrl, Meta or selection mode
	/// toggles the item. A plain click selects only this item. Items missing from _itemsById are
	/// ignored.
	/// </summary>
	private void SelectItemCore(MediaLibraryItemSelectionRequest request)
	{
		var item = request.Item;
		if (!_itemsById.ContainsKey(item.Id))
		{
			return;
		}

		// Uses the item's visible position. If it isn't visible, the caller's ItemIndex is clamped
		// into the visible range instead.
		var itemIndex = ResolveVisibleItemIndex(item.Id, request.ItemIndex);
		var isMulti = request.CtrlKey || request.MetaKey || _selectionMode;
		// Shift keeps the anchor, so repeated shift-clicks all measure from it. Example: anchor at
		// 2 and click at 5 selects 2..5. Without multi the old selection is dropped first. With no
		// resolvable anchor, the click falls through to the branches below.
		if (request.ShiftKey && TryResolveSelectionAnchorIndex(out var anchorIndex))
		{
			if (!isMulti)
			{
				_selectedItemIds.Clear();
			}

			SelectVisibleRange(Math.Min(anchorIndex, itemIndex), Math.Max(anchorIndex, itemIndex));
		}
		else if (isMulti)
		{
			// HashSet.Add returns false when the id is already present, which turns this into a
			// toggle. The anchor moves even when the item is deselected.
			if (!_selectedItemIds.Add(item.Id))
			{
				_selectedItemIds.Remove(item.Id);
			}
			_selectionAnchorItemId = item.Id;
		}
		else
		{
			_selectedItemIds.Clear();
			_selectedItemIds.Add(item.Id);
			_selectionAnchorItemId = item.Id;
		}

		// Any multi or shift click turns selection mode on; this method never turns it off.
		_selectionMode = _selectionMode || isMulti || request.ShiftKey;
	}

	/// <summary>
	/// Returns whether anything was cleared, so callers can skip a redundant NotifyChanged.
	/// </summary>
	private bool ClearSelectedItemsCore()
	{
		if (_selectedItemIds.Count == 0 && string.IsNullOrWhiteSpace(_selectionAnchorItemId))
		{
			return false;
		}

		_selectedItemIds.Clear();
		_selectionAnchorItemId = null;
		return true;
	}

	/// <summary>
	/// Keeps the anchor if it is selected. Otherwise it keeps the first selected item in visible
	/// order, else any selected id. Returns false, changing nothing, when at most one item is
	/// selected.
	/// </summary>
	private bool KeepOnlyCurrentSelectionCore()
	{
		if (_selectedItemIds.Count <= 1)
		{
			return false;
		}

		var keepId = _selectionAnchorItemId;
		if (string.IsNullOrWhiteSpace(keepId) || !_selectedItemIds.Contains(keepId))
		{
			keepId = _visibleItems.FirstOrDefault(item => _selectedItemIds.Contains(item.Id))?.Id
				?? _selectedItemIds.FirstOrDefault();
		}

		_selectedItemIds.Clear();
		if (!string.IsNullOrWhiteSpace(keepId))
		{
			_selectedItemIds.Add(keepId);
			_selectionAnchorItemId = keepId;
		}
		else
		{
			_selectionAnchorItemId = null;
		}

		return true;
	}

	/// <summary>
	/// Only adds ids and never removes any. Both bounds are clamped into the visible list, and an
	/// empty list does nothing.
	/// </summary>
	private void SelectVisibleRange(int startIndex, int endIndex)
	{
		if (_visibleItems.Count == 0)
		{
			return;
		}

		startIndex = Math.Clamp(startIndex, 0, _visibleItems.Count - 1);
		endIndex = Math.Clamp(endIndex, 0, _visibleItems.Count - 1);
		for (var index = startIndex; index <= endIndex; index++)
		{
			_selectedItemIds.Add(_visibleItems[index].Id);
		}
	}

	/// <summary>
	/// If the anchor is missing or not visible, the first visible selected item becomes the anchor
	/// as a side effect. Returns false with index -1 when no selected item is visible.
	/// </summary>
	private bool TryResolveSelectionAnchorIndex(out int index)
	{
		if (!string.IsNullOrWhiteSpace(_selectionAnchorItemId)
			&& _visibleItemIndexById.TryGetValue(_selectionAnchorItemId, out index))
		{
			return true;
		}

		if (_selectedItemIds.Count > 0)
		{
			foreach (var item in _visibleItems)
			{
				if (_selectedItemIds.Contains(item.Id))
				{
					_selectionAnchorItemId = item.Id;
					// The indexer throws KeyNotFoundException if _visibleItemIndexById lacks a
					// visible item's id.
					index = _visibleItemIndexById[item.Id];
					return true;
				}
			}
		}

		index = -1;
		return false;
	}

	private int ResolveVisibleItemIndex(string itemId, int fallbackIndex)
	{
		if (!_visibleItemIndexById.TryGetValue(itemId, out var visibleIndex))
		{
			// Math.Max keeps the upper bound at 0 for an empty list, because Math.Clamp throws
			// when min exceeds max.
			return Math.Clamp(fallbackIndex, 0, Math.Max(0, _visibleItems.Count - 1));
		}

		return visibleIndex;
	}

	private MediaLibraryItem? GetPreviewSelectionStartItem()
	{
		if (_selectedItemIds.Count > 0)
		{
			return _visibleItems.FirstOrDefault(item => _selectedItemIds.Contains(item.Id))
				?? _selectedItemIds.Select(FindItem).FirstOrDefault(item => item != null);
		}

		return null;
	}

	/// <summary>
	/// Toggles playback: the same item stops. Another item starts only if playback resolves to
	/// video, audio or animated image with some URI; otherwise state is left untouched.
	/// </summary>
	public async Task ToggleInlinePlaybackAsync(MediaLibraryItem item)
	{
		if (IsInlinePlaybackItem(item.Id))
		{
			StopInlinePlayback();
			NotifyChanged();
			return;
		}

		var playback = await TryGetPlaybackAsync(item).ConfigureAwait(false);
		if (playback == null
			|| playback.Kind is not MediaLibraryPlaybackKind.Video
				and not MediaLibraryPlaybackKind.Audio
				and not MediaLibraryPlaybackKind.AnimatedImage
			|| (string.IsNullOrWhiteSpace(playback.WebUri) && string.IsNullOrWhiteSpace(playback.Uri)))
		{
			return;
		}

		_inlinePlaybackItemId = item.Id;
		_inlinePlayback = playback;
		NotifyChanged();
	}

	/// <summary>
	/// Does not notify; callers call NotifyChanged themselves.
	/// </summary>
	public void StopInlinePlayback()
	{
		_inlinePlaybackItemId = null;
		_inlinePlayback = null;
	}

	/// <summary>
	/// Stops playback when the inline item's visible index falls outside [startIndex, startIndex +
	/// count). Example: start 10 and count 5 keep indices 10 to 14.
	/// </summary>
	private void StopInlinePlaybackIfOutside(int startIndex, int count)
	{
		if (string.IsNullOrWhiteSpace(_inlinePlaybackItemId))
		{
			return;
		}

		var inlineIndex = GetVisibleItemIndex(_inlinePlaybackItemId);
		if (inlineIndex < startIndex || inlineIndex >= startIndex + count)
		{
			StopInlinePlayback();
			NotifyChanged();
		}
	}

	/// <summary>
	/// With a usable selection, the sequence is the selected items in visible order; otherwise it
	/// is just this item.
	/// </summary>
	private IReadOnlyList<string> BuildPlayerSequence(MediaLibraryItem item, bool useSelectionSequence)
	{
		if (useSelectionSequence && _selectedItemIds.Count > 0)
		{
			var selectedSequence = _visibleItems
				.Where(visibleItem => _selectedItemIds.Contains(visibleItem.Id))
				.Select(visibleItem => visibleItem.Id)
				.ToList();
			if (selectedSequence.Count > 0)
			{
				return selectedSequence;
			}
		}

		return [item.Id];
	}

	/// <summary>
	/// Linear ordinal search for the current player item within the sequence.
	/// </summary>
	private int GetCurrentPlayerSequenceIndex()
	{
		if (string.IsNullOrWhiteSpace(_itemPlayerId) || _itemPlayerSequenceIds.Count == 0)
		{
			return -1;
		}

		for (var index = 0; index < _itemPlayerSequenceIds.Count; index++)
		{
			if (string.Equals(_itemPlayerSequenceIds[index], _itemPlayerId, StringComparison.Ordinal))
			{
				return index;
			}
		}

		return -1;
	}

	/// <summary>
	/// Null becomes empty and text is trimmed. An explicit search drops the smart filter, and only
	/// the filter tree is rebuilt.
	/// </summary>
	public void SetSearchText(string? value)
	{
		_searchText = value?.Trim() ?? "";
		_selectedSmartFilterId = null;
		ApplyFilters();
		RebuildFilterTreeItems();
		NotifyChanged();
	}

	public void SetKindFilter(MediaLibraryKind value)
	{
		_kindFilter = value;
		_selectedSmartFilterId = null;
		ApplyFilters();
		RebuildFilterTreeItems();
		NotifyChanged();
	}

	/// <summary>
	/// Unlike SelectAllSourcesFilter, this also resets the kind filter and smart filter.
	/// </summary>
	public void SelectAllSources()
	{
		_selectedSourceId = null;
		_selectedFolderPath = null;
		_kindFilter = MediaLibraryKind.All;
		_selectedSmartFilterId = null;
		ApplyFilters();
		RebuildControlTreeItems();
		RebuildFolderTreeItems();
		NotifyChanged();
	}

	/// <summary>
	/// Clears kind, smart filter and search, but leaves the source and folder choice intact.
	/// </summary>
	private void SelectAllMediaFilter()
	{
		_kindFilter = MediaLibraryKind.All;
		_selectedSmartFilterId = null;
		_searchText = "";
		ApplyFilters();
		RebuildControlTreeItems();
		RebuildFolderTreeItems();
		NotifyChanged();
	}

	private void SelectAllSourcesFilter()
	{
		_selectedSourceId = null;
		_selectedFolderPath = null;
		ApplyFilters();
		RebuildControlTreeItems();
		RebuildFolderTreeItems();
		NotifyChanged();
	}

	/// <summary>
	/// Opens the properties panel for the item, not the player.
	/// </summary>
	public Task OpenItemAsync(MediaLibraryItem item)
	{
		_itemPropertiesId = item.Id;
		_isItemPropertiesOpen = true;
		NotifyChanged();
		return Task.CompletedTask;
	}

	/// <summary>
	/// The selection sequence is used only when the clicked item is itself selected.
	/// </summary>
	public Task PreviewItemAsync(MediaLibraryItem item)
	{
		return PreviewItemAsync(item, useSelectionSequence: _selectedItemIds.Contains(item.Id));
	}

	/// <summary>
	/// Tries provider playback, then a picture descriptor, then a preview image, then an
	/// unsupported descriptor, so _itemPlayback is never null afterwards. preservePlayerSequence
	/// keeps the prev/next list while stepping.
	/// </summary>
	private async Task PreviewItemAsync(
		MediaLibraryItem item,
		bool useSelectionSequence = false,
		bool preservePlayerSequence = false)
	{
		// Cleared before any await so stale playback or text isn't kept if a step below fails.
		_itemPlayback = null;
		ClearItemTextPreview();
		if (_fileInfoProviders != null)
		{
			_itemPlayback = await TryGetPlaybackAsync(item).ConfigureAwait(false);
		}
		if (_itemPlayback == null && item.Kind == MediaLibraryKind.Picture)
		{
			// Origin is Dynamic when the item has no content URI, otherwise Source.
			_itemPlayback = new MediaLibraryPlaybackDescriptor
			{
				ItemId = item.Id,
				ProviderId = item.FileInfoProviderId,
				Kind = MediaLibraryPlaybackKind.AnimatedImage,
				Uri = GetItemContentUri(item),
				WebUri = GetItemContentWebUri(item),
				MimeType = item.MimeType,
				Duration = item.Duration,
				Width = GetPreviewDimensions(item).Width,
				Height = GetPreviewDimensions(item).Height,
				CanSeek = false,
				Origin = string.IsNullOrWhiteSpace(GetItemContentUri(item))
					? MediaLibraryPreviewOrigin.Dynamic
					: MediaLibraryPreviewOrigin.Source
			};
		}
		if (_itemPlayback == null)
		{
			_itemPlayback = await CreatePreviewPlaybackDescriptorAsync(item).ConfigureAwait(false);
		}
		_itemPlayback ??= CreateUnsupportedPlaybackDescriptor(item);
		if (ShouldLoadTextPreview(item))
		{
			await LoadItemTextPreviewAsync(item).ConfigureAwait(false);
		}
		_itemPlayerId = item.Id;
		if (!preservePlayerSequence)
		{
			_itemPlayerSequenceIds = BuildPlayerSequence(item, useSelectionSequence);
		}
		_isItemPlayerOpen = true;
		NotifyChanged();
	}

	/// <summary>
	/// Returns null when there are no providers, the item has none of the Preview, TextPreview or
	/// Thumbnail capabilities, the provider throws an IO, access or invalid-operation error, or the
	/// result failed or has no URI. Other exceptions propagate.
	/// </summary>
	private async Task<MediaLibraryPlaybackDescriptor?> CreatePreviewPlaybackDescriptorAsync(MediaLibraryItem item)
	{
		if (_fileInfoProviders == null
			|| (!item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Preview)
				&& !item.Capabilities.HasFlag(MediaLibraryFileCapabilities.TextPreview)
				&& !item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Thumbnail)))
		{
			return null;
		}

		MediaLibraryPreviewResult preview;
		try
		{
			preview = await _fileInfoProviders
				.GetPreviewAsync(new MediaLibraryPreviewRequest(item, MediaLibraryPreviewSize.Original, null), CancellationToken.None)
				.ConfigureAwait(false);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
		{
			return null;
		}

		if (preview == null
			|| preview.State == MediaLibraryThumbnailState.Failed
			|| string.IsNullOrWhiteSpace(preview.Uri))
		{
			return null;
		}

		// Documents marked for presentation playback, or with a presentation extension, become
		// slides; everything else is shown as an image.
		var kind = item.Kind == MediaLibraryKind.Document
			&& (item.Capabilities.HasFlag(MediaLibraryFileCapabilities.PresentationPlayback)
				|| IsPresentationExtension(item.Extension))
			? MediaLibraryPlaybackKind.PresentationSlides
			: MediaLibraryPlaybackKind.Image;
		return new MediaLibraryPlaybackDescriptor
		{
			ItemId = item.Id,
			ProviderId = preview.ProviderId,
			Kind = kind,
			Uri = preview.Uri,
			WebUri = preview.WebUri,
			MimeType = preview.MimeType ?? item.MimeType,
			Duration = item.Duration,
			Width = preview.Width,
			Height = preview.Height,
			CanSeek = false,
			Origin = preview.Origin
		};
	}

	[SxAgentAction("Open media item properties by item id.", Name = "open-item-properties", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public Task OpenItemPropertiesByIdAsync(string itemId)
	{
		// Unknown ids are ignored silently rather than reported.
		var item = FindItem(itemId);
		return item == null ? Task.CompletedTask : OpenItemPropertiesAsync(item);
	}

	[SxAgentAction("Play a media item by item id when playback is available.", Name = "play-item", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
	public Task PlayItemByIdAsync(string itemId)
	{
		// As with properties, an id FindItem cannot resolve results in no action.
		var item = FindItem(itemId);
		return item == null ? Task.CompletedTask : PlayItemAsync(item);
	}
}
