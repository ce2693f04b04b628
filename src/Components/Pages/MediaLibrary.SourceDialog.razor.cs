/*
 * Builds the dialog for adding or editing a media library source as a render fragment that reads
 * from and writes to Model. Each input shows a Model property as its Value and writes changes back
 * through a ValueChanged callback, so all dialog state lives in Model and every render redraws
 * from it. Model.NewSourceKind decides which field groups appear: cloud drive adds provider and
 * connect controls, demo swaps the path row for a fixture marker, network share adds a provider
 * text field, and removable folder shows its stable key once one is set. The action row passes
 * control to Model.AddSourceAsync or Model.CloseAddSourceEditor, and a separate callback closes
 * the type filter editor when its modal reports being closed.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

public partial class MediaLibrary : ComponentBase, IAsyncDisposable {
    /// <summary>Rendert den Quellen-Dialog als markup.</summary>
    protected RenderFragment RenderSourceDialog() {
        // The lambda runs on every render of the dialog. The integer passed first to each builder
        // call is a Blazor sequence number used to diff renders, so each call site keeps its own
        // fixed, ascending value. The conditional blocks below use their own ranges, so switching
        // the source kind does not shift the numbers of the fields around them.
        return __builder3 => {
            // Outer dialog container, closed by the final CloseElement at the end of the lambda;
            // every Open call inside must be matched by a Close call in the same branch.
            __builder3.OpenElement(484, "div");
            __builder3.AddAttribute(485, "class", "media-library-source-dialog");
            // Model.SourceEditorTitle gives the container its accessible name, so screen readers
            // announce the same title the dialog shows.
            __builder3.AddAttribute(486, "aria-label", Model.SourceEditorTitle);
            // The two-argument AddAttribute overload adds the attribute with no value (boolean
            // true), and each element in this fragment carries it.
            __builder3.AddAttribute(487, "brinorex-media-library");
            __builder3.OpenComponent<SxTypography>(488);
            __builder3.AddComponentParameter(489, "Variant", BrinoRex.Blazor.Components.TypographyVariant.Body2);
            __builder3.AddComponentParameter(490, "Class", "media-library-muted");
            __builder3.AddAttribute(491, "ChildContent", (RenderFragment)(__builder4 => {
                // The resource key is built from the enum name, so the kind CloudDrive looks up
                // "MediaLibrary.Source.Help.CloudDrive"; every MediaLibrarySourceKind value needs
                // a matching localized entry.
                __builder4.AddContent(492, L[$"MediaLibrary.Source.Help.{Model.NewSourceKind}"]);
            }));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(493, "\n\n                ");
            // First grid row, holding name, kind and the enabled switch; it is closed before the
            // kind-dependent blocks start.
            __builder3.OpenElement(494, "div");
            __builder3.AddAttribute(495, "class", "media-library-source-dialog-grid");
            __builder3.AddAttribute(496, "brinorex-media-library");
            __builder3.OpenComponent<SxInput>(497);
            __builder3.AddComponentParameter(498, "Value", Model.NewSourceName);
            // A null value from the input is stored as an empty string, so NewSourceName never
            // becomes null through this field.
            __builder3.AddComponentParameter(499, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => Model.NewSourceName = value ?? ""));
            __builder3.AddComponentParameter(500, "Label", L["MediaLibrary.Source.Name"]);
            __builder3.AddComponentParameter(501, "Placeholder", L["MediaLibrary.Source.NamePlaceholder"]);
            __builder3.AddComponentParameter(502, "AriaLabel", L["MediaLibrary.Source.Name"]);
            __builder3.AddComponentParameter(503, "Compact", true);
            __builder3.AddComponentParameter(504, "AiAssistEnabled", false);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(505, "\n\n                    ");
            __builder3.OpenComponent<SxSelect<MediaLibrarySourceKind>>(506);
            // The options come from the static MediaLibraryPageModel.SourceKindOptions, and the
            // label and icon selectors below turn each enum value into display text and an icon
            // name.
            __builder3.AddComponentParameter(507, "Items", MediaLibraryPageModel.SourceKindOptions);
            __builder3.AddComponentParameter(508, "Value", Model.NewSourceKind);
            // The kind is changed through Model.SetNewSourceKind and not by plain assignment, so
            // whatever the model does on a kind change is finished before the re-render that picks
            // which blocks below to show.
            __builder3.AddComponentParameter(509, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MediaLibrarySourceKind>(this, Model.SetNewSourceKind));
            __builder3.AddComponentParameter(510, "Label", L["MediaLibrary.Source.Kind"]);
            __builder3.AddComponentParameter(511, "LabelSelector", (Func<MediaLibrarySourceKind, string>)Model.GetSourceKindLabel);
            __builder3.AddComponentParameter(512, "IconSelector", (Func<MediaLibrarySourceKind, string>)Model.GetSourceKindIcon);
            __builder3.AddComponentParameter(513, "AriaLabel", L["MediaLibrary.Source.Kind"]);
            // With clearing turned off, a kind is always selected, which the kind checks further
            // down depend on.
            __builder3.AddComponentParameter(514, "AllowClear", false);
            __builder3.AddComponentParameter(515, "Compact", true);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(516, "\n\n                    ");
            __builder3.OpenElement(517, "div");
            __builder3.AddAttribute(518, "class", "media-library-source-enabled");
            __builder3.AddAttribute(519, "brinorex-media-library");
            __builder3.OpenComponent<SxSwitch>(520);
            __builder3.AddComponentParameter(521, "Value", Model.NewSourceEnabled);
            // The switch writes straight into Model.NewSourceEnabled; no other logic runs on
            // toggle.
            __builder3.AddComponentParameter(522, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, value => Model.NewSourceEnabled = value));
            __builder3.AddComponentParameter(523, "Label", L["MediaLibrary.Source.Enabled"]);
            __builder3.AddComponentParameter(524, "AriaLabel", L["MediaLibrary.Source.Enabled"]);
            __builder3.CloseComponent();
            __builder3.CloseElement();
            __builder3.CloseElement();
            // Cloud drive sources get a provider picker, a root path inside the provider, and
            // their own Browse and Connect buttons.
            if (Model.NewSourceKind == MediaLibrarySourceKind.CloudDrive) {
                __builder3.OpenElement(525, "div");
                __builder3.AddAttribute(526, "class", "media-library-source-dialog-grid");
                __builder3.AddAttribute(527, "brinorex-media-library");
                __builder3.OpenComponent<SxSelect<string>>(528);
                __builder3.AddComponentParameter(529, "Items", MediaLibraryPageModel.CloudProviderOptions);
                __builder3.AddComponentParameter(530, "Value", Model.NewSourceProviderId);
                // Provider changes go through Model.SetNewSourceProviderId so the model can react
                // to the new provider and not just store it.
                __builder3.AddComponentParameter(531, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Model.SetNewSourceProviderId));
                __builder3.AddComponentParameter(532, "Label", L["MediaLibrary.Source.Provider"]);
                __builder3.AddComponentParameter(533, "LabelSelector", (Func<string, string>)Model.GetCloudProviderLabel);
                __builder3.AddComponentParameter(534, "IconSelector", (Func<string, string>)Model.GetCloudProviderIcon);
                __builder3.AddComponentParameter(535, "AriaLabel", L["MediaLibrary.Source.Provider"]);
                __builder3.AddComponentParameter(536, "AllowClear", false);
                __builder3.AddComponentParameter(537, "Compact", true);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(538, "\n\n                        ");
                __builder3.OpenComponent<SxInput>(539);
                __builder3.AddComponentParameter(540, "Value", Model.NewSourceProviderRootRelativePath);
                // As with the name, a cleared input is stored as an empty string and never as
                // null.
                __builder3.AddComponentParameter(541, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => Model.NewSourceProviderRootRelativePath = value ?? ""));
                __builder3.AddComponentParameter(542, "Label", L["MediaLibrary.Source.Cloud.Root"]);
                __builder3.AddComponentParameter(543, "Placeholder", L["MediaLibrary.Source.Cloud.RootPlaceholder"]);
                __builder3.AddComponentParameter(544, "AriaLabel", L["MediaLibrary.Source.Cloud.Root"]);
                __builder3.AddComponentParameter(545, "Compact", true);
                __builder3.AddComponentParameter(546, "AiAssistEnabled", false);
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.OpenElement(547, "div");
                __builder3.AddAttribute(548, "class", "media-library-dialog-actions");
                __builder3.AddAttribute(549, "brinorex-media-library");
                __builder3.OpenComponent<SxButton>(550);
                __builder3.AddComponentParameter(551, "Appearance", BrinoRex.Blazor.Components.ButtonAppearance.Outline);
                __builder3.AddComponentParameter(552, "IconStart", "folder-open");
                // For cloud drives the Browse button sits in this action row, and the path row
                // below leaves out its own copy. It is disabled whenever Model.CanBrowseFolders is
                // false.
                __builder3.AddComponentParameter(553, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Model.BrowseSourceLocationAsync));
                __builder3.AddComponentParameter(554, "Disabled", !Model.CanBrowseFolders);
                __builder3.AddAttribute(555, "ChildContent", (RenderFragment)(__builder4 => {
                    __builder4.AddContent(556, L["MediaLibrary.Folder.Browse"]);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(557, "\n                        ");
                __builder3.OpenComponent<SxButton>(558);
                __builder3.AddComponentParameter(559, "Appearance", BrinoRex.Blazor.Components.ButtonAppearance.Outline);
                __builder3.AddComponentParameter(560, "IconStart", "cloud-arrow-up");
                // The lambda reads Model.NewSourceProviderId when clicked, not when rendered, so
                // it connects whichever provider is selected at that moment.
                __builder3.AddComponentParameter(561, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => Model.ConnectCloudProviderAsync(Model.NewSourceProviderId)));
                __builder3.AddComponentParameter(562, "Disabled", !Model.CanConnectCloudProviders);
                __builder3.AddAttribute(563, "ChildContent", (RenderFragment)(__builder4 => {
                    __builder4.AddContent(564, L["MediaLibrary.Source.Cloud.Connect"]);
                }));
                __builder3.CloseComponent();
                // The Connected badge depends only on a non-blank access key; an empty or
                // whitespace-only key counts as not connected.
                if (!string.IsNullOrWhiteSpace(Model.NewSourceProviderAccessKey)) {
                    __builder3.OpenComponent<SxBadge>(565);
                    __builder3.AddComponentParameter(566, "Appearance", BrinoRex.Blazor.Components.BadgeAppearance.Tint);
                    __builder3.AddAttribute(567, "ChildContent", (RenderFragment)(__builder4 => {
                        __builder4.AddContent(568, L["MediaLibrary.Source.Cloud.Connected"]);
                    }));
                    __builder3.CloseComponent();
                }
                __builder3.CloseElement();
            }
            // Demo sources have no location to enter, so they show a fixture marker; every other
            // kind gets the path row.
            if (Model.NewSourceKind == MediaLibrarySourceKind.Demo) {
                __builder3.OpenElement(569, "div");
                __builder3.AddAttribute(570, "class", "media-library-source-identity");
                // The data attribute marks the fixture element in the markup with the literal
                // value "true".
                __builder3.AddAttribute(571, "data-media-library-source-fixture", "true");
                __builder3.AddAttribute(572, "brinorex-media-library");
                __builder3.OpenComponent<SxIcon>(573);
                __builder3.AddComponentParameter(574, "Name", "flask");
                __builder3.AddComponentParameter(575, "Size", BrinoRex.Blazor.Components.IconSize.Small);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(576, "\n                        ");
                __builder3.OpenElement(577, "span");
                __builder3.AddAttribute(578, "brinorex-media-library");
                __builder3.AddContent(579, L["MediaLibrary.Source.Fixture"]);
                __builder3.CloseElement();
                __builder3.CloseElement();
            } else {
                __builder3.OpenElement(580, "div");
                __builder3.AddAttribute(581, "class", "media-library-path-row");
                __builder3.AddAttribute(582, "brinorex-media-library");
                __builder3.OpenComponent<SxInput>(583);
                __builder3.AddComponentParameter(584, "Value", Model.NewSourceLocation);
                // A null from the path input is stored as an empty string in
                // Model.NewSourceLocation.
                __builder3.AddComponentParameter(585, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => Model.NewSourceLocation = value ?? ""));
                __builder3.AddComponentParameter(586, "Label", L["MediaLibrary.Source.Path"]);
                __builder3.AddComponentParameter(587, "Placeholder", L["MediaLibrary.Source.PathPlaceholder"]);
                __builder3.AddComponentParameter(588, "AriaLabel", L["MediaLibrary.Source.Path"]);
                __builder3.AddComponentParameter(589, "Compact", true);
                __builder3.AddComponentParameter(590, "AiAssistEnabled", false);
                __builder3.CloseComponent();
                // This branch never runs for Demo. For CloudDrive it leaves out the Browse button
                // because the cloud action row above already shows one, so only the other kinds
                // get Browse next to the path field.
                if (Model.NewSourceKind != MediaLibrarySourceKind.CloudDrive) {
                    __builder3.OpenComponent<SxButton>(591);
                    __builder3.AddComponentParameter(592, "Appearance", BrinoRex.Blazor.Components.ButtonAppearance.Outline);
                    __builder3.AddComponentParameter(593, "IconStart", "folder-open");
                    __builder3.AddComponentParameter(594, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Model.BrowseSourceLocationAsync));
                    __builder3.AddComponentParameter(595, "Disabled", !Model.CanBrowseFolders);
                    __builder3.AddAttribute(596, "ChildContent", (RenderFragment)(__builder4 => {
                        __builder4.AddContent(597, L["MediaLibrary.Folder.Browse"]);
                    }));
                    __builder3.CloseComponent();
                }
                __builder3.CloseElement();
            }
            // Network shares reuse Model.NewSourceProviderId as a free text field, while cloud
            // drives fill the same property from the fixed CloudProviderOptions list.
            if (Model.NewSourceKind == MediaLibrarySourceKind.NetworkShare) {
                __builder3.OpenComponent<SxInput>(598);
                __builder3.AddComponentParameter(599, "Value", Model.NewSourceProviderId);
                __builder3.AddComponentParameter(600, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => Model.NewSourceProviderId = value ?? ""));
                __builder3.AddComponentParameter(601, "Label", L["MediaLibrary.Source.Provider"]);
                __builder3.AddComponentParameter(602, "Placeholder", L["MediaLibrary.Source.ProviderPlaceholder"]);
                __builder3.AddComponentParameter(603, "AriaLabel", L["MediaLibrary.Source.Provider"]);
                __builder3.AddComponentParameter(604, "Compact", true);
                __builder3.AddComponentParameter(605, "AiAssistEnabled", false);
                __builder3.CloseComponent();
            }
            // The stable key is shown only for removable folders and only once the model holds a
            // non-blank key; until then the row is left out.
            if (Model.NewSourceKind == MediaLibrarySourceKind.RemovableFolder && !string.IsNullOrWhiteSpace(Model.NewSourceStableSourceKey)) {
                __builder3.OpenElement(606, "div");
                __builder3.AddAttribute(607, "class", "media-library-source-identity");
                __builder3.AddAttribute(608, "brinorex-media-library");
                __builder3.OpenComponent<SxIcon>(609);
                __builder3.AddComponentParameter(610, "Name", "fingerprint");
                __builder3.AddComponentParameter(611, "Size", BrinoRex.Blazor.Components.IconSize.Small);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(612, "\n                        ");
                __builder3.OpenElement(613, "span");
                __builder3.AddAttribute(614, "brinorex-media-library");
                // The key is rendered as is, without localization.
                __builder3.AddContent(615, Model.NewSourceStableSourceKey);
                __builder3.CloseElement();
                __builder3.CloseElement();
            }
            // Shows the kind-specific help text a second time, this time after the kind-dependent
            // fields.
            __builder3.OpenComponent<SxTypography>(616);
            __builder3.AddComponentParameter(617, "Variant", BrinoRex.Blazor.Components.TypographyVariant.Body2);
            __builder3.AddComponentParameter(618, "Class", "media-library-muted");
            __builder3.AddAttribute(619, "ChildContent", (RenderFragment)(__builder4 => {
                __builder4.AddContent(620, L[$"MediaLibrary.Source.Help.{Model.NewSourceKind}"]);
            }));
            __builder3.CloseComponent();
            // When folder browsing is unavailable, this text explains that paths must be typed by
            // hand; demo sources are skipped because they have no path field.
            if (!Model.CanBrowseFolders && Model.NewSourceKind != MediaLibrarySourceKind.Demo) {
                __builder3.OpenComponent<SxTypography>(621);
                __builder3.AddComponentParameter(622, "Variant", BrinoRex.Blazor.Components.TypographyVariant.Body2);
                __builder3.AddComponentParameter(623, "Class", "media-library-muted");
                __builder3.AddAttribute(624, "ChildContent", (RenderFragment)(__builder4 => {
                    __builder4.AddContent(625, L["MediaLibrary.Source.ManualPathHelp"]);
                }));
                __builder3.CloseComponent();
            }
            // Model.AddSourceError is shown verbatim, styled as an error, and only when it holds
            // non-blank text.
            if (!string.IsNullOrWhiteSpace(Model.AddSourceError)) {
                __builder3.OpenComponent<SxTypography>(626);
                __builder3.AddComponentParameter(627, "Variant", BrinoRex.Blazor.Components.TypographyVariant.Body2);
                __builder3.AddComponentParameter(628, "Class", "media-library-error");
                __builder3.AddAttribute(629, "ChildContent", (RenderFragment)(__builder4 => {
                    __builder4.AddContent(630, Model.AddSourceError);
                }));
                __builder3.CloseComponent();
            }
            __builder3.OpenElement(631, "div");
            __builder3.AddAttribute(632, "class", "media-library-form-actions");
            __builder3.AddAttribute(633, "brinorex-media-library");
            __builder3.OpenComponent<SxButton>(634);
            __builder3.AddComponentParameter(635, "Appearance", BrinoRex.Blazor.Components.ButtonAppearance.Primary);
            __builder3.AddComponentParameter(636, "IconStart", "folder-plus");
            __builder3.AddComponentParameter(637, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Model.AddSourceAsync));
            // The submit button is disabled while Model.IsLoading is true, which stops a second
            // submit from starting while a load is running.
            __builder3.AddComponentParameter(638, "Disabled", Model.IsLoading);
            __builder3.AddAttribute(639, "ChildContent", (RenderFragment)(__builder4 => {
                // The button text comes from Model.SourceEditorActionText, not from a fixed
                // resource key, so the model decides the wording.
                __builder4.AddContent(640, Model.SourceEditorActionText);
            }));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(641, "\n                    ");
            __builder3.OpenComponent<SxButton>(642);
            __builder3.AddComponentParameter(643, "Appearance", BrinoRex.Blazor.Components.ButtonAppearance.Subtle);
            // Cancel calls Model.CloseAddSourceEditor and stays enabled even while Model.IsLoading
            // is true.
            __builder3.AddComponentParameter(644, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Model.CloseAddSourceEditor));
            __builder3.AddAttribute(645, "ChildContent", (RenderFragment)(__builder4 => {
                __builder4.AddContent(646, L["Common.Cancel"]);
            }));
            __builder3.CloseComponent();
            __builder3.CloseElement();
            __builder3.CloseElement();
        };
    }

    /// <summary>Schliesst den Typfilter-Editor, sobald das Modal geschlossen wird.</summary>
    protected EventCallback<bool> FilterEditorOpenChanged => Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, open => {
        // Only a close event (false) is acted on; an open event (true) is ignored, so this
        // callback never opens the filter editor.
        if (!open)
            Model.CloseFilterEditor();
    });
}
