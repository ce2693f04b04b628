/*
 * Renders the trailing action area for one node of the shared source tree and picks its content
 * from the shape of the node's Data. The all-sources node gets a menu with a single remove-all
 * entry, and group nodes get an empty span. A node carrying a source summary gets an optional
 * fixture badge plus a menu to toggle, edit, remove or inspect that source. Each menu entry only
 * forwards to a page-model method, keyed by source id where one applies, and the component keeps
 * no state of its own.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Core;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Renders source-node action controls inside the shared media tree.
/// </summary>
public class MediaLibrarySourceTreeActions : SxComponentBase
{
    /// <summary>
    /// Gets or sets the page model that owns source actions.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public MediaLibraryPageModel Model { get; set; } = null!;

    /// <summary>
    /// Gets or sets the tree item that owns the node actions.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public SxTreeItemData Item { get; set; } = new();

    /// <summary>
    /// Supplies the visible, title and aria texts; the second indexer argument passes a value such
    /// as the source name into a keyed message.
    /// </summary>
    [Inject]
    private IBrinoRexLocalizer L { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "media-library-tree-actions media-library-source-tree-actions");
        __builder.AddAttribute(2, "brinorex-media-library");
        // The IsAllSources test runs before the Kind and Summary tests, so an all-sources node
        // gets this menu whatever its other properties hold.
        if (Item.Data is MediaLibraryPageModel.SourceTreeNode { IsAllSources: true })
        {
            __builder.OpenComponent<SxMenuButton>(3);
            __builder.AddComponentParameter(4, "TriggerIcon", "ellipsis-vertical");
            __builder.AddComponentParameter(5, "TriggerIconOnly", true);
            __builder.AddComponentParameter(6, "TriggerButtonId", "media-library-source-actions-all");
            __builder.AddComponentParameter(7, "TriggerAppearance", ButtonAppearance.Content);
            __builder.AddComponentParameter(8, "TriggerShape", ButtonShape.Circular);
            __builder.AddComponentParameter(9, "TriggerSize", ControlSize.Small);
            __builder.AddComponentParameter(10, "TriggerAriaLabel", L["MediaLibrary.Source.MoreActionsFor", L["MediaLibrary.Selection.AllSources"]]);
            __builder.AddComponentParameter(11, "TriggerAgentLabel", "Open source actions for all sources");
            __builder.AddComponentParameter(12, "data-media-library-action", "source-actions");
            __builder.AddComponentParameter(13, "data-media-library-source-id", "all");
            __builder.AddComponentParameter(14, "Placement", MenuPlacement.Bottom);
            __builder.AddComponentParameter(15, "Alignment", MenuAlignment.End);
            __builder.AddComponentParameter(16, "StopPropagation", true);
            __builder.AddAttribute(17, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<SxMenuItem>(18);
                menu.AddComponentParameter(19, "Icon", "trash");
                menu.AddComponentParameter(20, "Text", L["MediaLibrary.Source.RemoveAllReferences"]);
                menu.AddComponentParameter(21, "Title", L["MediaLibrary.Source.RemoveReferenceHint"]);
                // The handler takes no id because it acts on every source at once.
                menu.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, () => Model.RequestRemoveAllSources()));
                menu.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else if (Item.Data is MediaLibraryPageModel.SourceTreeNode { Kind: not null })
        {
            // Group nodes render no source actions.
        }
        else if (Item.Data is MediaLibraryPageModel.SourceTreeNode { Summary: { } summary })
        {
            // Fixture sources get a localized badge before the menu but keep the same four
            // actions.
            if (summary.Source.IsFixture)
            {
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "media-library-source-fixture");
                __builder.AddAttribute(25, "title", L["MediaLibrary.Source.Fixture"]);
                __builder.AddAttribute(26, "data-media-library-source-fixture", "true");
                __builder.AddAttribute(27, "brinorex-media-library");
                __builder.AddContent(28, L["MediaLibrary.Source.Fixture"]);
                __builder.CloseElement();
            }

            __builder.OpenComponent<SxMenuButton>(29);
            __builder.AddComponentParameter(30, "TriggerIcon", "ellipsis-vertical");
            __builder.AddComponentParameter(31, "TriggerIconOnly", true);
            // The id is escaped so characters such as spaces stay within one DOM id token; for
            // example, source id "my music" gives "media-library-source-actions-my%20music". The
            // data attribute below keeps the raw id.
            __builder.AddComponentParameter(32, "TriggerButtonId", "media-library-source-actions-" + Uri.EscapeDataString(summary.Source.Id));
            __builder.AddComponentParameter(33, "TriggerAppearance", ButtonAppearance.Content);
            __builder.AddComponentParameter(34, "TriggerShape", ButtonShape.Circular);
            __builder.AddComponentParameter(35, "TriggerSize", ControlSize.Small);
            __builder.AddComponentParameter(36, "TriggerAriaLabel", L["MediaLibrary.Source.MoreActionsFor", summary.Source.Name]);
            __builder.AddComponentParameter(37, "TriggerAgentLabel", "Open source actions for " + summary.Source.Name);
            __builder.AddComponentParameter(38, "data-media-library-action", "source-actions");
            __builder.AddComponentParameter(39, "data-media-library-source-id", summary.Source.Id);
            __builder.AddComponentParameter(40, "Placement", MenuPlacement.Bottom);
            __builder.AddComponentParameter(41, "Alignment", MenuAlignment.End);
            __builder.AddComponentParameter(42, "StopPropagation", true);
            // The menu lambdas capture summary, so each item targets the id of the node being
            // rendered here.
            __builder.AddAttribute(43, "ChildContent", (RenderFragment)(menu =>
            {
                menu.OpenComponent<SxMenuItem>(44);
                // Icon and text reflect Enabled at render time: an enabled source offers
                // "eye-slash" with the Disable text, and a disabled one offers "eye" with Enable.
                menu.AddComponentParameter(45, "Icon", summary.Source.Enabled ? "eye-slash" : "eye");
                menu.AddComponentParameter(46, "Text", summary.Source.Enabled ? L["MediaLibrary.Source.Disable"] : L["MediaLibrary.Source.Enable"]);
                // ToggleSourceEnabledAsync is the one task-returning handler here, and the created
                // EventCallback awaits its task.
                menu.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create(this, () => Model.ToggleSourceEnabledAsync(summary.Source.Id)));
                menu.CloseComponent();
                // These whitespace markup frames carry their own sequence numbers; any edit must
                // keep every number in this fragment unique.
                menu.AddMarkupContent(48, "\n            ");
                menu.OpenComponent<SxMenuItem>(49);
                menu.AddComponentParameter(50, "Icon", "pen");
                menu.AddComponentParameter(51, "Text", L["MediaLibrary.Source.Edit"]);
                menu.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create(this, () => Model.OpenEditSourceDialog(summary.Source.Id)));
                menu.CloseComponent();
                menu.AddMarkupContent(53, "\n            ");
                menu.OpenComponent<SxMenuItem>(54);
                menu.AddComponentParameter(55, "Icon", "trash");
                menu.AddComponentParameter(56, "Text", L["MediaLibrary.Source.RemoveReference"]);
                menu.AddComponentParameter(57, "Title", L["MediaLibrary.Source.RemoveReferenceHint"]);
                menu.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create(this, () => Model.RequestRemoveSource(summary.Source.Id)));
                menu.CloseComponent();
                menu.AddMarkupContent(59, "\n            ");
                menu.OpenComponent<SxMenuItem>(60);
                menu.AddComponentParameter(61, "Icon", "circle-info");
                menu.AddComponentParameter(62, "Text", L["MediaLibrary.Source.Properties"]);
                menu.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create(this, () => Model.OpenSourceProperties(summary.Source.Id)));
                menu.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    }
}
