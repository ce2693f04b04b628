/*
 * Builds the row data for three navigation trees (filters, sources, folders) and computes which
 * library items are visible. Each Rebuild method reads the page's current selection fields and
 * snapshot, then replaces its list field with new SxTreeItemData rows. Each row carries data-
 * attributes that mirror its id, kind and selected state, and a SourceTreeNode or folder node in
 * Data. ApplyFilters narrows the items in a fixed order (source, folder, kind, smart filter,
 * search) and then rebuilds the id-to-index map. The selection fields have to be set before these
 * methods run, or the IsSelected flags and the visible list show the old selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.App;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed partial class MediaLibraryPageModel
{
    /// <summary>
    /// Produces the "All media" row, then one row per preset kind that is not hidden, then one row
    /// per smart filter. A preset row counts as selected only when no smart filter is chosen, so
    /// choosing a smart filter moves the highlight away from the presets even if _kindFilter still
    /// holds a kind.
    /// </summary>
    private void RebuildFilterTreeItems()
    {
        // A null, empty or whitespace smart filter id all count as "none chosen".
        var allSelected = _kindFilter == MediaLibraryKind.All && string.IsNullOrWhiteSpace(_selectedSmartFilterId);
        var items = new List<SxTreeItemData>
        {
            new()
            {
                Id = "media-library-filter-all",
                Text = _l["MediaLibrary.AllMedia"],
                Icon = "photo-film",
                IsSelected = allSelected,
                Attributes = new Dictionary<string, object?>
                {
                    ["data-sx-interaction-map-control"] = "filter-row",
                    ["data-sx-interaction-map-label"] = _l["MediaLibrary.AllMedia"],
                    ["data-media-library-tree"] = "filters",
                    ["data-media-library-filter-id"] = "all",
                    ["data-media-library-filter-kind"] = "all",
                    ["data-media-library-filter-selected"] = allSelected ? "true" : "false"
                },
                Data = SourceTreeNode.All
            }
        };

        // Only these five kinds get preset rows, in this order. Kinds listed in
        // _hiddenPresetFilters are dropped, and the other rows keep their relative order.
        items.AddRange(new[]
        {
            MediaLibraryKind.Video,
            MediaLibraryKind.Audio,
            MediaLibraryKind.Picture,
            MediaLibraryKind.Document,
            MediaLibraryKind.DiscImage
        }
            .Where(kind => !_hiddenPresetFilters.Contains(kind))
            .Select(kind =>
            {
                var selected = _kindFilter == kind && string.IsNullOrWhiteSpace(_selectedSmartFilterId);
                return new SxTreeItemData
                {
                    Id = $"media-library-filter-kind-{kind}",
                    Text = GetKindLabel(kind),
                    Icon = GetKindIcon(kind),
                    IsSelected = selected,
                    Attributes = new Dictionary<string, object?>
                    {
                        ["data-sx-interaction-map-control"] = "filter-row",
                        ["data-sx-interaction-map-label"] = GetKindLabel(kind),
                        ["data-media-library-tree"] = "filters",
                        ["data-media-library-filter-id"] = $"kind:{kind}",
                        ["data-media-library-filter-kind"] = kind.ToString(),
                        ["data-media-library-filter-selected"] = selected ? "true" : "false"
                    },
                    Data = SourceTreeNode.ForKind(kind)
                };
            }));

        items.AddRange(_smartFilters.Select(filter =>
        {
            // The ordinal comparison is case-sensitive, so ids that differ only in case select
            // different rows.
            var filterSelected = string.Equals(_selectedSmartFilterId, filter.Id, StringComparison.Ordinal);
            return new SxTreeItemData
            {
                Id = $"media-library-filter-smart-{filter.Id}",
                Text = filter.Name,
                Icon = "wand-magic-sparkles",
                IsSelected = filterSelected,
                Attributes = new Dictionary<string, object?>
                {
                    ["data-sx-interaction-map-control"] = "filter-row",
                    ["data-sx-interaction-map-label"] = filter.Name,
                    ["data-media-library-tree"] = "filters",
                    ["data-media-library-filter-id"] = $"smart:{filter.Id}",
                    ["data-media-library-smart-filter-id"] = filter.Id,
                    ["data-media-library-filter-kind"] = "smart",
                    ["data-media-library-filter-selected"] = filterSelected ? "true" : "false"
                },
                Data = SourceTreeNode.ForSmartFilter(filter.Id)
            };
        }));

        // The list is replaced as a whole rather than edited in place, so any view holding the
        // previous list is not changed.
        _filterTreeItems = items;
    }

    /// <summary>
    /// Produces an "All sources" row, then one row per snapshot source, in snapshot order.
    /// </summary>
    private void RebuildSourceTreeItems()
    {
        var items = new List<SxTreeItemData>
        {
            new()
            {
                // "All sources" is highlighted only when neither a source nor a folder path is
                // selected.
                Id = "media-library-source-all",
                Text = _l["MediaLibrary.Selection.AllSources"],
                Icon = "hard-drive",
                IsSelected = _selectedSourceId is null && string.IsNullOrWhiteSpace(_selectedFolderPath),
                Attributes = new Dictionary<string, object?>
                {
                    ["data-sx-interaction-map-control"] = "source-row",
                    ["data-sx-interaction-map-label"] = _l["MediaLibrary.Selection.AllSources"],
                    ["data-media-library-tree"] = "sources",
                    ["data-media-library-source-id"] = "all",
                    ["data-media-library-source-kind"] = "all",
                    ["data-media-library-source-selected"] = _selectedSourceId is null && string.IsNullOrWhiteSpace(_selectedFolderPath) ? "true" : "false"
                },
                Data = SourceTreeNode.AllSources
            }
        };

        items.AddRange(_snapshot.Sources.Select(summary =>
        {
            // A source row is selected only when its id matches and no folder path is set. Picking
            // a folder therefore moves the highlight from the source tree to the folder tree. The
            // row's data-media-library-source-selected attribute repeats the same test.
            return new SxTreeItemData
            {
                Id = $"media-library-source-{summary.Source.Id}",
                Text = summary.Source.Name,
                Icon = GetSourceKindIcon(summary.Source.Kind),
                IsSelected = string.Equals(_selectedSourceId, summary.Source.Id, StringComparison.Ordinal) && string.IsNullOrWhiteSpace(_selectedFolderPath),
                Attributes = new Dictionary<string, object?>
                {
                    ["data-sx-interaction-map-control"] = "source-row",
                    ["data-sx-interaction-map-label"] = summary.Source.Name,
                    ["data-media-library-tree"] = "sources",
                    ["data-media-library-source-id"] = summary.Source.Id,
                    ["data-media-library-source-kind"] = summary.Source.Kind.ToString(),
                    ["data-media-library-source-status"] = summary.Status.ToString(),
                    ["data-media-library-source-status-class"] = GetSourceStatusDotClass(summary.Status),
                    ["data-media-library-source-fixture"] = summary.Source.IsFixture ? "true" : "false",
                    ["data-media-library-source-selected"] = string.Equals(_selectedSourceId, summary.Source.Id, StringComparison.Ordinal) && string.IsNullOrWhiteSpace(_selectedFolderPath) ? "true" : "false"
                },
                Data = new SourceTreeNode(summary.Source.Id, summary, IsAllMedia: false)
            };
        }));

        _sourceTreeItems = items;
    }

    /// <summary>
    /// Uses the snapshot's top-level folder nodes as tree roots. When a source is selected, only
    /// that source's roots are kept, matched by exact ordinal id.
    /// </summary>
    private void RebuildFolderTreeItems()
    {
        IReadOnlyList<MediaLibraryFolderNode> roots;
        if (_selectedSourceId is not null)
        {
            var sourceFolders = _snapshot.Folders
                .Where(folder => string.Equals(folder.SourceId, _selectedSourceId, StringComparison.Ordinal))
                .ToList();
            roots = sourceFolders;
        }
        else
        {
            roots = _snapshot.Folders;
        }

        // Each root expands into a full subtree through the recursion in BuildTreeItem.
        _folderTreeItems = roots.Select(BuildTreeItem).ToList();
    }

    /// <summary>
    /// Converts a folder node and all its descendants recursively. The item count is formatted with
    /// the invariant culture so the attribute text does not change with the user's locale.
    /// </summary>
    private SxTreeItemData BuildTreeItem(MediaLibraryFolderNode node)
    {
        return new SxTreeItemData
        {
            Id = node.Id,
            Text = node.Name,
            Icon = ResolveFolderIcon(node),
            IsExpanded = IsFolderExpanded(node),
            IsSelected = IsFolderSelected(node.SourceId, node.Path),
            Attributes = new Dictionary<string, object?>
            {
                ["data-sx-interaction-map-control"] = "folder-row",
                ["data-sx-interaction-map-label"] = node.Name,
                ["data-media-library-tree"] = "folders",
                ["data-media-library-source-id"] = node.SourceId,
                ["data-media-library-folder-path"] = node.Path,
                ["data-media-library-folder-id"] = node.Id,
                ["data-media-library-folder-selected"] = IsFolderSelected(node.SourceId, node.Path) ? "true" : "false",
                ["data-media-library-folder-total-count"] = node.TotalItemCount.ToString(CultureInfo.InvariantCulture)
            },
            Data = node,
            Children = node.Children.Select(BuildTreeItem).ToList()
        };
    }

    /// <summary>
    /// A node with an empty path is treated as a source root and takes its source's icon. If the
    /// source summary cannot be found, it falls back to "folder-tree".
    /// </summary>
    private string ResolveFolderIcon(MediaLibraryFolderNode node)
    {
        if (string.IsNullOrWhiteSpace(node.Path))
        {
            var source = FindSourceSummary(node.SourceId);
            return source is null ? "folder-tree" : GetSourceDisplayIcon(source);
        }

        // Name and path are tested together, one keyword group at a time in the order below. When
        // words from two groups appear, the earlier group decides: a folder called "videos" under
        // a "music" path gets the video icon.
        var name = node.Name + " " + node.Path;
        if (ContainsAny(name, "movie", "movies", "video", "videos", "film", "films", "clip", "clips"))
            return GetKindIcon(MediaLibraryKind.Video);
        if (ContainsAny(name, "music", "audio", "sound", "sounds", "song", "songs", "album", "albums", "podcast"))
            return GetKindIcon(MediaLibraryKind.Audio);
        if (ContainsAny(name, "picture", "pictures", "photo", "photos", "image", "images", "camera", "dcim"))
            return GetKindIcon(MediaLibraryKind.Picture);
        if (ContainsAny(name, "book", "books", "document", "documents", "pdf", "office", "ppt", "deck", "decks"))
            return GetKindIcon(MediaLibraryKind.Document);
        if (ContainsAny(name, "code", "source", "repo", "script", "components"))
            return GetKindIcon(MediaLibraryKind.Code);
        if (ContainsAny(name, "archive", "archives", "iso", "disc", "dvd"))
            return GetKindIcon(MediaLibraryKind.DiscImage);

        // Any node that matches no keyword group gets the generic folder icon.
        return "folder";
    }

    /// <summary>
    /// Rules in order of precedence: an explicit collapse always wins, source roots start expanded,
    /// then an explicit expand applies, and otherwise a folder opens automatically when it is an
    /// ancestor of the selected folder.
    /// </summary>
    private bool IsFolderExpanded(MediaLibraryFolderNode node)
    {
        if (_collapsedFolderIds.Contains(node.Id))
            return false;

        if (string.IsNullOrWhiteSpace(node.Path))
            return true;

        if (_expandedFolderIds.Contains(node.Id))
            return true;

        // The trailing slash prevents prefix false positives. With selected path
        // "Media/Music/Rock", node "Media/Music" expands but node "Media/Mus" does not. The path
        // match ignores case, but the source ids must match exactly.
        return string.Equals(_selectedSourceId, node.SourceId, StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(_selectedFolderPath)
            && _selectedFolderPath.StartsWith($"{node.Path}/", StringComparison.OrdinalIgnoreCase);
    }

    private void ApplyFilters()
    {
        IEnumerable<MediaLibraryItem> items = _sortedItems;
        // filteredBytes holds a precomputed total only while the items are still a whole cached
        // set. Every step that narrows with Where sets it to null, so the total is summed from the
        // final list instead.
        long? filteredBytes = _sortedItemsTotalBytes;
        if (_selectedSourceId is not null)
        {
            if (_itemsBySourceId.TryGetValue(_selectedSourceId, out var sourceItems))
            {
                items = sourceItems;
                filteredBytes = _totalBytesBySourceId.TryGetValue(_selectedSourceId, out var sourceBytes)
                    ? sourceBytes
                    : null;
            }
            else
            {
                // If the selected source has no cached items, the result is empty with a total of
                // zero bytes.
                items = Array.Empty<MediaLibraryItem>();
                filteredBytes = 0L;
            }
        }
        if (!string.IsNullOrWhiteSpace(_selectedFolderPath))
        {
            items = items.Where(item => IsInSelectedFolder(item.FolderPath, _selectedFolderPath));
            filteredBytes = null;
        }

        if (_kindFilter != MediaLibraryKind.All)
        {
            // The kind index replaces the items outright, so it is used only when no source or
            // folder has already narrowed them. Otherwise the kind is applied as a Where filter
            // over the current set.
            if (
                _selectedSourceId is null
                && string.IsNullOrWhiteSpace(_selectedFolderPath)
                && _itemsByKind.TryGetValue(_kindFilter, out var kindItems)
            )
            {
                items = kindItems;
                filteredBytes = _totalBytesByKind.TryGetValue(_kindFilter, out var kindBytes)
                    ? kindBytes
                    : null;
            }
            else
            {
                items = items.Where(item => item.Kind == _kindFilter);
                filteredBytes = null;
            }
        }

        // The smart filter applies only when the stored id resolves to a filter. It stacks on top
        // of the kind, source and folder filters already applied.
        var selectedSmartFilter = FindSmartFilter(_selectedSmartFilterId);
        if (selectedSmartFilter is not null)
        {
            items = items.Where(selectedSmartFilter.Matches);
            filteredBytes = null;
        }

        if (!string.IsNullOrWhiteSpace(_searchText))
        {
            items = items.Where(MatchesSearch);
            filteredBytes = null;
        }

        // When no Where step ran, items is already a cached List and is reused as the same
        // instance. Otherwise the query is materialized here, and every deferred filter is
        // evaluated exactly once.
        _visibleItems = items as List<MediaLibraryItem> ?? items.ToList();
        // The map lets callers find an item's position by id. If two items share an id, the later
        // index overwrites the earlier one.
        _visibleItemIndexById = new Dictionary<string, int>(_visibleItems.Count, StringComparer.Ordinal);
        for (var index = 0; index < _visibleItems.Count; index++)
        {
            _visibleItemIndexById[_visibleItems[index].Id] = index;
        }
        // Bumping the version and clearing the queued and pending preview windows invalidates any
        // preview request built for the previous list.
        _visibleItemsVersion++;
        _lastQueuedPreviewWindow = null;
        _pendingPreviewWindowRequest = null;
        // Example: selecting one source with a cached total keeps that total, and adding search
        // text forces a fresh sum over the matching items.
        _visibleTotalBytes = filteredBytes ?? _visibleItems.Sum(item => item.SizeBytes);
    }

    /// <summary>
    /// A default (unset) modified time falls back to the creation time, so items without a modified
    /// timestamp still sort by a real date.
    /// </summary>
    private static DateTimeOffset ResolveSortTimestamp(MediaLibraryItem item)
        => item.ModifiedAtUtc == default ? item.CreatedAtUtc : item.ModifiedAtUtc;
}
