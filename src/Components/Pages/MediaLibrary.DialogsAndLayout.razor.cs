/*
 * Builds parts of the media library page straight onto a Blazor RenderTreeBuilder: the filter
 * editor dialog body, the remove-all-sources confirmation, and the page's root section with its
 * dock layout. PageScope reads and writes state on its model, and hands UI events back to model
 * methods through EventCallbacks whose receiver is Owner. Some fragments and delegates are created
 * on first use and cached in fields with ??=. The cached fragments read model state each time they
 * run, so reusing them never shows stale text. RenderScope carries values gathered for one render,
 * and its Page reference must be assigned before RenderPageLayout reads through it.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages
{
    public partial class MediaLibrary : ComponentBase, IAsyncDisposable
    {
        private sealed partial class PageScope
{
/// <summary>
/// Emits the filter editor dialog: a name input, then a grid with a keyword input and a kind
/// select, then a hint, then an error line shown only when an error is present, then Save and
/// Cancel buttons. Each input writes back to the model through its ValueChanged callback. The model
/// then holds the current draft until SaveFilter or CloseFilterEditor runs.
/// </summary>
internal void RenderFilterEditor(RenderTreeBuilder __builder3) {
__builder3.OpenElement(654, "div");
__builder3.AddAttribute(655, "class", "media-library-source-dialog");
// The aria-label reads model.FilterEditorTitle on every render, so the dialog's accessible name
// follows whatever title the model currently holds.
__builder3.AddAttribute(656, "aria-label", model.FilterEditorTitle);
// The two-argument AddAttribute adds the attribute with no value. Each element this file opens
// gets the same call.
__builder3.AddAttribute(657, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxInput>(658);
// The input shows model.FilterEditorName, and edits come back through SetFilterEditorName below.
// The value then round-trips through the model instead of living only in the input.
__builder3.AddComponentParameter(659, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(model.FilterEditorName));
// The ValueChanged delegate is created once and cached in filterEditorNameChanged, so every later
// render passes the same delegate instance instead of allocating a new one. The EventCallback
// around it is still created on each render.
__builder3.AddComponentParameter(660, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(Owner, filterEditorNameChanged ??= new Action<string>(SetFilterEditorName))));
// Label and AriaLabel both use the same localized key, so the visible label and the accessible
// name cannot drift apart.
__builder3.AddComponentParameter(661, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Name"]));
__builder3.AddComponentParameter(662, "Placeholder", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.NamePlaceholder"]));
__builder3.AddComponentParameter(663, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Name"]));
__builder3.AddComponentParameter(664, "Compact", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
__builder3.AddComponentParameter(665, "AiAssistEnabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
__builder3.CloseComponent();
// Whitespace-only markup keeps the spacing that separates neighbouring elements in the rendered
// HTML; it carries no content.
__builder3.AddMarkupContent(666, "\n\n                ");
__builder3.OpenElement(667, "div");
__builder3.AddAttribute(668, "class", "media-library-source-dialog-grid");
__builder3.AddAttribute(669, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxInput>(670);
__builder3.AddComponentParameter(671, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(model.FilterEditorKeyword));
// Same caching as for the name input, using filterEditorKeywordChanged.
__builder3.AddComponentParameter(672, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(Owner, filterEditorKeywordChanged ??= new Action<string>(SetFilterEditorKeyword))));
__builder3.AddComponentParameter(673, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Keyword"]));
__builder3.AddComponentParameter(674, "Placeholder", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.KeywordPlaceholder"]));
__builder3.AddComponentParameter(675, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Keyword"]));
__builder3.AddComponentParameter(676, "Compact", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
__builder3.AddComponentParameter(677, "AiAssistEnabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
__builder3.CloseComponent();
__builder3.AddMarkupContent(678, "\n\n                    ");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxSelect<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>>(679);
// KindOptions is read through the type name MediaLibraryPageModel, so it is a static or constant
// member shared by every instance, not per-model state.
__builder3.AddComponentParameter(680, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>>(MediaLibraryPageModel.KindOptions));
__builder3.AddComponentParameter(681, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>(model.FilterEditorKind));
// Unlike the two text inputs, this ValueChanged wraps model.SetFilterEditorKind in a new Action on
// each render, with no caching field.
__builder3.AddComponentParameter(682, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>(Owner, new global::System.Action<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind>(model.SetFilterEditorKind))));
__builder3.AddComponentParameter(683, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Type"]));
// LabelSelector and IconSelector let the select ask the model for the text and icon of each kind
// as it draws its options.
__builder3.AddComponentParameter(684, "LabelSelector", new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind, global::System.String>(model.GetKindLabel));
__builder3.AddComponentParameter(685, "IconSelector", new global::System.Func<BrinoRex.Modules.MediaLibrary.Models.MediaLibraryKind, global::System.String>(model.GetKindIcon));
__builder3.AddComponentParameter(686, "AriaLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Owner.L["MediaLibrary.Filter.Type"]));
// AllowClear is passed as false, so the select is not asked to offer a clear action for the kind.
__builder3.AddComponentParameter(687, "AllowClear", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
__builder3.AddComponentParameter(688, "Compact", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
__builder3.CloseComponent();
__builder3.CloseElement();
__builder3.AddMarkupContent(689, "\n\n                ");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(690);
__builder3.AddComponentParameter(691, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Body1));
__builder3.AddComponentParameter(692, "Class", "media-library-muted");
// The hint content comes from Owner.RenderFilterHint, wrapped in a new RenderFragment on each
// render.
__builder3.AddAttribute(693, "ChildContent", new global::Microsoft.AspNetCore.Components.RenderFragment(Owner.RenderFilterHint));
__builder3.CloseComponent();
// IsNullOrWhiteSpace treats null, "" and "   " the same way, so in all three cases no error
// element is emitted. The block uses its own fixed sequence numbers (695 to 699), which lets the
// renderer's diff add or remove just this element as the error appears or clears.
if (!string.IsNullOrWhiteSpace(model.FilterEditorError)) {
__builder3.OpenComponent<global::BrinoRex.Blazor.Components.SxTypography>(695);
__builder3.AddComponentParameter(696, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BrinoRex.Blazor.Components.TypographyVariant>(global::BrinoRex.Blazor.Components.TypographyVariant.Body1));
__builder3.AddComponentParameter(697, "Class", "media-library-error");
// The error fragment is cached in filterEditorErrorContent. It reads model.FilterEditorError when
// it renders, so it always shows the current message and never one captured earlier.
__builder3.AddAttribute(698, "ChildContent", filterEditorErrorContent ??= new RenderFragment(RenderFilterEditorError));
__builder3.CloseComponent();
}
__builder3.OpenElement(700, "div");
__builder3.AddAttribute(701, "class", "media-library-form-actions");
__builder3.AddAttribute(702, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxButton>(703);
__builder3.AddComponentParameter(704, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Primary));
__builder3.AddComponentParameter(705, "IconStart", "filter");
// SaveFilter is wrapped as a synchronous Action, so the click handler finishes before control
// returns to the event dispatch.
__builder3.AddComponentParameter(706, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new global::System.Action(model.SaveFilter))));
// The save-button caption fragment is cached in filterEditorActionTextContent. It reads
// FilterEditorActionText when it renders, so the caption can change without replacing the fragment.
__builder3.AddAttribute(707, "ChildContent", filterEditorActionTextContent ??= new RenderFragment(RenderFilterEditorActionText));
__builder3.CloseComponent();
__builder3.AddMarkupContent(709, "\n                    ");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxButton>(710);
__builder3.AddComponentParameter(711, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Subtle));
// Cancel calls model.CloseFilterEditor, which drops the dialog through the model rather than
// through the dialog component.
__builder3.AddComponentParameter(712, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new global::System.Action(model.CloseFilterEditor))));
__builder3.AddAttribute(713, "ChildContent", new RenderFragment(Owner.RenderCancelText));
__builder3.CloseComponent();
__builder3.CloseElement();
__builder3.CloseElement();
}
/// <summary>
/// Stores the edited name. A null from the input is turned into "", so FilterEditorName is never
/// set to null here.
/// </summary>
internal void SetFilterEditorName(string value) {
model.FilterEditorName = value ?? "";
}
/// <summary>
/// Same rule as SetFilterEditorName: a null keyword is stored as "".
/// </summary>
internal void SetFilterEditorKeyword(string value) {
model.FilterEditorKeyword = value ?? "";
}
/// <summary>
/// Body of the cached error fragment. It is only reached from inside the whitespace check in
/// RenderFilterEditor, and it prints whatever FilterEditorError holds at that moment.
/// </summary>
internal void RenderFilterEditorError(RenderTreeBuilder __builder4) {
__builder4.AddContent(699, model.FilterEditorError);
}
/// <summary>
/// Body of the cached save-button caption. It reads FilterEditorActionText at render time, so a
/// change in the model's caption shows on the next render.
/// </summary>
internal void RenderFilterEditorActionText(RenderTreeBuilder __builder4) {
__builder4.AddContent(708, model.FilterEditorActionText);
}
/// <summary>
/// Reacts only when the dialog reports it is closing: open = false calls CloseSourceProperties, and
/// open = true does nothing here.
/// </summary>
internal void HandleSourcePropertiesOpenChanged(bool open) {
if (!open) {
model.CloseSourceProperties();
}
}
/// <summary>
/// A close of the remove-source confirmation, however it was dismissed, is treated as a cancel via
/// CancelRemoveSource. An open report is ignored.
/// </summary>
internal void HandleRemoveSourceConfirmOpenChanged(bool open) {
if (!open) {
model.CancelRemoveSource();
}
}
/// <summary>
/// Closing the remove-all confirmation by any route other than the confirm button ends in
/// CancelRemoveAllSources. This is the same call the secondary button makes.
/// </summary>
internal void HandleRemoveAllSourcesConfirmOpenChanged(bool open) {
if (!open) {
model.CancelRemoveAllSources();
}
}
/// <summary>
/// Emits the remove-all-sources confirmation: a headline with the source count, a muted hint, then
/// a Secondary button that keeps the references and a Primary trash button that confirms. The
/// handlers are wired to model methods; this method only builds markup.
/// </summary>
internal void RenderRemoveAllSourcesConfirm(RenderTreeBuilder __builder3) {
__builder3.OpenElement(980, "div");
__builder3.AddAttribute(981, "class", "media-library-confirm");
__builder3.AddAttribute(982, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(983);
__builder3.AddComponentParameter(984, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Subtitle1));
// The message fragment is cached in removeAllSourcesMessageContent on first use. It formats the
// count when it renders, so the cached instance still shows the current SourceCount.
__builder3.AddAttribute(985, "ChildContent", removeAllSourcesMessageContent ??= new global::Microsoft.AspNetCore.Components.RenderFragment(RenderRemoveAllSourcesMessage));
__builder3.CloseComponent();
__builder3.AddMarkupContent(987, "\n                ");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxTypography>(988);
__builder3.AddComponentParameter(989, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.TypographyVariant>(BrinoRex.Blazor.Components.TypographyVariant.Body1));
__builder3.AddComponentParameter(990, "Class", "media-library-muted");
// The hint text comes from Owner.RenderRemoveReferenceHint, wrapped anew on each render.
__builder3.AddAttribute(991, "ChildContent", new global::Microsoft.AspNetCore.Components.RenderFragment(Owner.RenderRemoveReferenceHint));
__builder3.CloseComponent();
__builder3.AddMarkupContent(993, "\n                ");
__builder3.OpenElement(994, "div");
__builder3.AddAttribute(995, "class", "media-library-dialog-actions");
__builder3.AddAttribute(996, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxButton>(997);
__builder3.AddComponentParameter(998, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Secondary));
// This button only cancels. It calls model.CancelRemoveAllSources, the same path as dismissing the
// dialog.
__builder3.AddComponentParameter(999, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new global::System.Action(model.CancelRemoveAllSources))));
__builder3.AddAttribute(1000, "ChildContent", new RenderFragment(Owner.RenderKeepReferencesText));
__builder3.CloseComponent();
__builder3.AddMarkupContent(1002, "\n                    ");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxButton>(1003);
__builder3.AddComponentParameter(1004, "Appearance", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ButtonAppearance>(BrinoRex.Blazor.Components.ButtonAppearance.Primary));
__builder3.AddComponentParameter(1005, "IconStart", "trash");
// ConfirmRemoveAllSourcesAsync is wrapped as Func<Task>, so the EventCallback awaits the returned
// task rather than discarding it.
__builder3.AddComponentParameter(1006, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(Owner, new global::System.Func<global::System.Threading.Tasks.Task>(model.ConfirmRemoveAllSourcesAsync))));
__builder3.AddAttribute(1007, "ChildContent", new RenderFragment(Owner.RenderConfirmRemoveAllReferencesText));
__builder3.CloseComponent();
__builder3.CloseElement();
__builder3.CloseElement();
}
/// <summary>
/// Fills the localized template with model.SourceCount through string.Format. For example, a
/// template "Remove {0} sources?" with SourceCount 3 gives "Remove 3 sources?". The template should
/// use only the {0} placeholder, since string.Format gets a single argument here.
/// </summary>
internal void RenderRemoveAllSourcesMessage(RenderTreeBuilder __builder4) {
__builder4.AddContent(986, string.Format(Owner.L["MediaLibrary.Source.RemoveAllConfirm.Message"], model.SourceCount));
}
/// <summary>
/// As with the other open-changed handlers, only a close (open = false) acts, calling
/// CloseItemProperties.
/// </summary>
internal void HandleItemPropertiesOpenChanged(bool open) {
if (!open) {
model.CloseItemProperties();
}
}
/// <summary>
/// A close reported by the player dialog calls CloseItemPlayer; an open report leaves the model
/// untouched.
/// </summary>
internal void HandleItemPlayerOpenChanged(bool open) {
if (!open) {
model.CloseItemPlayer();
}
}
/// <summary>
/// Prints model.ItemTextPreviewError as text content at sequence 1353. AddContent encodes the
/// string rather than treating it as markup.
/// </summary>
internal void RenderItemTextPreviewError(RenderTreeBuilder __builder4) {
__builder4.AddContent(1353, model.ItemTextPreviewError);
}
}
        private sealed partial class RenderScope
{
/// <summary>
/// Queue counts captured for this render. RenderPageLayout reads QueuedCount, RunningCount,
/// ReadyCount and Entries.Count from it, so it must be assigned before that call.
/// </summary>
public MediaLibraryPreviewQueueSnapshot previewQueueSnapshot;
/// <summary>
/// The fields from here through playerItem are public slots holding values for the current render;
/// RenderPageLayout itself reads only previewQueueSnapshot and Page.
/// </summary>
public MediaLibrarySourceSummary sourceSummary;
public MediaLibrarySourceSummary removeSummary;
public MediaLibraryItem item;
public MediaLibraryPlaybackDescriptor playback;
public MediaLibraryItem playerItem;
/// <summary>
/// Link back to the page state. RenderPageLayout reads Page.model, Page.Owner and the fragment
/// caches through it, so it must be set before rendering.
/// </summary>
public MediaLibrary.PageScope Page;
/// <summary>
/// Renders the page root and the dock layout. Workspace and child content come from fragments
/// cached on Page.
/// </summary>
internal void RenderPageLayout(RenderTreeBuilder __builder3) {
__builder3.OpenElement(47, "section");
__builder3.AddAttribute(48, "class", "media-library-page");
__builder3.AddAttribute(49, "data-media-library-page", "true");
// The data attributes write the model and queue counters onto the root section as attribute
// values, so each render exposes the current numbers in the DOM.
__builder3.AddAttribute(50, "data-media-library-visible-items-version", Page.model.VisibleItemsVersion);
__builder3.AddAttribute(51, "data-media-library-favorite-count", Page.model.FavoriteItemCount);
__builder3.AddAttribute(52, "data-media-library-preview-queued-count", previewQueueSnapshot.QueuedCount);
__builder3.AddAttribute(53, "data-media-library-preview-running-count", previewQueueSnapshot.RunningCount);
__builder3.AddAttribute(54, "data-media-library-preview-ready-count", previewQueueSnapshot.ReadyCount);
// Entries.Count is the number of entries in the snapshot. It is kept separate from the queued,
// running and ready counters.
__builder3.AddAttribute(55, "data-media-library-preview-entry-count", previewQueueSnapshot.Entries.Count);
__builder3.AddAttribute(56, "data-media-library-preview-result-count", Page.model.PreviewResultCount);
__builder3.AddAttribute(57, "brinorex-media-library");
__builder3.OpenElement(58, "div");
__builder3.AddAttribute(59, "class", "media-library-dock-host");
__builder3.AddAttribute(60, "brinorex-media-library");
__builder3.OpenComponent<BrinoRex.Blazor.Components.SxDockLayout>(61);
__builder3.AddComponentParameter(62, "Class", "media-library-dock");
__builder3.AddComponentParameter(63, "Id", "media-library-dock-layout");
// The CSS clamp keeps the left pane between 18rem and 22rem and prefers 28% of the viewport width.
// Example with 16px per rem: a 1000px viewport gives 28vw = 280px, below 18rem = 288px, so the
// pane is 288px. A 1400px viewport gives 392px, which is between 288px and 352px only if clamped,
// so the pane is capped at 352px.
__builder3.AddComponentParameter(64, "LeftSize", "clamp(18rem, 28vw, 22rem)");
__builder3.AddComponentParameter(65, "AreaGapSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<BrinoRex.Blazor.Components.ControlSize>(BrinoRex.Blazor.Components.ControlSize.Medium));
__builder3.AddComponentParameter(66, "ResizerBarVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
__builder3.AddComponentParameter(67, "ShowResizerHandleWhenInactive", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
// The area flags are nullable bools; here they are all given explicit values, leaving only the
// left area shown beside the workspace.
__builder3.AddComponentParameter(68, "LeftAreaVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>(true));
__builder3.AddComponentParameter(69, "RightAreaVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>(false));
__builder3.AddComponentParameter(70, "BottomAreaVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>(false));
__builder3.AddComponentParameter(71, "TopAreaVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool?>(false));
__builder3.AddComponentParameter(72, "StatusBarVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
// PersistState asks the dock to keep its layout state, and StorageKey is the name passed for it.
// Altering this string changes the name the dock uses.
__builder3.AddComponentParameter(73, "StorageKey", "brinorex.media-library.dock.v1");
__builder3.AddComponentParameter(74, "PersistState", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
// The workspace fragment is created once and cached in Page.workspaceContent, so the dock layout
// gets the same delegate on every render.
__builder3.AddAttribute(75, "WorkspaceContent", Page.workspaceContent ??= new RenderFragment(Page.Owner.RenderMain));
// Sequence 326 follows the numbers used inside the workspace fragment. Keep it distinct from
// every other sequence in this builder. The child-content fragment is cached the same way, in
// Page.controlPanelContent.
__builder3.AddAttribute(326, "ChildContent", Page.controlPanelContent ??= new RenderFragment(Page.RenderControlPanel));
__builder3.CloseComponent();
__builder3.CloseElement();
__builder3.CloseElement();
}
        }
    }
}
