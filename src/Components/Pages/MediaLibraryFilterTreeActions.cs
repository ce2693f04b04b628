/*
 * Renders the trailing action menu for one row of the media library's filter tree, choosing what
 * it shows from the data attached to that row. The row's Item.Data is checked against three shapes
 * of MediaLibraryPageModel.SourceTreeNode in a fixed order: the all-media node, a node with a
 * Kind, then a node with a SmartFilterId. Each shape gets an ellipsis menu button whose items call
 * back into the shared Model. Rows that match none of the shapes render only an empty span.
 */
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Holds no state of its own. Everything it shows is rebuilt on each render from Model, Item and
/// the localizer.
/// </summary>
public class MediaLibraryFilterTreeActions : SxComponentBase
{
    /// <summary>
    /// Page model shared with the rest of the page. Every menu item's click handler calls a method
    /// on it, so it must be set before the first render.
    /// </summary>
    [Parameter, EditorRequired]
    public MediaLibraryPageModel Model { get; set; } = null!;

    /// <summary>
    /// Localizer for menu texts and aria labels. The two-argument form passes the row's display
    /// label into the localized text.
    /// </summary>
    [Inject]
    private IBrinoRexLocalizer L { get; set; } = null!;

    /// <summary>
    /// The tree row being decorated. It defaults to an empty item, so reading Item.Data never
    /// dereferences null; with no data, no branch matches and only the span is emitted.
    /// </summary>
    [Parameter, EditorRequired]
    public SxTreeItemData Item { get; set; } = new();

