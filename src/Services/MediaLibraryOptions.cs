using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// Settings of the media library service.
/// </summary>
public sealed class MediaLibraryOptions
{
    /// <summary>Sources used while the user has stored none.</summary>
    public List<MediaLibrarySource> DefaultSources { get; set; } = [];

    /// <summary>Merges the default sources into the stored ones on every load.</summary>
    public bool AlwaysIncludeDefaultSources { get; set; }

    public bool AllowDemoSources { get; set; } = true;

    /// <summary>Items listed by the demo source and files written by the fixture source.</summary>
    public int DemoItemCount { get; set; } = 24;

    public bool IncludeHiddenFiles { get; set; }

    /// <summary>Folder depth a scan descends to; the source root is depth 0.</summary>
    public int MaxTraversalDepth { get; set; } = 8;

    /// <summary>Time one source may take to scan; null, zero or negative means no limit.</summary>
    public TimeSpan? SourceScanTimeout { get; set; }

    /// <summary>Folder of the generated fixture files; a folder under the temp path when unset.</summary>
    public string? FixtureRootPath { get; set; }
}
