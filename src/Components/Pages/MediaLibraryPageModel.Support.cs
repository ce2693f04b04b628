/*
 * Supplies the media library page model with its picker option lists, a polling loop that copies
 * finished preview results from the preview queue into a dictionary keyed by item and size, and
 * search and folder matching. It also fills the new-source form from a picked folder. The flush
 * loop reads _previewRefreshVersion under _previewRefreshGate, waits, refreshes, and clears
 * _previewRefreshScheduled only if the version is still the one it read. A version change during a
 * pass therefore causes one more pass instead of a lost update. A picked folder is classed as
 * cloud, removable or local, and removable volumes get a derived stable key.
 */
using Microsoft.Extensions.DependencyInjection;
using BrinoRex.Blazor.Presentation;
using BrinoRex.Modules.MediaLibrary.App;
using BrinoRex.AI.Abstractions.Capabilities;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;
using BrinoRex.Core.Maui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Sx page model for the MediaLibrary module.
/// </summary>
public sealed partial class MediaLibraryPageModel : SxPageModel
{
    /// <summary>
    /// Holds every value of the enum, so a new kind shows up in the picker without edits here.
    /// </summary>
    public static IReadOnlyList<MediaLibraryKind> KindOptions { get; } =
        Enum.GetValues<MediaLibraryKind>();

    public static IReadOnlyList<MediaLibrarySourceKind> SourceKindOptions { get; } =
    [
        MediaLibrarySourceKind.LocalFolder,
        MediaLibrarySourceKind.RemovableFolder,
        MediaLibrarySourceKind.CloudDrive,
        MediaLibrarySourceKind.NetworkShare,
        MediaLibrarySourceKind.Demo,
    ];

    /// <summary>
    /// These ids are the same ones IsCloudProvider tests, so the two lists must change together.
    /// </summary>
    public static IReadOnlyList<string> CloudProviderOptions { get; } =
    [
        "icloud_drive",
        "google_drive",
        "onedrive",
    ];

