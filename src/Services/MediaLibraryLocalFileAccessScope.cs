using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Opens the host's folder access for an item's source root around one local file access, the same
/// way a scan opens it for the whole source.
/// </summary>
internal static class MediaLibraryLocalFileAccessScope
{
    /// <summary>Handed on by the module's service registration.</summary>
    public static IMauiFolderAccessScopeService? FolderAccess { get; set; }

    public static IDisposable Enter(MediaLibraryItem item) =>
        (string.IsNullOrWhiteSpace(item.SourceRootPath)
            ? null
            : FolderAccess?.Enter(new MauiFolderAccessTarget(item.SourceRootPath, item.SourceAccessToken)))
        ?? NoScope.Instance;

    private sealed class NoScope : IDisposable
    {
        public static readonly NoScope Instance = new();

        public void Dispose()
        {
        }
    }
}
