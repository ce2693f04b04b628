// Stand-in for the host's Blazor library (BrinoRex.Blazor.*): the component base class, the enums
// and data types the module's components pass to the host components, and the page model base.
// The components in Components/ render plain HTML elements and raise the callbacks they are given.
using Microsoft.AspNetCore.Components;

namespace BrinoRex.Blazor.Components
{
    /// <summary>A component with a CSS class and pass-through attributes.</summary>
    public abstract class SxComponentBase : ComponentBase
    {
        [Parameter] public string? Class { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

        public static string CombineClass(params string?[] classes) =>
            string.Join(' ', classes.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!.Trim()));
    }

    public enum ButtonAppearance { Content, Danger, Ghost, Outline, Primary, Secondary, Subtle, Tertiary }

    public enum ButtonShape { Circular, Pill, Rounded }

    public enum ControlSize { Small, Medium, MD = Medium }

    public enum IconSize { Small, Medium, Large, ExtraLarge, XL = ExtraLarge, Huge }

    public enum TypographyVariant { Body, Body1 = Body, Body2, Caption, Caption2, H6, Small, Subtitle1, Subtitle2 }

    public enum BadgeAppearance { Neutral, Tint, Warning }

    public enum MenuPlacement { Bottom, Below = Bottom }

    public enum MenuAlignment { End }

    public enum SelectBarShape { Default }

    public enum SxPreviewCollectionItemMode { Grid, List }

    public enum SxVirtualCollectionViewMode { Grid, List }

    public enum NavBarSlotZone { Center }

    public enum TextFieldType { Text, Search }

    public enum ObjectFit { Contain }

    public sealed record SxVirtualCollectionItemContext<TItem>(TItem Item, int Index, bool DeferActions);

    public sealed record SxVirtualCollectionVisibleRange(SxVirtualCollectionViewMode ViewMode, int StartIndex, int Count);

    public sealed record SxResponsiveGridVisibleRange(int StartIndex, int Count);
}

namespace BrinoRex.Blazor.Components.SxTree
{
    public sealed class SxTreeItemData
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
        public string? Icon { get; set; }
        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }
        public IReadOnlyDictionary<string, object?>? Attributes { get; set; }
        public object? Data { get; set; }
        public IReadOnlyList<SxTreeItemData> Children { get; set; } = [];
    }
}

namespace BrinoRex.Blazor.Models
{
    public enum TreeItemActionsPlacement { TrailingRow }
}

namespace BrinoRex.Blazor.Presentation
{
    /// <summary>What the host hands a page model when it initialises it.</summary>
    public sealed class SxPresentationModelContext
    {
    }

    /// <summary>
    /// Page model base: initialised once through <see cref="InitializeAsync"/>, tells its page about
    /// changes through <see cref="Changed"/>, and runs its dispose callbacks once.
    /// </summary>
    public abstract class SxPageModel : IAsyncDisposable
    {
        private readonly List<Action> _disposeCallbacks = [];
        private Task? _initialization;

        /// <summary>Raised by NotifyChanged, from whatever thread the model runs on.</summary>
        public event Action? Changed;

        public bool IsDisposed { get; private set; }

        public Task InitializeAsync(CancellationToken cancellationToken = default) =>
            _initialization ??= OnInitializeAsync(new SxPresentationModelContext(), cancellationToken).AsTask();

        public void NotifyChanged() => Changed?.Invoke();

        public void OnDispose(Action callback) => _disposeCallbacks.Add(callback);

        public async ValueTask DisposeAsync()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            await DisposeAsyncCore().ConfigureAwait(false);
            foreach (var callback in _disposeCallbacks)
                callback();
            GC.SuppressFinalize(this);
        }

        protected virtual ValueTask OnInitializeAsync(SxPresentationModelContext context, CancellationToken cancellationToken) =>
            ValueTask.CompletedTask;

        protected virtual ValueTask DisposeAsyncCore() => ValueTask.CompletedTask;
    }
}
