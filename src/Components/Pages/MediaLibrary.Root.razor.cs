/*
 * Builds the media library page's top-level render output: a search box placed in the nav bar's
 * center zone, the shell viewport that hosts the page layout, and the page's dialogs for adding a
 * source, editing filters, source properties, removing one or all sources, item properties and the
 * item player. RenderRoot makes a new RenderScope for each render and copies model values into it,
 * so nested fragments read the values taken during that pass. Some dialogs are always in the tree
 * and shown through their Open flag. Others are left out entirely while the model value they
 * depend on is null. Event callbacks are created with Owner as the receiver, so Owner handles the
 * re-render after each handler runs.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    private sealed partial class PageScope
    {
        /// <summary>
        /// Fills the root builder in a fixed order: nav bar slot, viewport, then the dialogs. The
        /// order of the sequence numbers stays stable across renders, which is what Blazor's
        /// diffing relies on.
        /// </summary>
        internal void RenderRoot(RenderTreeBuilder __builder2)
        {
            // A fresh scope per render means the lambdas and method groups bound below capture
            // this render's values rather than state read later.
            MediaLibrary.RenderScope renderScope = new MediaLibrary.RenderScope();
            renderScope.Page = this;
            // Runs before any model property is read in this method, so any view-mode change it
            // makes to the model is already visible to the rest of this render.
            Owner.SynchronizeMediaLibraryViewMode(model);
            renderScope.previewQueueSnapshot = model.PreviewQueueSnapshot;
            // Fills the nav bar's Center zone under a fixed content key. RenderNavBarSearch is
            // passed as a method group, so it reads the model each time the slot invokes it.
            __builder2.OpenComponent<SxNavBarSlot>(24);
            __builder2.AddComponentParameter(25, "Zone", RuntimeHelpers.TypeCheck<NavBarSlotZone?>(NavBarSlotZone.Center));
            __builder2.AddComponentParameter(26, "ContentKey", RuntimeHelpers.TypeCheck<object>("media-library-search"));
            __builder2.AddAttribute(27, "ChildContent",
                new RenderFragment(this.RenderNavBarSearch));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(42, "\n        ");
            // MaxWidth "none" lets the layout span the full viewport width. Its content comes from
            // renderScope, so the layout sees the preview queue snapshot captured above.
            __builder2.OpenComponent<SxShellViewport>(43);
            __builder2.AddComponentParameter(44, "MaxWidth", "none");
            __builder2.AddComponentParameter(45, "Class", "media-library-shell-viewport");
            __builder2.AddAttribute(46, "ChildContent",
                new RenderFragment(renderScope.RenderPageLayout));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(477, "\n\n        ");
            // The add-source dialog is always present. Visibility follows model.IsAddSourceOpen,
            // and close requests go through HandleAddSourceEditorOpenChanged.
            __builder2.OpenComponent<SxDialog>(478);
            __builder2.AddComponentParameter(479, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsAddSourceOpen));
            __builder2.AddComponentParameter(480, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleAddSourceEditorOpenChanged)));
            __builder2.AddComponentParameter(481, "Title", RuntimeHelpers.TypeCheck<string>(model.SourceEditorTitle));
            // The width takes the smaller of the two values. With a 16px root font, 42rem is
            // 672px, so a wide screen gets 672px and a narrow one gets the viewport width minus
            // the xl spacing.
            __builder2.AddComponentParameter(482, "Width", "min(42rem, calc(100vw - var(--sx-spacing-xl)))");
            __builder2.AddAttribute(483, "ChildContent",
                new RenderFragment(RenderSourceDialog));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(647, "\n\n        ");
            __builder2.OpenComponent<SxDialog>(648);
            __builder2.AddComponentParameter(649, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsFilterEditorOpen));
            // This dialog reuses Owner's FilterEditorOpenChanged callback instead of creating one
            // here.
            __builder2.AddComponentParameter(650, "OpenChanged", Owner.FilterEditorOpenChanged);
            __builder2.AddComponentParameter(651, "Title", RuntimeHelpers.TypeCheck<string>(model.FilterEditorTitle));
            __builder2.AddComponentParameter(652, "Width", "min(36rem, calc(100vw - var(--sx-spacing-xl)))");
            __builder2.AddAttribute(653, "ChildContent",
                new RenderFragment(RenderFilterEditor));
            __builder2.CloseComponent();
            // When the summary is null, the dialog is absent from the tree whatever
            // IsSourcePropertiesOpen says. The summary is stored on renderScope so
            // RenderSourceProperties can read it.
            renderScope.sourceSummary = model.SourcePropertiesSummary;
            if (renderScope.sourceSummary != null)
            {
                __builder2.OpenComponent<SxDialog>(715);
                __builder2.AddComponentParameter(716, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsSourcePropertiesOpen));
                __builder2.AddComponentParameter(717, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleSourcePropertiesOpenChanged)));
                __builder2.AddComponentParameter(718, "Title", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Source.Properties"]));
                __builder2.AddComponentParameter(719, "Width", "min(40rem, calc(100vw - var(--sx-spacing-xl)))");
                __builder2.AddAttribute(720, "ChildContent",
                    new RenderFragment(renderScope.RenderSourceProperties));
                __builder2.CloseComponent();
            }
            // Same pattern as the properties dialog: no confirm summary means no remove-source
            // dialog. The summary goes into renderScope for RenderRemoveSourceConfirm.
            renderScope.removeSummary = model.RemoveSourceConfirmSummary;
            if (renderScope.removeSummary != null)
            {
                __builder2.OpenComponent<SxDialog>(939);
                __builder2.AddComponentParameter(940, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsRemoveSourceConfirmOpen));
                __builder2.AddComponentParameter(941, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleRemoveSourceConfirmOpenChanged)));
                __builder2.AddComponentParameter(942, "Title", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Source.RemoveConfirm.Title"]));
                __builder2.AddComponentParameter(943, "Width", "min(34rem, calc(100vw - var(--sx-spacing-xl)))");
                __builder2.AddAttribute(944, "ChildContent",
                    new RenderFragment(renderScope.RenderRemoveSourceConfirm));
                __builder2.CloseComponent();
            }
            // The remove-all confirmation is always emitted, and its body is built inline rather
            // than through the scope.
            __builder2.OpenComponent<SxDialog>(974);
            __builder2.AddComponentParameter(975, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsRemoveAllSourcesConfirmOpen));
            __builder2.AddComponentParameter(976, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleRemoveAllSourcesConfirmOpenChanged)));
            __builder2.AddComponentParameter(977, "Title", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Source.RemoveAllConfirm.Title"]));
            __builder2.AddComponentParameter(978, "Width", "min(34rem, calc(100vw - var(--sx-spacing-xl)))");
            __builder2.AddAttribute(979, "ChildContent",
                new RenderFragment((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenElement(980, "div");
                    __builder3.AddAttribute(981, "class", "media-library-confirm");
                    __builder3.AddAttribute(982, "brinorex-media-library");
                    __builder3.OpenComponent<SxTypography>(983);
                    __builder3.AddComponentParameter(984, "Variant", RuntimeHelpers.TypeCheck<TypographyVariant>(TypographyVariant.H6));
                    // The ??= keeps the first delegate created for the message fragment and hands
                    // the same instance to every later render of this PageScope.
                    __builder3.AddAttribute(985, "ChildContent", removeAllSourcesMessageContent ??= new RenderFragment(RenderRemoveAllSourcesMessage));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(987, "\n                ");
                    __builder3.OpenComponent<SxTypography>(988);
                    __builder3.AddComponentParameter(989, "Variant", RuntimeHelpers.TypeCheck<TypographyVariant>(TypographyVariant.Body1));
                    __builder3.AddComponentParameter(990, "Class", "media-library-muted");
                    __builder3.AddAttribute(991, "ChildContent",
                        new RenderFragment((RenderTreeBuilder __builder4) =>
                        {
                            // The hint text is looked up through Owner's localizer on each render
                            // of this fragment.
                            __builder4.AddContent(992, Owner.L["MediaLibrary.Source.RemoveReferenceHint"]);
                        }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(993, "\n                ");
                    __builder3.OpenElement(994, "div");
                    __builder3.AddAttribute(995, "class", "media-library-dialog-actions");
                    __builder3.AddAttribute(996, "brinorex-media-library");
                    __builder3.OpenComponent<SxButton>(997);
                    __builder3.AddComponentParameter(998, "Appearance", RuntimeHelpers.TypeCheck<ButtonAppearance>(ButtonAppearance.Secondary));
                    // Cancelling calls model.CancelRemoveAllSources synchronously and leaves the
                    // sources untouched.
                    __builder3.AddComponentParameter(999, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(Owner, new Action(model.CancelRemoveAllSources)));
                    __builder3.AddAttribute(1000, "ChildContent",
                        new RenderFragment((RenderTreeBuilder __builder4) =>
                        {
                            __builder4.AddContent(1001, Owner.L["MediaLibrary.Source.KeepReferences"]);
                        }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(1002, "\n                    ");
                    __builder3.OpenComponent<SxButton>(1003);
                    __builder3.AddComponentParameter(1004, "Appearance", RuntimeHelpers.TypeCheck<ButtonAppearance>(ButtonAppearance.Primary));
                    __builder3.AddComponentParameter(1005, "IconStart", "trash");
                    // Binding a Func<Task> lets the component re-render again once
                    // ConfirmRemoveAllSourcesAsync completes, not just when the click starts.
                    __builder3.AddComponentParameter(1006, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(Owner, new Func<Task>(model.ConfirmRemoveAllSourcesAsync)));
                    __builder3.AddAttribute(1007, "ChildContent",
                        new RenderFragment((RenderTreeBuilder __builder4) =>
                        {
                            __builder4.AddContent(1008, Owner.L["MediaLibrary.Source.ConfirmRemoveAllReferences"]);
                        }));
                    __builder3.CloseComponent();
                    // The first CloseElement closes the actions div and the second closes the
                    // outer confirm div.
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
            __builder2.CloseComponent();
            // The item properties dialog exists only while an item is selected. PropertiesScope
            // reaches the item through renderScope and gets its own copy of the info object
            // reference.
            renderScope.item = model.ItemPropertiesItem;
            if (renderScope.item != null)
            {
                MediaLibrary.PropertiesScope propertiesScope = new MediaLibrary.PropertiesScope();
                propertiesScope.Selection = renderScope;
                propertiesScope.info = model.ItemPropertiesInfo;
                __builder2.OpenComponent<SxDialog>(1009);
                __builder2.AddComponentParameter(1010, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsItemPropertiesOpen));
                __builder2.AddComponentParameter(1011, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleItemPropertiesOpenChanged)));
                __builder2.AddComponentParameter(1012, "Title", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Item.Properties"]));
                __builder2.AddComponentParameter(1013, "Width", "min(42rem, calc(100vw - var(--sx-spacing-xl)))");
                __builder2.AddAttribute(1014, "ChildContent",
                    new RenderFragment(propertiesScope.RenderPropertiesDialogBody));
                __builder2.CloseComponent();
            }
            // The player dialog needs both a player item and a playback value. If either is null,
            // no player dialog is rendered.
            renderScope.playerItem = model.ItemPlayerItem;
            if (renderScope.playerItem != null)
            {
                renderScope.playback = model.ItemPlayback;
                if (renderScope.playback != null)
                {
                    MediaLibrary.PlayerDetailScope playerScope = new MediaLibrary.PlayerDetailScope();
                    playerScope.Selection = renderScope;
                    // The first non-null URI wins: the playback URI resolved by Owner, then the
                    // item's web content URI, then its plain content URI.
                    playerScope.uri = Owner.ResolvePlaybackUri(playerScope.Selection.playback) ?? model.GetItemContentWebUri(playerScope.Selection.playerItem) ?? model.GetItemContentUri(playerScope.Selection.playerItem);
                    // The poster prefers the medium preview and falls back to the small one. It
                    // stays null when neither resolves.
                    playerScope.playerPosterUri = Owner.ResolvePreviewUri(model.GetPreviewResult(playerScope.Selection.playerItem, MediaLibraryPreviewSize.Medium)) ?? Owner.ResolvePreviewUri(model.GetPreviewResult(playerScope.Selection.playerItem, MediaLibraryPreviewSize.Small));
                    // Built from the same item and playback pair that gated this branch, so both
                    // are known to be non-null here.
                    playerScope.playbackPreview = MediaLibrary.CreatePlaybackPreview(playerScope.Selection.playerItem, playerScope.Selection.playback);
                    playerScope.playerInfo = model.ItemPlayerInfo;
                    __builder2.OpenComponent<SxDialog>(1277);
                    __builder2.AddComponentParameter(1278, "Open", RuntimeHelpers.TypeCheck<bool?>(model.IsItemPlayerOpen));
                    __builder2.AddComponentParameter(1279, "OpenChanged", EventCallback.Factory.Create<bool>(Owner, new Action<bool>(HandleItemPlayerOpenChanged)));
                    // The dialog title is the item's own name rather than a localized string.
                    __builder2.AddComponentParameter(1280, "Title", RuntimeHelpers.TypeCheck<string>(playerScope.Selection.playerItem.Name));
                    __builder2.AddComponentParameter(1281, "Width", "min(96rem, calc(100vw - var(--sx-spacing-xl)))");
                    // The height is capped like the width: at most 72rem, or the viewport height
                    // minus the xl spacing on shorter screens.
                    __builder2.AddComponentParameter(1282, "Height", "min(72rem, calc(100vh - var(--sx-spacing-xl)))");
                    // Resizable and FillBody let the player detail take up whatever space the user
                    // resizes the dialog to.
                    __builder2.AddComponentParameter(1283, "Resizable", RuntimeHelpers.TypeCheck<bool>(true));
                    __builder2.AddComponentParameter(1284, "FillBody", RuntimeHelpers.TypeCheck<bool>(true));
                    __builder2.AddAttribute(1285, "ChildContent",
                        new RenderFragment(playerScope.PlayerDetail));
                    __builder2.CloseComponent();
                }
            }
        }
        /// <summary>
        /// Renders the nav bar search box. Each change is sent straight to model.SetSearchText, and
        /// the displayed value is read back from model.SearchText on every render.
        /// </summary>
        internal void RenderNavBarSearch(RenderTreeBuilder __builder3)
        {
            __builder3.OpenElement(28, "div");
            __builder3.AddAttribute(29, "class", "media-library-navbar-tools");
            // A value-less attribute, the same one the other elements on this page carry.
            __builder3.AddAttribute(30, "brinorex-media-library");
            __builder3.OpenComponent<SxInput>(31);
            __builder3.AddComponentParameter(32, "Value", RuntimeHelpers.TypeCheck<string>(model.SearchText));
            // Owner is the receiver, so Owner re-renders after SetSearchText runs.
            __builder3.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(Owner, new Action<string>(model.SetSearchText)));
            __builder3.AddComponentParameter(34, "Type", RuntimeHelpers.TypeCheck<TextFieldType>(TextFieldType.Search));
            __builder3.AddComponentParameter(35, "Placeholder", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.SearchPlaceholder"]));
            __builder3.AddComponentParameter(36, "AriaLabel", RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Search"]));
            __builder3.AddComponentParameter(37, "Compact", RuntimeHelpers.TypeCheck<bool>(true));
            __builder3.AddComponentParameter(38, "Immediate", RuntimeHelpers.TypeCheck<bool>(true));
            __builder3.AddComponentParameter(39, "Clearable", RuntimeHelpers.TypeCheck<bool>(true));
            // The input's AI assist option is turned off for library search.
            __builder3.AddComponentParameter(40, "AiAssistEnabled", RuntimeHelpers.TypeCheck<bool>(false));
            __builder3.AddComponentParameter(41, "Class", "media-library-navbar-search");
            __builder3.CloseComponent();
            __builder3.CloseElement();
        }
    }
}
