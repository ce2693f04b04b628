/*
 * Builds the media library sidebar as a render tree: an aside holding three collapsible sections,
 * for filters, sources and folders, each drawn from the model's flags and tree item lists. Every
 * header toggle and add button calls a model method through an EventCallback bound to Owner, so
 * the model changes its state and Owner re-renders, which runs RenderControlPanel again with the
 * new flags. A section's tree is left out of the render tree entirely while its collapsed flag is
 * set. The folders section shows a text message instead of a tree when it has no items.
 * HandleAddSourceEditorOpenChanged passes only the closing of the add-source editor on to the
 * model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    private sealed partial class PageScope
    {
        /// <summary>
        /// Writes the whole sidebar into the given builder in one pass and reads model state only
        /// at call time, so a flag changed later shows only after the next render calls this again.
        /// Each Open call is matched by a Close in strict order, so adding or removing an element
        /// must keep that pairing or everything after it ends up nested wrongly.
        /// </summary>
        internal void RenderControlPanel(RenderTreeBuilder __builder4)
        {
            // The integers passed to each builder call are sequence numbers. The renderer compares
            // them between renders to match frames, so each must stay unique within this method
            // and fixed to its place in the code. Here they rise in order from 336 to 476.
            __builder4.OpenElement(336, "aside");
            __builder4.AddAttribute(337, "class", "media-library-control-panel");
            __builder4.AddAttribute(338, "aria-label", Owner.L["MediaLibrary.Sidebar"]);
            // Every element here carries the brinorex-media-library attribute. Any style scoped to
            // that attribute will not match an element added without it.
            __builder4.AddAttribute(339, "brinorex-media-library");
            __builder4.OpenElement(340, "section");
            // With FiltersCollapsed true the class becomes "media-library-panel
            // media-library-panel--filters media-library-panel--collapsed". With false,
            // concatenating null leaves the first two classes and a trailing space, which class
            // matching ignores.
            __builder4.AddAttribute(341, "class", "media-library-panel media-library-panel--filters " + (model.FiltersCollapsed ? "media-library-panel--collapsed" : null));
            __builder4.AddAttribute(342, "aria-label", Owner.L["MediaLibrary.Filters.Section"]);
            __builder4.AddAttribute(343, "brinorex-media-library");
            // The header holds a title div (icon, label and collapse toggle) and then the create
            // button. The title div closes right after the toggle, so the create button sits next
            // to the title inside the header, not inside the title.
            __builder4.OpenElement(344, "div");
            __builder4.AddAttribute(345, "class", "media-library-panel-header");
            __builder4.AddAttribute(346, "brinorex-media-library");
            __builder4.OpenElement(347, "div");
            __builder4.AddAttribute(348, "class", "media-library-panel-title");
            __builder4.AddAttribute(349, "brinorex-media-library");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(350);
            __builder4.AddAttribute(351, "Name", "filter");
            __builder4.AddAttribute(352, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(BrinoRex.Blazor.Components.IconSize.Small));
            __builder4.CloseComponent();
            // These whitespace text nodes separate the icon, label and button, and dropping them
            // can change the spacing between inline items.
            __builder4.AddMarkupContent(353, "\n                                                ");
            __builder4.OpenElement(354, "span");
            __builder4.AddAttribute(355, "brinorex-media-library");
            __builder4.AddContent(356, Owner.L["MediaLibrary.Filters.Section"]);
            __builder4.CloseElement();
            __builder4.AddMarkupContent(357, "\n                                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(358);
            __builder4.AddAttribute(359, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
            __builder4.AddAttribute(360, "Shape", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(BrinoRex.Blazor.Components.ButtonShape.Pill));
            __builder4.AddAttribute(361, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Small));
            // The chevron follows the flag: it points right while the section is collapsed and
            // down while it is expanded, matching what the section shows after each re-render.
            __builder4.AddAttribute(362, "IconStart", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(model.FiltersCollapsed ? "chevron-right" : "chevron-down"));
            __builder4.AddAttribute(363, "IconOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            // The label names the action a click will take. For example, while the section is
            // expanded it reads "Collapse " followed by the text Owner.L returns for the filters
            // section key.
            __builder4.AddAttribute(364, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>((model.FiltersCollapsed ? "Expand" : "Collapse") + " " + Owner.L["MediaLibrary.Filters.Section"]));
            // AgentLabel and data-media-library-action carry fixed English strings, so they stay
            // the same whatever text Owner.L returns. The five action values in this panel are all
            // distinct, and anything that selects a button by one of them depends on the exact
            // string.
            __builder4.AddAttribute(365, "AgentLabel", "Toggle media library filters section");
            __builder4.AddAttribute(366, "data-media-library-action", "toggle-filters-section");
            // Passing Owner as the callback receiver makes that component re-render after the toggle
            // runs. That re-render is how the new collapsed state reaches this markup.
            __builder4.AddAttribute(367, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new Action(model.ToggleFiltersCollapsed)));
            __builder4.CloseComponent();
            // Closes the title div, so the create button below belongs to the header div opened
            // above.
            __builder4.CloseElement();
            __builder4.AddMarkupContent(368, "\n                                            ");
            // The add button is Medium while the toggle is Small, and its plus icon is fixed
            // rather than driven by state.
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(369);
            __builder4.AddAttribute(370, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
            __builder4.AddAttribute(371, "Shape", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(BrinoRex.Blazor.Components.ButtonShape.Pill));
            __builder4.AddAttribute(372, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Medium));
            __builder4.AddAttribute(373, "IconStart", "plus");
            __builder4.AddAttribute(374, "IconOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder4.AddAttribute(375, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(Owner.L["MediaLibrary.Filter.Create"]));
            __builder4.AddAttribute(376, "AgentLabel", "Create media library filter");
            __builder4.AddAttribute(377, "data-media-library-action", "create-filter");
            // The click only calls OpenCreateFilterDialog on the model. Owner then re-renders, so
            // whatever that method changes appears on the next pass.
            __builder4.AddAttribute(378, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new Action(model.OpenCreateFilterDialog)));
            __builder4.CloseComponent();
            // Closes the header div. The rest of the section is either the filter tree or nothing.
            __builder4.CloseElement();
            // When the section is collapsed, the SxTreeView is left out rather than hidden. It is
            // removed from the render tree and disposed, so any state kept only inside that
            // component starts over when the section is expanded again.
            if (!model.FiltersCollapsed)
            {
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTree.SxTreeView>(379);
                // The tree receives whatever FilterTreeItems holds at the moment of this render.
                __builder4.AddAttribute(380, "Items", model.FilterTreeItems);
                // The handler returns a Task. EventCallback awaits it before re-rendering Owner, so
                // any changes made after the await are shown.
                __builder4.AddAttribute(381, "OnSelectedChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Blazor.Components.SxTree.SxTreeItemData>(Owner, new Func<BrinoRex.Blazor.Components.SxTree.SxTreeItemData, System.Threading.Tasks.Task>(model.HandleFilterTreeSelectedAsync)));
                __builder4.AddAttribute(382, "ItemActionsPlacement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Models.TreeItemActionsPlacement>(BrinoRex.Blazor.Models.TreeItemActionsPlacement.TrailingRow));
                // RenderFilterTreeActions is handed the model, and its result becomes the
                // trailing-row actions for each filter item.
                __builder4.AddAttribute(383, "ItemActions", MediaLibrary.RenderFilterTreeActions(model));
                __builder4.AddAttribute(384, "Class", "media-library-filter-tree");
                __builder4.CloseComponent();
            }
            // Closes the filters section. The sources section below repeats the same header,
            // toggle, add button and tree structure with its own flag, items and handlers.
            __builder4.CloseElement();
            __builder4.AddMarkupContent(385, "\n\n                                    ");
            __builder4.OpenElement(386, "section");
            // Same class pattern as the filters section, driven by SourcesCollapsed. For example,
            // false gives "media-library-panel media-library-panel--sources " with no collapsed
            // modifier.
            __builder4.AddAttribute(387, "class", "media-library-panel media-library-panel--sources " + (model.SourcesCollapsed ? "media-library-panel--collapsed" : null));
            __builder4.AddAttribute(388, "aria-label", Owner.L["MediaLibrary.Sources"]);
            __builder4.AddAttribute(389, "brinorex-media-library");
            __builder4.OpenElement(390, "div");
            __builder4.AddAttribute(391, "class", "media-library-panel-header");
            __builder4.AddAttribute(392, "brinorex-media-library");
            __builder4.OpenElement(393, "div");
            __builder4.AddAttribute(394, "class", "media-library-panel-title");
            __builder4.AddAttribute(395, "brinorex-media-library");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(396);
            __builder4.AddAttribute(397, "Name", "database");
            __builder4.AddAttribute(398, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(BrinoRex.Blazor.Components.IconSize.Small));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(399, "\n                                                ");
            __builder4.OpenElement(400, "span");
            __builder4.AddAttribute(401, "brinorex-media-library");
            __builder4.AddContent(402, Owner.L["MediaLibrary.Sources"]);
            __builder4.CloseElement();
            __builder4.AddMarkupContent(403, "\n                                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(404);
            __builder4.AddAttribute(405, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
            __builder4.AddAttribute(406, "Shape", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(BrinoRex.Blazor.Components.ButtonShape.Pill));
            __builder4.AddAttribute(407, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Small));
            __builder4.AddAttribute(408, "IconStart", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(model.SourcesCollapsed ? "chevron-right" : "chevron-down"));
            __builder4.AddAttribute(409, "IconOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder4.AddAttribute(410, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>((model.SourcesCollapsed ? "Expand" : "Collapse") + " " + Owner.L["MediaLibrary.Sources"]));
            __builder4.AddAttribute(411, "AgentLabel", "Toggle media library sources section");
            __builder4.AddAttribute(412, "data-media-library-action", "toggle-sources-section");
            // Each section has its own flag and toggle method, so the three sections can be
            // collapsed in any combination.
            __builder4.AddAttribute(413, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new Action(model.ToggleSourcesCollapsed)));
            __builder4.CloseComponent();
            __builder4.CloseElement();
            __builder4.AddMarkupContent(414, "\n                                            ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(415);
            __builder4.AddAttribute(416, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
            __builder4.AddAttribute(417, "Shape", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(BrinoRex.Blazor.Components.ButtonShape.Pill));
            __builder4.AddAttribute(418, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Medium));
            __builder4.AddAttribute(419, "IconStart", "plus");
            __builder4.AddAttribute(420, "IconOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder4.AddAttribute(421, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(Owner.L["MediaLibrary.AddSource"]));
            __builder4.AddAttribute(422, "AgentLabel", "Add media source");
            __builder4.AddAttribute(423, "data-media-library-action", "add-source");
            __builder4.AddAttribute(424, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new Action(model.OpenAddSourceDialog)));
            __builder4.CloseComponent();
            __builder4.CloseElement();
            if (!model.SourcesCollapsed)
            {
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTree.SxTreeView>(425);
                __builder4.AddAttribute(426, "Items", model.SourceTreeItems);
                // No OnExpandedChange is supplied here, so expanding a source node is not reported
                // to the model through this tree. Only selection reaches
                // HandleSourceTreeSelectedAsync.
                __builder4.AddAttribute(427, "OnSelectedChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Blazor.Components.SxTree.SxTreeItemData>(Owner, new Func<BrinoRex.Blazor.Components.SxTree.SxTreeItemData, System.Threading.Tasks.Task>(model.HandleSourceTreeSelectedAsync)));
                __builder4.AddAttribute(428, "ItemActionsPlacement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Models.TreeItemActionsPlacement>(BrinoRex.Blazor.Models.TreeItemActionsPlacement.TrailingRow));
                // Like the filter tree, the source row actions are built with the model passed in.
                __builder4.AddAttribute(429, "ItemActions", MediaLibrary.RenderSourceTreeActions(model));
                __builder4.AddAttribute(430, "Class", "media-library-source-tree");
                __builder4.CloseComponent();
            }
            // Closes the sources section. The folders section that follows has no add button in
            // its header and has its own empty state.
            __builder4.CloseElement();
            __builder4.AddMarkupContent(431, "\n\n                                    ");
            __builder4.OpenElement(432, "section");
            __builder4.AddAttribute(433, "class", "media-library-panel media-library-panel--folders " + (model.FoldersCollapsed ? "media-library-panel--collapsed" : null));
            __builder4.AddAttribute(434, "aria-label", Owner.L["MediaLibrary.Folders"]);
            __builder4.AddAttribute(435, "brinorex-media-library");
            __builder4.OpenElement(436, "div");
            __builder4.AddAttribute(437, "class", "media-library-panel-header");
            __builder4.AddAttribute(438, "brinorex-media-library");
            __builder4.OpenElement(439, "div");
            __builder4.AddAttribute(440, "class", "media-library-panel-title");
            __builder4.AddAttribute(441, "brinorex-media-library");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxIcon>(442);
            __builder4.AddAttribute(443, "Name", "folder-tree");
            __builder4.AddAttribute(444, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.IconSize>(BrinoRex.Blazor.Components.IconSize.Small));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(445, "\n                                                ");
            __builder4.OpenElement(446, "span");
            __builder4.AddAttribute(447, "brinorex-media-library");
            __builder4.AddContent(448, Owner.L["MediaLibrary.Folders"]);
            __builder4.CloseElement();
            __builder4.AddMarkupContent(449, "\n                                                ");
            __builder4.OpenComponent<BrinoRex.Blazor.Components.SxButton>(450);
            __builder4.AddAttribute(451, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
            __builder4.AddAttribute(452, "Shape", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonShape>(BrinoRex.Blazor.Components.ButtonShape.Pill));
            __builder4.AddAttribute(453, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Small));
            __builder4.AddAttribute(454, "IconStart", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>(model.FoldersCollapsed ? "chevron-right" : "chevron-down"));
            __builder4.AddAttribute(455, "IconOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder4.AddAttribute(456, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String?>((model.FoldersCollapsed ? "Expand" : "Collapse") + " " + Owner.L["MediaLibrary.Folders"]));
            __builder4.AddAttribute(457, "AgentLabel", "Toggle media library folders section");
            __builder4.AddAttribute(458, "data-media-library-action", "toggle-folders-section");
            __builder4.AddAttribute(459, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new Action(model.ToggleFoldersCollapsed)));
            __builder4.CloseComponent();
            __builder4.CloseElement();
            // This second close ends the header right after the title div, because the folders
            // header has no add button.
            __builder4.CloseElement();
            // There are three outcomes for folders: collapsed renders nothing; expanded with Count
            // 0 renders the empty message; expanded with one or more items renders the virtualized
            // tree. The else-if checks FoldersCollapsed again because this first test fails both
            // when the section is collapsed and when it has items.
            if (!model.FoldersCollapsed && model.FolderTreeItems.Count == 0)
            {
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(460);
                __builder4.AddAttribute(461, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Small));
                __builder4.AddAttribute(462, "Class", "media-library-muted");
                // ChildContent is a RenderFragment lambda with its own builder, __builder5. It
                // looks up its text from Owner.L each time the fragment renders.
                __builder4.AddAttribute(463, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                    __builder5.AddContent(464, Owner.L["MediaLibrary.Folders.Empty"]);
                })
                );
                __builder4.CloseComponent();
            }
            else if (!model.FoldersCollapsed)
            {
                __builder4.OpenComponent<BrinoRex.Blazor.Components.SxTree.SxTreeView>(465);
                __builder4.AddAttribute(466, "Items", model.FolderTreeItems);
                // Only the folder tree sets Virtualize, together with VirtualItemSize 32,
                // OverscanCount 12 and a fixed indent width. The filter and source trees keep
                // SxTreeView's own settings for these.
                __builder4.AddAttribute(467, "Virtualize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder4.AddAttribute(468, "VirtualItemSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Single>(32f));
                __builder4.AddAttribute(469, "OverscanCount", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(12));
                __builder4.AddAttribute(470, "IndentWidth", "0.8rem");
                __builder4.AddAttribute(471, "ExpandIcon", "chevron-down");
                // Of the three trees, only this one wires OnExpandedChange. Owner re-renders once
                // HandleFolderExpandedAsync completes, so any change it makes to FolderTreeItems
                // shows in the render that follows.
                __builder4.AddAttribute(472, "OnExpandedChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Blazor.Components.SxTree.SxTreeItemData>(Owner, new Func<BrinoRex.Blazor.Components.SxTree.SxTreeItemData, System.Threading.Tasks.Task>(model.HandleFolderExpandedAsync)));
                __builder4.AddAttribute(473, "OnSelectedChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Blazor.Components.SxTree.SxTreeItemData>(Owner, new Func<BrinoRex.Blazor.Components.SxTree.SxTreeItemData, System.Threading.Tasks.Task>(model.HandleFolderSelectedAsync)));
                __builder4.AddAttribute(474, "ItemActionsPlacement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Models.TreeItemActionsPlacement>(BrinoRex.Blazor.Models.TreeItemActionsPlacement.TrailingRow));
                // RenderFolderTreeActions is called without the model, unlike the filter and
                // source action builders.
                __builder4.AddAttribute(475, "ItemActions", MediaLibrary.RenderFolderTreeActions());
                __builder4.AddAttribute(476, "Class", "media-library-folder-tree");
                __builder4.CloseComponent();
            }
            __builder4.CloseElement();
            // Closes the aside opened at the top. All three sections must already be closed at
            // this point.
            __builder4.CloseElement();
        }

        /// <summary>
        /// Receives the editor's new open state. Only a change to false reaches the model, through
        /// CloseAddSourceEditor. A value of true is ignored, so this method never opens the editor.
        /// </summary>
        internal void HandleAddSourceEditorOpenChanged(bool open)
        {
            if (!open)
            {
                model.CloseAddSourceEditor();
            }
        }
    }
}
