/*
 * Packages a catalog row, its index and the Shift, Ctrl and Meta key states from a Blazor mouse
 * event into one immutable record.
 */
using BrinoRex.Modules.MediaLibrary.Models;
using Microsoft.AspNetCore.Components.Web;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;


/// <summary>
/// Pointer/keyboard input contract for a catalog row.
/// </summary>
public sealed record MediaLibraryItemSelectionRequest(
    MediaLibraryItem Item,
    int ItemIndex,
    bool ShiftKey,
    bool CtrlKey,
    bool MetaKey)
{
    /// <summary>
    /// Copies only the three modifier flags from the event; pointer position and mouse button are
    /// not carried over.
    /// </summary>
    public static MediaLibraryItemSelectionRequest FromMouseEvent(
        MediaLibraryItem item,
        int itemIndex,
        MouseEventArgs args)
    {
        return new MediaLibraryItemSelectionRequest(
            item,
            itemIndex,
            args.ShiftKey,
            args.CtrlKey,
            args.MetaKey);
    }
}
