/*
 * Hosts a virtualized media list that switches between a grid of cards and a list of rows, passing
 * fixed sizing and overscan settings to the generic viewport and rendering each visible item
 * through a per-item template. The view mode comes from the optional controller when one is
 * supplied, otherwise from GridView, and is cached in _viewMode; controller change events update
 * it and trigger a re-render. Visible-range reports from the viewport are relayed with the preview
 * size that matches the current layout. After the first render a JS drag module is attached to the
 * stage element by id, and DisposeAsync detaches it and drops the controller subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Stable virtualized host for Media Library items.
///
/// This component forwards visible ranges to .NET and delegates the heavy lifting to
/// <see cref="SxVirtualCollectionViewport{TItem}"/>.
/// </summary>
public class MediaLibraryVirtualViewport : SxComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Imported once after the first render; attach and detach are both called with a selector
    /// built from _stageId.
    /// </summary>
    private const string DragModulePath = "./_content/BrinoRex.Modules.MediaLibrary/js/media-library-drag.js?v=20260621-1";
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Unique per instance so the "#" selector handed to the drag module matches only this
    /// component's stage; the fixed prefix keeps the id from starting with a digit.
    /// </summary>
    private readonly string _stageId = $"media-library-viewport-{Guid.NewGuid():N}";
    /// <summary>
    /// Tracks which controller currently has HandleViewModeControllerChanged attached, so a
    /// replaced or removed controller can be unsubscribed later.
    /// </summary>
    private MediaLibraryViewModeController? _subscribedViewModeController;
    /// <summary>
    /// Stays null when the import fails or interop is unavailable, in which case DisposeAsync skips
    /// the detach call.
    /// </summary>
    private IJSObjectReference? _dragModule;

    [Parameter] public IReadOnlyList<MediaLibraryItem> Items { get; set; } = Array.Empty<MediaLibraryItem>();
    [Parameter] public long ItemsVersion { get; set; }
    /// <summary>
    /// Consulted only when ViewModeController yields no view mode; see GetEffectiveViewMode.
    /// </summary>
    [Parameter] public bool GridView { get; set; } = true;
    [Parameter] public MediaLibraryViewModeController? ViewModeController { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    /// <summary>
    /// Every provider is optional; when one is null the matching Get helper below falls back to
    /// null, false, an empty string or, for the kind label, the enum name.
    /// </summary>
    [Parameter] public Func<MediaLibraryItem, MediaLibraryPreviewSize, MediaLibraryPreviewResult?>? PreviewProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, string>? KindLabelProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, string>? SizeTextProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, string>? DateTextProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, bool>? IsFavoriteProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, bool>? IsSelectedProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, MediaLibraryPlaybackDescriptor?>? InlinePlaybackProvider { get; set; }
    [Parameter] public Func<MediaLibraryItem, bool>? IsInlinePlayingProvider { get; set; }
    [Parameter] public bool SelectionMode { get; set; }
    [Parameter] public EventCallback<MediaLibraryItemSelectionRequest> OnSelect { get; set; }
    [Parameter] public EventCallback OnPreviewSelection { get; set; }
    [Parameter] public EventCallback OnSelectAll { get; set; }
    [Parameter] public EventCallback OnClearSelection { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnOpen { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnPreview { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnPlay { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnToggleInlinePlayback { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnProperties { get; set; }
    [Parameter] public EventCallback<MediaLibraryItem> OnToggleFavorite { get; set; }
    [Parameter] public EventCallback<MediaLibraryVisibleRange> VisibleRangeChanged { get; set; }

    /// <summary>
    /// Cached mode read by every render; refreshed in OnInitialized, OnParametersSet and on
    /// controller change events.
    /// </summary>
    private MediaLibraryViewMode _viewMode;

    private bool IsGridView => _viewMode == MediaLibraryViewMode.Grid;

    private SxVirtualCollectionViewMode SxViewMode =>
        IsGridView ? SxVirtualCollectionViewMode.Grid : SxVirtualCollectionViewMode.List;

    /// <summary>
    /// Adds the layout class for the current mode ahead of any caller-supplied Class.
    /// </summary>
    private string StageClass => CombineClass(new[]
    {
        IsGridView ? "media-library-virtual-viewport media-library-grid" : "media-library-virtual-viewport media-library-list",
        Class
    });

    /// <summary>
    /// Produces a single viewport component; the literal sequence numbers let the renderer match
    /// each parameter across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SxVirtualCollectionViewport<MediaLibraryItem>>(0);
        builder.AddComponentParameter(1, "Id", _stageId);
        builder.AddComponentParameter(2, "Class", StageClass);
        builder.AddComponentParameter(3, "Items", Items);
        builder.AddComponentParameter(4, "ItemsVersion", ItemsVersion);
        builder.AddComponentParameter(5, "ViewMode", SxViewMode);
        // Items are keyed by Id, so the viewport can follow an item across reorders of the list.
        builder.AddComponentParameter(6, "ItemKey", (Func<MediaLibraryItem, string>)GetItemKey);
        builder.AddComponentParameter(7, "AriaLabel", AriaLabel);
        // Fixed row heights of 88 px per list item and 236 px per grid row, kept as double
        // literals.
        builder.AddComponentParameter(8, "ListItemSizePx", 88d);
        builder.AddComponentParameter(9, "GridRowSizePx", 236d);
        // Extra content rendered beyond the visible area: 18 list items or 5 grid rows normally,
        // and 1 list item or no grid rows for the deferred counts.
        builder.AddComponentParameter(10, "ListOverscanCount", 18);
        builder.AddComponentParameter(11, "GridOverscanRowCount", 5);
        builder.AddComponentParameter(12, "DeferredListOverscanCount", 1);
        builder.AddComponentParameter(13, "DeferredGridOverscanRowCount", 0);
        // Grid columns are at least 12rem wide with a 1rem gap between them.
        builder.AddComponentParameter(14, "GridMinColumnWidthRem", 12d);
        builder.AddComponentParameter(15, "GridGapRem", 1d);
        builder.AddComponentParameter(16, "ResizeSettleDelayMs", 64);
        builder.AddComponentParameter(17, "DeferredActionsRevealDelayMs", 1200);
        builder.AddComponentParameter(18, "GridRowClassName", "media-library-virtual-grid-row");
        builder.AddComponentParameter(19, "GridCellClassName", "media-library-virtual-grid-cell");
        builder.AddComponentParameter(20, "ListRowClassName", "media-library-virtual-list-row");
        // Routed through HandleVisibleRangeChangedAsync, which adds a preview size before raising
        // this component's own VisibleRangeChanged.
        builder.AddComponentParameter(21, "VisibleRangeChanged",
            EventCallback.Factory.Create<SxVirtualCollectionVisibleRange>(this, HandleVisibleRangeChangedAsync));
        // Exposes state as attributes; bool.ToString gives "True" or "False", so ToLowerInvariant
        // yields "true" or "false".
        builder.AddComponentParameter(22, "data-media-library-virtual-viewport", "true");
        builder.AddComponentParameter(23, "data-media-library-view", IsGridView ? "grid" : "list");
        builder.AddComponentParameter(24, "data-media-library-selection-mode", SelectionMode.ToString().ToLowerInvariant());
        // Keyboard shortcuts on the whole viewport go to HandleViewportKeyDownAsync.
        builder.AddComponentParameter(25, "onkeydown",
            EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleViewportKeyDownAsync));
        // The viewport picks between these two templates by ViewMode; the method groups are cast
        // to the delegate type it expects.
        builder.AddComponentParameter(26, "GridItemTemplate",
            (RenderFragment<SxVirtualCollectionItemContext<MediaLibraryItem>>)RenderGridItem);
        builder.AddComponentParameter(27, "ListItemTemplate",
            (RenderFragment<SxVirtualCollectionItemContext<MediaLibraryItem>>)RenderListItem);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one grid card; while DeferActions is true the preview is null and PreviewProvider is
    /// not called at all.
    /// </summary>
    private RenderFragment RenderGridItem(SxVirtualCollectionItemContext<MediaLibraryItem> context) => builder =>
    {
        builder.OpenComponent<MediaLibraryItemCard>(0);
        builder.AddComponentParameter(1, "Item", context.Item);
        builder.AddComponentParameter(2, "ItemIndex", context.Index);
        builder.AddComponentParameter(3, "Preview",
            context.DeferActions ? null : GetPreview(context.Item, MediaLibraryPreviewSize.Medium));
        builder.AddComponentParameter(4, "IsFavorite", GetIsFavorite(context.Item));
        builder.AddComponentParameter(5, "Selected", GetIsSelected(context.Item));
        builder.AddComponentParameter(6, "SelectionMode", SelectionMode);
        builder.AddComponentParameter(7, "InlinePlayback", GetInlinePlayback(context.Item));
        builder.AddComponentParameter(8, "InlinePlaying", GetIsInlinePlaying(context.Item));
        builder.AddComponentParameter(9, "OnSelect", EventCallback.Factory.Create<MediaLibraryItemSelectionRequest>(this, OnSelect));
        builder.AddComponentParameter(10, "OnOpen", EventCallback.Factory.Create<MediaLibraryItem>(this, OnOpen));
        builder.AddComponentParameter(11, "OnPreview", EventCallback.Factory.Create<MediaLibraryItem>(this, OnPreview));
        builder.AddComponentParameter(12, "OnPlay", EventCallback.Factory.Create<MediaLibraryItem>(this, OnPlay));
        builder.AddComponentParameter(13, "OnToggleInlinePlayback", EventCallback.Factory.Create<MediaLibraryItem>(this, OnToggleInlinePlayback));
        builder.AddComponentParameter(14, "OnProperties", EventCallback.Factory.Create<MediaLibraryItem>(this, OnProperties));
        builder.AddComponentParameter(15, "OnToggleFavorite", EventCallback.Factory.Create<MediaLibraryItem>(this, OnToggleFavorite));
        builder.AddComponentParameter(16, "DeferActions", context.DeferActions);
        builder.CloseComponent();
    };

    /// <summary>
    /// Builds one list row with a small preview plus kind, size and date text; unlike the grid card
    /// it receives no OnOpen callback.
    /// </summary>
    private RenderFragment RenderListItem(SxVirtualCollectionItemContext<MediaLibraryItem> context) => builder =>
    {
        builder.OpenComponent<MediaLibraryListItem>(0);
        builder.AddComponentParameter(1, "Item", context.Item);
        builder.AddComponentParameter(2, "ItemIndex", context.Index);
        builder.AddComponentParameter(3, "Preview",
            context.DeferActions ? null : GetPreview(context.Item, MediaLibraryPreviewSize.Small));
        builder.AddComponentParameter(4, "KindLabel", GetKindLabel(context.Item));
        builder.AddComponentParameter(5, "SizeText", GetSizeText(context.Item));
        builder.AddComponentParameter(6, "DateText", GetDateText(context.Item));
        builder.AddComponentParameter(7, "IsFavorite", GetIsFavorite(context.Item));
        builder.AddComponentParameter(8, "Selected", GetIsSelected(context.Item));
        builder.AddComponentParameter(9, "SelectionMode", SelectionMode);
        builder.AddComponentParameter(10, "InlinePlayback", GetInlinePlayback(context.Item));
        builder.AddComponentParameter(11, "InlinePlaying", GetIsInlinePlaying(context.Item));
        builder.AddComponentParameter(12, "OnSelect", EventCallback.Factory.Create<MediaLibraryItemSelectionRequest>(this, OnSelect));
        builder.AddComponentParameter(13, "OnPreview", EventCallback.Factory.Create<MediaLibraryItem>(this, OnPreview));
        builder.AddComponentParameter(14, "OnPlay", EventCallback.Factory.Create<MediaLibraryItem>(this, OnPlay));
        builder.AddComponentParameter(15, "OnToggleInlinePlayback", EventCallback.Factory.Create<MediaLibraryItem>(this, OnToggleInlinePlayback));
        builder.AddComponentParameter(16, "OnProperties", EventCallback.Factory.Create<MediaLibraryItem>(this, OnProperties));
        builder.AddComponentParameter(17, "OnToggleFavorite", EventCallback.Factory.Create<MediaLibraryItem>(this, OnToggleFavorite));
        builder.AddComponentParameter(18, "DeferActions", context.DeferActions);
        builder.CloseComponent();
    };

    protected override void OnInitialized()
    {
        // Sets the mode before the first render so the initial layout already matches the
        // parameters.
        _viewMode = GetEffectiveViewMode();
    }

    protected override void OnParametersSet()
    {
        // Runs on each parameter update, so a replaced controller is subscribed before the mode is
        // read from it.
        SubscribeToViewModeController();
        _viewMode = GetEffectiveViewMode();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attaching once is enough because the stage id never changes for this instance.
        if (!firstRender)
        {
            return;
        }

        try
        {
            // Dynamic import through the JS runtime; the returned module reference is kept for
            // detaching in DisposeAsync.
            _dragModule = await JS.InvokeAsync<IJSObjectReference>("import", DragModulePath);
            await _dragModule.InvokeVoidAsync("attachMediaLibraryDragSource", "#" + _stageId);
        }
        catch (JSException)
        {
            // Drag transfer is an optional enhancement.
        }
        catch (InvalidOperationException)
        {
            // JS interop is not available during prerendering.
        }
    }

    /// <summary>
    /// A controller wins over GridView: with no controller and GridView false the result is List,
    /// while a controller reporting Grid gives Grid regardless of GridView.
    /// </summary>
    private MediaLibraryViewMode GetEffectiveViewMode() =>
        ViewModeController?.ViewMode ?? (GridView ? MediaLibraryViewMode.Grid : MediaLibraryViewMode.List);

    private void SubscribeToViewModeController()
    {
        // Without this check each parameter update would attach the handler again, and one change
        // would trigger repeated re-renders.
        if (ReferenceEquals(_subscribedViewModeController, ViewModeController))
        {
            return;
        }

        if (_subscribedViewModeController is not null)
        {
            // Detaches from the old controller first so it no longer holds a reference to this
            // component.
            _subscribedViewModeController.Changed -= HandleViewModeControllerChanged;
        }

        _subscribedViewModeController = ViewModeController;

        if (_subscribedViewModeController is not null)
        {
            _subscribedViewModeController.Changed += HandleViewModeControllerChanged;
        }
    }

    /// <summary>
    /// Raised by the controller, possibly outside the renderer's context, hence StateHasChanged is
    /// marshalled through InvokeAsync.
    /// </summary>
    private void HandleViewModeControllerChanged()
    {
        var viewMode = GetEffectiveViewMode();
        // Skips the re-render when the effective mode did not actually change.
        if (_viewMode == viewMode)
        {
            return;
        }

        _viewMode = viewMode;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Maps the viewport range to the preview size used by the templates, e.g. a grid range
    /// starting at 40 with count 20 becomes (40, 20, Medium); list ranges get Small.
    /// </summary>
    private Task HandleVisibleRangeChangedAsync(SxVirtualCollectionVisibleRange range)
    {
        var previewSize = range.ViewMode == SxVirtualCollectionViewMode.Grid
            ? MediaLibraryPreviewSize.Medium
            : MediaLibraryPreviewSize.Small;

        // With no listener nothing is raised and a completed task is returned.
        return VisibleRangeChanged.HasDelegate
            ? VisibleRangeChanged.InvokeAsync(new MediaLibraryVisibleRange(range.StartIndex, range.Count, previewSize))
            : Task.CompletedTask;
    }

    /// <summary>
    /// Checked in order: Ctrl or Cmd with A selects all, Escape clears the selection, and Space
    /// opens a preview; any other key is ignored.
    /// </summary>
    private Task HandleViewportKeyDownAsync(KeyboardEventArgs args)
    {
        // The comparison ignores case, so an uppercase "A" with Ctrl still selects all.
        if ((args.MetaKey || args.CtrlKey) &&
            string.Equals(args.Key, "a", StringComparison.OrdinalIgnoreCase))
        {
            return OnSelectAll.InvokeAsync();
        }

        if (string.Equals(args.Key, "Escape", StringComparison.Ordinal))
        {
            return OnClearSelection.InvokeAsync();
        }

        // Space is matched by physical code or by either key value, so one press is recognized
        // whichever of these values the event carries.
        if (string.Equals(args.Code, "Space", StringComparison.Ordinal) ||
            string.Equals(args.Key, " ", StringComparison.Ordinal) ||
            string.Equals(args.Key, "Spacebar", StringComparison.Ordinal))
        {
            return OnPreviewSelection.InvokeAsync();
        }

        return Task.CompletedTask;
    }

    private static string GetItemKey(MediaLibraryItem item) => item.Id;

    private MediaLibraryPreviewResult? GetPreview(MediaLibraryItem item, MediaLibraryPreviewSize size) =>
        PreviewProvider?.Invoke(item, size);

    /// <summary>
    /// Falls back to the enum name, e.g. DiscImage becomes "DiscImage".
    /// </summary>
    private string GetKindLabel(MediaLibraryItem item) => KindLabelProvider?.Invoke(item) ?? item.Kind.ToString();

    private string GetSizeText(MediaLibraryItem item) => SizeTextProvider?.Invoke(item) ?? string.Empty;

    private string GetDateText(MediaLibraryItem item) => DateTextProvider?.Invoke(item) ?? string.Empty;

    private bool GetIsFavorite(MediaLibraryItem item) => IsFavoriteProvider?.Invoke(item) ?? false;

    private bool GetIsSelected(MediaLibraryItem item) => IsSelectedProvider?.Invoke(item) ?? false;

    private MediaLibraryPlaybackDescriptor? GetInlinePlayback(MediaLibraryItem item) => InlinePlaybackProvider?.Invoke(item);

    private bool GetIsInlinePlaying(MediaLibraryItem item) => IsInlinePlayingProvider?.Invoke(item) ?? false;

    /// <summary>
    /// Drops the controller subscription first, then detaches and disposes the JS module if it was
    /// ever imported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_subscribedViewModeController is not null)
        {
            _subscribedViewModeController.Changed -= HandleViewModeControllerChanged;
            _subscribedViewModeController = null;
        }

        if (_dragModule is not null)
        {
            // Any failure is swallowed so teardown always completes, and the reference is cleared
            // either way.
            try
            {
                await _dragModule.InvokeVoidAsync("detachMediaLibraryDragSource", "#" + _stageId);
                await _dragModule.DisposeAsync();
            }
            catch
            {
                // The host may already be gone during teardown.
            }

            _dragModule = null;
        }
    }
}