    /// <summary>
    /// Builds one span with at most one menu inside it. The sequence numbers are fixed per position
    /// so the renderer can diff this output between renders. Each branch uses its own range (2–31,
    /// 32–70, 71–99), so a row that changes shape is rebuilt rather than patched across branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "media-library-tree-actions media-library-filter-tree-actions");
        // This check runs first, so a node flagged as all media gets this menu even if it also
        // carries a Kind or SmartFilterId.
        if (Item.Data is MediaLibraryPageModel.SourceTreeNode { IsAllMedia: true })
        {
            __builder.OpenComponent<SxMenuButton>(2);
            __builder.AddComponentParameter(3, "TriggerIcon", "ellipsis-vertical");
            __builder.AddComponentParameter(4, "TriggerIconOnly", true);
            __builder.AddComponentParameter(5, "TriggerButtonId", "media-library-filter-actions-all");
            __builder.AddComponentParameter(6, "TriggerAppearance", ButtonAppearance.Subtle);
            __builder.AddComponentParameter(7, "TriggerShape", ButtonShape.Rounded);
            __builder.AddComponentParameter(8, "TriggerSize", ControlSize.Small);
            __builder.AddComponentParameter(9, "TriggerAriaLabel", L["MediaLibrary.Filter.MoreActionsFor", L["MediaLibrary.AllMedia"]]);
            // The agent label is a fixed English string, unlike the localized aria label above.
            __builder.AddComponentParameter(10, "TriggerAgentLabel", "Open filter actions for all media");
            __builder.AddComponentParameter(11, "data-media-library-action", "filter-actions");
            // The all-media row is tagged with the literal "all", where the other branches use a
            // "kind:" or "smart:" prefix followed by an identifier.
            __builder.AddComponentParameter(12, "data-media-library-filter-id", "all");
            __builder.AddComponentParameter(13, "Placement", MenuPlacement.Bottom);
            __builder.AddComponentParameter(14, "Alignment", MenuAlignment.End);
            __builder.AddComponentParameter(15, "StopPropagation", true);
            // The menu items are passed as a child render fragment. It runs when SxMenuButton
            // renders its content, so it reads Model at that time.
            __builder.AddAttribute(16, "ChildContent", (RenderFragment)(__builder2 =>
            {
        __builder2.OpenComponent<SxMenuItem>(17);
        __builder2.AddComponentParameter(18, "Icon", "trash");
        __builder2.AddComponentParameter(19, "Text", L["MediaLibrary.Source.RemoveAllReferences"]);
        __builder2.AddComponentParameter(20, "Title", L["MediaLibrary.Source.RemoveReferenceHint"]);
        // Wraps the method group in an EventCallback with this component as the receiver.
        __builder2.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, Model.RequestRemoveAllSources));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(22, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(23);
        __builder2.AddComponentParameter(24, "Icon", "rotate-left");
        __builder2.AddComponentParameter(25, "Text", L["MediaLibrary.Filter.RestorePresets"]);
        __builder2.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, Model.RestorePresetFilters));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(27, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(28);
        __builder2.AddComponentParameter(29, "Icon", "filter-slash");
        __builder2.AddComponentParameter(30, "Text", L["MediaLibrary.ClearFilters"]);
        __builder2.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create(this, Model.ClearFilters));
        __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else if (Item.Data is MediaLibraryPageModel.SourceTreeNode { Kind: { } kind })
        {
            __builder.OpenComponent<SxMenuButton>(32);
            __builder.AddComponentParameter(33, "TriggerIcon", "ellipsis-vertical");
            __builder.AddComponentParameter(34, "TriggerIconOnly", true);
            // The kind is interpolated in its string form. For example, a kind that prints as
            // Video gives the id media-library-filter-actions-kind-Video and the filter id
            // kind:Video.
            __builder.AddComponentParameter(35, "TriggerButtonId", $"media-library-filter-actions-kind-{kind}");
            __builder.AddComponentParameter(36, "TriggerAppearance", ButtonAppearance.Subtle);
            __builder.AddComponentParameter(37, "TriggerShape", ButtonShape.Rounded);
            __builder.AddComponentParameter(38, "TriggerSize", ControlSize.Small);
            // Model.GetKindLabel supplies the display name for both the aria label and the agent
            // label, so it is called twice per render.
            __builder.AddComponentParameter(39, "TriggerAriaLabel", L["MediaLibrary.Filter.MoreActionsFor", Model.GetKindLabel(kind)]);
            __builder.AddComponentParameter(40, "TriggerAgentLabel", $"Open filter actions for {Model.GetKindLabel(kind)}");
            __builder.AddComponentParameter(41, "data-media-library-action", "filter-actions");
            __builder.AddComponentParameter(42, "data-media-library-filter-id", $"kind:{kind}");
            __builder.AddComponentParameter(43, "Placement", MenuPlacement.Bottom);
            __builder.AddComponentParameter(44, "Alignment", MenuAlignment.End);
            __builder.AddComponentParameter(45, "StopPropagation", true);
            __builder.AddAttribute(46, "ChildContent", (RenderFragment)(__builder2 =>
            {
        __builder2.OpenComponent<SxMenuItem>(47);
        __builder2.AddComponentParameter(48, "Icon", "pen");
        __builder2.AddComponentParameter(49, "Text", L["MediaLibrary.Filter.Edit"]);
        // Passes this row's kind to the preset editor, while the next item opens the create dialog
        // without any row data.
        __builder2.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, () => Model.OpenPresetFilterEditor(kind)));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(51, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(52);
        __builder2.AddComponentParameter(53, "Icon", "filter");
        __builder2.AddComponentParameter(54, "Text", L["MediaLibrary.Filter.Create"]);
        // OpenCreateFilterDialog receives nothing from the row, so this item behaves the same
        // whichever kind the row holds.
        __builder2.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create(this, Model.OpenCreateFilterDialog));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(56, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(57);
        __builder2.AddComponentParameter(58, "Icon", "circle-minus");
        __builder2.AddComponentParameter(59, "Text", L["MediaLibrary.Filter.RemoveFromSidebar"]);
        __builder2.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create(this, () => Model.RemovePresetFilter(kind)));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(61, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(62);
        __builder2.AddComponentParameter(63, "Icon", "trash");
        __builder2.AddComponentParameter(64, "Text", L["MediaLibrary.Filter.Delete"]);
        __builder2.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create(this, () => Model.RemovePresetFilter(kind)));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(66, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(67);
        __builder2.AddComponentParameter(68, "Icon", "filter-slash");
        __builder2.AddComponentParameter(69, "Text", L["MediaLibrary.ClearFilters"]);
        __builder2.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create(this, Model.ClearFilters));
        __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else if (Item.Data is MediaLibraryPageModel.SourceTreeNode { SmartFilterId: { } filterId })
        {
            __builder.OpenComponent<SxMenuButton>(71);
            __builder.AddComponentParameter(72, "TriggerIcon", "ellipsis-vertical");
            __builder.AddComponentParameter(73, "TriggerIconOnly", true);
            // The filter id is escaped with Uri.EscapeDataString before going into the element id,
            // so "my filter" becomes my%20filter. The data attribute below keeps the raw id after
            // the smart: prefix.
            __builder.AddComponentParameter(74, "TriggerButtonId", "media-library-filter-actions-smart-" + Uri.EscapeDataString(filterId));
            __builder.AddComponentParameter(75, "TriggerAppearance", ButtonAppearance.Subtle);
            __builder.AddComponentParameter(76, "TriggerShape", ButtonShape.Rounded);
            __builder.AddComponentParameter(77, "TriggerSize", ControlSize.Small);
            // Smart filters have no kind label, so the row's own Item.Text names the filter in
            // both labels.
            __builder.AddComponentParameter(78, "TriggerAriaLabel", L["MediaLibrary.Filter.MoreActionsFor", Item.Text]);
            __builder.AddComponentParameter(79, "TriggerAgentLabel", $"Open filter actions for {Item.Text}");
            __builder.AddComponentParameter(80, "data-media-library-action", "filter-actions");
            __builder.AddComponentParameter(81, "data-media-library-filter-id", $"smart:{filterId}");
            __builder.AddComponentParameter(82, "Placement", MenuPlacement.Bottom);
            __builder.AddComponentParameter(83, "Alignment", MenuAlignment.End);
            __builder.AddComponentParameter(84, "StopPropagation", true);
            __builder.AddAttribute(85, "ChildContent", (RenderFragment)(__builder2 =>
            {
        __builder2.OpenComponent<SxMenuItem>(86);
        __builder2.AddComponentParameter(87, "Icon", "pen");
        __builder2.AddComponentParameter(88, "Text", L["MediaLibrary.Filter.Edit"]);
        // Each handler captures filterId from this render, so a click acts on the filter shown in
        // this row.
        __builder2.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create(this, () => Model.OpenEditFilterDialog(filterId)));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(90, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(91);
        __builder2.AddComponentParameter(92, "Icon", "circle-minus");
        __builder2.AddComponentParameter(93, "Text", L["MediaLibrary.Filter.RemoveFromSidebar"]);
        __builder2.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create(this, () => Model.RemoveSmartFilter(filterId)));
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(95, "\n            ");
        __builder2.OpenComponent<SxMenuItem>(96);
        __builder2.AddComponentParameter(97, "Icon", "trash");
        __builder2.AddComponentParameter(98, "Text", L["MediaLibrary.Filter.Delete"]);
        __builder2.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create(this, () => Model.RemoveSmartFilter(filterId)));
        __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        // Closes the span opened at the top. It is emitted in every case, including rows that get
        // no menu.
        __builder.CloseElement();
    }
}
