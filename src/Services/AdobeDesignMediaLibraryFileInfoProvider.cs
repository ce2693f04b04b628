/*
 * Describes design-tool files such as .psd, .ai, .indd and .aep for the media library, building on
 * the shared provider base. GetFileInfo takes the base result and swaps in a per-format icon.
 * GetThumbnailAsync hands that icon to an external thumbnail generator and uses the base thumbnail
 * only when the generator returns nothing. ResolveMimeType maps each extension to a MIME type.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// File information provider for design-approval files produced by Adobe tools.
/// </summary>
public sealed class AdobeDesignMediaLibraryFileInfoProvider : MediaLibraryFileInfoProviderBase
{
    /// <summary>The built-in provider id.</summary>
    public const string Id = "brinorex.media.adobe-design";

    public AdobeDesignMediaLibraryFileInfoProvider()
        : base(
            id: Id,
            displayName: "Built-in Adobe design provider",
            priority: 110,
            extensions: [".psd", ".psb", ".ai", ".eps", ".indd", ".idml", ".xd", ".aep", ".prproj"],
            capabilities: MediaLibraryFileCapabilities.Metadata | MediaLibraryFileCapabilities.Thumbnail | MediaLibraryFileCapabilities.Preview,
            icon: "object-ungroup")
    {
    }

    public override MediaLibraryFileInfo GetFileInfo(MediaLibraryItem item)
    {
        var fileInfo = base.GetFileInfo(item);
        // The extension goes through NormalizeExtension before matching, so the lower-case dotted
        // literals below are what it has to produce. .indd, .idml, .xd and any unmatched extension
        // keep the icon from the base result.
        return NormalizeExtension(item.Extension) switch
        {
            ".psd" or ".psb" => fileInfo with { Icon = "image" },
            ".ai" or ".eps" => fileInfo with { Icon = "pen-nib" },
            ".aep" or ".prproj" => fileInfo with { Icon = "film" },
            _ => fileInfo
        };
    }

    /// <inheritdoc />
    public override async ValueTask<MediaLibraryPreviewResult?> GetThumbnailAsync(MediaLibraryThumbnailRequest request, CancellationToken cancellationToken = default)
    {
        // The generator receives the item, the requested size, this provider's id and the
        // per-format icon chosen by GetFileInfo.
        var generatedThumbnail = await MediaLibraryExternalThumbnailTools
            .TryGenerateAsync(request.Item, request.Size, ProviderId, GetFileInfo(request.Item).Icon, cancellationToken)
            .ConfigureAwait(false);
        // A null from the generator falls through to the base class thumbnail, so the request
        // still gets the base result.
        return generatedThumbnail ?? await base.GetThumbnailAsync(request, cancellationToken).ConfigureAwait(false);
    }

    protected override string ResolveMimeType(MediaLibraryItem item)
    {
        // .aep and .prproj are in the constructor's extension list but have no case here, so they
        // resolve to application/octet-stream, as does any other extension.
        return NormalizeExtension(item.Extension) switch
        {
            ".psd" or ".psb" => "image/vnd.adobe.photoshop",
            ".ai" => "application/postscript",
            ".eps" => "application/postscript",
            ".indd" => "application/x-indesign",
            ".idml" => "application/vnd.adobe.indesign-idml-package",
            ".xd" => "application/vnd.adobe.xd",
            _ => "application/octet-stream"
        };
    }
}
