/*
 * Reports one source's state: its item count and byte total, its scan start, completion and
 * last-scan times, its offline cached count, and optional error, cursor, resume and detail text.
 * Source defaults to a new instance rather than null.
 */
using System;

namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibrarySourceSummary
{
    public MediaLibrarySource Source { get; init; } = new();

    public MediaLibrarySourceStatus Status { get; init; }

    public int ItemCount { get; init; }

    public long TotalBytes { get; init; }

    public DateTimeOffset? LastScanStartedAtUtc { get; init; }

    public DateTimeOffset? LastScanCompletedAtUtc { get; init; }

    public DateTimeOffset? LastScannedAtUtc { get; init; }

    public int OfflineCachedItemCount { get; init; }

    public string? LastError { get; init; }

    public string? ScanCursor { get; init; }

    public string? ResumeState { get; init; }

    public string? Detail { get; init; }
}
