/*
 * Derives a thumbnail for a local EPUB or CBZ archive by copying one image entry out of the zip
 * into a file on disk and pointing the preview at that copy. Every failure to find or read an
 * image comes back as null rather than an exception, so the caller can go on to another preview.
 * Cancellation still throws. The copy's file name without extension becomes the cache key.
 */
using System.IO.Compression;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public sealed partial class EbookMediaLibraryFileInfoProvider
{
    /// <summary>
    /// Takes the cover image of a local .epub or the first page image of a .cbz (entries whose name
    /// holds "cover" first, then by path); null when the archive has none or can't be read.
    /// </summary>
    private MediaLibraryPreviewResult? TryExtractFirstArchiveImage(
        MediaLibraryItem item,
        MediaLibraryPreviewSize size,
        CancellationToken cancellationToken)
    {
        // Virtual items, URLs and missing files are turned away here, so ZipFile.OpenRead only
        // ever sees an existing local path.
        if (NormalizeExtension(item.Extension) is not (".epub" or ".cbz") || !HasReadableLocalFile(item))
            return null;

        try
        {
            using var access = MediaLibraryLocalFileAccessScope.Enter(item);
            using var archive = ZipFile.OpenRead(item.FullPath);
            // Filters on the entry's file name but breaks ties on its full path. So
            // "OEBPS/cover.jpg" beats "images/a.png", and when several entries hold "cover", the
            // one whose path sorts first wins.
            var entry = archive.Entries
                .Where(candidate => IsPreviewImageExtension(Path.GetExtension(candidate.Name)))
                .OrderBy(candidate => candidate.Name.Contains("cover", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(candidate => candidate.FullName, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (entry is null)
                return null;

            cancellationToken.ThrowIfCancellationRequested();
            var path = BuildArchivePreviewPath(item, entry);
            // An existing copy is reused, so an entry is written out once; deleting the copy makes
            // the next request extract it again.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                entry.ExtractToFile(path, overwrite: true);
            }

            var mimeType = ResolveImageMimeType(Path.GetExtension(entry.Name));
            return new MediaLibraryPreviewResult
            {
                ItemId = item.Id,
                ProviderId = ProviderId,
                Size = size,
                State = MediaLibraryThumbnailState.Ready,
                Icon = GetFileInfo(item).Icon,
                MimeType = mimeType,
                Uri = new Uri(path).AbsoluteUri,
                WebUri = MediaLibraryPreviewAssetStore.RegisterFile(path, mimeType),
                CacheKey = Path.GetFileNameWithoutExtension(path),
                Origin = MediaLibraryPreviewOrigin.DerivedFromFile
            };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // Unreadable or corrupt archives end here. OperationCanceledException is not in the
            // filter, so it reaches the caller.
            return null;
        }
    }
}
