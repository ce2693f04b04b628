using System;
using System.Collections.Generic;
using System.Linq;

namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Immutable view model returned by the media library service.
/// </summary>
public sealed record MediaLibrarySnapshot
{
    /// <summary>Registered/fallback sources included in the snapshot.</summary>
    public IReadOnlyList<MediaLibrarySourceSummary> Sources { get; init; } = [];

    /// <summary>Flattened files from every registered source.</summary>
    public IReadOnlyList<MediaLibraryItem> Items { get; init; } = [];

    /// <summary>Path-relative directory rows for scoped browsing.</summary>
    public IReadOnlyList<MediaLibraryFolderNode> Folders { get; init; } = [];

    /// <summary>UTC timestamp captured before the snapshot is composed.</summary>
    public DateTimeOffset StartedAtUtc { get; init; }

    /// <summary>UTC timestamp captured immediately before the composed snapshot is returned.</summary>
    public DateTimeOffset CompletedAtUtc { get; init; }

    /// <summary>
    /// Recomputed on every read by scanning Sources. A source whose status is neither Online nor
    /// Offline is counted in neither total, so the two counts need not add up to Sources.Count.
    /// </summary>
    public int OnlineSourceCount => Sources.Count(source => source.Status == MediaLibrarySourceStatus.Online);

    public int OfflineSourceCount => Sources.Count(source => source.Status == MediaLibrarySourceStatus.Offline);

    /// <summary>
    /// Sums with LINQ's checked long arithmetic, so a total above long.MaxValue throws
    /// OverflowException rather than wrapping. An empty Items list gives 0.
    /// </summary>
    public long TotalBytes => Items.Sum(item => item.SizeBytes);
}
