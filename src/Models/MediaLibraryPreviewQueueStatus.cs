namespace BrinoRex.Modules.MediaLibrary.Models;

/// <summary>
/// Life cycle of one preview-queue entry.
/// </summary>
public enum MediaLibraryPreviewQueueStatus
{
    Queued,
    Running,
    Ready,
    Canceled,
    Failed
}