    private static readonly TimeSpan PreviewWindowDebounceDelay = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Each pass waits 120 ms, then rebuilds the results and notifies only if they changed. The
    /// loop ends once a pass finishes with no version change, or on disposal. An
    /// ObjectDisposedException ends it without an error.
    /// </summary>
    private async Task FlushPreviewResultsSoonAsync()
    {
        try
        {
            while (!IsDisposed)
            {
                long observedVersion;
                lock (_previewRefreshGate)
                {
                    observedVersion = _previewRefreshVersion;
                }

                // With ConfigureAwait(false), the rest of the loop, including NotifyChanged, may
                // run on a thread-pool thread.
                await Task.Delay(120).ConfigureAwait(false);
                if (IsDisposed)
                {
                    return;
                }

                if (RefreshPreviewResultsFromQueue())
                {
                    NotifyChanged();
                }

                lock (_previewRefreshGate)
                {
                    // The flag is cleared inside the same lock as the version check. Example: the
                    // pass reads version 3, and something sets it to 4 during the delay, so the
                    // loop runs again; only a pass that still sees 3 stops.
                    if (observedVersion == _previewRefreshVersion)
                    {
                        _previewRefreshScheduled = false;
                        return;
                    }
                }
            }
        }
        catch (ObjectDisposedException)
        {
        }
        finally
        {
            // Normal exits have already cleared the flag; here it is cleared only when the model
            // has been disposed.
            lock (_previewRefreshGate)
            {
                if (IsDisposed)
                {
                    _previewRefreshScheduled = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when _previewResultsByKey was replaced, which is the signal to re-render.
    /// With no queue, any existing results are dropped.
    /// </summary>
    private bool RefreshPreviewResultsFromQueue()
    {
        if (_previewQueue is null)
        {
            if (_previewResultsByKey.Count == 0)
            {
                return false;
            }

            _previewResultsByKey = new Dictionary<string, MediaLibraryPreviewResult>(StringComparer.Ordinal);
            return true;
        }

        // Only entries that already have a result are included. ToDictionary throws on a repeated
        // key, so the snapshot may hold at most one result per item and size.
        var next = _previewQueue.Snapshot.Entries
            .Where(entry => entry.Result is not null)
            .ToDictionary(
                entry => BuildPreviewKey(entry.Result!.ItemId, entry.Result.Size),
                entry => entry.Result!,
                StringComparer.Ordinal);

        // Keeps the old dictionary when the contents match, so an unchanged snapshot causes no
        // notification.
        if (PreviewResultsEqual(_previewResultsByKey, next))
        {
            return false;
        }

        _previewResultsByKey = next;
        return true;
    }

    /// <summary>
    /// The dictionaries are equal when their counts match and every key in current maps to an equal
    /// result in next, using the default equality comparer. Matching counts together with that
    /// one-way check cover both directions.
    /// </summary>
    private static bool PreviewResultsEqual(
        IReadOnlyDictionary<string, MediaLibraryPreviewResult> current,
        IReadOnlyDictionary<string, MediaLibraryPreviewResult> next)
    {
        if (current.Count != next.Count)
        {
            return false;
        }

        foreach (var (key, result) in current)
        {
            if (!next.TryGetValue(key, out var candidate) || !EqualityComparer<MediaLibraryPreviewResult>.Default.Equals(result, candidate))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Joins the id and the size's enum name with a colon, giving one key per item and size.
    /// </summary>
    private static string BuildPreviewKey(string itemId, MediaLibraryPreviewSize size) => $"{itemId}:{size}";

    private readonly record struct PreviewWindowSignature(
        long VisibleItemsVersion,
        MediaLibraryPreviewSize Size,
        int StartIndex,
        int Count,
        string? FirstItemId,
        string? LastItemId);

    private readonly record struct PreviewWindowRequest(
        long VisibleItemsVersion,
        MediaLibraryPreviewSize Size,
        int StartIndex,
        int Count);

    public sealed partial record SourceTreeNode(
        string? SourceId,
        MediaLibrarySourceSummary? Summary,
        bool IsAllMedia,
        bool IsAllSources = false,
        MediaLibraryKind? Kind = null,
        string? SmartFilterId = null)
    {
        /// <summary>
        /// A node that filters by media kind, with no source and neither "all" flag set.
        /// </summary>
        public static SourceTreeNode ForKind(MediaLibraryKind kind)
            => new(null, null, false, false, kind);

        public static SourceTreeNode ForSmartFilter(string filterId)
            => new(null, null, false, false, null, filterId);
    }

    public sealed partial record SourceTreeNode
    {
        /// <summary>
        /// All is the all-media node; AllSources is the all-sources node and has IsAllMedia false.
        /// </summary>
        public static SourceTreeNode All { get; } = new(null, null, IsAllMedia: true);
        public static SourceTreeNode AllSources { get; } = new(null, null, IsAllMedia: false, IsAllSources: true);
    }

    /// <summary>
    /// Matches when the name, relative path, source name or extension contains _searchText, with
    /// case ignored under the current culture. An empty search text matches every item that has a
    /// non-blank field.
    /// </summary>
    private bool MatchesSearch(MediaLibraryItem item)
    {
        var needle = _searchText;
        return Contains(item.Name, needle)
            || Contains(item.RelativePath, needle)
            || Contains(item.SourceName, needle)
            || Contains(item.Extension, needle);
    }

    /// <summary>
    /// Blank values never match, whatever the needle.
    /// </summary>
    private static bool Contains(string value, string needle)
        => !string.IsNullOrWhiteSpace(value)
           && value.Contains(needle, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Uses forward slashes only. With selected folder "Photos", both "Photos" and "Photos/2020"
    /// match, but "PhotosOld" does not, because of the appended "/".
    /// </summary>
    private static bool IsInSelectedFolder(string candidatePath, string selectedFolderPath)
        => string.Equals(candidatePath, selectedFolderPath, StringComparison.OrdinalIgnoreCase)
           || candidatePath.StartsWith(selectedFolderPath + "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the last path segment after trailing separators are trimmed, so "/Users/x/Pictures/"
    /// gives "Pictures". A root such as "/" leaves no segment and falls back to the kind label;
    /// Demo and LocalFolder both get "Local media".
    /// </summary>
    private static string BuildDefaultSourceName(MediaLibrarySourceKind kind, string location)
    {
        if (!string.IsNullOrWhiteSpace(location))
        {
            var locationName = Path.GetFileName(location.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (!string.IsNullOrWhiteSpace(locationName))
            {
                return locationName;
            }
        }

        return kind switch
        {
            MediaLibrarySourceKind.RemovableFolder => "Removable media",
            MediaLibrarySourceKind.CloudDrive => "Cloud media",
            MediaLibrarySourceKind.NetworkShare => "Network media",
            _ => "Local media",
        };
    }

    /// <summary>
    /// Returns the form to an enabled local folder with every text field empty and no error.
    /// </summary>
    private void ResetNewSourceForm()
    {
        NewSourceName = string.Empty;
        NewSourceLocation = string.Empty;
        NewSourceProviderId = string.Empty;
        NewSourceProviderAccessKey = string.Empty;
        NewSourceAccessToken = string.Empty;
        NewSourceStableSourceKey = string.Empty;
        NewSourceProviderContainer = string.Empty;
        NewSourceProviderAccount = string.Empty;
        NewSourceProviderRootRelativePath = string.Empty;
        NewSourceNativeIdentifier = string.Empty;
        NewSourceKind = MediaLibrarySourceKind.LocalFolder;
        NewSourceEnabled = true;
        _addSourceError = null;
    }

    private void ApplyPickedFolder(MauiFolderPickerResult result)
    {
        NewSourceLocation = result.Path;
        NewSourceAccessToken = result.AccessToken ?? string.Empty;
        // A picker result with no provider is treated as the local file system, which
        // IsCloudProvider rejects.
        NewSourceProviderId = result.ProviderId ?? "local_fs";
        NewSourceStableSourceKey = result.StableSourceKey ?? string.Empty;
        NewSourceProviderContainer = result.ProviderContainer ?? string.Empty;
        NewSourceProviderAccount = result.ProviderAccount ?? string.Empty;
        NewSourceProviderRootRelativePath = result.ProviderRootRelativePath ?? string.Empty;
        NewSourceNativeIdentifier = result.NativeIdentifier ?? string.Empty;

        // Cloud providers take precedence, so a cloud folder under /Volumes/ is still classed as
        // CloudDrive.
        if (IsCloudProvider(NewSourceProviderId))
        {
            NewSourceKind = MediaLibrarySourceKind.CloudDrive;
        }
        else if (LooksLikeRemovablePath(result.Path))
        {
            NewSourceKind = MediaLibrarySourceKind.RemovableFolder;
            // A key from the picker wins; a derived volume key is used only when the picker
            // supplied none.
            if (string.IsNullOrWhiteSpace(NewSourceStableSourceKey))
            {
                NewSourceStableSourceKey = BuildVolumeStableKey(result.Path);
            }
        }
        else
        {
            NewSourceKind = MediaLibrarySourceKind.LocalFolder;
        }

        // A name the user already typed is kept. Otherwise the picker's display name is used, then
        // the derived default.
        if (string.IsNullOrWhiteSpace(NewSourceName))
        {
            NewSourceName = string.IsNullOrWhiteSpace(result.DisplayName)
                ? BuildDefaultSourceName(NewSourceKind, result.Path)
                : result.DisplayName;
        }

        _addSourceError = null;
    }

    private static bool IsCloudProvider(string providerId)
        => providerId is "icloud_drive" or "google_drive" or "onedrive";

    private static bool LooksLikeRemovablePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // On macOS-style paths, anything under /Volumes/ counts as removable without querying
        // drives.
        if (path.Replace('\\', '/').StartsWith("/Volumes/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        try
        {
            // Takes the drive with the longest root that prefixes the path, compared
            // case-insensitively, so a mounted volume wins over the root drive above it. Any
            // failure while listing or reading drives is reported as not removable.
            var drive = DriveInfo.GetDrives()
                .Where(candidate => path.StartsWith(candidate.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .MaxBy(candidate => candidate.RootDirectory.FullName.Length);
            return drive?.DriveType == DriveType.Removable;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// "/Volumes/Card/DCIM" gives "volume:Card". Other paths use the path root with separators
    /// trimmed: "E:\Photos" gives "volume:E:", while "/mnt/x", or "/Volumes/" with no volume name,
    /// gives just "volume:".
    /// </summary>
    private static string BuildVolumeStableKey(string path)
    {
        var normalized = path.Replace('\\', '/');
        if (normalized.StartsWith("/Volumes/", StringComparison.OrdinalIgnoreCase))
        {
            var volumeName = normalized["/Volumes/".Length..]
                .Split('/', StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(volumeName))
            {
                return $"volume:{volumeName}";
            }
        }

        return $"volume:{Path.GetPathRoot(path)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)}";
    }
}
