/*
 * Renders the detail view for the selected media item as a Blazor render tree in three blocks
 * inside one root div: a stage holding a viewer, a controls toolbar, and a property grid.
 * PlayerDetail reads the playback description, item and view model from Selection, then picks one
 * stage viewer through an ordered chain of checks on playback kind, the uri value and the model's
 * text preview state, ending in an unavailable message. Toolbar clicks go to the model's
 * previous/next methods and to the page's toggle method, with the page as event receiver.
 * AddProperty writes each label/value row of the grid inside its own region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Code-behind for the Media Library module page.
/// </summary>
public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
    private sealed partial class PlayerDetailScope
    {
        /// <summary>
        /// Builds the whole player subtree in one pass. Sequence numbers are fixed literals per
        /// call site so Blazor's diff can match frames across renders. Each stage branch uses its
        /// own number range, so switching between viewers is diffed as removing one frame and
        /// inserting another rather than patching one viewer into another.
        /// </summary>
        internal void PlayerDetail(RenderTreeBuilder builder)
        {
            // These locals are read once per render so that every branch and every RenderFragment
            // lambda below sees the same objects; the lambdas capture the locals, not Selection.
            var playback = Selection.playback;
            var playerItem = Selection.playerItem;
            var model = Selection.Page.model;
            var page = Selection.Page.Owner;

            // The root div stays open until the last line of the method, so the stage, toolbar and
            // info blocks all render as its children.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "media-library-player");
            builder.AddAttribute(2, "data-media-library-player", "true");
            // The enum values go through the object overload, so these attributes render them as
            // text.
            builder.AddAttribute(3, "data-media-library-playback-origin", playback.Origin);
            builder.AddAttribute(4, "data-media-library-playback-kind", playback.Kind);
            // A valueless marker attribute, added with the single-argument overload to every
            // element this code opens but not to components, so anything keyed on it matches all
            // of the player's own markup.
            builder.AddAttribute(5, "brinorex-media-library");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "media-library-player__stage");
            builder.AddAttribute(8, "data-media-library-player-stage", "true");
            builder.AddAttribute(9, "brinorex-media-library");
            // Stores the stage div's ElementReference on the owning page when this element
            // renders. The reference is only populated after render, so page code that reads
            // _playerElement must run after this block has rendered at least once.
            builder.AddElementReferenceCapture(10, value => page._playerElement = value);

            // The stage shows exactly one viewer: checks run top to bottom and the first match
            // wins. Media kinds also need a non-blank uri. For example, a Video kind with a blank
            // uri falls through to the text, inline preview and iframe checks, and can end in the
            // unavailable message.
            if (playback.Kind == MediaLibraryPlaybackKind.Video && !string.IsNullOrWhiteSpace(uri))
            {
                builder.OpenComponent<SxVideoPlayer>(11);
                builder.AddComponentParameter(12, "Source", uri);
                builder.AddComponentParameter(13, "Poster", playerPosterUri);
                builder.AddComponentParameter(14, "AriaLabel", playerItem.Name);
                builder.AddComponentParameter(15, "Preload", "metadata");
                builder.AddComponentParameter(16, "Class", "media-library-player__media");
                builder.CloseComponent();
            }
            else if (playback.Kind == MediaLibraryPlaybackKind.Audio && !string.IsNullOrWhiteSpace(uri))
            {
                builder.OpenComponent<SxAudioPlayer>(17);
                builder.AddComponentParameter(18, "Source", uri);
                builder.AddComponentParameter(19, "AriaLabel", playerItem.Name);
                builder.AddComponentParameter(20, "Preload", "metadata");
                builder.AddComponentParameter(21, "Class", "media-library-player__audio-player");
                // The artwork slot is passed as a RenderFragment through AddAttribute with an
                // explicit cast. The inner builder numbers its frames 23–29 within that fragment's
                // own frame list.
                builder.AddAttribute(22, "Artwork", (RenderFragment)(artwork =>
                {
                    artwork.OpenElement(23, "div");
                    artwork.AddAttribute(24, "class", "media-library-player__artwork");
                    artwork.AddAttribute(25, "brinorex-media-library");
                    artwork.OpenComponent<MediaLibraryPreviewSurface>(26);
                    artwork.AddComponentParameter(27, "Item", playerItem);
                    // The preview result is requested from the model each time the fragment
                    // renders, at Medium size, rather than reusing playbackPreview.
                    artwork.AddComponentParameter(28, "Preview", model.GetPreviewResult(playerItem, MediaLibraryPreviewSize.Medium));
                    artwork.AddComponentParameter(29, "ShowExtension", false);
                    artwork.CloseComponent();
                    artwork.CloseElement();
                }));
                builder.CloseComponent();
            }
            else if (playback.Kind == MediaLibraryPlaybackKind.AnimatedImage && !string.IsNullOrWhiteSpace(uri))
            {
                builder.OpenComponent<SxImageViewer>(30);
                builder.AddComponentParameter(31, "Source", uri);
                builder.AddComponentParameter(32, "Alt", playerItem.Name);
                builder.AddComponentParameter(33, "Fit", ObjectFit.Contain);
                builder.AddComponentParameter(34, "Class", "media-library-player__media");
                builder.CloseComponent();
            }
            else if (model.ItemTextPreviewContent is { } itemTextPreview)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "media-library-player__text-preview");
                builder.AddAttribute(37, "data-media-library-text-preview", "true");
                builder.AddAttribute(38, "data-media-library-text-kind", ResolveTextPreviewKind(playerItem, playback));
                builder.AddAttribute(39, "brinorex-media-library");

                // Markdown is checked before code, so an item that both helpers accept renders
                // through the markdown viewer. Anything neither helper accepts falls to a plain
                // pre block.
                if (IsMarkdownPreview(playerItem, playback))
                {
                    builder.OpenComponent<SxMarkdownViewer>(40);
                    builder.AddComponentParameter(41, "Value", itemTextPreview);
                    builder.AddComponentParameter(42, "Fill", true);
                    builder.AddComponentParameter(43, "Sanitize", true);
                    builder.CloseComponent();
                }
                else if (IsCodePreview(playerItem, playback))
                {
                    builder.OpenComponent<SxCodeSnippet>(44);
                    builder.AddComponentParameter(45, "Code", itemTextPreview);
                    builder.AddComponentParameter(46, "Language", ResolveCodeLanguage(playerItem));
                    builder.AddComponentParameter(47, "MaxHeight", "100%");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(48, "pre");
                    builder.AddAttribute(49, "class", "media-library-player__plain-text");
                    builder.AddAttribute(50, "brinorex-media-library");
                    // AddContent with a string writes a text node, so the preview text is shown as
                    // literal characters and is not parsed as markup.
                    builder.AddContent(51, itemTextPreview);
                    builder.CloseElement();
                }

                // The truncation caption sits inside the text-preview container, after whichever
                // viewer was chosen. It appears only when the model flags the content as cut
                // short.
                if (model.ItemTextPreviewTruncated)
                {
                    builder.OpenComponent<SxTypography>(52);
                    builder.AddComponentParameter(53, "Variant", TypographyVariant.Caption);
                    builder.AddComponentParameter(54, "Class", "media-library-player__text-note");
                    builder.AddAttribute(55, "ChildContent", (RenderFragment)(content =>
                        content.AddContent(56, page.L["MediaLibrary.Item.TextPreviewTruncated"])));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
            else if (IsTextPreviewItem(playerItem) && !string.IsNullOrWhiteSpace(model.ItemTextPreviewError))
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "media-library-state");
                builder.AddAttribute(59, "brinorex-media-library");
                builder.OpenComponent<SxIcon>(60);
                builder.AddComponentParameter(61, "Name", "file-lines");
                builder.AddComponentParameter(62, "Size", IconSize.XL);
                builder.CloseComponent();
                builder.OpenComponent<SxTypography>(63);
                builder.AddComponentParameter(64, "Variant", TypographyVariant.Body);
                builder.AddAttribute(65, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(66, model.ItemTextPreviewError)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (IsInlinePreviewPlayback(playback))
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "media-library-player__artwork media-library-player__artwork--document");
                builder.AddAttribute(69, "brinorex-media-library");
                builder.OpenComponent<MediaLibraryPreviewSurface>(70);
                builder.AddComponentParameter(71, "Item", playerItem);
                builder.AddComponentParameter(72, "Preview", playbackPreview);
                builder.AddComponentParameter(73, "ShowExtension", false);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (playback.Kind is MediaLibraryPlaybackKind.Pdf or MediaLibraryPlaybackKind.Document && !string.IsNullOrWhiteSpace(uri))
            {
                builder.OpenElement(74, "iframe");
                builder.AddAttribute(75, "class", "media-library-player__frame");
                builder.AddAttribute(76, "src", uri);
                builder.AddAttribute(77, "title", playerItem.Name);
                builder.AddAttribute(78, "brinorex-media-library");
                builder.CloseElement();
            }
            else
            {
                // Fallback for every combination not matched above, including a blank uri for any
                // kind that has no text or inline preview.
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "media-library-state");
                builder.AddAttribute(81, "brinorex-media-library");
                builder.OpenComponent<SxIcon>(82);
                builder.AddComponentParameter(83, "Name", "circle-info");
                builder.AddComponentParameter(84, "Size", IconSize.XL);
                builder.CloseComponent();
                builder.OpenComponent<SxTypography>(85);
                builder.AddComponentParameter(86, "Variant", TypographyVariant.Body);
                builder.AddAttribute(87, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(88, page.L["MediaLibrary.Item.PlaybackUnavailable"])));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the stage div, so the toolbar opened next is a sibling of the stage inside
            // the root.
            builder.CloseElement();

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "media-library-player__controls");
            builder.AddAttribute(91, "role", "toolbar");
            builder.AddAttribute(92, "aria-label", page.L["MediaLibrary.Item.PlaybackControls"]);
            builder.AddAttribute(93, "data-media-library-player-controls", "true");
            builder.AddAttribute(94, "brinorex-media-library");

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "media-library-player__controls-start");
            builder.AddAttribute(97, "brinorex-media-library");

            builder.OpenComponent<SxButton>(98);
            builder.AddComponentParameter(99, "Appearance", ButtonAppearance.Secondary);
            builder.AddComponentParameter(100, "Shape", ButtonShape.Circular);
            builder.AddComponentParameter(101, "Size", ControlSize.MD);
            builder.AddComponentParameter(102, "IconStart", "chevron-left");
            builder.AddComponentParameter(103, "IconOnly", true);
            // Disabled is the negation of the model flag, so the button can be clicked only when
            // the model reports that a previous item exists.
            builder.AddComponentParameter(104, "Disabled", !model.CanPreviewPreviousItem);
            builder.AddComponentParameter(105, "AriaLabel", page.L["MediaLibrary.Item.Previous"]);
            builder.AddComponentParameter(106, "AgentLabel", "Preview previous selected media item");
            builder.AddComponentParameter(107, "data-media-library-player-action", "previous-item");
            // The callback is created with the page as receiver, so once PreviewPreviousItemAsync
            // completes, the page handles the event and re-renders.
            builder.AddComponentParameter(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, model.PreviewPreviousItemAsync));
            builder.CloseComponent();

            builder.OpenComponent<SxButton>(109);
            builder.AddComponentParameter(110, "Appearance", ButtonAppearance.Secondary);
            builder.AddComponentParameter(111, "Shape", ButtonShape.Circular);
            builder.AddComponentParameter(112, "Size", ControlSize.MD);
            builder.AddComponentParameter(113, "IconStart", "chevron-right");
            builder.AddComponentParameter(114, "IconOnly", true);
            // Mirrors the previous button, gated on CanPreviewNextItem.
            builder.AddComponentParameter(115, "Disabled", !model.CanPreviewNextItem);
            builder.AddComponentParameter(116, "AriaLabel", page.L["MediaLibrary.Item.Next"]);
            builder.AddComponentParameter(117, "AgentLabel", "Preview next selected media item");
            builder.AddComponentParameter(118, "data-media-library-player-action", "next-item");
            builder.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, model.PreviewNextItemAsync));
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "media-library-player__controls-main");
            builder.AddAttribute(122, "brinorex-media-library");

            // The play/pause button uses the same kind and uri test as the Video and Audio stage
            // branches, so it appears exactly when a media player was rendered. Its click goes to
            // the page's TogglePlayerAsync rather than to the model.
            if (playback.Kind is MediaLibraryPlaybackKind.Video or MediaLibraryPlaybackKind.Audio && !string.IsNullOrWhiteSpace(uri))
            {
                builder.OpenComponent<SxButton>(123);
                builder.AddComponentParameter(124, "Appearance", ButtonAppearance.Tertiary);
                builder.AddComponentParameter(125, "IconStart", "play");
                builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(page, page.TogglePlayerAsync));
                builder.AddComponentParameter(127, "AriaLabel", page.L["MediaLibrary.Item.PlayPause"]);
                builder.AddComponentParameter(128, "AgentLabel", "Toggle media playback");
                builder.AddComponentParameter(129, "data-media-library-player-action", "play-pause");
                builder.AddAttribute(130, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(131, page.L["MediaLibrary.Item.PlayPause"])));
                builder.CloseComponent();
            }

            // Three caption lines follow in a fixed order: kind label, formatted size and created
            // date.
            builder.OpenComponent<SxTypography>(132);
            builder.AddComponentParameter(133, "Variant", TypographyVariant.Caption);
            builder.AddComponentParameter(134, "Class", "media-library-player__meta");
            builder.AddAttribute(135, "ChildContent", (RenderFragment)(content =>
                content.AddContent(136, model.GetPlaybackKindLabel(playback.Kind))));
            builder.CloseComponent();

            builder.OpenComponent<SxTypography>(137);
            builder.AddComponentParameter(138, "Variant", TypographyVariant.Caption);
            builder.AddComponentParameter(139, "Class", "media-library-player__meta");
            builder.AddAttribute(140, "ChildContent", (RenderFragment)(content =>
                content.AddContent(141, model.FormatSize(playerItem.SizeBytes))));
            builder.CloseComponent();

            builder.OpenComponent<SxTypography>(142);
            builder.AddComponentParameter(143, "Variant", TypographyVariant.Caption);
            builder.AddComponentParameter(144, "Class", "media-library-player__meta");
            builder.AddAttribute(145, "ChildContent", (RenderFragment)(content =>
                content.AddContent(146, model.FormatDate(playerInfo?.CreatedAtUtc ?? playerItem.CreatedAtUtc))));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "media-library-player__info");
            builder.AddAttribute(149, "data-media-library-player-info", "true");
            builder.AddAttribute(150, "brinorex-media-library");

            builder.OpenElement(151, "dl");
            builder.AddAttribute(152, "class", "media-library-property-grid");
            builder.AddAttribute(153, "brinorex-media-library");

            // Base sequence numbers step by ten between calls. Each AddProperty call wraps its
            // frames in a region, so the helper's inner 0–5 numbering never collides with the
            // outer numbers.
            AddProperty(builder, 154, page.L["MediaLibrary.Item.Name"], playerItem.Name);
            AddProperty(builder, 164, page.L["MediaLibrary.Source.Name"], playerItem.SourceName);
            AddProperty(builder, 174, page.L["MediaLibrary.Size"], model.FormatSize(playerItem.SizeBytes));
            AddProperty(builder, 184, page.L["MediaLibrary.Item.Extension"], model.FormatOptional(playerItem.Extension));
            // The mime type comes from playerInfo first, then the item, then the localized unknown
            // text. A non-null empty string from either source stops the chain and renders as
            // empty.
            AddProperty(builder, 194, page.L["MediaLibrary.Item.MimeType"], playerInfo?.MimeType ?? playerItem.MimeType ?? page.L["MediaLibrary.Unknown"]);
            // Duration tries three sources in order (playerInfo, the playback description, then
            // the item) and passes the first non-null one to FormatDuration.
            AddProperty(builder, 204, page.L["MediaLibrary.Item.Duration"], model.FormatDuration(playerInfo?.Duration ?? playback.Duration ?? playerItem.Duration));
            AddProperty(builder, 214, page.L["MediaLibrary.Item.Dimensions"], model.FormatDimensions(playerItem, playerInfo));
            AddProperty(builder, 224, page.L["MediaLibrary.Item.Created"], model.FormatDate(playerInfo?.CreatedAtUtc ?? playerItem.CreatedAtUtc));
            AddProperty(builder, 234, page.L["MediaLibrary.Item.Modified"], model.FormatDate(playerInfo?.ModifiedAtUtc ?? playerItem.ModifiedAtUtc));

            // Metadata rows come after the fixed properties as extra dt/dd pairs in the same dl.
            // Every iteration reuses sequences 244–249, so rows are matched by position across
            // renders. An empty sequence adds nothing.
            foreach (var metadata in model.GetMetadataRows(playerInfo))
            {
                builder.OpenElement(244, "dt");
                builder.AddAttribute(245, "brinorex-media-library");
                builder.AddContent(246, metadata.Key);
                builder.CloseElement();
                builder.OpenElement(247, "dd");
                builder.AddAttribute(248, "brinorex-media-library");
                builder.AddContent(249, metadata.Value);
                builder.CloseElement();
            }

            // Closes, in order, the dl, the info div, and then the root div opened at the start.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes one dt/dd pair. Label and value are typed as object so that localized strings and
        /// formatted values both pass through AddContent, which renders them as text. A null value
        /// yields an empty dd.
        /// </summary>
        private static void AddProperty(RenderTreeBuilder builder, int sequence, object? label, object? value)
        {
            // The region gives each pair its own sequence space, so the same 0–5 numbers can serve
            // every call while the caller's base number keeps the calls distinct.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "dt");
            builder.AddAttribute(1, "brinorex-media-library");
            builder.AddContent(2, label);
            builder.CloseElement();
            builder.OpenElement(3, "dd");
            builder.AddAttribute(4, "brinorex-media-library");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
