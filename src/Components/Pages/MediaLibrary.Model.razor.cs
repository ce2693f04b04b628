using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Gallery-style media library module with a left control panel and a center panel
/// that hosts the media grid and the inline player.
/// </summary>
public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The page model from DI, initialised with the page and disposed with it.
    /// </summary>
    [Inject] private MediaLibraryPageModel Model { get; set; } = default!;

    /// <summary>
    /// The name RenderMain reads the model under.
    /// </summary>
    private MediaLibraryPageModel model => Model;

    /// <summary>
    /// Model changes can come from background scans, so the re-render is marshalled through
    /// InvokeAsync.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        Model.Changed += HandleModelChanged;
        return Model.InitializeAsync();
    }

    private void HandleModelChanged() => _ = InvokeAsync(StateHasChanged);

    private string GetKindLabel(MediaLibraryItem item) => model.GetKindLabel(item.Kind);

    private string GetSizeText(MediaLibraryItem item) => model.FormatSize(item.SizeBytes);

    private string GetDateText(MediaLibraryItem item) => model.FormatDate(item.ModifiedAtUtc);

    private bool IsItemFavorite(MediaLibraryItem item) => model.IsFavorite(item.Id);

    private void RenderFilterHint(RenderTreeBuilder __builder4) => __builder4.AddContent(694, L["MediaLibrary.Filter.Hint"]);

    private void RenderCancelText(RenderTreeBuilder __builder4) => __builder4.AddContent(714, L["Common.Cancel"]);

    private void RenderRemoveReferenceHint(RenderTreeBuilder __builder4) => __builder4.AddContent(992, L["MediaLibrary.Source.RemoveReferenceHint"]);

    private void RenderKeepReferencesText(RenderTreeBuilder __builder4) => __builder4.AddContent(1001, L["MediaLibrary.Source.KeepReferences"]);

    private void RenderConfirmRemoveAllReferencesText(RenderTreeBuilder __builder4) => __builder4.AddContent(1008, L["MediaLibrary.Source.ConfirmRemoveAllReferences"]);

    private sealed partial class PageScope
    {
        public MediaLibrary Owner = default!;
        public MediaLibraryPageModel model = default!;
        public RenderFragment? workspaceContent;
        public RenderFragment? controlPanelContent;
        public Action<string>? filterEditorNameChanged;
        public Action<string>? filterEditorKeywordChanged;
        public RenderFragment? filterEditorErrorContent;
        public RenderFragment? filterEditorActionTextContent;
        public RenderFragment? removeAllSourcesMessageContent;

        internal void RenderSourceDialog(RenderTreeBuilder __builder3) => Owner.RenderSourceDialog()(__builder3);
    }

    private sealed partial class RenderScope
    {
        internal void RenderSourceProperties(RenderTreeBuilder __builder3) => Page.Owner.RenderSourceProperties(__builder3, Page.model, sourceSummary);

        internal void RenderRemoveSourceConfirm(RenderTreeBuilder __builder3) => Page.Owner.RenderRemoveSourceConfirm(__builder3, Page.model, removeSummary);
    }

    /// <summary>
    /// Scope of the item-properties dialog.
    /// </summary>
    private sealed class PropertiesScope
    {
        public MediaLibrary.RenderScope Selection = default!;
        public MediaLibraryFileInfo? info;

        internal void RenderPropertiesDialogBody(RenderTreeBuilder __builder3) => Selection.Page.Owner.PropertiesDialogBody(Selection.item)(__builder3);
    }

    /// <summary>
    /// Scope of the player dialog: its values, rendered by PlayerDetail.
    /// </summary>
    private sealed partial class PlayerDetailScope
    {
        public MediaLibrary.RenderScope Selection = default!;
        public string? uri;
        public string? playerPosterUri;
        public MediaLibraryPreviewResult? playbackPreview;
        public MediaLibraryFileInfo? playerInfo;
    }
}
