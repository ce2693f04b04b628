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

    private void of(RenderTreeBuilder __builder4) => __builder4.AddContent(694, L["MediaLibrary.Filter.Hint"]);

    private void og(RenderTreeBuilder __builder4) => __builder4.AddContent(714, L["Common.Cancel"]);

    private void op(RenderTreeBuilder __builder4) => __builder4.AddContent(992, L["MediaLibrary.Source.RemoveReferenceHint"]);

    private void oq(RenderTreeBuilder __builder4) => __builder4.AddContent(1001, L["MediaLibrary.Source.KeepReferences"]);

    private void os(RenderTreeBuilder __builder4) => __builder4.AddContent(1008, L["MediaLibrary.Source.ConfirmRemoveAllReferences"]);

    private sealed partial class ek
    {
        public MediaLibrary apf = default!;
        public MediaLibraryPageModel model = default!;
        public RenderFragment? apu;
        public RenderFragment? apw;
        public Action<string>? aqg;
        public Action<string>? aqh;
        public RenderFragment? aqi;
        public RenderFragment? aqj;
        public RenderFragment? aqk;

        public MediaLibrary Owner => apf;

        internal void aqo(RenderTreeBuilder __builder4) => apf.RenderMain(__builder4);

        internal void ard(RenderTreeBuilder __builder4) => RenderControlPanel(__builder4);

        internal void arg(RenderTreeBuilder __builder3) => apf.RenderSourceDialog()(__builder3);

        internal void asa(RenderTreeBuilder __builder4) => RenderRemoveAllSourcesMessage(__builder4);
    }

    private sealed partial class el
    {
        public MediaLibrary.ek Page => ase;

        internal void asu(RenderTreeBuilder __builder3) => ase.apf.RenderSourceProperties(__builder3, ase.model, sourceSummary);

        internal void asz(RenderTreeBuilder __builder3) => ase.apf.RenderRemoveSourceConfirm(__builder3, ase.model, removeSummary);
    }

    /// <summary>
    /// Scope of the item-properties dialog.
    /// </summary>
    private sealed class em
    {
        public MediaLibrary.el atk = default!;
        public MediaLibraryFileInfo? info;

        internal void atl(RenderTreeBuilder __builder3) => atk.ase.apf.PropertiesDialogBody(atk.item)(__builder3);
    }

    /// <summary>
    /// Scope of the player dialog; PlayerDetailScope holds its values and renders it.
    /// </summary>
    private sealed class en : PlayerDetailScope
    {
        public MediaLibrary.el atm { get => Selection; set => Selection = value; }

        internal void atn(RenderTreeBuilder __builder3) => PlayerDetail(__builder3);
    }

    private partial class PlayerDetailScope
    {
        public MediaLibrary.el Selection = default!;
        public string? uri;
        public string? playerPosterUri;
        public MediaLibraryPreviewResult? playbackPreview;
        public MediaLibraryFileInfo? playerInfo;
    }
}
