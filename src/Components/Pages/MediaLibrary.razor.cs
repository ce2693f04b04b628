/*
 * Code-behind for the media library page: it loads a JavaScript player module when playback is
 * first toggled, builds render fragments that host the action components of the filter, source and
 * folder trees, and sorts items and playback descriptors to decide how a preview is shown. Text
 * previews are classed as markdown, code or plain text, and the code language comes from the
 * normalized file extension. Playback and preview addresses use the web URI when it has content
 * and fall back to the raw URI otherwise. Disposal releases the player module, unsubscribes from
 * the model's Changed event and disposes the model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary;
using BrinoRex.Modules.MediaLibrary.Components;
using BrinoRex.Modules.MediaLibrary.Models;
using System;
using System.Threading.Tasks;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IBrinoRexLocalizer L { get; set; } = default!;

    private ElementReference _playerElement;
    private IJSObjectReference? _playerModule;
    private readonly MediaLibraryViewModeController _viewModeController = new();

    private async Task TogglePlayerAsync()
    {
        // The module is imported only on the first toggle and then cached, so later toggles reuse
        // the same reference.
        _playerModule ??= await JS.InvokeAsync<IJSObjectReference>(
            "import", "./_content/BrinoRex.Modules.MediaLibrary/js/media-library-player.js");
        await _playerModule.InvokeVoidAsync("togglePlayback", _playerElement);
    }

    public async ValueTask DisposeAsync()
    {
        // The module is null if playback was never toggled, so there is nothing to release in that
        // case.
        if (_playerModule is not null) await _playerModule.DisposeAsync();
        Model.Changed -= HandleModelChanged;
        await Model.DisposeAsync();
    }

    // ── Tree item action renderers ───────────────────────────────────────

    private static RenderFragment<SxTreeItemData> RenderFilterTreeActions(MediaLibraryPageModel model) =>
        item => builder =>
        {
            // The sequence numbers are fixed literals, so Blazor's render-tree diffing can match
            // the component and its attributes across renders.
            builder.OpenComponent<MediaLibraryFilterTreeActions>(0);
            builder.AddAttribute(1, "Item", item);
            builder.AddAttribute(2, "Model", model);
            builder.CloseComponent();
        };
    private string ResolvePlaybackUri(MediaLibraryPlaybackDescriptor playback)
    {
        // A WebUri that is null, empty or only whitespace falls back to Uri; for example, a WebUri
        // of " " returns Uri.
        return string.IsNullOrWhiteSpace(playback.WebUri) ? playback.Uri : playback.WebUri;
    }

    private string? ResolvePreviewUri(MediaLibraryPreviewResult? preview)
    {
        // A missing preview yields null rather than an address.
        if (preview is null) return null;
        return string.IsNullOrWhiteSpace(preview.WebUri) ? preview.Uri : preview.WebUri;
    }

    private static RenderFragment<SxTreeItemData> RenderSourceTreeActions(MediaLibraryPageModel model) =>
        item => builder =>
        {
            builder.OpenComponent<MediaLibrarySourceTreeActions>(0);
            builder.AddAttribute(1, "Item", item);
            builder.AddAttribute(2, "Model", model);
            builder.CloseComponent();
        };

    private static RenderFragment<SxTreeItemData> RenderFolderTreeActions() =>
        item => builder =>
        {
            builder.OpenComponent<MediaLibraryFolderTreeActions>(0);
            builder.AddAttribute(1, "Item", item);
            builder.CloseComponent();
        };

    private void SynchronizeMediaLibraryViewMode(MediaLibraryPageModel model)
    {
        // Copies the model's current view mode into the page's own controller.
        _viewModeController.SetViewMode(model.ViewMode, false);
    }

    private static bool IsInlinePreviewPlayback(MediaLibraryPlaybackDescriptor playback)
    {
        // All three checks must pass: an image or illustration kind, an SVG MIME type in any
        // letter case, and a Uri that is an inline SVG data URI. A null Uri fails the last check.
        return playback.Kind is MediaLibraryPlaybackKind.Image or MediaLibraryPlaybackKind.Illustration &&
               string.Equals(playback.MimeType, "image/svg+xml", StringComparison.OrdinalIgnoreCase) &&
               playback.Uri?.StartsWith("data:image/svg+xml", StringComparison.OrdinalIgnoreCase) == true;
    }

    private static bool IsTextPreviewItem(MediaLibraryItem item)
    {
        // Any one of the three checks is enough: a Text or Code kind, the TextPreview capability
        // flag, or a MIME type under text/.
        return item.Kind is MediaLibraryKind.Text or MediaLibraryKind.Code ||
               item.Capabilities.HasFlag(MediaLibraryFileCapabilities.TextPreview) ||
               item.MimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true;
    }

    private static bool IsMarkdownPreview(MediaLibraryItem item, MediaLibraryPlaybackDescriptor playback)
    {
        // An extension of " .MD" normalizes to "md", which matches.
        var extension = NormalizeExtension(item);
        return extension is "md" or "markdown" ||
               string.Equals(item.MimeType, "text/markdown", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(playback.MimeType, "text/markdown", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsCodePreview(MediaLibraryItem item, MediaLibraryPlaybackDescriptor playback)
    {
        if (item.Kind == MediaLibraryKind.Code)
        {
            return true;
        }

        // Any extension in the language table counts as code even when the item's kind is not
        // Code; for example, "py" maps to "python".
        if (ResolveCodeLanguage(item) != "text")
        {
            return true;
        }

        // Catches JSON or XML content whose extension is not in the language table.
        return playback.MimeType is not null &&
               (playback.MimeType.Equals("application/json", StringComparison.OrdinalIgnoreCase) ||
                playback.MimeType.Equals("application/xml", StringComparison.OrdinalIgnoreCase));
    }

    private static string ResolveTextPreviewKind(MediaLibraryItem item, MediaLibraryPlaybackDescriptor playback)
    {
        // Markdown is checked first, so an .md item of kind Code still previews as markdown.
        if (IsMarkdownPreview(item, playback))
        {
            return "markdown";
        }

        return IsCodePreview(item, playback) ? "code" : "text";
    }

    private static string ResolveCodeLanguage(MediaLibraryItem item)
    {
        var extension = NormalizeExtension(item);
        // An empty or unlisted extension maps to "text", which IsCodePreview treats as not code.
        return extension switch
        {
            "cs" => "csharp",
            "fs" => "fsharp",
            "vb" => "vbnet",
            "js" or "jsx" => "javascript",
            "ts" or "tsx" => "typescript",
            "css" => "css",
            "scss" => "scss",
            "html" or "htm" => "html",
            "json" => "json",
            "xml" => "xml",
            "yml" or "yaml" => "yaml",
            "sql" => "sql",
            "py" => "python",
            "java" => "java",
            "kt" => "kotlin",
            "swift" => "swift",
            "go" => "go",
            "rs" => "rust",
            "cpp" or "cc" or "cxx" or "hpp" or "h" => "cpp",
            "c" => "c",
            "sh" or "bash" or "zsh" => "bash",
            "razor" => "razor",
            _ => "text"
        };
    }

    private static string NormalizeExtension(MediaLibraryItem item)
    {
        // A null extension becomes an empty string. Surrounding whitespace and every leading dot
        // are removed, and the result is lowercased invariantly, so "..Json" becomes "json".
        return (item.Extension ?? "").Trim().TrimStart('.').ToLowerInvariant();
    }

    private static MediaLibraryPreviewResult? CreatePlaybackPreview(
        MediaLibraryItem item,
        MediaLibraryPlaybackDescriptor playback)
    {
        // With neither address usable there is nothing to show, so no preview is built.
        if (string.IsNullOrWhiteSpace(playback.Uri) && string.IsNullOrWhiteSpace(playback.WebUri))
        {
            return null;
        }

        // The preview is marked as large, ready and not a fallback. It takes its MIME type,
        // addresses, provider and origin from the playback descriptor, and its id and icon from
        // the item.
        return new MediaLibraryPreviewResult
        {
            ItemId = item.Id,
            ProviderId = playback.ProviderId,
            Size = MediaLibraryPreviewSize.Large,
            State = MediaLibraryThumbnailState.Ready,
            Icon = item.PreviewIcon,
            MimeType = playback.MimeType,
            Uri = playback.Uri,
            WebUri = playback.WebUri,
            IsFallback = false,
            Origin = playback.Origin
        };
    }
}
