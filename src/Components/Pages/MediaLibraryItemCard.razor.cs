/*
 * Renders one media item as a grid-mode SxPreviewCollectionItem, passing it selection, favourite
 * and playback state, localized labels and data-media-library-* attributes that describe the item.
 * Three render fragments fill the preview area, the leading favourite toggle and the trailing
 * preview button and actions menu. The card keeps no state of its own: each user action is passed
 * to a parent EventCallback with Item, or with a selection request built from the click, and the
 * parent returns selection, favourite and playback state as parameters. The preview area switches
 * among video, animated image, audio and the static preview surface based on InlinePlaying and
 * InlinePlayback.Kind.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public class MediaLibraryItemCard : SxComponentBase
{
    /// <summary>
    /// These dictionaries are static, so every card instance passes the same objects on every
    /// render, and nothing may modify them after they are created.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object> GridChromeAttributes = new Dictionary<string, object>
    {
        ["data-media-library-card-chrome"] = "footer"
    };

    private static readonly IReadOnlyDictionary<string, object> GridTitleRowAttributes = new Dictionary<string, object>
    {
        ["data-media-library-card-title-row"] = "true"
    };

    private static readonly IReadOnlyDictionary<string, object> GridToolbarAttributes = new Dictionary<string, object>
    {
        ["data-media-library-card-toolbar"] = "true"
    };

    [Inject]
    private IBrinoRexLocalizer L { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public MediaLibraryItem Item { get; set; } = new MediaLibraryItem();

    /// <summary>
    /// When the parent supplies no position, the value is -1. It is written unchanged to
    /// data-media-library-item-index and passed into the selection request.
    /// </summary>
    [Parameter]
    public int ItemIndex { get; set; } = -1;

    [Parameter]
    public MediaLibraryPreviewResult? Preview { get; set; }

    [Parameter]
    public bool IsFavorite { get; set; }

    [Parameter]
    public bool Selected { get; set; }

    [Parameter]
    public bool SelectionMode { get; set; }

    /// <summary>
    /// A descriptor alone shows nothing inline. RenderPreviewContent uses it only while
    /// InlinePlaying is also true.
    /// </summary>
    [Parameter]
    public MediaLibraryPlaybackDescriptor? InlinePlayback { get; set; }

    [Parameter]
    public bool InlinePlaying { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItemSelectionRequest> OnSelect { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItem> OnOpen { get; set; }

    /// <summary>
    /// When this callback has no handler, previews go to OnOpen instead (see PreviewItemAsync).
    /// </summary>
    [Parameter]
    public EventCallback<MediaLibraryItem> OnPreview { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItem> OnPlay { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItem> OnToggleInlinePlayback { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItem> OnProperties { get; set; }

    [Parameter]
    public EventCallback<MediaLibraryItem> OnToggleFavorite { get; set; }

    /// <summary>
    /// When true, the actions area shows an inert placeholder instead of the SxMenuButton (see
    /// RenderActionsMenu).
    /// </summary>
    [Parameter]
    public bool DeferActions { get; set; }

    /// <summary>
    /// Every child element and component is created inside the one SxPreviewCollectionItem. The
    /// card's own markup comes only through the PreviewContent, StartActions and EndActions
    /// fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SxPreviewCollectionItem>(0);
        __builder.AddComponentParameter(1, "Mode", SxPreviewCollectionItemMode.Grid);
        __builder.AddComponentParameter(2, "LegacyClassPrefix", "media-library-item-card");
        __builder.AddComponentParameter(3, "TitleText", Item.Name);
        __builder.AddComponentParameter(4, "AriaLabel", Item.Name);
        __builder.AddComponentParameter(5, "Selected", Selected);
        __builder.AddComponentParameter(6, "SelectionMode", SelectionMode);
        __builder.AddComponentParameter(7, "Favorite", IsFavorite);
        __builder.AddComponentParameter(8, "Playable", CanPlay);
        __builder.AddComponentParameter(9, "Playing", InlinePlaying);
        __builder.AddComponentParameter(10, "Draggable", true);
        __builder.AddComponentParameter(11, "ItemId", Item.Id);
        __builder.AddComponentParameter(12, "SelectActionName", "select-item");
        __builder.AddComponentParameter(13, "SelectionCheckboxActionName", "select-item-checkbox");
        __builder.AddComponentParameter(14, "PlayActionName", "toggle-inline-playback");
        __builder.AddComponentParameter(15, "PreviewButtonAriaLabel", L["MediaLibrary.Item.SelectFor", Item.Name]);
        __builder.AddComponentParameter(16, "PreviewButtonAgentLabel", "Select media item " + Item.Name);
        __builder.AddComponentParameter(17, "SelectionAriaLabel", L["MediaLibrary.Item.SelectFor", Item.Name]);
        __builder.AddComponentParameter(18, "PlayAriaLabel", L["MediaLibrary.Item.PlayFor", Item.Name]);
        __builder.AddComponentParameter(19, "ActionsAriaLabel", L["MediaLibrary.Item.MoreActionsFor", Item.Name]);
        __builder.AddComponentParameter(20, "GridChromeAttributes", GridChromeAttributes);
        __builder.AddComponentParameter(21, "GridTitleRowAttributes", GridTitleRowAttributes);
        __builder.AddComponentParameter(22, "GridToolbarAttributes", GridToolbarAttributes);
        // The click's MouseEventArgs are kept so that
        // MediaLibraryItemSelectionRequest.FromMouseEvent receives them along with Item and
        // ItemIndex.
        __builder.AddComponentParameter(23, "OnSelect", EventCallback.Factory.Create<MouseEventArgs>(this, SelectItemAsync));
        // The card does not flip InlinePlaying itself. The parent must handle
        // OnToggleInlinePlayback and pass the new InlinePlaying and InlinePlayback values back.
        __builder.AddComponentParameter(24, "OnTogglePlay", EventCallback.Factory.Create(this, () => OnToggleInlinePlayback.InvokeAsync(Item)));
        __builder.AddComponentParameter(25, "data-sx-interaction-map-control", "media-item");
        __builder.AddComponentParameter(26, "data-sx-interaction-map-target", "[data-media-library-action='select-item']");
        __builder.AddComponentParameter(27, "data-media-library-item", "true");
        __builder.AddComponentParameter(28, "data-media-library-view", "grid");
        __builder.AddComponentParameter(29, "data-media-library-selected", SelectedAttribute);
        // bool.ToString gives "True" or "False", so it is lowercased to match the "true"/"false"
        // form that SelectedAttribute uses.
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
        __builder.AddAttribute(40, "PreviewContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(41, RenderPreviewContent());
        }));
        __builder.AddAttribute(42, "StartActions", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(43, RenderFavoriteButton("media-library-item-card__icon-button media-library-item-card__favorite"));
        }));
        __builder.AddAttribute(44, "EndActions", (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(45, RenderPreviewButton("media-library-item-card__icon-button"));
            __builder2.AddMarkupContent(46, "\n        ");
            __builder2.AddContent(47, RenderActionsMenu("media-library-item-card__icon-button", ControlSize.Small));
        }));
        // The key ties this component instance to the item's Id when the parent list reorders.
        // Blazor rejects duplicate keys among siblings, so Ids must be unique within one list.
        __builder.SetKey(Item.Id);
        __builder.CloseComponent();
    }

    /// <summary>
    /// The item can play when it has any one of the three capability flags. For example, an item
    /// that has only AnimatedPreview still counts as playable. This shows the play control and adds
    /// the Play menu entry.
    /// </summary>
    private bool CanPlay =>
        Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.Playback) ||
        Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.AnimatedPreview) ||
        Item.Capabilities.HasFlag(MediaLibraryFileCapabilities.PresentationPlayback);

    /// <summary>
    /// Escaping keeps an arbitrary Id usable inside an element id. For example, an Id of "a b/c"
    /// becomes "media-library-item-actions-a%20b%2Fc".
    /// </summary>
    private string GetActionsButtonId()
    {
        return "media-library-item-actions-" + Uri.EscapeDataString(Item.Id);
    }

    private string SelectedAttribute => Selected ? "true" : "false";

    private Task SelectItemAsync(MouseEventArgs args)
    {
        return OnSelect.InvokeAsync(MediaLibraryItemSelectionRequest.FromMouseEvent(Item, ItemIndex, args));
    }

    /// <summary>
    /// Used by both the preview button and the Preview menu entry. If neither callback has a
    /// handler, invoking the empty OnOpen callback does nothing.
    /// </summary>
    private Task PreviewItemAsync()
    {
        return OnPreview.HasDelegate
            ? OnPreview.InvokeAsync(Item)
            : OnOpen.InvokeAsync(Item);
    }
    /// <summary>
    /// The branches are checked in order, and each one that renders returns at once. Video,
    /// animated image and audio need a resolved URI. Without a URI, the static preview surface is
    /// rendered.
    /// </summary>
    private RenderFragment RenderPreviewContent() => __builder2 =>
    {
        var playback = InlinePlayback;
        // inlineUri stays null when the item is not playing, when no descriptor is set, or when
        // ResolvePlaybackUri finds no address.
        var inlineUri = !InlinePlaying || playback is null
            ? null
            : ResolvePlaybackUri(playback);
        // A non-null inlineUri implies that playback is non-null, which is why the null-forgiving
        // operator holds in this branch and the ones below.
        if (inlineUri is not null && playback!.Kind == MediaLibraryPlaybackKind.Video)
        {
            __builder2.OpenElement(48, "video");
            __builder2.AddAttribute(49, "class", "media-library-item-card__inline-media sx-preview-collection-item__inline-media");
            __builder2.AddAttribute(50, "src", inlineUri);
            // The video starts by itself, stays muted, plays inline and repeats until
            // InlinePlaying becomes false and the static surface replaces it.
            __builder2.AddAttribute(51, "autoplay");
            __builder2.AddAttribute(52, "playsinline");
            __builder2.AddAttribute(53, "muted");
            __builder2.AddAttribute(54, "loop");
            __builder2.AddAttribute(55, "brinorex-media-library");
            __builder2.CloseElement();
            return;
        }

        if (inlineUri is not null && playback!.Kind == MediaLibraryPlaybackKind.AnimatedImage)
        {
            __builder2.OpenElement(56, "img");
            __builder2.AddAttribute(57, "class", "media-library-item-card__inline-media sx-preview-collection-item__inline-media");
            __builder2.AddAttribute(58, "src", inlineUri);
            __builder2.AddAttribute(59, "alt");
            __builder2.AddAttribute(60, "brinorex-media-library");
            __builder2.CloseElement();
            return;
        }

        if (inlineUri is not null && playback!.Kind == MediaLibraryPlaybackKind.Audio)
        {
            // Audio has no picture, so the static preview surface stays visible and the audio
            // element is rendered after it.
            __builder2.OpenComponent<MediaLibraryPreviewSurface>(61);
            __builder2.AddComponentParameter(62, "Item", Item);
            __builder2.AddComponentParameter(63, "Preview", Preview);
            __builder2.AddComponentParameter(64, "ShowExtension", false);
            __builder2.AddComponentParameter(65, "ShowPlaybackOverlay", false);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(66, "\n                ");
            __builder2.OpenElement(67, "audio");
            __builder2.AddAttribute(68, "class", "media-library-item-card__inline-audio sx-preview-collection-item__inline-audio");
            __builder2.AddAttribute(69, "src", inlineUri);
            __builder2.AddAttribute(70, "autoplay");
            __builder2.AddAttribute(71, "brinorex-media-library");
            __builder2.CloseElement();
            return;
        }

        // A resolved URI with a kind not handled above leaves the preview area empty. It does not
        // fall back to the static surface.
        if (inlineUri is not null)
        {
            return;
        }
        // This branch is reached when the item is not playing, when no descriptor is set, or when
        // no URI resolves.
        __builder2.OpenComponent<MediaLibraryPreviewSurface>(72);
        __builder2.AddComponentParameter(73, "Item", Item);
        __builder2.AddComponentParameter(74, "Preview", Preview);
        __builder2.AddComponentParameter(75, "ShowExtension", false);
        __builder2.AddComponentParameter(76, "ShowPlaybackOverlay", false);
        __builder2.CloseComponent();

    };

    private RenderFragment RenderFavoriteButton(string iconButtonClass) => __builder2 =>
    {
        __builder2.OpenElement(77, "button");
        __builder2.AddAttribute(78, "type", "button");
        // The pressed classes are appended only for favourites. For example, when IsFavorite is
        // false, the class list ends with the shared sx-preview-collection-item classes.
        __builder2.AddAttribute(79, "class", iconButtonClass + " sx-preview-collection-item__icon-button sx-preview-collection-item__favorite " + (IsFavorite ? "media-library-item-card__icon-button--pressed sx-preview-collection-item__icon-button--pressed" : ""));
        __builder2.AddAttribute(80, "aria-label", L["MediaLibrary.Item.FavoriteFor", Item.Name]);
        __builder2.AddAttribute(81, "aria-pressed", IsFavorite.ToString().ToLowerInvariant());
        __builder2.AddAttribute(82, "data-sx-agent-label", "Toggle favorite for media item " + Item.Name);
        __builder2.AddAttribute(83, "data-media-library-action", "toggle-favorite");
        __builder2.AddAttribute(84, "data-media-library-item-id", Item.Id);
        // This attribute reports whether the parent wired OnToggleFavorite. The click callback
        // below is created in either case.
        __builder2.AddAttribute(85, "data-media-library-favorite-handler", (OnToggleFavorite.HasDelegate? "true": "false"));
        __builder2.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleFavorite.InvokeAsync(Item)));
        // Stopping propagation keeps the favourite click from also reaching the button's
        // ancestors, including any click handling on the card around it.
        __builder2.AddEventStopPropagationAttribute(87, "onclick", true);
        __builder2.AddAttribute(88, "brinorex-media-library");
        __builder2.OpenElement(89, "i");
        // The bookmark icon is solid for favourites and outlined otherwise, matching aria-pressed.
        __builder2.AddAttribute(90, "class", (IsFavorite? "fa-solid": "fa-regular")+" fa-bookmark");
        __builder2.AddAttribute(91, "aria-hidden", "true");
        __builder2.AddAttribute(92, "brinorex-media-library");
        __builder2.CloseElement();
        __builder2.CloseElement();

    };

    private RenderFragment RenderPreviewButton(string iconButtonClass) => __builder2 =>
    {
        __builder2.OpenElement(93, "button");
        __builder2.AddAttribute(94, "type", "button");
        __builder2.AddAttribute(95, "class", iconButtonClass + " sx-preview-collection-item__icon-button");
        __builder2.AddAttribute(96, "aria-label", L["MediaLibrary.Item.PreviewFor", Item.Name]);
        __builder2.AddAttribute(97, "data-sx-agent-label", "Preview media item " + Item.Name);
        __builder2.AddAttribute(98, "data-media-library-action", "preview-item");
        __builder2.AddAttribute(99, "data-media-library-item-id", Item.Id);
        // The MouseEventArgs are discarded. Preview needs only Item and follows the
        // OnPreview-then-OnOpen fallback.
        __builder2.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => PreviewItemAsync()));
        __builder2.AddEventStopPropagationAttribute(101, "onclick", true);
        __builder2.AddAttribute(102, "brinorex-media-library");
        __builder2.AddMarkupContent(103, "<i class=\"fa-regular fa-expand\" aria-hidden=\"true\" brinorex-media-library></i>");
        __builder2.CloseElement();

    };

    private RenderFragment RenderActionsMenu(string iconButtonClass, ControlSize triggerSize) => __builder2 =>
    {
        // The placeholder has the same icon and classes, plus a --placeholder variant (for
        // example, "media-library-item-card__icon-button--placeholder"). It is hidden from
        // assistive technology and has no click handler.
        if (DeferActions)
        {
            __builder2.OpenElement(104, "span");
            __builder2.AddAttribute(105, "class", iconButtonClass + " " + iconButtonClass + "--placeholder sx-preview-collection-item__icon-button sx-preview-collection-item__icon-button--placeholder");
            __builder2.AddAttribute(106, "aria-hidden", "true");
            __builder2.AddAttribute(107, "data-media-library-action", "media-item-actions-pending");
            __builder2.AddAttribute(108, "brinorex-media-library");
            __builder2.AddMarkupContent(109, "<i class=\"fa-regular fa-ellipsis-vertical\" aria-hidden=\"true\" brinorex-media-library></i>");
            __builder2.CloseElement();
            return;
        }
        __builder2.OpenComponent<SxMenuButton>(110);
        __builder2.AddComponentParameter(111, "TriggerIcon", "ellipsis-vertical");
        __builder2.AddComponentParameter(112, "TriggerIconOnly", true);
        // The trigger id comes from the escaped item Id, so each card's menu button gets its own
        // id as long as item Ids differ.
        __builder2.AddComponentParameter(113, "TriggerButtonId", GetActionsButtonId());
        __builder2.AddComponentParameter(114, "TriggerAppearance", ButtonAppearance.Ghost);
        __builder2.AddComponentParameter(115, "TriggerShape", ButtonShape.Circular);
        __builder2.AddComponentParameter(116, "TriggerSize", triggerSize);
        __builder2.AddComponentParameter(117, "TriggerAriaLabel", L["MediaLibrary.Item.MoreActionsFor", Item.Name]);
        __builder2.AddComponentParameter(118, "TriggerAgentLabel", "Open media actions for " + Item.Name);
        __builder2.AddComponentParameter(119, "data-media-library-action", "media-item-actions");
        __builder2.AddComponentParameter(120, "data-media-library-item-id", Item.Id);
        __builder2.AddComponentParameter(121, "Placement", MenuPlacement.Bottom);
        __builder2.AddComponentParameter(122, "Alignment", MenuAlignment.End);
        __builder2.AddComponentParameter(123, "LazyMenu", true);
        __builder2.AddComponentParameter(124, "StopPropagation", true);
        // Preview and Properties are always listed. Play is listed only when CanPlay is true, and
        // it calls OnPlay rather than the inline toggle.
        __builder2.AddAttribute(125, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
        {
            __builder3.OpenComponent<SxMenuItem>(126);
            __builder3.AddComponentParameter(127, "Icon", "expand");
            __builder3.AddComponentParameter(128, "Text", L["MediaLibrary.Item.Preview"]);
            __builder3.AddComponentParameter(129, "data-media-library-action", "media-item-preview-menu");
            __builder3.AddComponentParameter(130, "data-media-library-item-id", Item.Id);
            // This entry shares PreviewItemAsync with the expand button, so both follow the same
            // OnPreview-then-OnOpen fallback.
            __builder3.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create(this, PreviewItemAsync));
            __builder3.CloseComponent();
            if (CanPlay)
            {
                __builder3.OpenComponent<SxMenuItem>(132);
                __builder3.AddComponentParameter(133, "Icon", "play");
                __builder3.AddComponentParameter(134, "Text", L["MediaLibrary.Item.Play"]);
                __builder3.AddComponentParameter(135, "data-media-library-action", "media-item-play-menu");
                __builder3.AddComponentParameter(136, "data-media-library-item-id", Item.Id);
                __builder3.AddComponentParameter(137, "OnClick", EventCallback.Factory.Create(this, () => OnPlay.InvokeAsync(Item)));
                __builder3.CloseComponent();
            }
            __builder3.OpenComponent<SxMenuItem>(138);
            __builder3.AddComponentParameter(139, "Icon", "circle-info");
            __builder3.AddComponentParameter(140, "Text", L["MediaLibrary.Item.Properties"]);
            __builder3.AddComponentParameter(141, "data-media-library-action", "media-item-properties-menu");
            __builder3.AddComponentParameter(142, "data-media-library-item-id", Item.Id);
            __builder3.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create(this, () => OnProperties.InvokeAsync(Item)));
            __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
    };

    /// <summary>
    /// WebUri is preferred unless it is null, empty or only whitespace. In that case Uri is
    /// returned, which may itself be null and then leads to the static preview surface. For
    /// example, a WebUri of "  " returns Uri.
    /// </summary>
    private static string? ResolvePlaybackUri(MediaLibraryPlaybackDescriptor playback)
    {
        return string.IsNullOrWhiteSpace(playback.WebUri)
            ? playback.Uri
            : playback.WebUri;
    }
}
