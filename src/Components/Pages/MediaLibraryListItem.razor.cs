/*
 * Renders one media item as a row in a list view by handing layout to SxPreviewCollectionItem and
 * filling its preview, metadata and end-action slots. The parent supplies the item together with
 * preformatted size and date text, selection, favorite and inline-playback state. The component
 * turns clicks into the parent's callbacks, passing either the Item or a selection request built
 * from the mouse event and ItemIndex. The preview slot shows an inline video, animated image or
 * audio element only when InlinePlaying is set and a playback descriptor resolves to a non-blank
 * URI; otherwise it shows a compact static preview surface. Many data attributes copy the item's
 * fields onto the markup so rows, slots and actions can be targeted from outside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibraryListItem : BrinoRex.Blazor.Components.SxComponentBase
{
    /// <summary>
    /// Attribute sets handed to the host's list slots, each tagging an element with the slot it
    /// fills. They are static, so every row and every render reuses one instance instead of
    /// allocating a new dictionary.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object> ListThumbnailAttributes = new Dictionary<string, object>
    {
        ["data-media-library-list-slot"] = "thumbnail"
    };

    private static readonly IReadOnlyDictionary<string, object> ListMetadataAttributes = new Dictionary<string, object>
    {
        ["data-media-library-list-slot"] = "metadata"
    };

    private static readonly IReadOnlyDictionary<string, object> ListActionsAttributes = new Dictionary<string, object>
    {
        ["data-media-library-list-slot"] = "actions-inline"
    };

    [Inject] private IBrinoRexLocalizer L { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty instance so the getters and render code always have an object to read
    /// before the parent assigns one; EditorRequired only raises a design-time warning and does not
    /// enforce this.
    /// </summary>
    [Parameter, EditorRequired] public MediaLibraryItem Item { get; set; } = new();
    /// <summary>
    /// Stays -1 when the parent gives no position. It is forwarded unchanged into the selection
    /// request and the item-index data attribute.
    /// </summary>
    [Parameter] public int ItemIndex { get; set; } = -1;
    [Parameter] public MediaLibraryPreviewResult? Preview { get; set; }
    [Parameter] public string KindLabel { get; set; } = "";
    /// <summary>
    /// Size and date arrive already formatted and are written verbatim into the two metadata spans,
    /// so formatting and culture stay with the caller.
    /// </summary>
    [Parameter] public string SizeText { get; set; } = "";
    [Parameter] public string DateText { get; set; } = "";
    [Parameter] public bool IsFavorite { get; set; }
    [Parameter] public bool Selected { get; set; }
    [Parameter] public bool SelectionMode { get; set; }
    /// <summary>
    /// InlinePlayback is read only while InlinePlaying is true. InlinePlaying on its own still
    /// drives the host's Playing flag.
    /// </summary>
    [Parameter] public MediaLibraryPlaybackDescriptor? InlinePlayback { get; set; }
    [Parameter] public bool InlinePlaying { get; set; }
    [Parameter] public EventCallback<MediaLibraryItemSelectionRequest> OnSelect { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnPreview { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnPlay { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnToggleInlinePlayback { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnProperties { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnToggleFavorite { get; set; }
    /// <summary>
    /// When true, the actions menu is replaced by an inert placeholder with no handlers.
    /// </summary>
    [Parameter] public bool DeferActions { get; set; }

    /// <summary>
    /// True when any one of the three capability flags is set. For example, an item with only
    /// AnimatedPreview counts as playable. The result controls the host's Playable flag and whether
    /// the menu offers Play.
    /// </summary>
    private bool CanPlay => Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Playback)
        || Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.AnimatedPreview)
        || Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.PresentationPlayback);

    /// <summary>
    /// Emitted as lowercase text because the value is written into a data attribute; bool.ToString
    /// would produce "True" or "False".
    /// </summary>
    private string SelectedAttribute => Selected ? "true" : "false";

    /// <summary>
    /// Uri.EscapeDataString percent-escapes characters that are not allowed in a plain id. For
    /// example, Id "a b/c" yields "media-library-item-actions-a%20b%2Fc". Id must be non-null,
    /// because EscapeDataString throws on null. The result is unique per row only as far as item
    /// ids are unique.
    /// </summary>
    private string GetActionsButtonId()
    {
        return $"media-library-item-actions-{Uri.EscapeDataString(Item.Id)}";
    }

    private string DisplayPath
    {
        get
        {
            // Whitespace-only folder paths count as missing. For example, FolderPath "  " with
            // RelativePath "clips/a.mp4" shows "clips/a.mp4".
            if (!string.IsNullOrWhiteSpace(Item.FolderPath))
            {
                return Item.FolderPath;
            }

            return Item.RelativePath;
        }
    }

    /// <summary>
    /// Builds the request from the item, its position and the raw mouse event, and leaves any
    /// reading of the event to MediaLibraryItemSelectionRequest.FromMouseEvent.
    /// </summary>
    private Task SelectItemAsync(MouseEventArgs args)
        => OnSelect.InvokeAsync(MediaLibraryItemSelectionRequest.FromMouseEvent(Item, ItemIndex, args));

    /// <summary>
    /// The sequence numbers are fixed literals that Blazor's diff uses to match frames between
    /// renders, so each must stay unique and in ascending order within this method and its
    /// fragments. Parameter names are matched by string at runtime. The data-* entries only reach
    /// the markup if the host accepts parameters it does not declare.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SxPreviewCollectionItem>(0);
        __builder.AddComponentParameter(1, "Mode", SxPreviewCollectionItemMode.List);
        __builder.AddComponentParameter(2, "LegacyClassPrefix", "media-library-list-item");
        __builder.AddComponentParameter(3, "TitleText", Item.Name);
        __builder.AddComponentParameter(4, "AriaLabel", Item.Name);
        __builder.AddComponentParameter(5, "Subtitle", DisplayPath);
        __builder.AddComponentParameter(6, "Selected", Selected);
        __builder.AddComponentParameter(7, "SelectionMode", SelectionMode);
        __builder.AddComponentParameter(8, "Favorite", IsFavorite);
        __builder.AddComponentParameter(9, "Playable", CanPlay);
        __builder.AddComponentParameter(10, "Playing", InlinePlaying);
        // Always draggable. This pairs with the drag-source data attribute set further down.
        __builder.AddComponentParameter(11, "Draggable", true);
        __builder.AddComponentParameter(12, "ItemId", Item.Id);
        __builder.AddComponentParameter(13, "SelectActionName", "select-item");
        __builder.AddComponentParameter(14, "SelectionCheckboxActionName", "select-item-checkbox");
        __builder.AddComponentParameter(15, "PlayActionName", "toggle-inline-playback");
        // The preview button and the selection checkbox share one localized label built from the
        // item name.
        __builder.AddComponentParameter(16, "PreviewButtonAriaLabel", L["MediaLibrary.Item.SelectFor", Item.Name]);
        // Agent labels are fixed English strings rather than localized ones, so they read the same
        // under every culture.
        __builder.AddComponentParameter(17, "PreviewButtonAgentLabel", "Select media item " + Item.Name);
        __builder.AddComponentParameter(18, "SelectionAriaLabel", L["MediaLibrary.Item.SelectFor", Item.Name]);
        __builder.AddComponentParameter(19, "PlayAriaLabel", L["MediaLibrary.Item.PlayFor", Item.Name]);
        __builder.AddComponentParameter(20, "ListThumbnailAttributes", ListThumbnailAttributes);
        __builder.AddComponentParameter(21, "ListMetadataAttributes", ListMetadataAttributes);
        __builder.AddComponentParameter(22, "ListActionsAttributes", ListActionsAttributes);
        // The callbacks are created with this component as receiver, so events are dispatched
        // through it. The toggle lambda reads Item when it runs, so it always reports the item
        // currently bound.
        __builder.AddComponentParameter(23, "OnSelect", EventCallback.Factory.Create<MouseEventArgs>(this, SelectItemAsync));
        __builder.AddComponentParameter(24, "OnTogglePlay", EventCallback.Factory.Create(this, () => OnToggleInlinePlayback.InvokeAsync(Item)));
        __builder.AddComponentParameter(25, "data-sx-interaction-map-control", "media-item");
        // This selector must keep matching SelectActionName above ("select-item"); if the two
        // drift apart, the interaction map points at nothing.
        __builder.AddComponentParameter(26, "data-sx-interaction-map-target", "[data-media-library-action='select-item']");
        __builder.AddComponentParameter(27, "data-media-library-item", "true");
        __builder.AddComponentParameter(28, "data-media-library-view", "list");
        __builder.AddComponentParameter(29, "data-media-library-selected", SelectedAttribute);
        // Lowercased to match the "true"/"false" form of the selected attribute.
        __builder.AddComponentParameter(30, "data-media-library-selection-mode", SelectionMode.ToString().ToLowerInvariant());
        __builder.AddComponentParameter(31, "data-media-library-item-id", Item.Id);
        __builder.AddComponentParameter(32, "data-media-library-item-index", ItemIndex);
        __builder.AddComponentParameter(33, "data-media-library-source-id", Item.SourceId);
        __builder.AddComponentParameter(34, "data-media-library-kind", Item.Kind);
        __builder.AddComponentParameter(35, "data-media-library-relative-path", Item.RelativePath);
        __builder.AddComponentParameter(36, "data-media-library-folder-path", Item.FolderPath);
        __builder.AddComponentParameter(37, "data-media-library-extension", Item.Extension);
        __builder.AddComponentParameter(38, "data-media-library-mime", Item.MimeType);
        __builder.AddComponentParameter(39, "data-media-library-drag-source", "true");
        // The preview slot content depends on the playback state; see RenderPreviewContent.
        __builder.AddAttribute(40, "PreviewContent", new RenderFragment((__builder2) => {
            __builder2.AddContent(41, RenderPreviewContent());
        }));
        // Two metadata spans, size then date, each tagged with its own list slot.
        __builder.AddAttribute(42, "MetaContent", new RenderFragment((__builder2) => {
            __builder2.OpenElement(43, "span");
            __builder2.AddAttribute(44, "class", "media-library-list-size sx-preview-collection-item__meta-item");
            __builder2.AddAttribute(45, "data-media-library-list-slot", "size");
            __builder2.AddAttribute(46, "brinorex-media-library", true);
            __builder2.AddContent(47, SizeText);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(48, "\n        ");
            __builder2.OpenElement(49, "span");
            __builder2.AddAttribute(50, "class", "media-library-list-date sx-preview-collection-item__meta-item");
            __builder2.AddAttribute(51, "data-media-library-list-slot", "date");
            __builder2.AddAttribute(52, "brinorex-media-library", true);
            __builder2.AddContent(53, DateText);
            __builder2.CloseElement();
        }));
        // End actions render in a fixed order: favorite toggle, preview button, then the actions
        // menu or its placeholder.
        __builder.AddAttribute(54, "EndActions", new RenderFragment((__builder2) => {
            __builder2.AddContent(55, RenderFavoriteButton("media-library-list-item__icon-button media-library-list-item__favorite", "favorite"));
            __builder2.AddMarkupContent(56, "\n        ");
            __builder2.AddContent(57, RenderPreviewButton("media-library-list-item__icon-button", "preview"));
            __builder2.AddMarkupContent(58, "\n        ");
            __builder2.AddContent(59, RenderActionsMenu("media-library-list-item__icon-button", ControlSize.Small, "actions"));
        }));
        // Keys the host by item id. If a reused row receives a different Item.Id, the host
        // instance is replaced instead of updated in place, so inline media from the old item is
        // not carried over.
        __builder.SetKey(Item.Id);
        __builder.CloseComponent();
    }

    private RenderFragment RenderPreviewContent()
        => __builder2 =>
        {
            // Inline media needs both the flag and a descriptor. If either is missing, control
            // falls through to the static surface at the end.
            if (InlinePlaying && InlinePlayback is { } playback)
            {
                var inlineUri = ResolvePlaybackUri(playback);
                // A blank resolved URI also falls through to the static surface rather than
                // rendering a media element with an empty src.
                if (!string.IsNullOrWhiteSpace(inlineUri))
                {
                    // Video is muted and plays inline because browsers generally allow autoplay
                    // only for muted media; loop keeps the short row preview repeating.
                    if (playback.Kind == MediaLibraryPlaybackKind.Video)
                    {
                        __builder2.OpenElement(60, "video");
                        __builder2.AddAttribute(61, "class", "media-library-list-item__inline-media sx-preview-collection-item__inline-media");
                        __builder2.AddAttribute(62, "src", inlineUri);
                        __builder2.AddAttribute(63, "autoplay");
                        __builder2.AddAttribute(64, "playsinline");
                        __builder2.AddAttribute(65, "muted");
                        __builder2.AddAttribute(66, "loop");
                        __builder2.AddAttribute(67, "brinorex-media-library", true);
                        __builder2.CloseElement();
                        return;
                    }

                    // The empty alt marks the animated image as decorative; the row's title and
                    // aria label already name the item.
                    if (playback.Kind == MediaLibraryPlaybackKind.AnimatedImage)
                    {
                        __builder2.OpenElement(68, "img");
                        __builder2.AddAttribute(69, "class", "media-library-list-item__inline-media sx-preview-collection-item__inline-media");
                        __builder2.AddAttribute(70, "src", inlineUri);
                        __builder2.AddAttribute(71, "alt", "");
                        __builder2.AddAttribute(72, "brinorex-media-library", true);
                        __builder2.CloseElement();
                        return;
                    }

                    // Audio has no picture, so the static surface stays visible and a bare audio
                    // element is added next to it to play the sound.
                    if (playback.Kind == MediaLibraryPlaybackKind.Audio)
                    {
                        __builder2.OpenComponent<MediaLibraryPreviewSurface>(73);
                        __builder2.AddComponentParameter(74, "Item", Item);
                        __builder2.AddComponentParameter(75, "Preview", Preview);
                        __builder2.AddComponentParameter(76, "Compact", true);
                        __builder2.AddComponentParameter(77, "ShowExtension", false);
                        __builder2.AddComponentParameter(78, "ShowPlaybackOverlay", false);
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(79, "\n                ");
                        __builder2.OpenElement(80, "audio");
                        __builder2.AddAttribute(81, "class", "media-library-list-item__inline-audio sx-preview-collection-item__inline-audio");
                        __builder2.AddAttribute(82, "src", inlineUri);
                        __builder2.AddAttribute(83, "autoplay");
                        __builder2.AddAttribute(84, "brinorex-media-library", true);
                        __builder2.CloseElement();
                        return;
                    }

                    // Any other playback kind that has a usable URI leaves the preview slot empty
                    // while inline playing is on.
                    return;
                }
            }

            __builder2.OpenComponent<MediaLibraryPreviewSurface>(85);
            __builder2.AddComponentParameter(86, "Item", Item);
            __builder2.AddComponentParameter(87, "Preview", Preview);
            __builder2.AddComponentParameter(88, "Compact", true);
            __builder2.AddComponentParameter(89, "ShowExtension", false);
            __builder2.AddComponentParameter(90, "ShowPlaybackOverlay", false);
            __builder2.CloseComponent();
        };

    /// <summary>
    /// Prefers WebUri and falls back to Uri only when WebUri is null or whitespace. For example,
    /// WebUri " " with Uri "a.mp4" returns "a.mp4". The result can still be null or blank, which
    /// the caller checks.
    /// </summary>
    private static string? ResolvePlaybackUri(MediaLibraryPlaybackDescriptor playback)
    {
        if (string.IsNullOrWhiteSpace(playback.WebUri))
        {
            return playback.Uri;
        }

        return playback.WebUri;
    }

    /// <summary>
    /// The caller chooses the CSS class and the slot name, so the same button can be placed in
    /// different slots.
    /// </summary>
    private RenderFragment RenderFavoriteButton(string iconButtonClass, string slot)
        => __builder2 =>
        {
            __builder2.OpenElement(91, "button");
            __builder2.AddAttribute(92, "type", "button");
            // The pressed modifier classes are appended only for favorites; otherwise the
            // interpolation leaves a trailing space in the class list.
            __builder2.AddAttribute(93, "class", $"{iconButtonClass} sx-preview-collection-item__icon-button sx-preview-collection-item__favorite {(IsFavorite ? "media-library-list-item__icon-button--pressed sx-preview-collection-item__icon-button--pressed" : "")}");
            __builder2.AddAttribute(94, "aria-label", L["MediaLibrary.Item.FavoriteFor", Item.Name]);
            // aria-pressed needs lowercase "true"/"false", which bool.ToString alone does not
            // give.
            __builder2.AddAttribute(95, "aria-pressed", IsFavorite.ToString().ToLowerInvariant());
            __builder2.AddAttribute(96, "data-sx-agent-label", "Toggle favorite for media item " + Item.Name);
            __builder2.AddAttribute(97, "data-media-library-action", "toggle-favorite");
            __builder2.AddAttribute(98, "data-media-library-list-slot", slot);
            __builder2.AddAttribute(99, "data-media-library-item-id", Item.Id);
            __builder2.AddAttribute(100, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnToggleFavorite.InvokeAsync(Item)));
            // Stopping propagation keeps this click from also reaching ancestor click handlers,
            // such as the row's selection handler.
            __builder2.AddEventStopPropagationAttribute(101, "onclick", true);
            __builder2.AddAttribute(102, "brinorex-media-library", true);
            __builder2.OpenElement(103, "i");
            // Shows a solid bookmark for a favorite and the regular outline otherwise, so the icon
            // tracks IsFavorite on each render.
            __builder2.AddAttribute(104, "class", $"{(IsFavorite ? "fa-solid" : "fa-regular")} fa-bookmark");
            __builder2.AddAttribute(105, "aria-hidden", "true");
            __builder2.AddAttribute(106, "brinorex-media-library", true);
            __builder2.CloseElement();
            __builder2.CloseElement();
        };

    /// <summary>
    /// Opens the preview through OnPreview, the same callback the menu's Preview entry uses.
    /// </summary>
    private RenderFragment RenderPreviewButton(string iconButtonClass, string slot)
        => __builder2 =>
        {
            __builder2.OpenElement(107, "button");
            __builder2.AddAttribute(108, "type", "button");
            __builder2.AddAttribute(109, "class", $"{iconButtonClass} sx-preview-collection-item__icon-button");
            __builder2.AddAttribute(110, "aria-label", L["MediaLibrary.Item.PreviewFor", Item.Name]);
            __builder2.AddAttribute(111, "data-sx-agent-label", "Preview media item " + Item.Name);
            __builder2.AddAttribute(112, "data-media-library-action", "preview-item");
            __builder2.AddAttribute(113, "data-media-library-list-slot", slot);
            __builder2.AddAttribute(114, "data-media-library-item-id", Item.Id);
            __builder2.AddAttribute(115, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnPreview.InvokeAsync(Item)));
            // Stops the click from bubbling, so opening a preview does not also count as a row
            // click.
            __builder2.AddEventStopPropagationAttribute(116, "onclick", true);
            __builder2.AddAttribute(117, "brinorex-media-library", true);
            __builder2.AddMarkupContent(118, "<i class=\"fa-regular fa-expand\" aria-hidden=\"true\" brinorex-media-library></i>");
            __builder2.CloseElement();
        };

    /// <summary>
    /// Class, trigger size and slot come from the caller; the list view passes Small and "actions".
    /// </summary>
    private RenderFragment RenderActionsMenu(
        string iconButtonClass,
        ControlSize triggerSize,
        string slot)
        => __builder2 =>
        {
            // The placeholder mirrors the trigger's classes with a --placeholder modifier and
            // keeps the same slot, but it is aria-hidden and has no handler, so it cannot be
            // activated.
            if (DeferActions)
            {
                __builder2.OpenElement(119, "span");
                __builder2.AddAttribute(120, "class", $"{iconButtonClass} {iconButtonClass}--placeholder sx-preview-collection-item__icon-button sx-preview-collection-item__icon-button--placeholder");
                __builder2.AddAttribute(121, "aria-hidden", "true");
                __builder2.AddAttribute(122, "data-media-library-action", "media-item-actions-pending");
                __builder2.AddAttribute(123, "data-media-library-list-slot", slot);
                __builder2.AddAttribute(124, "brinorex-media-library", true);
                __builder2.AddMarkupContent(125, "<i class=\"fa-regular fa-ellipsis-vertical\" aria-hidden=\"true\" brinorex-media-library></i>");
                __builder2.CloseElement();
                return;
            }

            __builder2.OpenComponent<BrinoRex.Blazor.Components.SxMenuButton>(126);
            __builder2.AddComponentParameter(127, "TriggerIcon", "ellipsis-vertical");
            __builder2.AddComponentParameter(128, "TriggerIconOnly", true);
            // The trigger id is built from the escaped item id, which gives each row's menu button
            // its own id.
            __builder2.AddComponentParameter(129, "TriggerButtonId", GetActionsButtonId());
            __builder2.AddComponentParameter(130, "TriggerAppearance", ButtonAppearance.Subtle);
            __builder2.AddComponentParameter(131, "TriggerShape", ButtonShape.Circular);
            __builder2.AddComponentParameter(132, "TriggerSize", triggerSize);
            __builder2.AddComponentParameter(133, "TriggerAriaLabel", L["MediaLibrary.Item.MoreActionsFor", Item.Name]);
            __builder2.AddComponentParameter(134, "TriggerAgentLabel", "Open media actions for " + Item.Name);
            __builder2.AddComponentParameter(135, "data-media-library-action", "media-item-actions");
            __builder2.AddComponentParameter(136, "data-media-library-list-slot", slot);
            __builder2.AddComponentParameter(137, "data-media-library-item-id", Item.Id);
            __builder2.AddComponentParameter(138, "Placement", MenuPlacement.Bottom);
            __builder2.AddComponentParameter(139, "Alignment", MenuAlignment.End);
            __builder2.AddComponentParameter(140, "LazyMenu", true);
            __builder2.AddComponentParameter(141, "StopPropagation", true);
            // The menu holds Preview and Properties in every case. Play is added between them only
            // when CanPlay is true, so the menu has two or three entries.
            __builder2.AddAttribute(142, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(143);
                __builder3.AddComponentParameter(144, "Icon", "expand");
                __builder3.AddComponentParameter(145, "Text", L["MediaLibrary.Item.Preview"]);
                __builder3.AddComponentParameter(146, "data-media-library-action", "media-item-preview-menu");
                __builder3.AddComponentParameter(147, "data-media-library-item-id", Item.Id);
                __builder3.AddComponentParameter(148, "OnClick", EventCallback.Factory.Create(this, () => OnPreview.InvokeAsync(Item)));
                __builder3.CloseComponent();

                // Uses the same capability test as the host's Playable flag, so the menu offers
                // Play only when the row itself is playable.
                if (CanPlay)
                {
                    __builder3.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(149);
                    __builder3.AddComponentParameter(150, "Icon", "play");
                    __builder3.AddComponentParameter(151, "Text", L["MediaLibrary.Item.Play"]);
                    __builder3.AddComponentParameter(152, "data-media-library-action", "media-item-play-menu");
                    __builder3.AddComponentParameter(153, "data-media-library-item-id", Item.Id);
                    // Play from the menu goes to OnPlay, a separate callback from the inline
                    // toggle, OnToggleInlinePlayback, that the host's play control uses.
                    __builder3.AddComponentParameter(154, "OnClick", EventCallback.Factory.Create(this, () => OnPlay.InvokeAsync(Item)));
                    __builder3.CloseComponent();
                }

                __builder3.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(155);
                __builder3.AddComponentParameter(156, "Icon", "circle-info");
                __builder3.AddComponentParameter(157, "Text", L["MediaLibrary.Item.Properties"]);
                __builder3.AddComponentParameter(158, "data-media-library-action", "media-item-properties-menu");
                __builder3.AddComponentParameter(159, "data-media-library-item-id", Item.Id);
                __builder3.AddComponentParameter(160, "OnClick", EventCallback.Factory.Create(this, () => OnProperties.InvokeAsync(Item)));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };
}
