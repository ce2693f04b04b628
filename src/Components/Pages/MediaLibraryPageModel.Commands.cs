/*
 * Command handlers for the media library page model: they change the page's private state for the
 * item player, properties panel, filter editor, source editor, tree selection and favorites, and
 * most of them end by calling NotifyChanged. Opening an item asks the file-info providers for a
 * playback descriptor. If the providers are absent, fail with a recoverable exception or return
 * null, it uses an unsupported fallback descriptor, and it may load a text preview. Selection and
 * filter commands update the selected source, folder, kind or smart filter, then call ApplyFilters
 * before rebuilding the control and folder trees. Source commands fill the New* form properties
 * from a folder picker, a cloud authorization or an existing source, and AddSourceAsync turns them
 * into a MediaLibrarySource for SaveOrAddSourceAsync.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BrinoRex.AI.Abstractions;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.App.CloudStorage;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed partial class MediaLibraryPageModel : SxPageModel
{
    /// <summary>
    /// Opens the player for this one item, with a one-element sequence. The player fields are
    /// written only after every await has finished, so the player opens with its descriptor and any
    /// preview already in place.
    /// </summary>
    public async Task PlayItemAsync(MediaLibraryItem item)
    {
        if (_fileInfoProviders is null)
        {
            // With no providers there is no lookup and no text preview: the fallback descriptor is
            // shown at once, and any previous preview is cleared.
            _itemPlayback = CreateUnsupportedPlaybackDescriptor(item);
            ClearItemTextPreview();
            _itemPlayerId = item.Id;
            _itemPlayerSequenceIds = new[] { item.Id };
            _isItemPlayerOpen = true;
            NotifyChanged();
            return;
        }

        // ConfigureAwait(false) lets the field writes and NotifyChanged that follow run on a
        // thread-pool thread rather than the caller's context.
        MediaLibraryPlaybackDescriptor? playback = await TryGetPlaybackAsync(item).ConfigureAwait(false);
        _itemPlayback = playback;
        // A null result, whether from a recoverable provider error or from the provider itself, is
        // replaced with the fallback. _itemPlayback is therefore never null while the player is
        // open.
        if (_itemPlayback is null)
        {
            _itemPlayback = CreateUnsupportedPlaybackDescriptor(item);
        }
        // Clearing happens before the preview check, so an item that gets no preview does not show
        // the text left over from the previously played item.
        ClearItemTextPreview();
        if (ShouldLoadTextPreview(item))
        {
            await LoadItemTextPreviewAsync(item).ConfigureAwait(false);
        }
        _itemPlayerId = item.Id;
        _itemPlayerSequenceIds = new[] { item.Id };
        _isItemPlayerOpen = true;
        NotifyChanged();
    }

    /// <summary>
    /// Builds a non-seekable descriptor of kind Unsupported that keeps the item's id, provider id,
    /// MIME type and duration, and marks its origin as FallbackArtwork.
    /// </summary>
    private static MediaLibraryPlaybackDescriptor CreateUnsupportedPlaybackDescriptor(MediaLibraryItem item)
    {
        return new MediaLibraryPlaybackDescriptor
        {
            ItemId = item.Id,
            ProviderId = item.FileInfoProviderId,
            Kind = MediaLibraryPlaybackKind.Unsupported,
            MimeType = item.MimeType,
            Duration = item.Duration,
            CanSeek = false,
            Origin = MediaLibraryPreviewOrigin.FallbackArtwork
        };
    }

    /// <summary>
    /// Returns null when there are no providers or when the provider throws one of the recoverable
    /// exception types. Any other exception reaches PlayItemAsync's caller.
    /// </summary>
    private async ValueTask<MediaLibraryPlaybackDescriptor?> TryGetPlaybackAsync(MediaLibraryItem item)
    {
        if (_fileInfoProviders is null)
        {
            return null;
        }

        try
        {
            return await _fileInfoProviders.GetPlaybackAsync(item).ConfigureAwait(false);
        }
        catch (Exception ex) when (IsRecoverableProviderException(ex))
        {
            return null;
        }
    }

    /// <summary>
    /// Derived types also match: ObjectDisposedException is an InvalidOperationException and
    /// PlatformNotSupportedException is a NotSupportedException. OperationCanceledException matches
    /// none of the four, so cancellation still propagates.
    /// </summary>
    private static bool IsRecoverableProviderException(Exception ex)
        => ex is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException;

    /// <summary>
    /// Resets the content, error and truncation flag together, for both opening and closing the
    /// player.
    /// </summary>
    private void ClearItemTextPreview()
    {
        _itemTextPreviewContent = null;
        _itemTextPreviewError = null;
        _itemTextPreviewTruncated = false;
    }

    /// <summary>
    /// Any one condition is enough. A MIME type of "TEXT/plain" qualifies whatever the item's kind,
    /// because the prefix test ignores case. A null MimeType gives null, and "== true" turns that
    /// into false.
    /// </summary>
    private static bool ShouldLoadTextPreview(MediaLibraryItem item)
        => item.Capabilities.HasFlag(MediaLibraryFileCapabilities.TextPreview)
            || item.Kind is MediaLibraryKind.Document or MediaLibraryKind.Code
            || item.MimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Completes synchronously. The Task return only lets async UI callers await it.
    /// </summary>
    public Task OpenItemPropertiesAsync(MediaLibraryItem item)
    {
        _itemPropertiesId = item.Id;
        _isItemPropertiesOpen = true;
        NotifyChanged();
        return Task.CompletedTask;
    }

    public Task ToggleFavoriteAsync(MediaLibraryItem item)
    {
        // Add returns false when the id is already present, which makes this a toggle: add when
        // absent, remove when present.
        if (!_favoriteItemIds.Add(item.Id))
        {
            _favoriteItemIds.Remove(item.Id);
        }

        // Copying the list gives _visibleItems a new instance and bumps its version. Anything
        // keyed on either one sees a change, even though only the favorite flag differs.
        _visibleItems = _visibleItems.ToList();
        _visibleItemsVersion++;
        NotifyChanged();
        return Task.CompletedTask;
    }

    [SxAgentAction("Toggle the favorite marker for a media item by item id.", Name = "toggle-item-favorite", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public Task ToggleFavoriteByIdAsync(string itemId)
    {
        // An unknown id is silently ignored.
        MediaLibraryItem? item = FindItem(itemId);
        return item is null ? Task.CompletedTask : ToggleFavoriteAsync(item);
    }

    public bool IsFavorite(string itemId)
        => _favoriteItemIds.Contains(itemId);

    public void CloseItemProperties()
    {
        _isItemPropertiesOpen = false;
        _itemPropertiesId = null;
        NotifyChanged();
    }


    /// <summary>
    /// The sequence is reset to an empty array rather than null, and the playback descriptor and
    /// preview are dropped with it.
    /// </summary>
    public void CloseItemPlayer()
    {
        _isItemPlayerOpen = false;
        _itemPlayerId = null;
        _itemPlayerSequenceIds = Array.Empty<string>();
        _itemPlayback = null;
        ClearItemTextPreview();
        NotifyChanged();
    }

    [SxAgentAction("Select a media source by its id.", Name = "select-source", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public void SelectSource(string sourceId)
    {
        // An unknown source id changes nothing. Ids are compared ordinally, so case matters.
        if (!Sources.Any(summary => string.Equals(summary.Source.Id, sourceId, StringComparison.Ordinal)))
        {
            return;
        }

        _selectedSourceId = sourceId;
        // A null folder path means the whole source is selected rather than one folder.
        _selectedFolderPath = null;
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
        NotifyChanged();
    }

    public void SelectFolder(string sourceId, string folderPath)
    {
        if (!Sources.Any(summary => string.Equals(summary.Source.Id, sourceId, StringComparison.Ordinal)))
        {
            return;
        }

        _selectedSourceId = sourceId;
        // Leading and trailing slashes are trimmed, and null becomes the empty string. For example
        // "/Music/Live/" is stored as "Music/Live".
        _selectedFolderPath = folderPath?.Trim('/') ?? "";
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
        NotifyChanged();
    }

    /// <summary>
    /// The node fields are checked in a fixed priority: all-media, then kind, then smart filter id,
    /// then source id. The first match wins, and data that is not a SourceTreeNode is ignored.
    /// </summary>
    public Task HandleFilterTreeSelectedAsync(SxTreeItemData item)
    {
        if (item.Data is not SourceTreeNode node)
        {
            return Task.CompletedTask;
        }

        if (node.IsAllMedia)
        {
            SelectAllMediaFilter();
        }
        else if (node.Kind is not null)
        {
            SelectKindSource(node.Kind.Value);
        }
        else if (!string.IsNullOrWhiteSpace(node.SmartFilterId))
        {
            SelectSmartFilter(node.SmartFilterId);
        }
        else if (!string.IsNullOrWhiteSpace(node.SourceId))
        {
            SelectSource(node.SourceId);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the all-sources node and nodes that carry a source summary act; any other node is
    /// ignored.
    /// </summary>
    public Task HandleSourceTreeSelectedAsync(SxTreeItemData item)
    {
        if (item.Data is not SourceTreeNode node)
        {
            return Task.CompletedTask;
        }

        if (node.IsAllSources)
        {
            SelectAllSourcesFilter();
        }
        else if (node.Summary is not null)
        {
            SelectSource(node.Summary.Source.Id);
        }

        return Task.CompletedTask;
    }

    public void SelectKindSource(MediaLibraryKind kind)
    {
        // All is delegated to SelectAllMediaFilter instead of being stored as a kind filter.
        if (kind == MediaLibraryKind.All)
        {
            SelectAllMediaFilter();
            return;
        }

        _kindFilter = kind;
        // Choosing a kind clears the selected smart filter, so this path never leaves both active.
        _selectedSmartFilterId = null;
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
        NotifyChanged();
    }

    /// <summary>
    /// A null editing id tells SaveFilter to create a new filter. The keyword and kind start from
    /// the current search text and kind filter.
    /// </summary>
    public void OpenCreateFilterDialog()
    {
        _editingFilterId = null;
        _filterEditorName = "";
        _filterEditorKeyword = _searchText;
        _filterEditorKind = _kindFilter;
        _filterEditorError = null;
        _isFilterEditorOpen = true;
        NotifyChanged();
    }

    public void OpenEditFilterDialog(string filterId)
    {
        MediaLibrarySmartFilter? filter = FindSmartFilter(filterId);
        if (filter is null)
        {
            return;
        }

        _editingFilterId = filter.Id;
        _filterEditorName = filter.Name;
        // The editor shows only the first Name/Contains rule and the first Kind/Equals rule.
        // SaveFilter rebuilds the rule list from these two fields alone.
        _filterEditorKeyword = filter.Rules.FirstOrDefault(rule =>
            rule.Field == MediaLibrarySmartFilterField.Name &&
            rule.Operator == MediaLibrarySmartFilterOperator.Contains)?.Value ?? "";
        MediaLibrarySmartFilterRule? kindRule = filter.Rules.FirstOrDefault(rule =>
            rule.Field == MediaLibrarySmartFilterField.Kind &&
            rule.Operator == MediaLibrarySmartFilterOperator.Equals);
        // When there is no kind rule, TryParse receives null and fails, so the editor shows All.
        // Case is ignored when matching enum names.
        _filterEditorKind = Enum.TryParse(kindRule?.Value, ignoreCase: true, out MediaLibraryKind kind)
            ? kind
            : MediaLibraryKind.All;
        _filterEditorError = null;
        _isFilterEditorOpen = true;
        NotifyChanged();
    }

    /// <summary>
    /// Seeds a new filter named after the kind's label. A null editing id means saving adds a smart
    /// filter instead of changing a preset.
    /// </summary>
    public void OpenPresetFilterEditor(MediaLibraryKind kind)
    {
        if (kind == MediaLibraryKind.All)
        {
            return;
        }

        _editingFilterId = null;
        _filterEditorName = GetKindLabel(kind);
        _filterEditorKeyword = "";
        _filterEditorKind = kind;
        _filterEditorError = null;
        _isFilterEditorOpen = true;
        NotifyChanged();
    }

    /// <summary>
    /// Name, keyword and kind are kept here, but every Open* method overwrites them before the
    /// editor is shown.
    /// </summary>
    public void CloseFilterEditor()
    {
        _isFilterEditorOpen = false;
        _editingFilterId = null;
        _filterEditorError = null;
        NotifyChanged();
    }

    public void SetFilterEditorKind(MediaLibraryKind kind)
    {
        _filterEditorKind = kind;
        NotifyChanged();
    }

    /// <summary>
    /// Validates, builds the rules, then upserts by id. Example: name "Docs", empty keyword, kind
    /// Document gives one Kind/Equals rule with value "Document". Empty keyword with kind All fails
    /// with RuleRequired.
    /// </summary>
    public void SaveFilter()
    {
        string name = _filterEditorName.Trim();
        string keyword = _filterEditorKeyword.Trim();
        // Trimming comes first, so a name made only of spaces fails the name check.
        if (string.IsNullOrWhiteSpace(name))
        {
            _filterEditorError = _l["MediaLibrary.Filter.NameRequired"];
            NotifyChanged();
            return;
        }

        if (string.IsNullOrWhiteSpace(keyword) && _filterEditorKind == MediaLibraryKind.All)
        {
            _filterEditorError = _l["MediaLibrary.Filter.RuleRequired"];
            NotifyChanged();
            return;
        }

        var rules = new List<MediaLibrarySmartFilterRule>();
        if (!string.IsNullOrWhiteSpace(keyword))
        {
            rules.Add(new MediaLibrarySmartFilterRule
            {
                Field = MediaLibrarySmartFilterField.Name,
                Operator = MediaLibrarySmartFilterOperator.Contains,
                Value = keyword
            });
        }

        if (_filterEditorKind != MediaLibraryKind.All)
        {
            rules.Add(new MediaLibrarySmartFilterRule
            {
                Field = MediaLibrarySmartFilterField.Kind,
                Operator = MediaLibrarySmartFilterOperator.Equals,
                Value = _filterEditorKind.ToString()
            });
        }

        // A new filter gets a GUID in "N" format, 32 hex digits without hyphens. An edited filter
        // keeps its id.
        var filter = new MediaLibrarySmartFilter
        {
            Id = string.IsNullOrWhiteSpace(_editingFilterId) ? Guid.NewGuid().ToString("N") : _editingFilterId,
            Name = name,
            Rules = rules
        };

        // Existing ids are matched ordinally and replaced in place. If the edited filter has been
        // removed since the editor opened, it is appended again under the same id.
        int existingIndex = _smartFilters.FindIndex(existing => string.Equals(existing.Id, filter.Id, StringComparison.Ordinal));
        if (existingIndex >= 0)
        {
            _smartFilters[existingIndex] = filter;
        }
        else
        {
            _smartFilters.Add(filter);
        }

        _selectedSmartFilterId = filter.Id;
        // Clearing the kind and search text lets the saved smart filter apply on its own.
        _kindFilter = MediaLibraryKind.All;
        _searchText = "";
        _isFilterEditorOpen = false;
        _editingFilterId = null;
        _filterEditorError = null;
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
        NotifyChanged();
    }

    public void SelectSmartFilter(string filterId)
    {
        // An unknown filter id changes nothing, and the kind and search text are kept.
        if (FindSmartFilter(filterId) is null)
        {
            return;
        }

        _selectedSmartFilterId = filterId;
        _kindFilter = MediaLibraryKind.All;
        _searchText = "";
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
        NotifyChanged();
    }

    public void RemoveSmartFilter(string filterId)
    {
        // RemoveAll returns the number removed. Zero means no filter had this id, so nothing
        // changes.
        if (_smartFilters.RemoveAll(filter => string.Equals(filter.Id, filterId, StringComparison.Ordinal)) == 0)
        {
            return;
        }

        // Filters are re-applied only when the removed filter was the selected one. Otherwise only
        // the filter tree is rebuilt.
        if (string.Equals(_selectedSmartFilterId, filterId, StringComparison.Ordinal))
        {
            _selectedSmartFilterId = null;
            ApplyFilters();
        }

        RebuildFilterTreeItems();
        NotifyChanged();
    }

    public void RemovePresetFilter(MediaLibraryKind kind)
    {
        // All cannot be hidden. Add returning false means the preset is already hidden, so nothing
        // changes.
        if (kind == MediaLibraryKind.All || !_hiddenPresetFilters.Add(kind))
        {
            return;
        }

        // Hiding the active preset also drops it as the kind filter, so results stop using a
        // filter the tree no longer shows.
        if (_kindFilter == kind)
        {
            _kindFilter = MediaLibraryKind.All;
            ApplyFilters();
        }

        RebuildFilterTreeItems();
        NotifyChanged();
    }

    /// <summary>
    /// Makes all hidden presets visible again but does not reselect any kind filter. An empty set
    /// is a no-op.
    /// </summary>
    public void RestorePresetFilters()
    {
        if (_hiddenPresetFilters.Count == 0)
        {
            return;
        }

        _hiddenPresetFilters.Clear();
        RebuildFilterTreeItems();
        NotifyChanged();
    }

    public Task HandleFolderExpandedAsync(SxTreeItemData item)
    {
        // The expanded and collapsed sets are updated as a pair, so this id ends up in exactly one
        // of them.
        if (item.IsExpanded)
        {
            _expandedFolderIds.Add(item.Id);
            _collapsedFolderIds.Remove(item.Id);
        }
        else
        {
            _expandedFolderIds.Remove(item.Id);
            _collapsedFolderIds.Add(item.Id);
        }

        RebuildFolderTreeItems();
        NotifyChanged();
        return Task.CompletedTask;
    }

    public Task HandleFolderSelectedAsync(SxTreeItemData item)
    {
        if (item.Data is not MediaLibraryFolderNode node)
        {
            return Task.CompletedTask;
        }

        // A node with an empty path is a source root and goes through SelectSource, which sets the
        // folder to null. Other nodes select their folder.
        if (string.IsNullOrWhiteSpace(node.Path))
        {
            SelectSource(node.SourceId);
        }
        else
        {
            SelectFolder(node.SourceId, node.Path);
        }

        return Task.CompletedTask;
    }

    public void SetNewSourceKind(MediaLibrarySourceKind value)
    {
        NewSourceKind = value;
        // CloudDrive fills in the default provider id only when none is set. Demo overwrites
        // location, provider id, stable key and native identifier with the demo constants, but
        // keeps a name the user has typed.
        if (value == MediaLibrarySourceKind.CloudDrive && string.IsNullOrWhiteSpace(NewSourceProviderId))
        {
            NewSourceProviderId = "icloud_drive";
        }
        else if (value == MediaLibrarySourceKind.Demo)
        {
            NewSourceLocation = MediaLibrarySource.DemoLocation;
            NewSourceProviderId = MediaLibrarySource.DemoProviderId;
            NewSourceStableSourceKey = MediaLibrarySource.DemoStableSourceKey;
            NewSourceNativeIdentifier = MediaLibrarySource.DemoStableSourceKey;
            if (string.IsNullOrWhiteSpace(NewSourceName))
            {
                NewSourceName = MediaLibrarySource.DemoDisplayName;
            }
        }

        _addSourceError = null;
        NotifyChanged();
    }

    public void SetNewSourceProviderId(string value)
    {
        // Null becomes "". Any non-empty provider id switches the kind to CloudDrive, while
        // clearing the id leaves the kind unchanged.
        NewSourceProviderId = value?.Trim() ?? "";
        if (!string.IsNullOrWhiteSpace(NewSourceProviderId))
        {
            NewSourceKind = MediaLibrarySourceKind.CloudDrive;
        }
        _addSourceError = null;
        NotifyChanged();
    }

    [SxAgentAction("Open the add source dialog.", Name = "open-add-source-dialog", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public void OpenAddSourceDialog()
    {
        // A null editing id marks the form as adding a new source rather than editing one.
        _editingSourceId = null;
        ResetNewSourceForm();
        _isAddSourceOpen = true;
        _addSourceError = null;
        NotifyChanged();
    }

    [SxAgentAction("Open the edit dialog for a media source by source id.", Name = "open-edit-source-dialog", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public void OpenEditSourceDialog(string sourceId)
    {
        // An unknown source id is ignored. Nullable source fields are loaded as "" because the
        // form properties hold empty strings, not nulls.
        MediaLibrarySourceSummary? summary = FindSourceSummary(sourceId);
        if (summary is null)
        {
            return;
        }

        MediaLibrarySource source = summary.Source;
        _editingSourceId = source.Id;
        NewSourceName = source.Name;
        NewSourceLocation = source.Location;
        NewSourceKind = source.Kind;
        NewSourceProviderId = source.ProviderId ?? "";
        NewSourceProviderAccessKey = source.ProviderAccessKey ?? "";
        NewSourceAccessToken = source.AccessToken ?? "";
        NewSourceStableSourceKey = source.StableSourceKey ?? "";
        NewSourceProviderContainer = source.ProviderContainer ?? "";
        NewSourceProviderAccount = source.ProviderAccount ?? "";
        NewSourceProviderRootRelativePath = source.ProviderRootRelativePath ?? "";
        NewSourceNativeIdentifier = source.NativeIdentifier ?? "";
        NewSourceEnabled = source.Enabled;
        // The properties panel is closed so that it and the editor are not both open for the
        // source.
        _isSourcePropertiesOpen = false;
        _sourcePropertiesId = null;
        _isAddSourceOpen = true;
        _addSourceError = null;
        NotifyChanged();
    }

    [SxAgentAction("Toggle the add source dialog.", Name = "toggle-add-source-editor", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public void ToggleAddSourceEditor()
    {
        if (_isAddSourceOpen)
        {
            CloseAddSourceEditor();
            return;
        }

        OpenAddSourceDialog();
    }

    /// <summary>
    /// Closing also resets the form, so a later open starts empty unless OpenEditSourceDialog
    /// refills it.
    /// </summary>
    public void CloseAddSourceEditor()
    {
        _isAddSourceOpen = false;
        _editingSourceId = null;
        ResetNewSourceForm();
        NotifyChanged();
    }

    public async Task BrowseSourceLocationAsync()
    {
        if (_folderPicker is null)
        {
            _addSourceError = _l["MediaLibrary.Source.BrowseUnavailable"];
            NotifyChanged();
            return;
        }

        // Blank form fields are passed to the picker as null. The last argument is the localized
        // browse text.
        MauiFolderPickerResult? result = await _folderPicker.PickFolderAsync(new MauiFolderPickerOptions(
            string.IsNullOrWhiteSpace(NewSourceLocation) ? null : NewSourceLocation,
            string.IsNullOrWhiteSpace(NewSourceAccessToken) ? null : NewSourceAccessToken,
            string.IsNullOrWhiteSpace(NewSourceProviderId) ? null : NewSourceProviderId,
            string.IsNullOrWhiteSpace(NewSourceStableSourceKey) ? null : NewSourceStableSourceKey,
            string.IsNullOrWhiteSpace(NewSourceProviderContainer) ? null : NewSourceProviderContainer,
            string.IsNullOrWhiteSpace(NewSourceProviderAccount) ? null : NewSourceProviderAccount,
            string.IsNullOrWhiteSpace(NewSourceProviderRootRelativePath) ? null : NewSourceProviderRootRelativePath,
            _l["MediaLibrary.Source.Browse"]));
        // A null result leaves the form and error unchanged, and NotifyChanged is not called.
        if (result is null)
        {
            return;
        }

        ApplyPickedFolder(result);
        NotifyChanged();
    }

    public async Task ConnectCloudProviderAsync(string providerId)
    {
        // providerId must be non-null. The kind and provider are set before any check, so even a
        // failed connect leaves the form showing this provider.
        providerId = providerId.Trim();
        NewSourceKind = MediaLibrarySourceKind.CloudDrive;
        NewSourceProviderId = providerId;

        // This provider id gets a hint message instead of an authorization attempt.
        if (string.Equals(providerId, "icloud_drive", StringComparison.Ordinal))
        {
            _addSourceError = _l["MediaLibrary.Source.Cloud.ICloudBrowseHint"];
            NotifyChanged();
            return;
        }

        ICloudStorageProvider? provider = _cloudStorage?.GetProvider(providerId);
        if (provider is null)
        {
            _addSourceError = _l["MediaLibrary.Source.Cloud.ProviderUnavailable"];
            NotifyChanged();
            return;
        }

        // The root prefers the provider-relative path, then the location, then null. Example: an
        // empty relative path and location " Music " give "Music".
        string? root = string.IsNullOrWhiteSpace(NewSourceProviderRootRelativePath)
            ? string.IsNullOrWhiteSpace(NewSourceLocation) ? null : NewSourceLocation.Trim()
            : NewSourceProviderRootRelativePath.Trim();
        var requested = new CloudStorageLocation(providerId, null, root);
        CloudStorageAuthorizationResult auth = await provider.AuthorizeAsync(requested);
        if (!auth.Success)
        {
            // Cancellation gets its own message. Other failures use the provider's message when it
            // has one, otherwise a generic one.
            _addSourceError = auth.IsCanceled
                ? _l["MediaLibrary.Source.Cloud.ConnectCanceled"]
                : auth.Message ?? _l["MediaLibrary.Source.Cloud.ConnectFailed"];
            NotifyChanged();
            return;
        }

        // The access key falls back from AccessKey to the account email to the account id. The
        // account label falls back from email to display name to id.
        NewSourceProviderAccessKey = auth.AccessKey ?? auth.Account?.Email ?? auth.Account?.Id ?? "";
        NewSourceProviderAccount = auth.Account?.Email ?? auth.Account?.DisplayName ?? auth.Account?.Id ?? "";
        NewSourceProviderRootRelativePath = root ?? "";
        if (string.IsNullOrWhiteSpace(NewSourceName))
        {
            NewSourceName = string.IsNullOrWhiteSpace(auth.Account?.DisplayName)
                ? GetCloudProviderLabel(providerId)
                : $"{GetCloudProviderLabel(providerId)} - {auth.Account!.DisplayName}";
        }
        if (string.IsNullOrWhiteSpace(NewSourceLocation))
        {
            string key = string.IsNullOrWhiteSpace(NewSourceProviderAccessKey) ? "default" : Uri.EscapeDataString(NewSourceProviderAccessKey);
            NewSourceLocation = $"cloud://{providerId}/{key}";
        }

        _addSourceError = null;
        NotifyChanged();
    }

    [SxAgentAction("Add a local media source by file-system path.", Name = "add-local-source", Domain = "media-library", Risk = BrinoRexToolRiskLevel.Low)]
    public Task AddLocalSourceAsync(string path)
    {
        // Only the location and kind are overwritten. Name, enabled flag and provider fields stay
        // as they are in the form.
        NewSourceLocation = path;
        NewSourceKind = MediaLibrarySourceKind.LocalFolder;
        return AddSourceAsync();
    }

    public async Task AddSourceAsync()
    {
        // Demo sources come from the fixture factory and ignore the location and provider fields.
        // Only the name, defaulting to the demo display name, and the enabled flag are passed on.
        if (NewSourceKind == MediaLibrarySourceKind.Demo)
        {
            if (_fixtureSourceFactory is null)
            {
                _addSourceError = _l["MediaLibrary.Source.FixtureUnavailable"];
                NotifyChanged();
                return;
            }

            MediaLibrarySource fixtureSource = await _fixtureSourceFactory.CreateFixtureSourceAsync(new MediaLibraryFixtureSourceRequest(
                string.IsNullOrWhiteSpace(NewSourceName) ? MediaLibrarySource.DemoDisplayName : NewSourceName,
                NewSourceEnabled));
            await SaveOrAddSourceAsync(fixtureSource);
            return;
        }

        string location = NewSourceLocation.Trim();
        if (string.IsNullOrWhiteSpace(location) &&
            NewSourceKind == MediaLibrarySourceKind.CloudDrive &&
            !string.IsNullOrWhiteSpace(NewSourceProviderId) &&
            !string.IsNullOrWhiteSpace(NewSourceProviderAccessKey))
        {
            location = $"cloud://{NewSourceProviderId.Trim()}/{Uri.EscapeDataString(NewSourceProviderAccessKey.Trim())}";
        }

        if (string.IsNullOrWhiteSpace(location))
        {
            _addSourceError = _l["MediaLibrary.Source.PathRequired"];
            NotifyChanged();
            return;
        }

        // Blank optional fields become null. The name falls back to BuildDefaultSourceName, and
        // Enabled is set through a with expression on the created record.
        var source = MediaLibrarySource.Create(
            string.IsNullOrWhiteSpace(NewSourceName) ? BuildDefaultSourceName(NewSourceKind, location) : NewSourceName.Trim(),
            NewSourceKind,
            location,
            string.IsNullOrWhiteSpace(NewSourceProviderId) ? null : NewSourceProviderId,
            string.IsNullOrWhiteSpace(NewSourceProviderAccessKey) ? null : NewSourceProviderAccessKey,
            string.IsNullOrWhiteSpace(NewSourceAccessToken) ? null : NewSourceAccessToken,
            string.IsNullOrWhiteSpace(NewSourceStableSourceKey) ? null : NewSourceStableSourceKey,
            string.IsNullOrWhiteSpace(NewSourceProviderContainer) ? null : NewSourceProviderContainer,
            string.IsNullOrWhiteSpace(NewSourceProviderAccount) ? null : NewSourceProviderAccount,
            string.IsNullOrWhiteSpace(NewSourceProviderRootRelativePath) ? null : NewSourceProviderRootRelativePath,
            string.IsNullOrWhiteSpace(NewSourceNativeIdentifier) ? null : NewSourceNativeIdentifier) with
        {
            Enabled = NewSourceEnabled
        };

        await SaveOrAddSourceAsync(source);
    }
}
