/*
 * Builds parts of the media library page's render tree by hand, in C#. It covers the source
 * properties panel and its action buttons, the confirmation shown before a source is removed, and
 * small fragments and delegates for items and the player. Each method takes the page model and
 * reads labels, formatted values and click handlers from it, so the model holds all state and this
 * code only lays out markup. Sequence numbers are fixed literals in rising ranges, and
 * AddPropertyRow takes a block of eight numbers from each starting value it is given.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added without a value to every element emitted here, so each one carries the same attribute
    /// name as a bare marker.
    /// </summary>
    private const string ScopeAttribute = "brinorex-media-library";
    /// <summary>
    /// Emitted as raw markup between sibling nodes so a newline separates them in the rendered
    /// output.
    /// </summary>
    private const string Separator = "\n";

    /// <summary>
    /// Renders a header with the source's icon, name and location, then a definition list of its
    /// properties, then four action buttons. The sequence numbers used run from 721 to 937; they
    /// must stay unique and in source order for Blazor's diffing to match frames between renders.
    /// </summary>
    private void RenderSourceProperties(RenderTreeBuilder builder, MediaLibraryPageModel model, MediaLibrarySourceSummary sourceSummary)
    {
        builder.OpenElement(721, "div");
        builder.AddAttribute(722, "class", "media-library-properties");
        builder.AddAttribute(723, ScopeAttribute);

        builder.OpenElement(724, "div");
        builder.AddAttribute(725, "class", "media-library-properties__header");
        builder.AddAttribute(726, ScopeAttribute);
        builder.OpenComponent<SxIcon>(727);
        builder.AddComponentParameter(728, "Name", model.GetSourceDisplayIcon(sourceSummary));
        builder.AddComponentParameter(729, "Size", IconSize.Medium);
        builder.CloseComponent();
        builder.AddMarkupContent(730, Separator);
        builder.OpenElement(731, "div");
        builder.AddAttribute(732, ScopeAttribute);
        builder.OpenComponent<SxTypography>(733);
        builder.AddComponentParameter(734, "Variant", TypographyVariant.Body1);
        // ChildContent is passed as a RenderFragment built by a lambda; its inner sequence number
        // belongs to that fragment's own frames.
        builder.AddAttribute(735, "ChildContent", (RenderFragment)(content => content.AddContent(736, sourceSummary.Source.Name)));
        builder.CloseComponent();
        builder.AddMarkupContent(737, Separator);
        builder.OpenComponent<SxTypography>(738);
        builder.AddComponentParameter(739, "Variant", TypographyVariant.Caption);
        builder.AddComponentParameter(740, "Class", "media-library-muted");
        builder.AddAttribute(741, "ChildContent", (RenderFragment)(content => content.AddContent(742, sourceSummary.Source.Location)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(743, Separator);

        builder.OpenElement(744, "dl");
        builder.AddAttribute(745, "class", "media-library-property-grid");
        builder.AddAttribute(746, ScopeAttribute);
        // Row starts step by 8 because AddPropertyRow uses sequence through sequence+7; for
        // example the row at 747 takes 747 to 754, so the next row begins at 755. A smaller step
        // would make rows share numbers.
        AddPropertyRow(builder, 747, L["MediaLibrary.Source.Kind"], model.GetSourceKindLabel(sourceSummary.Source.Kind));
        AddPropertyRow(builder, 755, L["MediaLibrary.Source.Enabled"], model.FormatEnabled(sourceSummary.Source.Enabled));
        AddPropertyRow(builder, 763, L["MediaLibrary.Source.Fixture"], model.FormatEnabled(sourceSummary.Source.IsFixture));
        AddPropertyRow(builder, 771, L["MediaLibrary.SourceStatus.Label"], model.GetSourceStatusTitle(sourceSummary));
        // Counts are passed as raw values and turned into text by AddContent, while the other rows
        // go through the model's formatters.
        AddPropertyRow(builder, 779, L["MediaLibrary.Items"], sourceSummary.ItemCount);
        AddPropertyRow(builder, 787, L["MediaLibrary.Size"], model.FormatSize(sourceSummary.TotalBytes));
        AddPropertyRow(builder, 795, L["MediaLibrary.Source.ScanStarted"], model.FormatDate(sourceSummary.LastScanStartedAtUtc));
        AddPropertyRow(builder, 803, L["MediaLibrary.Source.ScanCompleted"], model.FormatDate(sourceSummary.LastScanCompletedAtUtc));
        AddPropertyRow(builder, 811, L["MediaLibrary.Source.LastScanned"], model.FormatDate(sourceSummary.LastScannedAtUtc));
        AddPropertyRow(builder, 819, L["MediaLibrary.Source.OfflineCachedItems"], sourceSummary.OfflineCachedItemCount);
        AddPropertyRow(builder, 827, L["MediaLibrary.Source.LastError"], model.FormatOptional(sourceSummary.LastError));
        AddPropertyRow(builder, 835, L["MediaLibrary.Source.ScanCursor"], model.FormatOptional(sourceSummary.ScanCursor));
        AddPropertyRow(builder, 843, L["MediaLibrary.Source.ResumeState"], model.FormatOptional(sourceSummary.ResumeState));
        // A missing provider id shows the localized unknown label directly, not the FormatOptional
        // output the neighbouring rows use.
        AddPropertyRow(builder, 851, L["MediaLibrary.Source.Provider"], sourceSummary.Source.ProviderId ?? L["MediaLibrary.Unknown"]);
        AddPropertyRow(builder, 859, L["MediaLibrary.Source.StableSourceKey"], model.FormatOptional(sourceSummary.Source.StableSourceKey));
        AddPropertyRow(builder, 867, L["MediaLibrary.Source.ProviderAccount"], model.FormatOptional(sourceSummary.Source.ProviderAccount));
        AddPropertyRow(builder, 875, L["MediaLibrary.Source.ProviderContainer"], model.FormatOptional(sourceSummary.Source.ProviderContainer));
        AddPropertyRow(builder, 883, L["MediaLibrary.Source.ProviderRoot"], model.FormatOptional(sourceSummary.Source.ProviderRootRelativePath));
        AddPropertyRow(builder, 891, L["MediaLibrary.Source.NativeIdentifier"], model.FormatOptional(sourceSummary.Source.NativeIdentifier));
        // The last row drops its trailing separator, so it uses only 899 to 905 and the closing
        // markup can take 906.
        AddPropertyRow(builder, 899, L["MediaLibrary.Source.Detail"], model.FormatOptional(sourceSummary.Detail), separator: false);
        builder.CloseElement();
        builder.AddMarkupContent(906, Separator);

        builder.OpenElement(907, "div");
        builder.AddAttribute(908, "class", "media-library-dialog-actions");
        builder.AddAttribute(909, ScopeAttribute);

        builder.OpenComponent<SxButton>(910);
        builder.AddComponentParameter(911, "Appearance", ButtonAppearance.Outline);
        builder.AddComponentParameter(912, "IconStart", "pen");
        // The lambda captures sourceSummary, so the click opens the editor for the source shown at
        // render time.
        builder.AddComponentParameter(913, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.OpenEditSourceDialog(sourceSummary.Source.Id)));
        builder.AddAttribute(914, "ChildContent", (RenderFragment)(content => content.AddContent(915, L["MediaLibrary.Source.Edit"])));
        builder.CloseComponent();
        builder.AddMarkupContent(916, Separator);

        builder.OpenComponent<SxButton>(917);
        builder.AddComponentParameter(918, "Appearance", ButtonAppearance.Outline);
        builder.AddComponentParameter(919, "IconStart", "rotate");
        // Enabled while the model is not loading; the stop button below uses the opposite
        // condition, so only one of the two is clickable at a time.
        builder.AddComponentParameter(920, "Disabled", model.IsLoading);
        builder.AddComponentParameter(921, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, model.RescanSourceFromPropertiesAsync));
        builder.AddAttribute(922, "ChildContent", (RenderFragment)(content => content.AddContent(923, L["MediaLibrary.ScanFolder"])));
        builder.CloseComponent();
        builder.AddMarkupContent(924, Separator);

        builder.OpenComponent<SxButton>(925);
        builder.AddComponentParameter(926, "Appearance", ButtonAppearance.Danger);
        builder.AddComponentParameter(927, "IconStart", "ban");
        // Enabled only while the model is loading, which pairs it with the rescan button above.
        builder.AddComponentParameter(928, "Disabled", !model.IsLoading);
        builder.AddComponentParameter(929, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, model.StopScanAsync));
        builder.AddAttribute(930, "ChildContent", (RenderFragment)(content => content.AddContent(931, L["MediaLibrary.ScanStop"])));
        builder.CloseComponent();
        builder.AddMarkupContent(932, Separator);

        builder.OpenComponent<SxButton>(933);
        builder.AddComponentParameter(934, "Appearance", ButtonAppearance.Danger);
        builder.AddComponentParameter(935, "IconStart", "trash");
        // The click only passes the id to RequestRemoveSource; RenderRemoveSourceConfirm below
        // offers ConfirmRemoveSourceAsync and CancelRemoveSource as the next step.
        builder.AddComponentParameter(936, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => model.RequestRemoveSource(sourceSummary.Source.Id)));
        builder.AddAttribute(937, "ChildContent", (RenderFragment)(content => content.AddContent(938, L["MediaLibrary.Source.Remove"])));
        builder.CloseComponent();

        builder.CloseElement();
        // Closes the outer properties container opened at the start of the method.
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a dt/dd pair with the label and value and reserves eight sequence numbers from
    /// sequence on. The optional trailing separator takes sequence+7, so callers must keep that
    /// number free whether or not it is used.
    /// </summary>
    private static void AddPropertyRow(RenderTreeBuilder builder, int sequence, string label, object? value, bool separator = true)
    {
        builder.OpenElement(sequence, "dt");
        builder.AddAttribute(sequence + 1, ScopeAttribute);
        builder.AddContent(sequence + 2, label);
        builder.CloseElement();
        builder.AddMarkupContent(sequence + 3, Separator);
        builder.OpenElement(sequence + 4, "dd");
        builder.AddAttribute(sequence + 5, ScopeAttribute);
        // The value is typed as object so callers can pass numbers and strings alike.
        builder.AddContent(sequence + 6, value);
        builder.CloseElement();
        if (separator)
        {
            builder.AddMarkupContent(sequence + 7, Separator);
        }
    }

    /// <summary>
    /// Renders the remove-source prompt with the source's name, a muted detail line, and Cancel and
    /// Remove buttons. It uses sequence numbers 945 to 973, above the properties panel's range.
    /// </summary>
    private void RenderRemoveSourceConfirm(RenderTreeBuilder builder, MediaLibraryPageModel model, MediaLibrarySourceSummary removeSummary)
    {
        builder.OpenElement(945, "div");
        builder.AddAttribute(946, "class", "media-library-confirm");
        builder.AddAttribute(947, ScopeAttribute);

        builder.OpenComponent<SxTypography>(948);
        builder.AddComponentParameter(949, "Variant", TypographyVariant.Subtitle2);
        builder.AddAttribute(950, "ChildContent", (RenderFragment)(content =>
            content.AddContent(951, string.Format(L["MediaLibrary.Source.RemoveConfirm.Message"], removeSummary.Source.Name))));
        builder.CloseComponent();
        builder.AddMarkupContent(952, Separator);

        builder.OpenComponent<SxTypography>(953);
        builder.AddComponentParameter(954, "Variant", TypographyVariant.Caption);
        builder.AddComponentParameter(955, "Class", "media-library-muted");
        builder.AddAttribute(956, "ChildContent", (RenderFragment)(content => content.AddContent(957, L["MediaLibrary.Source.RemoveConfirm.Detail"])));
        builder.CloseComponent();
        builder.AddMarkupContent(958, Separator);

        builder.OpenElement(959, "div");
        builder.AddAttribute(960, "class", "media-library-dialog-actions");
        builder.AddAttribute(961, ScopeAttribute);

        builder.OpenComponent<SxButton>(962);
        builder.AddComponentParameter(963, "Appearance", ButtonAppearance.Outline);
        // Cancel and confirm are wired straight to model methods, so the model decides what
        // happens to the pending removal.
        builder.AddComponentParameter(964, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, model.CancelRemoveSource));
        builder.AddAttribute(965, "ChildContent", (RenderFragment)(content => content.AddContent(966, L["MediaLibrary.Cancel"])));
        builder.CloseComponent();
        builder.AddMarkupContent(967, Separator);

        builder.OpenComponent<SxButton>(968);
        builder.AddComponentParameter(969, "Appearance", ButtonAppearance.Primary);
        builder.AddComponentParameter(970, "IconStart", "trash");
        builder.AddComponentParameter(971, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, model.ConfirmRemoveSourceAsync));
        builder.AddAttribute(972, "ChildContent", (RenderFragment)(content => content.AddContent(973, L["MediaLibrary.Source.Remove"])));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment that renders the item's name under sequence 1032; the item is captured,
    /// so the fragment shows that item whenever it is rendered.
    /// </summary>
    private static RenderFragment ItemNameContent(MediaLibraryItem item) =>
        builder => builder.AddContent(1032, item.Name);

    /// <summary>
    /// Same pattern as ItemNameContent, rendering the relative path under sequence 1038.
    /// </summary>
    private static RenderFragment ItemRelativePathContent(MediaLibraryItem item) =>
        builder => builder.AddContent(1038, item.RelativePath);

    /// <summary>
    /// Returns a deferred action capturing model and item; nothing plays until the returned
    /// delegate is invoked.
    /// </summary>
    private static Func<Task> PlayItemAction(MediaLibraryPageModel model, MediaLibraryItem item) =>
        () => model.PlayItemAsync(item);

    /// <summary>
    /// Deferred like PlayItemAction; the preview starts only when the delegate is invoked.
    /// </summary>
    private static Func<Task> PreviewItemAction(MediaLibraryPageModel model, MediaLibraryItem item) =>
        () => model.PreviewItemAsync(item);

    /// <summary>
    /// Deferred toggle bound to this item; each invocation calls the model once.
    /// </summary>
    private static Func<Task> ToggleFavoriteAction(MediaLibraryPageModel model, MediaLibraryItem item) =>
        () => model.ToggleFavoriteAsync(item);

    /// <summary>
    /// Wraps a preview surface for the playing item in the artwork container, asking the model for
    /// a medium preview and hiding the file extension.
    /// </summary>
    private static void RenderPlayerArtwork(RenderTreeBuilder builder, MediaLibraryPageModel model, MediaLibraryItem playerItem)
    {
        builder.OpenElement(1309, "div");
        builder.AddAttribute(1310, "class", "media-library-player__artwork");
        builder.AddAttribute(1311, ScopeAttribute);
        builder.OpenComponent<MediaLibraryPreviewSurface>(1312);
        builder.AddComponentParameter(1313, "Item", playerItem);
        builder.AddComponentParameter(1314, "Preview", model.GetPreviewResult(playerItem, MediaLibraryPreviewSize.Medium));
        builder.AddComponentParameter(1315, "ShowExtension", false);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment that renders the model's label for the playback kind under sequence 1427.
    /// </summary>
    private static RenderFragment PlaybackKindContent(MediaLibraryPageModel model, MediaLibraryPlaybackDescriptor playback) =>
        builder => builder.AddContent(1427, model.GetPlaybackKindLabel(playback.Kind));

    /// <summary>
    /// Instance member because it reads the localizer L. The duration prefers the playback
    /// descriptor's value and falls back to the item's only when that is null; if the descriptor
    /// has no duration and the item has one, the item's value is formatted.
    /// </summary>
    private RenderFragment PlayerDurationContent(MediaLibraryPageModel model, MediaLibraryItem playerItem, MediaLibraryPlaybackDescriptor playback) =>
        builder =>
        {
            builder.AddContent(1433, L["MediaLibrary.Item.Duration"]);
            builder.AddContent(1434, ": ");
            builder.AddContent(1435, model.FormatDuration(playback.Duration ?? playerItem.Duration));
        };

    /// <summary>
    /// Passes both the item and the playback descriptor to FormatDimensions, so the model chooses
    /// which source of dimensions to show.
    /// </summary>
    private RenderFragment PlayerDimensionsContent(MediaLibraryPageModel model, MediaLibraryItem playerItem, MediaLibraryPlaybackDescriptor playback) =>
        builder =>
        {
            builder.AddContent(1441, L["MediaLibrary.Item.Dimensions"]);
            builder.AddContent(1442, ": ");
            builder.AddContent(1443, model.FormatDimensions(playerItem, playback));
        };
}
