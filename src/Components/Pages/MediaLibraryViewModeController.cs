/*
 * Holds the item layout, starting at Grid, and raises Changed when a call switches it.
 */
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public sealed class MediaLibraryViewModeController
{
    public MediaLibraryViewMode ViewMode { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// Returns true only on a real switch; with notify false the switch raises no Changed.
    /// </summary>
    public bool SetViewMode(MediaLibraryViewMode viewMode, bool notify = true)
    {
        if (ViewMode == viewMode)
        {
            return false;
        }

        ViewMode = viewMode;
        if (notify)
        {
            Changed?.Invoke();
        }

        return true;
    }
}
