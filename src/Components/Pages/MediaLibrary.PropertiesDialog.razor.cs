/*
 * Builds the body of a properties dialog for one media library item by hand with
 * RenderTreeBuilder: a header with a compact preview, the name and the relative path, then a
 * definition list of properties, then a row of action buttons. Values are formatted by the page's
 * Model, taking file info first and falling back to the item's own fields. Three static helpers
 * emit a dt/dd pair, a typography component or a button, each inside its own region so its inner
 * sequence numbers can restart at zero. Labels come from the L localizer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// MediaLibrary page code-behind.
/// </summary>
public partial class MediaLibrary
{
    #region Template

    private RenderFragment PropertiesDialogBody(MediaLibraryItem item)
    {
        // Fetched once per call and captured by the returned fragment, so each re-render of that
        // fragment reuses this info. It is null when Model is null or GetFileInfo returns null,
        // which is why every later use goes through ?. with a fallback.
        MediaLibraryFileInfo? info = Model?.GetFileInfo(item);

        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "media-library-properties");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "media-library-properties__header");
            builder.OpenComponent<MediaLibraryPreviewSurface>(4);
            builder.AddComponentParameter(5, "Item", item);
            // The preview is requested at the small size to match the Compact flag on the surface.
            builder.AddComponentParameter(6, "Preview", Model!.GetPreviewResult(item, MediaLibraryPreviewSize.Small));
            builder.AddComponentParameter(7, "Compact", true);
            builder.AddComponentParameter(8, "ShowExtension", false);
            builder.CloseComponent();
            builder.OpenElement(9, "div");
            AddTypography(builder, 10, TypographyVariant.Subtitle1, null, item.Name);
            AddTypography(builder, 11, TypographyVariant.Caption, "media-library-muted", item.RelativePath);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "dl");
            builder.AddAttribute(13, "class", "media-library-property-grid");
            // Each call site keeps a fixed literal sequence number, which lets Blazor's diffing
            // match rows across renders even when some rows are conditional.
            AddProperty(builder, 14, L["MediaLibrary.KindFilter"], Model.GetKindLabel(item.Kind));
            AddProperty(builder, 15, L["MediaLibrary.Source.Name"], item.SourceName);
            AddProperty(builder, 16, L["MediaLibrary.Item.Extension"], Model.FormatOptional(item.Extension));
            AddProperty(builder, 17, L["MediaLibrary.Size"], Model.FormatSize(item.SizeBytes));
            AddProperty(builder, 18, L["MediaLibrary.Item.RelativePath"], Model.FormatOptional(item.RelativePath));
            AddProperty(builder, 19, L["MediaLibrary.Item.FullPath"], Model.FormatOptional(item.FullPath));
            // When no file info exists, the raw provider id on the item is shown in place of a
            // display name.
            AddProperty(builder, 20, L["MediaLibrary.Item.Provider"], info?.DisplayName ?? item.FileInfoProviderId);
            AddProperty(builder, 21, L["MediaLibrary.Item.ProviderId"], Model.FormatOptional(info?.ProviderId ?? item.FileInfoProviderId));
            // The MIME type has no item-level fallback, so it shows the localized Unknown text
            // instead.
            AddProperty(builder, 22, L["MediaLibrary.Item.MimeType"], info?.MimeType ?? L["MediaLibrary.Unknown"]);
            AddProperty(builder, 23, L["MediaLibrary.Item.Duration"], Model.FormatDuration(info?.Duration ?? item.Duration));
            AddProperty(builder, 24, L["MediaLibrary.Item.Dimensions"], Model.FormatDimensions(item, info));
            // Only one of these kind-specific blocks can apply, since each compares Kind to a
            // different value. Each block uses its own sequence range (25–30, 31–35, 36), so audio
            // and video rows never share a number even where their labels repeat.
            if (item.Kind == MediaLibraryKind.Video)
            {
                AddProperty(builder, 25, L["MediaLibrary.Item.VideoCodec"], Model.FormatOptional(info?.VideoCodec));
                AddProperty(builder, 26, L["MediaLibrary.Item.AudioCodec"], Model.FormatOptional(info?.AudioCodec));
                AddProperty(builder, 27, L["MediaLibrary.Item.VideoStreams"], Model.FormatOptional(info?.VideoStreamCount));
                AddProperty(builder, 28, L["MediaLibrary.Item.AudioStreams"], Model.FormatOptional(info?.AudioStreamCount));
                AddProperty(builder, 29, L["MediaLibrary.Item.FrameRate"], Model.FormatFrameRate(info?.FrameRate));
                AddProperty(builder, 30, L["MediaLibrary.Item.Bitrate"], Model.FormatBitrate(info?.Bitrate));
            }
            if (item.Kind == MediaLibraryKind.Audio)
            {
                AddProperty(builder, 31, L["MediaLibrary.Item.AudioCodec"], Model.FormatOptional(info?.AudioCodec));
                AddProperty(builder, 32, L["MediaLibrary.Item.AudioStreams"], Model.FormatOptional(info?.AudioStreamCount));
                AddProperty(builder, 33, L["MediaLibrary.Item.ChannelCount"], Model.FormatOptional(info?.ChannelCount));
                AddProperty(builder, 34, L["MediaLibrary.Item.SampleRate"], Model.FormatSampleRate(info?.SampleRate));
                AddProperty(builder, 35, L["MediaLibrary.Item.Bitrate"], Model.FormatBitrate(info?.Bitrate));
            }
            if (item.Kind == MediaLibraryKind.Document)
            {
                AddProperty(builder, 36, L["MediaLibrary.Item.PageCount"], Model.FormatOptional(info?.PageCount));
            }
            // Timestamps and capabilities prefer the file info's values and fall back to the
            // item's.
            AddProperty(builder, 37, L["MediaLibrary.Item.Created"], Model.FormatDate(info?.CreatedAtUtc ?? item.CreatedAtUtc));
            AddProperty(builder, 38, L["MediaLibrary.Item.Modified"], Model.FormatDate(info?.ModifiedAtUtc ?? item.ModifiedAtUtc));
            AddProperty(builder, 39, L["MediaLibrary.Item.Capabilities"], Model.FormatCapabilities(info?.Capabilities ?? item.Capabilities));
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "media-library-dialog-actions");
            AddButton(builder, 42, ButtonAppearance.Primary, "play", null,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Model.PlayItemAsync(item)),
                L["MediaLibrary.Item.Play"]);
            AddButton(builder, 43, ButtonAppearance.Secondary, "expand", null,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Model.PreviewItemAsync(item)),
                L["MediaLibrary.Item.Preview"]);
            // This is the only button given a Pressed value, so it renders as a toggle reflecting
            // the current favorite state. The other buttons pass null, and AddButton then leaves
            // Pressed unset.
            AddButton(builder, 44, ButtonAppearance.Subtle, "bookmark", Model.IsFavorite(item.Id),
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Model.ToggleFavoriteAsync(item)),
                L["MediaLibrary.Item.Favorite"]);
            AddButton(builder, 45, ButtonAppearance.Subtle, null, null,
                EventCallback.Factory.Create<MouseEventArgs>(this, Model.CloseItemProperties),
                L["MediaLibrary.Close"]);
            builder.CloseElement();
            // Closes the outer properties container opened at the start of the fragment.
            builder.CloseElement();
        };
    }

    /// <summary>
    /// The region gives the dt/dd pair its own sequence space, so the fixed 0–3 numbers inside do
    /// not clash between the many calls.
    /// </summary>
    private static void AddProperty(RenderTreeBuilder builder, int sequence, object? label, object? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, label);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddTypography(RenderTreeBuilder builder, int sequence, TypographyVariant variant, string? cssClass, object? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SxTypography>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        // When cssClass is null the Class parameter is not set, so the component keeps its
        // default. Skipping sequence 2 is allowed because sequence numbers only need to increase.
        if (cssClass is not null)
        {
            builder.AddComponentParameter(2, "Class", cssClass);
        }
        // The text is wrapped in a RenderFragment because the component's ChildContent expects
        // markup rather than a plain value.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddButton(RenderTreeBuilder builder, int sequence, ButtonAppearance appearance, string? iconStart, bool? pressed, EventCallback<MouseEventArgs> onClick, object? label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SxButton>(0);
        builder.AddComponentParameter(1, "Appearance", appearance);
        // IconStart and Pressed are added only when supplied, so a null argument leaves each at
        // the button's own default rather than passing an explicit null.
        if (iconStart is not null)
        {
            builder.AddComponentParameter(2, "IconStart", iconStart);
        }
        if (pressed.HasValue)
        {
            builder.AddComponentParameter(3, "Pressed", pressed);
        }
        builder.AddComponentParameter(4, "OnClick", onClick);
        // As in AddTypography, the label becomes a ChildContent fragment.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion
}
