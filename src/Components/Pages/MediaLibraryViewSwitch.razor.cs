/*
 * Shows a two-option selector that switches a media library between grid and list views and keeps
 * it in step with a shared controller. The selected value shown comes from a local copy of the
 * controller's view mode, refreshed on each parameter set and whenever the controller raises
 * Changed. A user pick goes to the controller first, and the optional PersistViewMode callback
 * runs only when the controller accepts it. The component subscribes to the controller's event
 * when it receives one and unsubscribes when the controller instance changes or on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.Core;
using BrinoRex.Modules.MediaLibrary.Models;
using System;
using System.Threading.Tasks;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public class MediaLibraryViewSwitch : ComponentBase, IDisposable
{
    /// <summary>
    /// Remembers which controller instance holds the handler, so that exact instance can be
    /// detached later.
    /// </summary>
    private MediaLibraryViewModeController? _subscribedController;
    /// <summary>
    /// Local copy of the controller's mode, passed to the select bar as its Value.
    /// </summary>
    private MediaLibraryViewMode _viewMode;

    [Inject]
    private IBrinoRexLocalizer L { get; set; } = default!;

    [Parameter, EditorRequired]
    public MediaLibraryViewModeController Controller { get; set; } = default!;

    [Parameter]
    public Action<MediaLibraryViewMode>? PersistViewMode { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants so the renderer can match frames between renders.
        builder.OpenComponent<SxSelectBar<MediaLibraryViewMode>>(0);
        builder.AddComponentParameter(1, "Value", _viewMode);
        builder.AddComponentParameter(2, "ValueChanged",
            EventCallback.Factory.Create<MediaLibraryViewMode>(this, SetViewModeFromSelectBar));
        builder.AddComponentParameter(3, "AriaLabel", L["MediaLibrary.View.Switch"]);
        builder.AddComponentParameter(4, "Size", ControlSize.Small);
        builder.AddComponentParameter(5, "Shape", SelectBarShape.Default);
        builder.AddComponentParameter(6, "AnimatedSelection", false);
        builder.AddComponentParameter(7, "Class", "media-library-view-switch");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<SxSelectBarItem<MediaLibraryViewMode>>(9);
            items.AddComponentParameter(10, "Value", MediaLibraryViewMode.Grid);
            items.AddComponentParameter(11, "Label", L["MediaLibrary.View.Grid"]);
            items.AddComponentParameter(12, "Icon", "table-cells-large");
            items.AddComponentParameter(13, "AgentLabelOverride", "Show media library grid view");
            items.AddComponentParameter(14, "data-media-library-action", "show-grid-view");
            items.CloseComponent();

            items.AddMarkupContent(15, "\n    ");

            items.OpenComponent<SxSelectBarItem<MediaLibraryViewMode>>(16);
            items.AddComponentParameter(17, "Value", MediaLibraryViewMode.List);
            items.AddComponentParameter(18, "Label", L["MediaLibrary.View.List"]);
            items.AddComponentParameter(19, "Icon", "list");
            items.AddComponentParameter(20, "AgentLabelOverride", "Show media library list view");
            items.AddComponentParameter(21, "data-media-library-action", "show-list-view");
            items.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Comparing references means a new controller instance moves the handler to it, while the
        // same instance is not subscribed twice.
        if (!ReferenceEquals(_subscribedController, Controller))
        {
            if (_subscribedController != null)
            {
                _subscribedController.Changed -= HandleControllerChanged;
            }

            _subscribedController = Controller;
            _subscribedController.Changed += HandleControllerChanged;
        }

        // Read on every parameter set, not only when the controller changes.
        _viewMode = Controller.ViewMode;
    }

    private void SetViewMode(MediaLibraryViewMode viewMode)
    {
        // If the controller returns false, PersistViewMode is not called.
        if (Controller.SetViewMode(viewMode, true))
        {
            PersistViewMode?.Invoke(viewMode);
        }
    }

    private Task SetViewModeFromSelectBar(MediaLibraryViewMode viewMode)
    {
        SetViewMode(viewMode);
        return Task.CompletedTask;
    }

    private void HandleControllerChanged()
    {
        _viewMode = Controller.ViewMode;
        // InvokeAsync runs the re-render on the renderer's context, because Changed may be raised
        // outside it; the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Removing the handler stops the controller from calling back into this component after
        // disposal.
        if (_subscribedController != null)
        {
            _subscribedController.Changed -= HandleControllerChanged;
        }
    }
}
