/*
 * Turns one media library item and its optional preview result into a single div. The div shows,
 * in priority order, inline SVG markup, an img, a muted video or a kind-based icon, and may add a
 * play overlay on top. OnParametersSet derives every flag, string and CSS class into private
 * fields, and BuildRenderTree only reads those fields, so any new input must be computed there
 * first. Fallback detection runs before URI and SVG building because a fallback-like preview
 * suppresses both. Data attributes echo the preview state, origin, MIME type and fallback flag.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Renders a semantic preview surface for a media library item.
/// </summary>
public class MediaLibraryPreviewSurface : SxComponentBase
{
    /// <summary>
    /// Null when the preview is fallback-like or has no usable URI; for video MIME types it already
    /// carries the initial-frame fragment from AppendVideoPreviewFragment.
    /// </summary>
    private string? _previewUri;
    /// <summary>
    /// Holds SVG text only after IsSafeInlineSvg accepted it, because BuildRenderTree injects this
    /// text as raw markup.
    /// </summary>
    private string? _inlineSvgPreviewMarkup;
    private string _surfaceTitle = "";
    private string _iconName = "file";
    private string _previewStateAttribute = "";
    private string _previewFallbackAttribute = "false";
    private string _previewOriginAttribute = "";
    private string _previewMimeAttribute = "";
    private string _surfaceClass = "";
    private IconSize _iconSize;
    private bool _isFallbackLikePreview;
    private bool _hasPreviewIssue;
    private bool _canRenderImagePreview;
    private bool _canRenderVideoPreview;
    private bool _canRenderInlineSvgPreview;
    private bool _hasRenderablePreviewMedia;
    private bool _showsPlaybackOverlay;

    /// <summary>
    /// Gets or sets the preview item to render.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public MediaLibraryItem Item { get; set; } = new();

    /// <summary>
    /// Gets or sets resolved preview metadata for the item.
    /// </summary>
    [Parameter]
    public MediaLibraryPreviewResult? Preview { get; set; }

    /// <summary>
    /// Gets or sets whether the compact form should be rendered.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// Gets or sets whether the item extension should be displayed when useful.
    /// </summary>
    [Parameter]
    public bool ShowExtension { get; set; } = true;

    /// <summary>
    /// Gets or sets whether playable media previews should show a playback overlay.
    /// </summary>
    [Parameter]
    public bool ShowPlaybackOverlay { get; set; } = true;

    /// <summary>
    /// Gets or sets whether local WebView2 previews should prefer real file URIs over staged safe URIs.
    /// </summary>
    [Parameter]
    public bool PreferNativeFilePreview { get; set; }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        _iconSize = Compact ? IconSize.Small : IconSize.Large;
        _iconName = ResolveIcon();
        // A provider-declared fallback and a generated placeholder are treated alike, so both end
        // with every can-render flag false and the icon shown instead of placeholder artwork.
        _isFallbackLikePreview = Preview?.IsFallback == true || IsGeneratedPlaceholderPreview();
        _previewUri = _isFallbackLikePreview ? null : BuildPreviewUri();
        _inlineSvgPreviewMarkup = _isFallbackLikePreview ? null : BuildInlineSvgPreviewMarkup();
        _canRenderInlineSvgPreview = Preview is not null
            && !_isFallbackLikePreview
            && !string.IsNullOrWhiteSpace(_inlineSvgPreviewMarkup);
        // SVG never reaches an img: a data: SVG URI or an image/svg+xml MIME type fails this test.
        // For example, image/png with a WebUri renders an img, while image/svg+xml from a provider
        // outside the "brinorex.media." prefix gets no inline markup and falls through to the
        // icon.
        _canRenderImagePreview = !string.IsNullOrWhiteSpace(_previewUri)
            && !_isFallbackLikePreview
            && !IsDataSvgPreviewUri(_previewUri)
            && (Preview is null
                ? Item.Kind == MediaLibraryKind.Picture
                : (Preview.MimeType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true &&
                   !string.Equals(Preview.MimeType, "image/svg+xml", StringComparison.OrdinalIgnoreCase)));
        _canRenderVideoPreview = !string.IsNullOrWhiteSpace(_previewUri)
            && Preview is not null
            && !_isFallbackLikePreview
            && Preview.MimeType?.StartsWith("video/", StringComparison.OrdinalIgnoreCase) == true;
        _hasRenderablePreviewMedia = _canRenderImagePreview || _canRenderVideoPreview || _canRenderInlineSvgPreview;
        // The overlay needs rendered media plus at least one of three capability flags, so a plain
        // icon surface never gets a play badge.
        _showsPlaybackOverlay = ShowPlaybackOverlay
            && _hasRenderablePreviewMedia
            && (Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Playback) ||
                Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.AnimatedPreview) ||
                Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.PresentationPlayback));
        // Issues are reported only when a preview result exists; with no Preview there is no issue
        // flag even though only an icon is shown.
        _hasPreviewIssue = Preview is not null &&
                           (_isFallbackLikePreview ||
                            Preview.State is MediaLibraryThumbnailState.NeedsIndexing or MediaLibraryThumbnailState.Failed ||
                            !string.IsNullOrWhiteSpace(Preview.ErrorMessage));
        // Example: item "clip.mp4" with State Failed and a blank ErrorMessage gives the title
        // "clip.mp4 - Failed"; a non-blank ErrorMessage replaces the state text.
        _surfaceTitle = _hasPreviewIssue ? $"{Item.Name} - {GetPreviewIssueTitle()}" : Item.Name;
        // A missing Preview falls back to the None state and Unknown origin, so these data
        // attributes always carry a value.
        _previewStateAttribute = Preview?.State.ToString() ?? MediaLibraryThumbnailState.None.ToString();
        _previewFallbackAttribute = _isFallbackLikePreview ? "true" : "false";
        _previewOriginAttribute = Preview?.Origin.ToString() ?? MediaLibraryPreviewOrigin.Unknown.ToString();
        // The MIME attribute prefers the preview's type, then the item's, then an empty string.
        _previewMimeAttribute = Preview?.MimeType ?? Item.MimeType ?? "";
        // Inactive modifiers are passed as null; the base class name is always first.
        _surfaceClass = CombineClass(
            "media-library-preview-surface",
            Compact ? "media-library-preview-surface--compact" : null,
            _hasRenderablePreviewMedia ? "media-library-preview-surface--media" : null,
            _isFallbackLikePreview ? "media-library-preview-surface--fallback-preview" : null,
            _hasPreviewIssue ? "media-library-preview-surface--issue" : null,
            _showsPlaybackOverlay ? "media-library-preview-surface--playable" : null);
    }

    private string GetPreviewIssueTitle()
    {
        return string.IsNullOrWhiteSpace(Preview?.ErrorMessage)
            ? Preview?.State.ToString() ?? ""
            : Preview.ErrorMessage;
    }

    /// <summary>
    /// Two placeholder shapes count, both requiring image/svg+xml: any SVG with the FallbackArtwork
    /// origin, or an SVG made for an audio item by the "brinorex.media.audio" provider, compared
    /// case-insensitively.
    /// </summary>
    private bool IsGeneratedPlaceholderPreview()
    {
        return Preview is not null
            && string.Equals(Preview.MimeType, "image/svg+xml", StringComparison.OrdinalIgnoreCase)
            && (Preview.Origin == MediaLibraryPreviewOrigin.FallbackArtwork
                || (Item.Kind == MediaLibraryKind.Audio
                    && string.Equals(Preview.ProviderId, "brinorex.media.audio", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Precedence is a non-blank Preview.Icon, then a non-blank Item.PreviewIcon, then a name
    /// mapped from Item.Kind, with "file" for unmapped kinds; an Audio item with neither icon gets
    /// "music".
    /// </summary>
    private string ResolveIcon()
    {
        return !string.IsNullOrWhiteSpace(Preview?.Icon)
            ? Preview.Icon!
            : !string.IsNullOrWhiteSpace(Item.PreviewIcon)
                ? Item.PreviewIcon!
                : Item.Kind switch
                {
                    MediaLibraryKind.Video => "film",
                    MediaLibraryKind.Audio => "music",
                    MediaLibraryKind.Picture => "image",
                    MediaLibraryKind.Document => "file-lines",
                    MediaLibraryKind.DiscImage => "compact-disc",
                    MediaLibraryKind.Text => "file-lines",
                    MediaLibraryKind.Code => "file-code",
                    MediaLibraryKind.Project => "diagram-project",
                    _ => "file"
                };
    }

    /// <summary>
    /// Returns null without a Preview, so an item lacking a preview result can never get an img or
    /// video.
    /// </summary>
    private string? BuildPreviewUri()
    {
        if (Preview is null)
            return null;

        var uri = ResolveRenderableUri(Preview);
        if (string.IsNullOrWhiteSpace(uri))
            return null;

        // Only video MIME types get the fragment; images keep the resolved URI unchanged.
        return Preview.MimeType?.StartsWith("video/", StringComparison.OrdinalIgnoreCase) == true
            ? AppendVideoPreviewFragment(uri)
            : uri;
    }

    /// <summary>
    /// Order is the raw file URI when the native preference applies, else WebUri, else Uri; a blank
    /// Uri yields null.
    /// </summary>
    private string? ResolveRenderableUri(MediaLibraryPreviewResult preview)
    {
        if (PreferNativeFilePreview && CanPreferNativeFilePreview(preview))
            return preview.Uri;

        if (!string.IsNullOrWhiteSpace(preview.WebUri))
            return preview.WebUri;

        return string.IsNullOrWhiteSpace(preview.Uri) ? null : preview.Uri;
    }

    /// <summary>
    /// The native preference covers only absolute file URIs with a video MIME type; images and
    /// non-file URIs still go through WebUri.
    /// </summary>
    private static bool CanPreferNativeFilePreview(MediaLibraryPreviewResult preview)
    {
        return IsFileUri(preview.Uri) &&
               preview.MimeType?.StartsWith("video/", StringComparison.OrdinalIgnoreCase) == true;
    }

    private static bool IsFileUri(string? uri)
    {
        return Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.IsFile;
    }

    /// <summary>
    /// Example: "clip.mp4" becomes "clip.mp4#t=0.001", while "clip.mp4#t=5" stays as is, so an
    /// existing fragment is never doubled or overridden.
    /// </summary>
    private static string AppendVideoPreviewFragment(string uri)
    {
        // Paused <video> elements need an initial frame rendered for thumbnail display.
        return uri.Contains('#', StringComparison.Ordinal)
            ? uri
            : uri + "#t=0.001";
    }

    /// <summary>
    /// Inline rendering is limited to image/svg+xml from providers whose id starts with
    /// "brinorex.media."; markup comes from InlineSvgMarkup or, when that is blank, from decoding a
    /// data URI held in Uri.
    /// </summary>
    private string? BuildInlineSvgPreviewMarkup()
    {
        if (Preview is null ||
            !string.Equals(Preview.MimeType, "image/svg+xml", StringComparison.OrdinalIgnoreCase) ||
            !Preview.ProviderId.StartsWith("brinorex.media.", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var svg = Preview.InlineSvgMarkup;
        // If both InlineSvgMarkup and Uri are blank, svg stays blank and IsSafeInlineSvg rejects
        // it below.
        if (string.IsNullOrWhiteSpace(svg) &&
            !string.IsNullOrWhiteSpace(Preview.Uri) &&
            !TryDecodeDataSvg(Preview.Uri, out svg))
        {
            return null;
        }

        return IsSafeInlineSvg(svg ?? "") ? svg : null;
    }

    private static bool IsDataSvgPreviewUri(string? uri)
    {
        return uri?.StartsWith("data:image/svg+xml", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Example: "data:image/svg+xml,%3Csvg%3E" splits at the first comma into metadata
    /// "data:image/svg+xml" and payload "%3Csvg%3E", which percent-decodes to "&lt;svg&gt;"; with
    /// ";base64" in the metadata, the payload is base64-decoded as UTF-8 instead.
    /// </summary>
    private static bool TryDecodeDataSvg(string uri, out string svg)
    {
        svg = "";
        if (!uri.StartsWith("data:image/svg+xml", StringComparison.OrdinalIgnoreCase))
            return false;

        var separator = uri.IndexOf(',', StringComparison.Ordinal);
        // A missing comma, or a comma as the last character, leaves no payload, so the URI is
        // rejected.
        if (separator < 0 || separator == uri.Length - 1)
            return false;

        var metadata = uri[..separator];
        var payload = uri[(separator + 1)..];
        try
        {
            svg = metadata.Contains(";base64", StringComparison.OrdinalIgnoreCase)
                ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload))
                : Uri.UnescapeDataString(payload);
            return true;
        }
        catch (FormatException)
        {
            // Malformed base64 lands here; svg is reset so callers never see a partial value.
            svg = "";
            return false;
        }
    }

    /// <summary>
    /// The allowlist is matched on local names only, so a namespace prefix does not change the
    /// outcome.
    /// </summary>
    private static readonly string[] SafeSvgElements =
        ["svg", "g", "rect", "circle", "ellipse", "line", "polyline", "polygon", "path", "text", "tspan"];

    /// <summary>
    /// The "&lt;svg" substring test rejects non-SVG text before parsing. Unparseable text, CDATA,
    /// or any node kind other than elements and text, such as a comment, makes the result false.
    /// </summary>
    private static bool IsSafeInlineSvg(string svg)
    {
        if (string.IsNullOrWhiteSpace(svg) || svg.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) < 0)
            return false;

        // The markup is parsed rather than searched, so no spelling or separator slips past: only
        // drawing elements and plain text, with no event handler or link attribute, are injected.
        try
        {
            // A single rejected descendant fails All, so markup is accepted whole or not at all.
            return XDocument.Parse(svg).DescendantNodes().All(node => node switch
            {
                XElement element => SafeSvgElements.Contains(element.Name.LocalName) &&
                                    element.Attributes().All(attribute =>
                                        !attribute.Name.LocalName.StartsWith("on", StringComparison.OrdinalIgnoreCase) &&
                                        !attribute.Name.LocalName.Equals("href", StringComparison.OrdinalIgnoreCase)),
                XCData => false,
                XText => true,
                _ => false
            });
        }
        catch (XmlException)
        {
            return false;
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed per source position so the Blazor diff can match frames
        // between renders; keep them unique and unchanged when editing.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", _surfaceClass);
        __builder.AddAttribute(2, "title", _surfaceTitle);
        __builder.AddAttribute(3, "data-media-library-preview", "true");
        __builder.AddAttribute(4, "data-media-library-preview-state", _previewStateAttribute);
        __builder.AddAttribute(5, "data-media-library-preview-fallback", _previewFallbackAttribute);
        __builder.AddAttribute(6, "data-media-library-preview-origin", _previewOriginAttribute);
        __builder.AddAttribute(7, "data-media-library-preview-mime", _previewMimeAttribute);
        __builder.AddAttribute(8, "brinorex-media-library");
        // Branch order mirrors flag precedence: inline SVG, then image, then video, then icon,
        // with exactly one child emitted.
        if (_canRenderInlineSvgPreview)
        {
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "media-library-preview-surface__inline-svg");
            __builder.AddAttribute(11, "aria-hidden", "true");
            __builder.AddAttribute(12, "brinorex-media-library");
            // MarkupString inserts the text unescaped, so this branch depends on the element and
            // attribute checks done in IsSafeInlineSvg.
            __builder.AddContent(13, (MarkupString)_inlineSvgPreviewMarkup!);
            __builder.CloseElement();
        }
        else if (_canRenderImagePreview)
        {
            __builder.OpenElement(14, "img");
            __builder.AddAttribute(15, "class", "media-library-preview-surface__image");
            __builder.AddAttribute(16, "src", _previewUri);
            __builder.AddAttribute(17, "alt", Item.Name);
            __builder.AddAttribute(18, "loading", "lazy");
            __builder.AddAttribute(19, "brinorex-media-library");
            __builder.CloseElement();
        }
        else if (_canRenderVideoPreview)
        {
            __builder.OpenElement(20, "video");
            __builder.AddAttribute(21, "class", "media-library-preview-surface__video");
            __builder.AddAttribute(22, "src", _previewUri);
            __builder.AddAttribute(23, "preload", "metadata");
            // muted and playsinline are added as valueless boolean attributes; preload="metadata"
            // works with the #t=0.001 fragment so the paused element shows a frame.
            __builder.AddAttribute(24, "muted");
            __builder.AddAttribute(25, "playsinline");
            __builder.AddAttribute(26, "aria-label", Item.Name);
            __builder.AddAttribute(27, "brinorex-media-library");
            __builder.CloseElement();
        }
        else
        {
            // Reached when no media flag is set, which includes every fallback-like preview and
            // every item without a Preview.
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "media-library-preview-surface__fallback");
            __builder.AddAttribute(30, "aria-hidden", "true");
            __builder.AddAttribute(31, "brinorex-media-library");
            __builder.OpenComponent<SxIcon>(32);
            __builder.AddComponentParameter(33, "Name", _iconName);
            __builder.AddComponentParameter(34, "Size", _iconSize);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        // Emitted after the media child; _showsPlaybackOverlay is true only when one of the three
        // media branches above ran.
        if (_showsPlaybackOverlay)
        {
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "media-library-preview-surface__play");
            __builder.AddAttribute(37, "aria-hidden", "true");
            __builder.AddAttribute(38, "brinorex-media-library");
            __builder.OpenComponent<SxIcon>(39);
            __builder.AddComponentParameter(40, "Name", "play");
            __builder.AddComponentParameter(41, "Size", IconSize.ExtraLarge);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
