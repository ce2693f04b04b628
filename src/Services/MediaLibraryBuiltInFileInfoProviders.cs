/*
 * Builds the default set of file-info providers, one new instance of each built-in kind, returned
 * as a fresh list on every call.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using BrinoRex.Modules.MediaLibrary.Localization;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

public static class MediaLibraryBuiltInFileInfoProviders
{
    /// <summary>
    /// The order of this list has no effect on routing once it is handed to
    /// MediaLibraryFileInfoProviderRegistry, which re-sorts providers by Priority and then
    /// ProviderId.
    /// </summary>
    public static IReadOnlyList<IMediaLibraryFileInfoProvider> CreateDefault()
        =>
        [
            new DemoMediaLibraryFileInfoProvider(),
            new ImageMediaLibraryFileInfoProvider(),
            new VideoMediaLibraryFileInfoProvider(),
            new AudioMediaLibraryFileInfoProvider(),
            new OfficeMediaLibraryFileInfoProvider(),
            new EbookMediaLibraryFileInfoProvider(),
            new AdobeDesignMediaLibraryFileInfoProvider(),
            new DocumentMediaLibraryFileInfoProvider(),
            new DiscImageMediaLibraryFileInfoProvider(),
            new TextMediaLibraryFileInfoProvider(),
            new CodeMediaLibraryFileInfoProvider(),
            new GenericMediaLibraryFileInfoProvider(),
        ];
}
