    /*
     * Builds the page's main area from the current state of `model`, the localizer `L` and
     * `_viewModeController`. A toolbar is always written first. It holds a selection summary,
     * count badges, icon buttons, a view switch and an overflow menu. Below the toolbar, one state
     * region is chosen from `IsLoading`, `ErrorMessage`, `VisibleItems` and `HasSources`. No
     * action is handled here. Each button, menu item and viewport event is wired to a model method
     * or to a helper on this page. State therefore changes elsewhere and appears on the next
     * render.
     */
    using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary
{
    /// <summary>
    /// Renders the toolbar first, then exactly one of four regions below it: a scanning
    /// placeholder, an error, an empty state, or the item list. Each open element or component here
    /// has a matching close. Sequence numbers must stay unique and constant so Blazor can diff the
    /// tree between renders.
    /// </summary>
    private void RenderMain(RenderTreeBuilder __builder4)
    {
        // The `main` landmark wraps both the toolbar and whichever state region is chosen further
        // down. Its matching close is the last call in this method, so anything added after the
        // region branches still lands inside it.
        __builder4.OpenElement(76, "main");
        __builder4.AddAttribute(77, "class", "media-library-main");
        // The same localized label is used for the viewport's AriaLabel below.
        __builder4.AddAttribute(78, "aria-label", L["MediaLibrary.Content"]);
        // Every element here carries this marker attribute. Styles scoped to it apply only where
        // it is present, so new elements need it too.
        __builder4.AddAttribute(79, "brinorex-media-library");
        // The toolbar holds two groups in order: a state group with identity and badges, then an
        // actions group. Both are closed before the state region opens, so the region is a sibling
        // of the toolbar, not a child of it.
        __builder4.OpenElement(80, "div");
        __builder4.AddAttribute(81, "class", "media-library-toolbar");
        __builder4.AddAttribute(82, "role", "toolbar");
        // The toolbar uses the `Filters` key while `main` uses `Content`, so the toolbar gets an
        // accessible name of its own instead of repeating the page landmark's name.
        __builder4.AddAttribute(83, "aria-label", L["MediaLibrary.Filters"]);
        __builder4.AddAttribute(84, "brinorex-media-library");
        // The state group contains the identity block first and the badges block second. It ends
        // with the second of the two `CloseElement` calls that follow the badges.
        __builder4.OpenElement(85, "div");
        __builder4.AddAttribute(86, "class", "media-library-toolbar__state");
        __builder4.AddAttribute(87, "brinorex-media-library");
        __builder4.OpenElement(88, "div");
        __builder4.AddAttribute(89, "class", "media-library-toolbar__identity");
        __builder4.AddAttribute(90, "brinorex-media-library");
        // A small filter icon comes before the selection summary text. Only `Name` and `Size` are
        // set on it.
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(91);
        __builder4.AddComponentParameter(92, "Name", "filter");
        // `TypeCheck` returns its argument unchanged and only fixes the static type of the value
        // passed for the parameter. Swapping the enum member here therefore needs no other edit.
        __builder4.AddComponentParameter(93, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(global::BrinoRex.Blazor.Components.IconSize.Small));
        __builder4.CloseComponent();
        // Whitespace-only markup between the icon and the summary. It has its own sequence number
        // and is emitted as a text node like any other content.
        __builder4.AddMarkupContent(94, "\n                                    ");
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(95);
        __builder4.AddComponentParameter(96, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Caption));
        __builder4.AddComponentParameter(97, "Class", "media-library-selection-summary");
        // `ChildContent` is a `RenderFragment` lambda that the typography component invokes to
        // draw its body. `model.SelectedItemCount` is read when the fragment is invoked, not when
        // the lambda is created.
        __builder4.AddAttribute(98, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
            // The summary is always rendered, so the text for a zero count must read sensibly.
            __builder5.AddContent(99, L["MediaLibrary.Selection.Summary", model.SelectedItemCount]);
        }));
        __builder4.CloseComponent();
        // Closes the identity div. The badges div that follows is its sibling inside the state
        // group.
        __builder4.CloseElement();
        __builder4.AddMarkupContent(100, "\n                                ");
        __builder4.OpenElement(101, "div");
        __builder4.AddAttribute(102, "class", "media-library-toolbar__badges");
        // Badges are written in a fixed order: selection, item count, offline sources, scanning.
        // With nothing selected, no offline source and no scan running, this group holds a single
        // badge.
        __builder4.AddAttribute(103, "brinorex-media-library");
        // The selection badge appears only for a positive count. The item count badge below is
        // always shown, even at zero.
        if (model.SelectedItemCount > 0)
        {
            // Each conditional badge has its own sequence range. When one badge appears or
            // disappears between renders, the diff can match it without disturbing the badges
            // after it.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxBadge>(104);
            __builder4.AddComponentParameter(105, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.BadgeAppearance>(global::BrinoRex.Blazor.Components.BadgeAppearance.Neutral));
            __builder4.AddAttribute(106, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                // The count is passed to the localizer as a format argument. With 3 selected
                // items, the `Badge` text receives 3. The summary above uses the same count under
                // a different key.
                __builder5.AddContent(107, L["MediaLibrary.Selection.Badge", model.SelectedItemCount]);
            }));
            __builder4.CloseComponent();
        }
        // This badge is not inside any condition, so the toolbar always shows an item count.
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxBadge>(108);
        __builder4.AddComponentParameter(109, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.BadgeAppearance>(global::BrinoRex.Blazor.Components.BadgeAppearance.Neutral));
        __builder4.AddAttribute(110, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
            // Counts VisibleItems, the items left after filtering, not every item in the library.
            __builder5.AddContent(111, L["MediaLibrary.ItemCount", model.VisibleItems.Count]);
        }));
        __builder4.CloseComponent();
        // The offline-source warning appears only when at least one source is offline.
        if (model.OfflineSourceCount > 0)
        {
            // Uses the `Warning` appearance, like the scanning badge below, which sets both apart
            // from the neutral count badges. With `OfflineSourceCount` at 2 the badge shows with 2
            // passed into its text. At 0 it is not written at all.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxBadge>(112);
            __builder4.AddComponentParameter(113, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.BadgeAppearance>(global::BrinoRex.Blazor.Components.BadgeAppearance.Warning));
            __builder4.AddAttribute(114, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(115, L["MediaLibrary.OfflineSourceCount", model.OfflineSourceCount]);
            }));
            __builder4.CloseComponent();
        }
        // Shown during any scan, including when items are already listed.
        if (model.IsLoading)
        {
            // `IsLoading` drives this badge, the refresh button's `Disabled` value, both menu scan
            // items, the first state branch and the inline banner. One change of the flag updates
            // all of them in the same render.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxBadge>(116);
            __builder4.AddComponentParameter(117, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.BadgeAppearance>(global::BrinoRex.Blazor.Components.BadgeAppearance.Warning));
            __builder4.AddAttribute(118, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(119, L["MediaLibrary.Scanning"]);
            }));
            __builder4.CloseComponent();
        }
        // Closes the badges group.
        __builder4.CloseElement();
        // Closes the state group. The actions group that follows sits directly in the toolbar.
        __builder4.CloseElement();
        __builder4.AddMarkupContent(120, "\n\n                            ");
        __builder4.OpenElement(121, "div");
        // Actions appear in order: clear filters, selection toggle, preview selection, refresh,
        // view switch and overflow menu. Four menu entries repeat scan, stop scan, selection mode
        // and preview.
        __builder4.AddAttribute(122, "class", "media-library-toolbar__actions");
        __builder4.AddAttribute(123, "brinorex-media-library");
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(124);
        // All four toolbar icon buttons repeat `Subtle`, `Circular`, `Medium` and `IconOnly`, so a
        // change to their look must be made on each. With `IconOnly` set and no `ChildContent`,
        // `AriaLabel` is the only localized name each button receives.
        __builder4.AddComponentParameter(125, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
        __builder4.AddComponentParameter(126, "Shape", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(global::BrinoRex.Blazor.Components.ButtonShape.Circular));
        __builder4.AddComponentParameter(127, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Medium));
        __builder4.AddComponentParameter(128, "IconStart", "filter-slash");
        __builder4.AddComponentParameter(129, "IconOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        // Disabled when no filter is active, because clearing would then change nothing.
        __builder4.AddComponentParameter(130, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!model.HasActiveFilters));
        __builder4.AddComponentParameter(131, "AriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.ClearFilters"]));
        // AgentLabel is a fixed English string separate from the localized AriaLabel. Changing it
        // may affect anything that finds the control by that label.
        __builder4.AddComponentParameter(132, "AgentLabel", "Clear media library filters");
        // Each action carries a data-media-library-action value so it can be located by that
        // attribute. Keep the values stable. The two stop-scan buttons share one value and are
        // never rendered together.
        __builder4.AddComponentParameter(133, "data-media-library-action", "clear-filters");
        // `EventCallback.Factory.Create` gets this page as receiver and a parameterless `Action`.
        // The `MouseEventArgs` is dropped and `ClearFilters` runs with no arguments. The event is
        // dispatched through this page, which can then re-render and show the cleared filters.
        __builder4.AddComponentParameter(134, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(model.ClearFilters))));
        __builder4.CloseComponent();
        __builder4.AddMarkupContent(135, "\n                                ");
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(136);
        __builder4.AddComponentParameter(137, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
        __builder4.AddComponentParameter(138, "Shape", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(global::BrinoRex.Blazor.Components.ButtonShape.Circular));
        __builder4.AddComponentParameter(139, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Medium));
        __builder4.AddComponentParameter(140, "IconStart", "square-check");
        __builder4.AddComponentParameter(141, "IconOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        // A concrete true or false is always passed to the nullable Pressed parameter, so this
        // button always reports a pressed state and acts as a toggle.
        __builder4.AddComponentParameter(142, "Pressed", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Boolean>>(new global::System.Nullable<bool>(model.SelectionMode)));
        __builder4.AddComponentParameter(143, "AriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.SelectionMode"]));
        __builder4.AddComponentParameter(144, "AgentLabel", "Toggle media item selection mode");
        __builder4.AddComponentParameter(145, "data-media-library-action", "toggle-selection-mode");
        // After a toggle, the next render reads `model.SelectionMode` for this `Pressed` value,
        // for the menu item's `Checked` value and for the viewport's `SelectionMode` parameter.
        // The button, the menu and the list therefore all follow the same flag.
        __builder4.AddComponentParameter(146, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(model.ToggleSelectionMode))));
        __builder4.CloseComponent();
        __builder4.AddMarkupContent(147, "\n                                ");
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(148);
        __builder4.AddComponentParameter(149, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
        __builder4.AddComponentParameter(150, "Shape", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(global::BrinoRex.Blazor.Components.ButtonShape.Circular));
        __builder4.AddComponentParameter(151, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Medium));
        __builder4.AddComponentParameter(152, "IconStart", "expand");
        __builder4.AddComponentParameter(153, "IconOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        // Uses the same CanPreviewSelection condition as the matching menu item further down. Keep
        // the two in step.
        __builder4.AddComponentParameter(154, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!model.CanPreviewSelection));
        __builder4.AddComponentParameter(155, "AriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.Selection.PreviewSelected"]));
        __builder4.AddComponentParameter(156, "AgentLabel", "Preview selected media items");
        __builder4.AddComponentParameter(157, "data-media-library-action", "preview-selection");
        // `PreviewSelectedItemsAsync` returns a `Task`, so it is wrapped as `Func<Task>`. The
        // callback then awaits it instead of discarding the task. The toolbar button, the menu
        // item and the viewport's `OnPreviewSelection` all use this same method.
        __builder4.AddComponentParameter(158, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<System.Threading.Tasks.Task>(model.PreviewSelectedItemsAsync))));
        __builder4.CloseComponent();
        __builder4.AddMarkupContent(159, "\n                                ");
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(160);
        __builder4.AddComponentParameter(161, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
        __builder4.AddComponentParameter(162, "Shape", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(global::BrinoRex.Blazor.Components.ButtonShape.Circular));
        __builder4.AddComponentParameter(163, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Medium));
        __builder4.AddComponentParameter(164, "IconStart", "rotate");
        __builder4.AddComponentParameter(165, "IconOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        // A rescan cannot start while one is running. The menu's scan item uses the same IsLoading
        // condition.
        __builder4.AddComponentParameter(166, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(model.IsLoading));
        // Uses the same `RefreshLibraryAsync` handler as the menu's Scan library item. The toolbar
        // itself has no stop control: stopping is offered only in the menu and in the two scanning
        // regions below.
        __builder4.AddComponentParameter(167, "AriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.Refresh"]));
        __builder4.AddComponentParameter(168, "AgentLabel", "Refresh media library");
        __builder4.AddComponentParameter(169, "data-media-library-action", "refresh-library");
        __builder4.AddComponentParameter(170, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<System.Threading.Tasks.Task>(model.RefreshLibraryAsync))));
        __builder4.CloseComponent();
        __builder4.AddMarkupContent(171, "\n                                ");
        // The view switch gets no `AriaLabel` or `AgentLabel` here, unlike the neighbouring
        // buttons. It is configured only through the controller and the persistence callback.
        __builder4.OpenComponent<MediaLibraryViewSwitch>(172);
        // The same controller instance is passed to the viewport below, so the switch and the list
        // share one view-mode state.
        __builder4.AddComponentParameter(173, "Controller", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryViewModeController>(_viewModeController));
        // The chosen mode is handed back to the model through this callback, in addition to the
        // controller.
        __builder4.AddComponentParameter(174, "PersistViewMode", new global::System.Action<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryViewMode>(model.SetViewModeForVirtualViewport));
        __builder4.CloseComponent();
        __builder4.AddMarkupContent(175, "\n                                ");
        // Overflow menu. `Placement` `Below` with `Alignment` `End` anchors the popup under the
        // trigger, lined up with the trigger's end edge.
        __builder4.OpenComponent<BrinoRex.Blazor.Components.SxMenuButton>(176);
        __builder4.AddComponentParameter(177, "TriggerIcon", "ellipsis-vertical");
        __builder4.AddComponentParameter(178, "TriggerIconOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        __builder4.AddComponentParameter(179, "TriggerAppearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
        __builder4.AddComponentParameter(180, "TriggerShape", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(global::BrinoRex.Blazor.Components.ButtonShape.Circular));
        __builder4.AddComponentParameter(181, "TriggerSize", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Medium));
        // The trigger follows the same pattern as the icon buttons: a localized accessible label
        // for users and a separate fixed English agent label.
        __builder4.AddComponentParameter(182, "TriggerAriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.ContextMenu"]));
        __builder4.AddComponentParameter(183, "TriggerAgentLabel", "Open media library context menu");
        __builder4.AddComponentParameter(184, "Placement", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.MenuPlacement>(global::BrinoRex.Blazor.Components.MenuPlacement.Below));
        __builder4.AddComponentParameter(185, "Alignment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.MenuAlignment>(global::BrinoRex.Blazor.Components.MenuAlignment.End));
        // LazyMenu is set, so the menu items may not be built until the menu opens. The Disabled
        // and Checked values below are evaluated when this content renders.
        __builder4.AddComponentParameter(186, "LazyMenu", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
        // The menu's `ChildContent` builds its items with a nested builder. The sequence numbers
        // continue the numbering used in the outer method. All four items are always written, and
        // only their enabled or checked state varies.
        __builder4.AddAttribute(187, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
            __builder5.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(188);
            __builder5.AddComponentParameter(189, "Icon", "rotate");
            // Scan and Stop scan use opposite conditions on IsLoading, so exactly one of the two
            // menu items is enabled at any time.
            __builder5.AddComponentParameter(190, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(model.IsLoading));
            __builder5.AddAttribute(191, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(192, L["MediaLibrary.ScanLibrary"]);
            }));
            // Menu items take a non-generic `EventCallback`, so no `MouseEventArgs` type is
            // involved, unlike the buttons. Scan library still calls `RefreshLibraryAsync`, the
            // same work as the toolbar's refresh button.
            __builder5.AddAttribute(193, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.RefreshLibraryAsync))));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(194, "\n                                    ");
            __builder5.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(195);
            __builder5.AddComponentParameter(196, "Icon", "ban");
            // Stop scan is enabled only while a scan is running.
            __builder5.AddComponentParameter(197, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!model.IsLoading));
            __builder5.AddAttribute(198, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(199, L["CommonActions.StopScan"]);
            }));
            // `StopScanAsync` is wired here and to the stop button in each of the two scanning
            // regions, three entry points in this method. Whichever is used, the next render after
            // the scan ends hides the scan UI.
            __builder5.AddAttribute(200, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.StopScanAsync))));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(201, "\n                                    ");
            __builder5.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(202);
            __builder5.AddComponentParameter(203, "Icon", "square-check");
            // Mirrors the toolbar toggle's Pressed state. Both call the same ToggleSelectionMode,
            // so either control flips the same flag.
            __builder5.AddComponentParameter(204, "Checked", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(model.SelectionMode));
            __builder5.AddAttribute(205, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(206, L["MediaLibrary.SelectionMode"]);
            }));
            __builder5.AddAttribute(207, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Action(model.ToggleSelectionMode))));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(208, "\n                                    ");
            __builder5.OpenComponent<BrinoRex.Blazor.Components.SxMenuItem>(209);
            __builder5.AddComponentParameter(210, "Icon", "expand");
            // Preview selected matches the toolbar button in its icon, localization key and
            // handler, not only its condition. Changing one without the other leaves the two entry
            // points out of step.
            __builder5.AddComponentParameter(211, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!model.CanPreviewSelection));
            __builder5.AddAttribute(212, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                __builder6.AddContent(213, L["MediaLibrary.Selection.PreviewSelected"]);
            }));
            __builder5.AddAttribute(214, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.PreviewSelectedItemsAsync))));
            __builder5.CloseComponent();
        }));
        // Closes the menu button. The two `CloseElement` calls that follow close the actions group
        // and then the toolbar.
        __builder4.CloseComponent();
        __builder4.CloseElement();
        __builder4.CloseElement();
        // Branch order matters. A scan with no items yet shows the scanning state even when an
        // error message is set. The error wins over the empty state. When items exist, the list is
        // shown during a scan too, with the inline scan banner above it.
        if (model.IsLoading && model.VisibleItems.Count == 0)
        {
            // role status with polite aria-live lets assistive technology announce the scan
            // without interrupting the user.
            __builder4.OpenElement(219, "div");
            // Example: `IsLoading` true with 0 visible items takes this branch even if
            // `ErrorMessage` is set. `IsLoading` true with 12 items skips it. The later branches
            // then show either the error or the list with its inline banner.
            __builder4.AddAttribute(220, "class", "media-library-state");
            __builder4.AddAttribute(221, "role", "status");
            __builder4.AddAttribute(222, "aria-live", "polite");
            __builder4.AddAttribute(223, "data-media-library-state", "scanning");
            // `data-media-library-scan-summary` is set only on this full state, not on the inline
            // banner. A selector on it matches only the case of a scan with no items yet.
            __builder4.AddAttribute(224, "data-media-library-scan-summary", "content");
            __builder4.AddAttribute(225, "brinorex-media-library");
            // The progress ring is opened with no parameters, so it keeps its own defaults. The
            // inline ring further down adds a `Class`.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxProgressRing>(226);
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(227, "\n                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(228);
            __builder4.AddComponentParameter(229, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Body));
            __builder4.AddAttribute(230, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(231, L["MediaLibrary.ScanInProgress"]);
            }));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(232, "\n                                ");
            // This stop button gets its visible Stop scan text from `ChildContent` and no
            // `AriaLabel`. It uses `Secondary` at the default size. The inline stop button is
            // `Subtle` and `Small`.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(233);
            __builder4.AddComponentParameter(234, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Secondary));
            __builder4.AddComponentParameter(235, "IconStart", "ban");
            __builder4.AddComponentParameter(236, "data-media-library-action", "stop-scan");
            __builder4.AddComponentParameter(237, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<System.Threading.Tasks.Task>(model.StopScanAsync))));
            __builder4.AddAttribute(238, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(239, L["CommonActions.StopScan"]);
            }));
            __builder4.CloseComponent();
            __builder4.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(model.ErrorMessage))
        {
            // Reached when the scanning-with-no-items case does not apply and `ErrorMessage` has
            // non-whitespace text. This test comes before any check on items, so an error hides
            // the list even when items exist, with or without a scan. Example: `IsLoading` false,
            // 40 visible items and a non-blank message show only the error. A message of spaces
            // only is ignored, and the list shows.
            __builder4.OpenElement(240, "div");
            // The error region carries the base state class plus a modifier class. It has no
            // `role` or `aria-live`, unlike the two scanning states.
            __builder4.AddAttribute(241, "class", "media-library-state media-library-state--error");
            __builder4.AddAttribute(242, "brinorex-media-library");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(243);
            __builder4.AddComponentParameter(244, "Name", "triangle-exclamation");
            __builder4.AddComponentParameter(245, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(global::BrinoRex.Blazor.Components.IconSize.ExtraLarge));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(246, "\n                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(247);
            __builder4.AddComponentParameter(248, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Body));
            __builder4.AddAttribute(249, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                // The message is added as text content, so Blazor encodes it rather than treating
                // it as markup.
                __builder5.AddContent(250, model.ErrorMessage);
            }));
            __builder4.CloseComponent();
            __builder4.CloseElement();
        }
        else if (model.VisibleItems.Count == 0)
        {
            // Reached only when no scan is running, `ErrorMessage` is blank and `VisibleItems` is
            // empty. The empty message therefore never shows during a scan.
            __builder4.OpenElement(251, "div");
            __builder4.AddAttribute(252, "class", "media-library-state");
            __builder4.AddAttribute(253, "brinorex-media-library");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(254);
            __builder4.AddComponentParameter(255, "Name", "folder-open");
            // The empty state uses the `Huge` icon size, while the error state uses `ExtraLarge`.
            __builder4.AddComponentParameter(256, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(global::BrinoRex.Blazor.Components.IconSize.Huge));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(257, "\n                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(258);
            __builder4.AddComponentParameter(259, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Body));
            __builder4.AddAttribute(260, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.AddContent(261, L["MediaLibrary.EmptyMessage"]);
            }));
            __builder4.CloseComponent();
            // Only one action is offered in the empty state. With no sources the user is sent to
            // add one. With sources but active filters, the likely cause is the filter, so
            // clearing is offered. With sources and no filters, no button is shown.
            if (!model.HasSources)
            {
                // `HasSources` is tested first, so with no sources the Add source button shows
                // even while filters are active. Example: no sources plus an active filter shows
                // Add source. Sources plus a filter shows Clear filters.
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(262);
                __builder4.AddComponentParameter(263, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Primary));
                __builder4.AddComponentParameter(264, "IconStart", "folder-plus");
                // `OpenAddSourceDialog` is wrapped as a parameterless `Action`, so the click
                // arguments are dropped, as with the toolbar actions.
                __builder4.AddComponentParameter(265, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(model.OpenAddSourceDialog))));
                __builder4.AddAttribute(266, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    __builder5.AddContent(267, L["MediaLibrary.AddSource"]);
                }));
                __builder4.CloseComponent();
            }
            else if (model.HasActiveFilters)
            {
                // Calls the same `ClearFilters` as the toolbar's icon button. It shows only when
                // `HasActiveFilters` is true, which is exactly when that toolbar button is
                // enabled.
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(268);
                __builder4.AddComponentParameter(269, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Secondary));
                __builder4.AddComponentParameter(270, "IconStart", "filter-slash");
                __builder4.AddComponentParameter(271, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(model.ClearFilters))));
                __builder4.AddAttribute(272, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    __builder5.AddContent(273, L["MediaLibrary.ClearFilters"]);
                }));
                __builder4.CloseComponent();
            }
            // Closes the empty-state div whether or not a button was added.
            __builder4.CloseElement();
        }
        else
        {
            // Reached only when VisibleItems is not empty. A scan may still be running here.
            __builder4.OpenElement(274, "div");
            // A class plus a data flag mark this as the list region. The flag's value is always
            // the fixed string `true`.
            __builder4.AddAttribute(275, "class", "media-library-content-region");
            __builder4.AddAttribute(276, "data-media-library-content-region", "true");
            // bool.ToString gives "True" or "False", so it is lowered to "true" or "false" to keep
            // the attribute value consistent for anything that matches on it.
            __builder4.AddAttribute(277, "data-media-library-scan-active", model.IsLoading.ToString().ToLowerInvariant());
            __builder4.AddAttribute(278, "brinorex-media-library");
            // The inline banner sits above the list instead of replacing it, so items found so far
            // stay usable while the scan runs.
            if (model.IsLoading)
            {
                // The inline banner is a compact form of the full scanning state. It has
                // `Caption2` text instead of `Body`, a small `Subtle` stop button and a ring with
                // its own class. It also carries a different `data-media-library-state` value.
                __builder4.OpenElement(279, "div");
                __builder4.AddAttribute(280, "class", "media-library-inline-scan");
                __builder4.AddAttribute(281, "role", "status");
                __builder4.AddAttribute(282, "aria-live", "polite");
                __builder4.AddAttribute(283, "data-media-library-state", "scanning-inline");
                __builder4.AddAttribute(284, "brinorex-media-library");
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxProgressRing>(285);
                __builder4.AddComponentParameter(286, "Class", "media-library-inline-scan__progress");
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(287, "\n                                        ");
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(288);
                __builder4.AddComponentParameter(289, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Caption2));
                __builder4.AddAttribute(290, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    __builder5.AddContent(291, L["MediaLibrary.ScanInProgress"]);
                }));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(292, "\n                                        ");
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(293);
                __builder4.AddComponentParameter(294, "Appearance", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(global::BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
                __builder4.AddComponentParameter(295, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(global::BrinoRex.Blazor.Components.ControlSize.Small));
                __builder4.AddComponentParameter(296, "IconStart", "ban");
                __builder4.AddComponentParameter(297, "data-media-library-action", "stop-scan");
                // Calls the same `StopScanAsync` as the full-state stop button. Once the scan ends
                // and `IsLoading` turns false, the next render drops this banner and sets
                // `data-media-library-scan-active` to false.
                __builder4.AddComponentParameter(298, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<System.Threading.Tasks.Task>(model.StopScanAsync))));
                __builder4.AddAttribute(299, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    __builder5.AddContent(300, L["CommonActions.StopScan"]);
                }));
                __builder4.CloseComponent();
                __builder4.CloseElement();
            }
            // The list receives providers rather than precomputed values. Each is called with an
            // item, so formatting and selection checks run only for items the viewport asks about.
            __builder4.OpenComponent<MediaLibraryVirtualViewport>(301);
            // The viewport draws the same `VisibleItems` collection that the toolbar counts and
            // that the earlier branches test. With 25 visible items, the count badge shows 25 and
            // the viewport receives those 25 items.
            __builder4.AddComponentParameter(302, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(model.VisibleItems));
            // The model's version number is passed as a plain `long` beside `Items`. The viewport
            // thus gets a value it can compare between renders in addition to the list reference.
            __builder4.AddComponentParameter(303, "ItemsVersion", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int64>(model.VisibleItemsVersion));
            __builder4.AddComponentParameter(304, "ViewModeController", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryViewModeController>(_viewModeController));
            __builder4.AddComponentParameter(305, "AriaLabel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L["MediaLibrary.Content"]));
            // A method group on the model, unlike the lambdas below, which call members of this
            // page or the model.
            __builder4.AddComponentParameter(306, "PreviewProvider", new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, BrinoRex.Modules.MediaLibrary.Models.MediaLibraryPreviewSize, BrinoRex.Modules.MediaLibrary.Models.MediaLibraryPreviewResult>(model.GetPreviewResult));
            // Kind, size, date and favourite state come from this page's own helpers. Each lambda
            // forwards the single item argument unchanged, and new delegate objects are created on
            // every render.
            __builder4.AddComponentParameter(307, "KindLabelProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.String>)((item) => GetKindLabel(item)));
            __builder4.AddComponentParameter(308, "SizeTextProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.String>)((item) => GetSizeText(item)));
            __builder4.AddComponentParameter(309, "DateTextProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.String>)((item) => GetDateText(item)));
            __builder4.AddComponentParameter(310, "IsFavoriteProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Boolean>)((item) => IsItemFavorite(item)));
            __builder4.AddComponentParameter(311, "IsSelectedProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Boolean>)((item) => model.IsItemSelected(item)));
            // Inline playback uses two providers: a descriptor for the item, and whether that item
            // is playing now. `OnToggleInlinePlayback` below is the matching action.
            __builder4.AddComponentParameter(312, "InlinePlaybackProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, BrinoRex.Modules.MediaLibrary.Models.MediaLibraryPlaybackDescriptor>)((item) => model.GetInlinePlaybackDescriptor(item)));
            __builder4.AddComponentParameter(313, "IsInlinePlayingProvider", (global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Boolean>)((item) => model.IsInlinePlaying(item)));
            // Passed as a value rather than a provider, so the viewport gets the page-wide
            // selection flag as it stood when this render ran.
            __builder4.AddComponentParameter(314, "SelectionMode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(model.SelectionMode));
            // Selection requests go to the model, which owns the selected set that
            // SelectedItemCount and IsItemSelected report.
            __builder4.AddComponentParameter(315, "OnSelect", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryItemSelectionRequest>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryItemSelectionRequest>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryItemSelectionRequest, System.Threading.Tasks.Task>(model.SelectItemAsync))));
            // The viewport gets its own preview, select-all and clear-selection callbacks, apart
            // from the toolbar. Select all and clear go to model methods that only the viewport
            // can trigger here.
            __builder4.AddComponentParameter(316, "OnPreviewSelection", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.PreviewSelectedItemsAsync))));
            __builder4.AddComponentParameter(317, "OnSelectAll", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.SelectAllVisibleItemsAsync))));
            __builder4.AddComponentParameter(318, "OnClearSelection", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new global::System.Func<System.Threading.Tasks.Task>(model.ClearSelectedItemsAsync))));
            // Each per-item action (open, preview, play, inline playback, properties, favourite)
            // receives the `MediaLibraryItem` the viewport passes and hands it to a model method.
            // All are typed `EventCallback<MediaLibraryItem>` with this page as receiver.
            __builder4.AddComponentParameter(319, "OnOpen", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.OpenItemAsync))));
            __builder4.AddComponentParameter(320, "OnPreview", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.PreviewItemAsync))));
            __builder4.AddComponentParameter(321, "OnPlay", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.PlayItemAsync))));
            __builder4.AddComponentParameter(322, "OnToggleInlinePlayback", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.ToggleInlinePlaybackAsync))));
            __builder4.AddComponentParameter(323, "OnProperties", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.OpenItemPropertiesAsync))));
            // Favourite state is read through this page's `IsItemFavorite` but changed through the
            // model's `ToggleFavoriteAsync`. Reading and changing go through different members.
            __builder4.AddComponentParameter(324, "OnToggleFavorite", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryItem, System.Threading.Tasks.Task>(model.ToggleFavoriteAsync))));
            // Reports the visible range to the model, which can then work on the items currently
            // in view.
            __builder4.AddComponentParameter(325, "VisibleRangeChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryVisibleRange>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryVisibleRange>(this, new global::System.Func<BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibraryVisibleRange, System.Threading.Tasks.Task>(model.HandleVirtualVisibleRangeChangedAsync))));
            // Closes the viewport. The following `CloseElement` ends the content-region div.
            __builder4.CloseComponent();
            __builder4.CloseElement();
        }
        // Closes `main`. Each state branch closes its own div before reaching this point, so this
        // call matches the opening `main` element in every case.
        __builder4.CloseElement();
    }
}
