/*
 * Turns library enums, sizes, dates and rates into localized text and icon names, and runs the
 * source properties panel, source removal, enabling, scan stopping and source saving. Labels are
 * looked up through _l with keys built from enum names, and icons come from fixed switch tables.
 * Each change to sources goes through _library and then awaits RefreshLibraryAsync. Removal takes
 * two steps: a Request method stores the id and opens a confirmation, Cancel clears it, and
 * Confirm consumes the stored id. NormalizeSelection and RestoreSnapshotAfterStoppedScan keep
 * selection and open dialogs consistent with the current snapshot.
 */
using System.Globalization;
using System.Text;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed partial class MediaLibraryPageModel : SxPageModel
{
    /// <summary>
    /// The key is built from the enum member name, so Video looks up "MediaLibrary.Kind.Video";
    /// renaming a member also needs a matching resource key.
    /// </summary>
    public string GetKindLabel(MediaLibraryKind kind) => _l[$"MediaLibrary.Kind.{kind}"];

    /// <summary>
    /// Document and Text share one icon, and any kind not listed falls through to "file".
    /// </summary>
    public string GetKindIcon(MediaLibraryKind kind) => kind switch
    {
        MediaLibraryKind.All => "photo-film",
        MediaLibraryKind.Video => "film",
        MediaLibraryKind.Audio => "music",
        MediaLibraryKind.Picture => "image",
        MediaLibraryKind.Document or MediaLibraryKind.Text => "file-lines",
        MediaLibraryKind.DiscImage => "compact-disc",
        MediaLibraryKind.Code => "file-code",
        MediaLibraryKind.Project => "diagram-project",
        _ => "file"
    };

    /// <summary>
    /// Uses the same key pattern as GetKindLabel, so every source kind name needs a
    /// "MediaLibrary.SourceKind." resource.
    /// </summary>
    public string GetSourceKindLabel(MediaLibrarySourceKind kind) => _l[$"MediaLibrary.SourceKind.{kind}"];

    public string GetSourceKindIcon(MediaLibrarySourceKind kind) => kind switch
    {
        MediaLibrarySourceKind.RemovableFolder => "sd-card",
        MediaLibrarySourceKind.NetworkShare => "network-wired",
        MediaLibrarySourceKind.CloudDrive => "cloud",
        MediaLibrarySourceKind.Demo => "flask",
        _ => "folder"
    };

    /// <summary>
    /// A per-source icon in _sourceDisplayIconById takes precedence; a source without one gets the
    /// icon for its kind.
    /// </summary>
    public string GetSourceDisplayIcon(MediaLibrarySourceSummary summary) =>
        _sourceDisplayIconById.TryGetValue(summary.Source.Id, out var icon) ? icon : GetSourceKindIcon(summary.Source.Kind);

    /// <summary>
    /// The status, followed by the scan's detail when there is one.
    /// </summary>
    public string GetSourceStatusTitle(MediaLibrarySourceSummary summary)
    {
        // The status enum name forms the key, as with the kind labels.
        var status = _l[$"MediaLibrary.SourceStatus.{summary.Status}"];
        return string.IsNullOrWhiteSpace(summary.Detail) ? status : $"{status}: {summary.Detail}";
    }

    /// <summary>
    /// The class is the fixed prefix plus the lower-cased status name, so the stylesheet needs one
    /// modifier class per status member.
    /// </summary>
    private static string GetSourceStatusDotClass(MediaLibrarySourceStatus status) =>
        "media-library-source-status--" + status.ToString().ToLowerInvariant();

    /// <summary>
    /// Unknown provider ids are shown as they are.
    /// </summary>
    public string GetCloudProviderLabel(string providerId) =>
        CloudProviderOptions.Contains(providerId) ? _l[$"MediaLibrary.CloudProvider.{providerId}"] : providerId;

    /// <summary>
    /// Only two provider ids have their own icons; every other id, known or not, uses "cloud".
    /// </summary>
    public string GetCloudProviderIcon(string providerId) => providerId switch
    {
        "google_drive" => "google-drive",
        "onedrive" => "microsoft",
        _ => "cloud"
    };

    public string GetPlaybackKindLabel(MediaLibraryPlaybackKind kind) => _l[$"MediaLibrary.PlaybackKind.{kind}"];

    /// <summary>
    /// Binary units: 1536 bytes give "1.5 KB".
    /// </summary>
    public string FormatSize(long bytes)
    {
        // The loop stops at TB, so 2048 TB stays "2048 TB" rather than moving to a larger unit.
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double size = bytes;
        var unit = 0;
        // Trace for 1536: 1536 >= 1024 gives 1.5 with unit 1, then 1.5 < 1024 stops the loop,
        // producing "1.5 KB".
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        // Values under 1024, including negative ones, print the raw integer with "B". "0.#" keeps
        // at most one decimal and drops a trailing zero, so 1048576 gives "1 MB", and the decimal
        // separator follows the current culture.
        return unit == 0
            ? $"{bytes.ToString(CultureInfo.CurrentCulture)} B"
            : $"{size.ToString("0.#", CultureInfo.CurrentCulture)} {units[unit]}";
    }

    /// <summary>
    /// Unknown and unread (MinValue) times show the unknown text.
    /// </summary>
    public string FormatDate(DateTimeOffset? value) =>
        value is null || value.Value == DateTimeOffset.MinValue
            ? _l["MediaLibrary.Unknown"]
            : value.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

    /// <summary>
    /// Under an hour the format is minutes and seconds, so 95 seconds gives "1:35"; from one hour
    /// it adds hours, so 3725 seconds gives "1:02:05".
    /// </summary>
    public string FormatDuration(TimeSpan? value) =>
        value is null
            ? _l["MediaLibrary.Unknown"]
            : value.Value.ToString(value.Value.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss", CultureInfo.CurrentCulture);

    public string FormatEnabled(bool value) => value ? _l["MediaLibrary.Yes"] : _l["MediaLibrary.No"];

    /// <summary>
    /// Whitespace-only text counts as unknown, the same as null.
    /// </summary>
    public string FormatOptional(string? value) => string.IsNullOrWhiteSpace(value) ? _l["MediaLibrary.Unknown"] : value;

    public string FormatOptional(int? value) => value is null ? _l["MediaLibrary.Unknown"] : value.Value.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// A null descriptor passes null sizes, which makes FormatDimensions fall back to cached
    /// preview sizes.
    /// </summary>
    public string FormatDimensions(MediaLibraryItem item, MediaLibraryPlaybackDescriptor? playback) =>
        FormatDimensions(playback?.Width, playback?.Height, item);

    public string FormatDimensions(MediaLibraryItem item, MediaLibraryFileInfo? info) =>
        FormatDimensions(info?.Width, info?.Height, item);

    public string FormatFrameRate(double? value) =>
        value is null ? _l["MediaLibrary.Unknown"] : $"{value.Value.ToString("0.##", CultureInfo.CurrentCulture)} fps";

    /// <summary>
    /// Divides by 1000 rather than the 1024 used by FormatSize, so 128000 gives "128 kbit/s".
    /// </summary>
    public string FormatBitrate(long? value) =>
        value is null ? _l["MediaLibrary.Unknown"] : $"{(value.Value / 1000.0).ToString("0.#", CultureInfo.CurrentCulture)} kbit/s";

    /// <summary>
    /// 44100 becomes 44.1 and prints as "44.1 kHz"; 48000 prints as "48 kHz".
    /// </summary>
    public string FormatSampleRate(int? value) =>
        value is null ? _l["MediaLibrary.Unknown"] : $"{(value.Value / 1000.0).ToString("0.#", CultureInfo.CurrentCulture)} kHz";

    /// <summary>
    /// Only None maps to the unknown text; any other value is shown through the enum's own
    /// ToString.
    /// </summary>
    public string FormatCapabilities(MediaLibraryFileCapabilities capabilities) =>
        capabilities == MediaLibraryFileCapabilities.None ? _l["MediaLibrary.Unknown"] : capabilities.ToString();

    /// <summary>
    /// Keys are sorted ignoring case, and a null info gives an empty sequence, so callers can
    /// enumerate without a null check.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> GetMetadataRows(MediaLibraryFileInfo? info) =>
        info?.Metadata.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase) ?? Enumerable.Empty<KeyValuePair<string, string>>();

    /// <summary>
    /// Returns null when no file info providers are set.
    /// </summary>
    public MediaLibraryFileInfo? GetFileInfo(MediaLibraryItem item) => _fileInfoProviders?.GetFileInfo(item);

    public bool IsItemSelected(MediaLibraryItem item) => IsItemSelected(item.Id);

    public bool IsInlinePlaying(MediaLibraryItem item) => IsInlinePlaybackItem(item.Id);

    /// <summary>
    /// Only the item currently playing inline gets the shared _inlinePlayback descriptor; every
    /// other item gets null.
    /// </summary>
    public MediaLibraryPlaybackDescriptor? GetInlinePlaybackDescriptor(MediaLibraryItem item) =>
        IsInlinePlaybackItem(item.Id) ? _inlinePlayback : null;

    /// <summary>
    /// The file: URI of an item whose file is on this machine; null for virtual and cloud items.
    /// </summary>
    public string? GetItemContentUri(MediaLibraryItem item) =>
        HasLocalContent(item) ? new Uri(item.FullPath).AbsoluteUri : null;

    /// <summary>
    /// The app-relative URL the host serves the item's local file under.
    /// </summary>
    public string? GetItemContentWebUri(MediaLibraryItem item) =>
        HasLocalContent(item) ? MediaLibraryPreviewAssetStore.RegisterFile(item.FullPath, item.MimeType ?? "application/octet-stream") : null;

    /// <summary>
    /// An unknown id is ignored, so the panel never opens for a source that is not in the
    /// summaries.
    /// </summary>
    public void OpenSourceProperties(string sourceId)
    {
        if (FindSourceSummary(sourceId) is null)
        {
            return;
        }

        _sourcePropertiesId = sourceId;
        _isSourcePropertiesOpen = true;
        NotifyChanged();
    }

    public void CloseSourceProperties()
    {
        _isSourcePropertiesOpen = false;
        _sourcePropertiesId = null;
        NotifyChanged();
    }

    /// <summary>
    /// Refreshes the whole library, not only the source shown in the panel.
    /// </summary>
    public Task RescanSourceFromPropertiesAsync() => RefreshLibraryAsync();

    /// <summary>
    /// This only asks for removal; ConfirmRemoveSourceAsync removes the reference.
    /// </summary>
    public void RequestRemoveSource(string sourceId)
    {
        if (FindSourceSummary(sourceId) is null)
        {
            return;
        }

        _removeSourceConfirmId = sourceId;
        _isRemoveSourceConfirmOpen = true;
        NotifyChanged();
    }

    public void CancelRemoveSource()
    {
        _isRemoveSourceConfirmOpen = false;
        _removeSourceConfirmId = null;
        NotifyChanged();
    }

    public async Task ConfirmRemoveSourceAsync()
    {
        // The pending id is taken and the dialog state reset before any await, so the dialog is
        // closed whatever the removal does, and a repeated confirm finds no id.
        var sourceId = _removeSourceConfirmId;
        _isRemoveSourceConfirmOpen = false;
        _removeSourceConfirmId = null;
        // With nothing pending, only a re-render is requested and the library is left alone.
        if (string.IsNullOrWhiteSpace(sourceId))
        {
            NotifyChanged();
            return;
        }

        await _library.RemoveSourceAsync(sourceId);
        // Runs after the removal and before the refresh, so the source scope and properties panel
        // no longer point at the removed source when the view is rebuilt.
        ForgetSourceSelection(sourceId);
        await RefreshLibraryAsync();
    }

    public void RequestRemoveAllSources()
    {
        _isRemoveAllSourcesConfirmOpen = true;
        NotifyChanged();
    }

    public void CancelRemoveAllSources()
    {
        _isRemoveAllSourcesConfirmOpen = false;
        NotifyChanged();
    }

    public async Task ConfirmRemoveAllSourcesAsync()
    {
        _isRemoveAllSourcesConfirmOpen = false;
        await _library.RemoveAllSourcesAsync();
        // Passing null clears the source scope and properties panel for every source.
        ForgetSourceSelection(null);
        await RefreshLibraryAsync();
    }

    public async Task ToggleSourceEnabledAsync(string sourceId)
    {
        // Works on the stored source list rather than the displayed summaries: one entry is
        // flipped with a with copy and the whole list saved back. An unknown id saves nothing and
        // skips the refresh.
        var sources = (await _library.GetSourcesAsync()).ToList();
        var index = sources.FindIndex(source => string.Equals(source.Id, sourceId, StringComparison.Ordinal));
        if (index < 0)
        {
            return;
        }

        sources[index] = sources[index] with { Enabled = !sources[index].Enabled };
        await _library.SaveSourcesAsync(sources);
        await RefreshLibraryAsync();
    }

    /// <summary>
    /// Cancelling the active scan makes RefreshLibraryAsync restore what was shown before it.
    /// </summary>
    public Task StopScanAsync()
    {
        // With no active scan the null-conditional makes this a no-op.
        _activeScanCts?.Cancel();
        return Task.CompletedTask;
    }

    private void RebuildControlTreeItems()
    {
        RebuildFilterTreeItems();
        RebuildSourceTreeItems();
    }

    /// <summary>
    /// Drops selected, anchor, player and properties ids whose items are gone.
    /// </summary>
    private void NormalizeSelection()
    {
        // Checks against _itemsById, so RebuildItemIndexes must run before this, as
        // RestoreSnapshotAfterStoppedScan does.
        _selectedItemIds.RemoveWhere(id => !_itemsById.ContainsKey(id));
        if (_selectionAnchorItemId is not null && !_itemsById.ContainsKey(_selectionAnchorItemId))
        {
            _selectionAnchorItemId = null;
        }

        // Resets the same player fields as CloseItemPlayer but does not call NotifyChanged; the
        // caller is left to request the re-render.
        if (_itemPlayerId is not null && !_itemsById.ContainsKey(_itemPlayerId))
        {
            _isItemPlayerOpen = false;
            _itemPlayerId = null;
            _itemPlayerSequenceIds = Array.Empty<string>();
            _itemPlayback = null;
            ClearItemTextPreview();
        }

        if (_itemPropertiesId is not null && !_itemsById.ContainsKey(_itemPropertiesId))
        {
            _isItemPropertiesOpen = false;
            _itemPropertiesId = null;
        }
    }

    /// <summary>
    /// Does nothing unless a snapshot was saved before the scan.
    /// </summary>
    private void RestoreSnapshotAfterStoppedScan()
    {
        if (_snapshotBeforeActiveScan is null)
        {
            return;
        }

        // The saved snapshot is cleared once restored, so a second call cannot restore it again.
        // The order matters: indexes first, then selection checks against them, then filtering and
        // the trees.
        _snapshot = _snapshotBeforeActiveScan;
        _snapshotBeforeActiveScan = null;
        RebuildItemIndexes();
        NormalizeSelection();
        ApplyFilters();
        RebuildControlTreeItems();
        RebuildFolderTreeItems();
    }

    /// <summary>
    /// The source id compares case-sensitively but the folder path case-insensitively after
    /// trimming slashes, so a selected "Photos" matches "/photos/". A blank selected path means the
    /// source root and never counts as a selected folder.
    /// </summary>
    private bool IsFolderSelected(string sourceId, string folderPath) =>
        string.Equals(_selectedSourceId, sourceId, StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(_selectedFolderPath)
            && string.Equals(_selectedFolderPath, folderPath.Trim('/'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The size of the first cached preview that knows it, largest size first.
    /// </summary>
    private (int? Width, int? Height) GetPreviewDimensions(MediaLibraryItem item)
    {
        // Sizes are tried from Original down to Thumbnail, and the first cached preview that has
        // both width and height wins.
        foreach (var size in new[] { MediaLibraryPreviewSize.Original, MediaLibraryPreviewSize.Large, MediaLibraryPreviewSize.Medium, MediaLibraryPreviewSize.Sidebar, MediaLibraryPreviewSize.Small, MediaLibraryPreviewSize.Thumbnail })
        {
            if (GetPreviewResult(item, size) is { Width: not null, Height: not null } preview)
            {
                return (preview.Width, preview.Height);
            }
        }

        return (null, null);
    }

    /// <summary>
    /// Items store the extension as "PPTX", without the dot.
    /// </summary>
    private static bool IsPresentationExtension(string? extension) =>
        extension?.TrimStart('.').ToLowerInvariant() is "ppt" or "pptx" or "pps" or "ppsx" or "key";

    /// <summary>
    /// Reads at most ItemTextPreviewMaxCharacters through the item's provider; anything left after
    /// that marks the preview truncated.
    /// </summary>
    private async Task LoadItemTextPreviewAsync(MediaLibraryItem item)
    {
        // Clears state itself so text or an error from an earlier item never mixes with this one.
        ClearItemTextPreview();
        if (_fileInfoProviders is null)
        {
            return;
        }

        try
        {
            await using var stream = await _fileInfoProviders.OpenReadAsync(item).ConfigureAwait(false);
            // A null stream leaves the preview empty with no error.
            if (stream is null)
            {
                return;
            }

            // Starts as UTF-8, but a byte order mark in the stream can switch the encoding.
            using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, ItemTextPreviewBufferSize);
            var buffer = new char[ItemTextPreviewBufferSize];
            var content = new StringBuilder();
            int read;
            // Each read asks only for the room left below the cap: with 100 characters of room, at
            // most 100 are requested, so the content never exceeds ItemTextPreviewMaxCharacters.
            while (content.Length < ItemTextPreviewMaxCharacters
                && (read = await reader.ReadAsync(buffer, 0, Math.Min(buffer.Length, ItemTextPreviewMaxCharacters - content.Length)).ConfigureAwait(false)) > 0)
            {
                content.Append(buffer, 0, read);
            }

            // Peek returns -1 only at the end of the stream, so any character remaining after the
            // cap marks the preview truncated.
            _itemTextPreviewTruncated = reader.Peek() >= 0;
            _itemTextPreviewContent = content.ToString();
        }
        catch (Exception ex) when (IsRecoverableProviderException(ex))
        {
            // Only the recoverable exception types become an error message; any other exception
            // propagates to the caller.
            _itemTextPreviewError = ex.Message;
        }
    }

    /// <summary>
    /// An edited source keeps its id and creation time; a new one is added. The editor then closes
    /// and the library is scanned again.
    /// </summary>
    private async Task SaveOrAddSourceAsync(MediaLibrarySource source)
    {
        // When editing, the whole stored list is read and saved back; if the edited id has
        // disappeared meanwhile, the form is appended as a new source.
        if (!string.IsNullOrWhiteSpace(_editingSourceId))
        {
            var sources = (await _library.GetSourcesAsync()).ToList();
            var index = sources.FindIndex(existing => string.Equals(existing.Id, _editingSourceId, StringComparison.Ordinal));
            if (index >= 0)
            {
                // The stored entry keeps its Id and CreatedAtUtc, and every other field comes from
                // the form.
                sources[index] = source with { Id = sources[index].Id, CreatedAtUtc = sources[index].CreatedAtUtc };
            }
            else
            {
                sources.Add(source);
            }

            await _library.SaveSourcesAsync(sources);
        }
        else
        {
            await _library.AddSourceAsync(source);
        }

        // The editor closes and the form resets only after saving succeeds; if saving throws, the
        // form keeps its values.
        _isAddSourceOpen = false;
        _editingSourceId = null;
        _addSourceError = null;
        ResetNewSourceForm();
        await RefreshLibraryAsync();
    }

    /// <summary>
    /// The given size wins; a cached preview's size is the fallback.
    /// </summary>
    private string FormatDimensions(int? width, int? height, MediaLibraryItem item)
    {
        // Both given sizes must be positive; a zero or missing one discards both, so 1920 by 0
        // falls back to the preview size.
        var (knownWidth, knownHeight) = width is > 0 && height is > 0 ? (width, height) : GetPreviewDimensions(item);
        return knownWidth is > 0 && knownHeight is > 0
            ? $"{knownWidth.Value.ToString(CultureInfo.CurrentCulture)} × {knownHeight.Value.ToString(CultureInfo.CurrentCulture)}"
            : _l["MediaLibrary.Unknown"];
    }

    /// <summary>
    /// Items that are virtual, have a blank path or contain "://" are rejected before File.Exists,
    /// so URL-style paths never reach the file system check, which runs on every call.
    /// </summary>
    private static bool HasLocalContent(MediaLibraryItem item) =>
        !item.IsVirtual && !string.IsNullOrWhiteSpace(item.FullPath) && !item.FullPath.Contains("://", StringComparison.Ordinal) && File.Exists(item.FullPath);

    /// <summary>
    /// Clears the source scope, properties and pending confirmation that point at a removed source;
    /// null stands for every source.
    /// </summary>
    private void ForgetSourceSelection(string? sourceId)
    {
        // Null matches every source; otherwise only a scope on the removed source is cleared,
        // including its folder path.
        if (sourceId is null || string.Equals(_selectedSourceId, sourceId, StringComparison.Ordinal))
        {
            _selectedSourceId = null;
            _selectedFolderPath = null;
        }

        if (sourceId is null || string.Equals(_sourcePropertiesId, sourceId, StringComparison.Ordinal))
        {
            _isSourcePropertiesOpen = false;
            _sourcePropertiesId = null;
        }
    }
}
