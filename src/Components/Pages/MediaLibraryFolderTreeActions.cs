/*
 * Renders the trailing part of a folder tree row as a span that holds an item-count badge. The
 * badge appears only when the row's Data is a MediaLibraryFolderNode with a TotalItemCount above
 * zero, and the count is formatted with the current culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.Blazor.Components.SxTree;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public class MediaLibraryFolderTreeActions : SxComponentBase
{
    [Parameter]
    [EditorRequired]
    public SxTreeItemData Item { get; set; } = new SxTreeItemData();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "media-library-tree-actions media-library-folder-tree-actions");
        __builder.AddAttribute(2, "brinorex-media-library");

        // Rows whose Data is another type or null, and folders with a count of zero, render only
        // the empty outer span, so the wrapper appears for every row.
        if (Item.Data is MediaLibraryFolderNode folderNode
            && folderNode.TotalItemCount > 0)
        {
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "media-library-tree-count");
            __builder.AddAttribute(5, "brinorex-media-library");
            __builder.AddContent(6, folderNode.TotalItemCount.ToString(System.Globalization.CultureInfo.CurrentCulture));
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
