/*
 * Holds a point-in-time count of preview jobs by state, plus their entries; Entries defaults to an
 * empty array, never null.
 */
using System;
using System.Collections.Generic;

namespace BrinoRex.Modules.MediaLibrary.Models;

public sealed record MediaLibraryPreviewQueueSnapshot
{
    public required int QueuedCount { get; init; }

    public required int RunningCount { get; init; }

    public required int ReadyCount { get; init; }

    public IReadOnlyList<MediaLibraryPreviewQueueEntry> Entries { get; init; } = Array.Empty<MediaLibraryPreviewQueueEntry>();
}
