/*
 * Keeps a user's list of media sources as JSON in user preferences, scans each source (local
 * folder, removable volume, network share, cloud drive or a synthetic demo) into classified items,
 * and caches each source's last good listing. GetSourcesAsync reads, cleans and deduplicates the
 * stored list and merges in configured defaults; the add, remove and save methods go through it
 * and SaveSourcesAsync. ScanAsync walks the sources in order, sends each to a per-kind scanner
 * under an optional timeout, falls back to cached listings for sources it cannot read, and saves
 * progress after every source so an interrupted run can resume. GetCachedSnapshotAsync builds a
 * snapshot from the cache alone. The preferences store is the only state shared between calls.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using BrinoRex.App.CloudStorage;
using BrinoRex.Core;
using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.Models;

namespace BrinoRex.Modules.MediaLibrary.Services;

/// <summary>
/// All fields are readonly and set in the constructor, so every call re-reads sources, cache and
/// progress from preferences and sees earlier writes only through that store.
/// </summary>
public sealed class MediaLibraryService : IMediaLibraryService
{
	// Source configuration is user state, so it lives in Core preferences instead of module source files.
	private const string SourcesPreferenceKey = "mediaLibrary.sources.v1";
	/// <summary>
	/// Holds "1" when AlwaysIncludeDefaultSources is on and the user saved an empty list, so
	/// ApplyDefaultSourcePolicy does not add the defaults back after the user removed everything.
	/// </summary>
	private const string DefaultSourcesSuppressedPreferenceKey = "mediaLibrary.defaultSourcesSuppressed.v1";
	/// <summary>
	/// Holds "1" once stored generated-fixture sources have been stripped. AddSourceAsync also sets
	/// it when such a source is added, so the one-time cleanup never removes a source the user
	/// added on purpose.
	/// </summary>
	private const string GeneratedFixtureSourceCleanupPreferenceKey = "mediaLibrary.generatedFixtureSourceCleanup.v1";
	/// <summary>
	/// Stores a MediaLibraryScanCacheDocument: one entry per source, matched by source id and
	/// configuration fingerprint, with the items from its last cacheable Online scan.
	/// </summary>
	private const string ScanCachePreferenceKey = "mediaLibrary.scanCache.v1";
	/// <summary>
	/// Stores a MediaLibraryScanProgressDocument while ScanAsync runs. It is rewritten after each
	/// source and emptied when a run finishes.
	/// </summary>
	private const string ScanProgressPreferenceKey = "mediaLibrary.scanProgress.v1";
	/// <summary>
	/// LoadScanCache accepts stored versions 1 up to this value and stamps them with this value.
	/// Any other version is dropped and the cache starts empty.
	/// </summary>
	private const int ScanCacheVersion = 2;
	/// <summary>
	/// LoadScanProgress accepts only this exact version. Any other version is ignored and the next
	/// scan starts at the first source.
	/// </summary>
	private const int ScanProgressVersion = 1;

	/// <summary>
	/// Web defaults give camelCase names and case-insensitive reading, and enums are written by
	/// name. Sources, cache and progress all use these options, so changing them changes what is
	/// read back from stored preferences.
	/// </summary>
	private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
	{
		WriteIndented = false,
		Converters = { new JsonStringEnumConverter() }
	};
	/// <summary>
	/// Each extension set ignores case and holds entries with a leading dot. TryClassify checks the
	/// sets in the order declared here, so ".ts", which is in both the video and code sets, is
	/// classified as Video.
	/// </summary>
	private static readonly ISet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".mp4", ".m4v", ".mov", ".mkv", ".avi", ".wmv", ".webm", ".mpeg", ".mpg", ".ts", ".vob"
	};
	private static readonly ISet<string> AudioExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".mp3", ".m4a", ".aac", ".flac", ".wav", ".aiff", ".aif", ".ogg", ".opus", ".wma", ".alac"
	};
	/// <summary>
	/// Matched by extension only. The file contents are never inspected, so a mislabelled file is
	/// still listed under this kind.
	/// </summary>
	private static readonly ISet<string> PictureExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".jpg", ".jpeg", ".png", ".gif", ".webp", ".heic", ".heif", ".tif", ".tiff", ".bmp", ".raw", ".dng", ".avif"
	};
	/// <summary>
	/// Office, ebook, comic archive and design file formats all map to the single Document kind.
	/// </summary>
	private static readonly ISet<string> DocumentExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".pdf", ".rtf", ".odt", ".ods", ".odp", ".pages", ".numbers", ".epub", ".mobi", ".azw", ".azw3", ".fb2", ".cbz", ".cbr",
		".doc", ".docx", ".xls", ".xlsx", ".xlsm", ".ppt", ".pptx", ".pps", ".ppsx", ".key", ".psd", ".psb", ".ai", ".eps", ".indd", ".idml", ".xd"
	};
	private static readonly ISet<string> ProjectExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".aep", ".prproj"
	};
	private static readonly ISet<string> DiscImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".iso", ".img", ".dmg", ".toast", ".cue", ".bin", ".mds", ".mdf", ".nrg", ".dvdmedia"
	};
	private static readonly ISet<string> TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".txt", ".md", ".markdown", ".json", ".xml", ".yaml", ".yml", ".csv", ".tsv", ".log"
	};
	/// <summary>
	/// Because the sets are checked in order, an entry that also appears in an earlier set, such as
	/// ".ts", never yields Code.
	/// </summary>
	private static readonly ISet<string> CodeExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".cs", ".razor", ".fs", ".vb", ".js", ".ts", ".tsx", ".jsx", ".css", ".scss", ".html", ".htm", ".sql",
		".py", ".java", ".kt", ".swift", ".go", ".rs", ".cpp", ".c", ".h", ".hpp", ".sh"
	};
	/// <summary>
	/// Unlike unknown extensions, which are skipped, these make TryClassify return true with kind
	/// Other, so the files are listed.
	/// </summary>
	private static readonly ISet<string> OtherMediaExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".assetbin"
	};
	/// <summary>
	/// A local_fs source is dropped by DropLegacyImplicitHomeMediaSources only when all three of
	/// these names are present as sibling folders under the same home-like parent.
	/// </summary>
	private static readonly string[] LegacyImplicitHomeMediaSourceNames = { "Movies", "Music", "Pictures" };

	private readonly IUserPreferences _preferences;
	private readonly MediaLibraryOptions _options;
	private readonly ICloudStorageProviderRegistry? _cloudStorage;
	private readonly IMauiFolderAccessScopeService? _folderAccess;
	/// <summary>
	/// Never null after construction. When no registry is injected it falls back to the built-in
	/// providers, so EnrichItem can always call it.
	/// </summary>
	private readonly IMediaLibraryFileInfoProviderRegistry _fileInfoProviders;

	/// <summary>
	/// Only preferences is required. Missing options fall back to a default MediaLibraryOptions.
	/// Without a cloud registry, provider-backed cloud sources report "Cloud provider is not
	/// registered." Without folder access, physical scans run with no access scope.
	/// </summary>
	public MediaLibraryService(
		IUserPreferences preferences,
		IOptions<MediaLibraryOptions>? options = null,
		ICloudStorageProviderRegistry? cloudStorage = null,
		IMauiFolderAccessScopeService? folderAccess = null,
		IMediaLibraryFileInfoProviderRegistry? fileInfoProviders = null)
	{
		_preferences = preferences;
		_options = options?.Value ?? new MediaLibraryOptions();
		_cloudStorage = cloudStorage;
		_folderAccess = folderAccess;
		_fileInfoProviders = fileInfoProviders ?? new MediaLibraryFileInfoProviderRegistry(MediaLibraryBuiltInFileInfoProviders.CreateDefault());
	}

	/// <summary>
	/// Has no real asynchronous work and returns a completed task. Stored JSON takes priority, and
	/// only a missing, blank, null or corrupt value falls back to the configured defaults.
	/// </summary>
	public Task<IReadOnlyList<MediaLibrarySource>> GetSourcesAsync(CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		var storedSerializedSources = _preferences.Get(SourcesPreferenceKey, "");
		// True whenever a non-blank stored list exists. An empty JSON array "[]" also counts,
		// which is how a saved empty list stays empty.
		var suppressedSerializedSources = !string.IsNullOrWhiteSpace(storedSerializedSources);
		if (suppressedSerializedSources)
		{
			try
			{
				// If the stored JSON is the literal null, the result is null and control falls
				// through to the defaults at the end of the method.
				var storedSources = JsonSerializer.Deserialize<List<MediaLibrarySource>>(storedSerializedSources!, JsonOptions);
				if (storedSources is not null)
				{
					// The order matters. The one-time fixture cleanup runs first, then
					// normalization, then the normalized list is written back, and only then are
					// defaults merged in. The merged defaults are therefore returned but not
					// stored here.
					var restoredSources = RemoveStoredGeneratedFixtureSourcesOnce(storedSources);
					var normalizedSources = NormalizeSources(restoredSources);
					// NormalizeSource gives a blank id a new GUID. Writing the normalized list
					// back keeps that id stable across later reads, and a list already in normal
					// form is not rewritten.
					SaveNormalizedStoredSourcesIfChanged(storedSources, normalizedSources);
					return Task.FromResult(ApplyDefaultSourcePolicy(normalizedSources));
				}
			}
			catch (JsonException)
			{
				// A corrupt user preference should not make the explorer unopenable.
			}
		}

		// This path returns the defaults without storing them and without checking the suppression
		// flag. A saved empty list never reaches it, because its "[]" is stored.
		return Task.FromResult(NormalizeSources(_options.DefaultSources));
	}

	/// <summary>
	/// Persists the normalized form, so duplicates merge and blank fields are cleaned before
	/// storing.
	/// </summary>
	public Task SaveSourcesAsync(IReadOnlyList<MediaLibrarySource> sources, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		var normalized = NormalizeSources(sources);
		// The flag is set only for an empty list when defaults are always included, and cleared
		// otherwise. Saving any non-empty list turns default merging back on.
		SetDefaultSourcesSuppressed(_options.AlwaysIncludeDefaultSources && normalized.Count == 0);
		_preferences.Set(SourcesPreferenceKey, JsonSerializer.Serialize(normalized, JsonOptions));
		return Task.CompletedTask;
	}

	/// <summary>
	/// Reads the current list, defaults included, so saving afterwards also stores any merged
	/// defaults. The normalized source replaces every entry with the same identity and is appended
	/// at the end. The normalized copy is returned so the caller gets the final id.
	/// </summary>
	public async Task<MediaLibrarySource> AddSourceAsync(MediaLibrarySource source, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(source);
		var sources = (await GetSourcesAsync(cancellationToken)).ToList();
		var normalized = NormalizeSource(source);
		// Marking cleanup as done here keeps the next GetSourcesAsync from stripping the fixture
		// source that is being added.
		if (IsGeneratedFixtureSourceIdentity(normalized))
		{
			_preferences.Set(GeneratedFixtureSourceCleanupPreferenceKey, "1");
		}
		// Adding the generated fixture source also removes the current demo source, so the two are
		// not listed together.
		sources.RemoveAll(existing => HasSameSourceIdentity(existing, normalized) ||
			(IsGeneratedFixtureSourceIdentity(normalized) && IsCurrentDemoSourceIdentity(existing)));
		sources.Add(normalized);
		await SaveSourcesAsync(sources, cancellationToken);
		return normalized;
	}

	/// <summary>
	/// Matches the id exactly and by ordinal comparison. When AlwaysIncludeDefaultSources is on and
	/// other sources remain, a removed default source comes back on the next GetSourcesAsync,
	/// because suppression is set only for an empty list.
	/// </summary>
	public async Task RemoveSourceAsync(string sourceId, CancellationToken cancellationToken = default)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(sourceId);
		var sources = (await GetSourcesAsync(cancellationToken)).Where(source => !string.Equals(source.Id, sourceId, StringComparison.Ordinal)).ToList();
		await SaveSourcesAsync(sources, cancellationToken);
	}

	/// <summary>
	/// Saving an empty list sets the suppression flag when defaults are always included, so the
	/// result stays empty.
	/// </summary>
	public Task RemoveAllSourcesAsync(CancellationToken cancellationToken = default) =>
		SaveSourcesAsync(Array.Empty<MediaLibrarySource>(), cancellationToken);

	/// <summary>
	/// Builds a snapshot from the scan cache only, without touching any source. Returns null when
	/// there are no sources or no source has a cache entry, so the caller can wait for ScanAsync
	/// instead.
	/// </summary>
	public async Task<MediaLibrarySnapshot?> GetCachedSnapshotAsync(CancellationToken cancellationToken = default)
	{
		var sources = await GetSourcesAsync(cancellationToken).ConfigureAwait(false);
		if (sources.Count == 0)
		{
			return null;
		}

		var cache = LoadScanCache();
		var now = DateTimeOffset.UtcNow;
		var items = new List<MediaLibraryItem>();
		var summaries = new List<MediaLibrarySourceSummary>();
		var hasAnyCache = false;

		for (var sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var source = sources[sourceIndex];
			var cached = FindCacheEntry(cache, source);
			// No entry for this source. An enabled source is reported as Scanning and a disabled
			// one as Offline, both with no items.
			if (cached is null)
			{
				summaries.Add(BuildSummary(
					source,
					source.Enabled ? MediaLibrarySourceStatus.Scanning : MediaLibrarySourceStatus.Offline,
					Array.Empty<MediaLibraryItem>(),
					source.Enabled ? "Waiting for the first scan to finish." : "Source disabled",
					scanStartedAtUtc: now,
					scanCursor: BuildScanCursor(sourceIndex, sources.Count)));
				continue;
			}

			hasAnyCache = true;
			// Cached items are re-bound to the source's current name, root and token and marked
			// IsCached.
			var cachedItems = BuildCachedItems(source, cached);
			items.AddRange(cachedItems);
			// A disabled source still shows its cached count in offlineCachedItemCount, but the
			// summary's ItemCount and TotalBytes are zero because an empty list is passed.
			summaries.Add(BuildSummary(
				source,
				source.Enabled ? MediaLibrarySourceStatus.Online : MediaLibrarySourceStatus.Offline,
				source.Enabled ? cachedItems : Array.Empty<MediaLibraryItem>(),
				$"Showing cached listing saved at {cached.CachedAtUtc:u}.",
				cached.CachedAtUtc,
				scanStartedAtUtc: now,
				scanCompletedAtUtc: now,
				offlineCachedItemCount: source.Enabled ? 0 : cachedItems.Count,
				scanCursor: BuildScanCursor(sourceIndex, sources.Count),
				resumeState: "Loaded from scan cache while a background refresh continues."));
		}

		// Sources without cache entries alone do not make a useful snapshot.
		if (!hasAnyCache)
		{
			return null;
		}

		// Items from disabled sources were added above and are removed here. The folder tree is
		// then built from the filtered list, so disabled sources get empty trees.
		var enabledSourceIds = sources.Where(source => source.Enabled).Select(source => source.Id).ToHashSet(StringComparer.Ordinal);
		// Items are ordered by the numeric value of the Kind enum, then by name ignoring case in
		// the current culture, the same order ScanAsync uses.
		var filteredItems = items
			.Where(item => enabledSourceIds.Contains(item.SourceId))
			.OrderBy(item => item.Kind)
			.ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
			.ToList();
		return new MediaLibrarySnapshot
		{
			Sources = summaries,
			Items = filteredItems,
			Folders = BuildFolderTree(summaries.Select(summary => summary.Source), filteredItems),
			StartedAtUtc = now,
			CompletedAtUtc = DateTimeOffset.UtcNow
		};
	}

	/// <summary>
	/// Scans sources one by one in list order. It rebuilds already-finished sources from cache when
	/// resuming, writes the cache once at the end, then clears progress. A cancellation throws out
	/// of the loop, leaving the saved progress in place for the next run.
	/// </summary>
	public async Task<MediaLibrarySnapshot> ScanAsync(CancellationToken cancellationToken = default)
	{
		var started = DateTimeOffset.UtcNow;
		var sources = await GetSourcesAsync(cancellationToken);
		var cache = LoadScanCache();
		var progress = LoadScanProgress();
		var sourceListFingerprint = BuildSourceListFingerprint(sources);
		// Progress is used only when it was saved for an identical source list. Example: saved
		// NextSourceIndex 2 with three sources means sources 0 and 1 come from cache and scanning
		// restarts at source 2. The clamp keeps the index in the range 0 to Count.
		var resumeIndex = progress is not null && string.Equals(progress.SourceListFingerprint, sourceListFingerprint, StringComparison.Ordinal)
			? Math.Clamp(progress.NextSourceIndex, 0, sources.Count)
			: 0;
		// Becomes true only when an Online, cacheable result updates the in-memory cache. The
		// cache is not written otherwise.
		var cacheChanged = false;
		// Saved progress never passes a source this run could not read, so a resumed scan reads
		// it again instead of reporting its cached listing as Online.
		var unreadSourceIndex = sources.Count;
		var items = new List<MediaLibraryItem>();
		var summaries = new List<MediaLibrarySourceSummary>();
		for (var sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var source = sources[sourceIndex];
			// Sources before the resume point are rebuilt from the scan cache instead of being
			// rescanned. If a source has no cache entry or has been disabled since, control falls
			// through and it is scanned normally.
			if (sourceIndex < resumeIndex && source.Enabled)
			{
				// Looks for an entry matching both id and fingerprint, or failing that the
				// fingerprint alone.
				var cachedResume = FindCacheEntry(cache, source);
				if (cachedResume is not null)
				{
					var resumedItems = BuildCachedItems(source, cachedResume);
					var resumeStartedAtUtc = DateTimeOffset.UtcNow;
					items.AddRange(resumedItems);
					summaries.Add(BuildSummary(
						source,
						MediaLibrarySourceStatus.Online,
						resumedItems,
						$"Resumed from cached listing saved at {cachedResume.CachedAtUtc:u}.",
						cachedResume.CachedAtUtc,
						scanStartedAtUtc: resumeStartedAtUtc,
						scanCompletedAtUtc: DateTimeOffset.UtcNow,
						scanCursor: BuildScanCursor(sourceIndex, sources.Count),
						resumeState: $"Resumed source {sourceIndex + 1} of {sources.Count} from the last saved scan progress."));
					// Progress is saved after every source, on every path through the loop, so an
					// interruption resumes at the next unfinished source or the first unread one.
					SaveScanProgress(new MediaLibraryScanProgressDocument(
						ScanProgressVersion,
						sourceListFingerprint,
						Math.Min(sourceIndex + 1, unreadSourceIndex),
						DateTimeOffset.UtcNow));
					continue;
				}
			}

			var scanStartedAtUtc = DateTimeOffset.UtcNow;
			// A timeout returns a Scanning result with no items. That takes the fallback path
			// below like an offline source, but without setting lastError.
			var scan = await ScanSourceWithTimeoutAsync(source, cancellationToken).ConfigureAwait(false);
			var scanCompletedAtUtc = DateTimeOffset.UtcNow;
			// Only Online results add live items and can update the cache.
			if (scan.Status == MediaLibrarySourceStatus.Online)
			{
				items.AddRange(scan.Items);
				var summary = BuildSummary(
					scan.Source,
					scan.Status,
					scan.Items,
					scan.Detail,
					scanStartedAtUtc: scanStartedAtUtc,
					scanCompletedAtUtc: scanCompletedAtUtc,
					scanCursor: BuildScanCursor(sourceIndex, sources.Count));
				summaries.Add(summary);

				// Demo results never set Cacheable, so the synthetic listing is never stored in
				// the cache.
				if (scan.Cacheable)
				{
					// Replaces in memory every entry with the same id or the same fingerprint.
					// Nothing is written to preferences until the loop ends.
					cache = UpsertCacheEntry(cache, scan.Source, summary, scan.Items);
					cacheChanged = true;
				}
				// Progress never moves past the first unread source. Example with three sources:
				// source 1 is offline, which makes unreadSourceIndex 1; after source 2 succeeds,
				// NextSourceIndex is Math.Min(3, 1) = 1.
				SaveScanProgress(new MediaLibraryScanProgressDocument(
					ScanProgressVersion,
					sourceListFingerprint,
					Math.Min(sourceIndex + 1, unreadSourceIndex),
					DateTimeOffset.UtcNow));
				continue;
			}

			// Preserve the locally scanned source list/count, but replace unreadable offline or failed source contents
			// with the last successful physical scan until the source comes back or the user intentionally rescans.
			// A disabled source shows nothing, as in the cached snapshot.
			var fallback = FindCacheEntry(cache, scan.Source);
			if (fallback is not null && scan.Source.Enabled)
			{
				var fallbackItems = BuildCachedItems(scan.Source, fallback);
				items.AddRange(fallbackItems);
				summaries.Add(BuildSummary(
					scan.Source,
					scan.Status,
					fallbackItems,
					BuildCachedDetail(scan.Detail, fallback.CachedAtUtc),
					fallback.CachedAtUtc,
					scanStartedAtUtc: scanStartedAtUtc,
					scanCompletedAtUtc: scanCompletedAtUtc,
					offlineCachedItemCount: fallbackItems.Count,
					lastError: scan.Detail,
					scanCursor: BuildScanCursor(sourceIndex, sources.Count),
					resumeState: "Showing cached listing because the current scan could not read this source."));
				// Progress stays at the earliest unread index, so a resumed run reads this source
				// again rather than trusting its cache.
				unreadSourceIndex = Math.Min(unreadSourceIndex, sourceIndex);
				SaveScanProgress(new MediaLibraryScanProgressDocument(
					ScanProgressVersion,
					sourceListFingerprint,
					unreadSourceIndex,
					DateTimeOffset.UtcNow));
				continue;
			}

			// No usable cache, or the source is disabled: the summary carries the scan's own
			// (empty) items. lastError is set only for Offline or Error. A disabled source's
			// "Source disabled" detail therefore becomes its lastError.
			summaries.Add(BuildSummary(
				scan.Source,
				scan.Status,
				scan.Items,
				scan.Detail,
				scanStartedAtUtc: scanStartedAtUtc,
				scanCompletedAtUtc: scanCompletedAtUtc,
				lastError: scan.Status is MediaLibrarySourceStatus.Offline or MediaLibrarySourceStatus.Error ? scan.Detail : null,
				scanCursor: BuildScanCursor(sourceIndex, sources.Count)));
			// Disabled sources end here as well, so saved progress never moves past the first
			// disabled source.
			unreadSourceIndex = Math.Min(unreadSourceIndex, sourceIndex);
			SaveScanProgress(new MediaLibraryScanProgressDocument(
				ScanProgressVersion,
				sourceListFingerprint,
				unreadSourceIndex,
				DateTimeOffset.UtcNow));
		}

		// Runs only after every source has finished. A run cancelled midway stores no new cache
		// entries, and on resume any source without an entry is scanned again.
		if (cacheChanged)
		{
			SaveScanCache(cache);
		}
		// Progress is cleared only on full completion, so the next run starts from the first
		// source.
		ClearScanProgress();

		// No enabled-source filter is needed here. Disabled sources add no items on any path
		// above, unlike in GetCachedSnapshotAsync.
		return new MediaLibrarySnapshot
		{
			Sources = summaries,
			Items = items
				.OrderBy(item => item.Kind)
				.ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
				.ToList(),
			Folders = BuildFolderTree(summaries.Select(summary => summary.Source), items),
			StartedAtUtc = started,
			CompletedAtUtc = DateTimeOffset.UtcNow
		};
	}

	/// <summary>
	/// Runs the scan with no time limit when no positive timeout is configured, and for the demo
	/// and generated-fixture sources, since the latter may first have to create its files.
	/// </summary>
	private async Task<SourceScanResult> ScanSourceWithTimeoutAsync(MediaLibrarySource source, CancellationToken cancellationToken)
	{
		var timeout = _options.SourceScanTimeout;
		if (timeout is null || timeout.Value <= TimeSpan.Zero || source.Kind == MediaLibrarySourceKind.Demo || IsGeneratedFixtureSourceIdentity(source))
		{
			return await ScanSourceAsync(source, cancellationToken).ConfigureAwait(false);
		}

		// A linked source lets both the caller's cancellation and the timeout stop the scan.
		using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		var scanTask = ScanSourceAsync(source, timeoutCts.Token);
		// The delay uses the caller's token. If the caller cancels, the delay finishes first as
		// canceled, and the check below throws instead of reporting a timeout.
		var delayTask = Task.Delay(timeout.Value, cancellationToken);
		// WhenAny does not throw. It only reports which task finished first.
		var completed = await Task.WhenAny(scanTask, delayTask).ConfigureAwait(false);
		if (completed == scanTask)
		{
			// Awaiting the finished task passes on its result, or rethrows its exception.
			return await scanTask.ConfigureAwait(false);
		}

		// Separates a caller cancellation from a plain timeout before the scan is cancelled.
		cancellationToken.ThrowIfCancellationRequested();
		timeoutCts.Cancel();
		// The abandoned scan is not awaited. Watching it in the background stops its eventual
		// exception from going unobserved.
		_ = ObserveCanceledScanAsync(scanTask);
		return new SourceScanResult(
			source,
			MediaLibrarySourceStatus.Scanning,
			Array.Empty<MediaLibraryItem>(),
			$"Scan exceeded {timeout.Value.TotalSeconds:0.#} seconds; cached items are shown when available.");
	}

	/// <summary>
	/// Swallows every exception from a scan abandoned after a timeout. Its result is no longer
	/// wanted.
	/// </summary>
	private static async Task ObserveCanceledScanAsync(Task scanTask)
	{
		try
		{
			await scanTask.ConfigureAwait(false);
		}
		catch (OperationCanceledException)
		{
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sends each source to its scanner by kind. The disabled check comes first, so disabled
	/// sources of any kind never touch storage.
	/// </summary>
	private async Task<SourceScanResult> ScanSourceAsync(MediaLibrarySource source, CancellationToken cancellationToken)
	{
		if (!source.Enabled)
		{
			return new SourceScanResult(source, MediaLibrarySourceStatus.Offline, Array.Empty<MediaLibraryItem>(), "Source disabled");
		}

		if (source.Kind == MediaLibrarySourceKind.Demo)
		{
			// The demo source is synthetic and does not touch the filesystem.
			return new SourceScanResult(source, MediaLibrarySourceStatus.Online, BuildDemoItems(source).Select(EnrichItem).ToList());
		}

		// Each physical kind passes its own unavailable message, which is shown when the resolved
		// root folder does not exist.
		return source.Kind switch
		{
			MediaLibrarySourceKind.LocalFolder => await ScanPhysicalSourceAsync(
				source,
				source.Location,
				"Path is not available.",
				cancellationToken).ConfigureAwait(false),
			MediaLibrarySourceKind.RemovableFolder => await ScanPhysicalSourceAsync(
				source,
				source.Location,
				"Removable volume is not connected.",
				cancellationToken).ConfigureAwait(false),
			MediaLibrarySourceKind.NetworkShare => await ScanNetworkShareSourceAsync(source, cancellationToken).ConfigureAwait(false),
			MediaLibrarySourceKind.CloudDrive => await ScanCloudSourceAsync(source, cancellationToken).ConfigureAwait(false),
			_ => new SourceScanResult(source, MediaLibrarySourceStatus.Error, Array.Empty<MediaLibraryItem>(), "Unknown source type.")
		};
	}

	/// <summary>
	/// Uses the location as is when it is an existing folder or file URI. Otherwise it tries the
	/// /Volumes mount of an smb, afp or nfs share.
	/// </summary>
	private async Task<SourceScanResult> ScanNetworkShareSourceAsync(MediaLibrarySource source, CancellationToken cancellationToken)
	{
		if (!TryResolveNetworkSharePath(source.Location, out var scanRoot))
		{
			return new SourceScanResult(
				source,
				MediaLibrarySourceStatus.Offline,
				Array.Empty<MediaLibraryItem>(),
				"Network share is not mounted or reachable.");
		}

		return await ScanPhysicalSourceAsync(
			source,
			scanRoot,
			"Network share is not mounted or reachable.",
			cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Tries a local folder first. Only locations that are absolute non-file URIs, and not existing
	/// folders, go to the registered cloud provider.
	/// </summary>
	private async Task<SourceScanResult> ScanCloudSourceAsync(MediaLibrarySource source, CancellationToken cancellationToken)
	{
		// Any location that is not an absolute URI counts as physical here even if it is missing,
		// and the physical scan then reports it Offline with the cloud message.
		if (TryResolvePhysicalCloudScanRoot(source.Location, out var scanRoot))
		{
			return await ScanPhysicalSourceAsync(
				source,
				scanRoot,
				"Cloud folder is not available locally.",
				cancellationToken).ConfigureAwait(false);
		}

		var providerId = NormalizeProviderId(source.ProviderId);
		// iCloud has no provider path here. Without a local folder it is always reported Offline.
		if (string.Equals(providerId, "icloud_drive", StringComparison.Ordinal))
		{
			return new SourceScanResult(
				source,
				MediaLibrarySourceStatus.Offline,
				Array.Empty<MediaLibraryItem>(),
				"iCloud Drive requires a picked local folder before it can be scanned.");
		}

		var provider = _cloudStorage?.GetProvider(providerId);
		if (provider is null)
		{
			return new SourceScanResult(source, MediaLibrarySourceStatus.Error, Array.Empty<MediaLibraryItem>(), "Cloud provider is not registered.");
		}

		// The access key is preferred over the account name. The chosen value is used as the
		// account in both the location and the enumeration call.
		var account = NullIfWhiteSpace(source.ProviderAccessKey) ?? NullIfWhiteSpace(source.ProviderAccount);
		if (string.IsNullOrWhiteSpace(account))
		{
			return new SourceScanResult(source, MediaLibrarySourceStatus.Offline, Array.Empty<MediaLibraryItem>(), "Cloud account is not connected.");
		}

		try
		{
			var location = new CloudStorageLocation(
				providerId,
				account,
				ResolveCloudRootRelativePath(source),
				source.StableSourceKey);
			var cloudItems = new List<MediaLibraryItem>();
			// Enumeration depth uses the same MaxTraversalDepth as local scans.
			await foreach (var file in provider
				.EnumerateFilesAsync(location, new CloudStorageEnumerationOptions(_options.MaxTraversalDepth), account, cancellationToken)
				.ConfigureAwait(false))
			{
				// BuildCloudItem returns null for unclassified extensions, so those files are
				// skipped.
				var item = BuildCloudItem(source, providerId, file);
				if (item is not null)
				{
					cloudItems.Add(EnrichItem(item));
				}
			}

			return new SourceScanResult(source, MediaLibrarySourceStatus.Online, cloudItems, Cacheable: true);
		}
		catch (Exception ex) when (ex is HttpRequestException or IOException or UnauthorizedAccessException or System.Security.SecurityException)
		{
			return new SourceScanResult(source, MediaLibrarySourceStatus.Error, Array.Empty<MediaLibraryItem>(), ex.Message);
		}
	}

	/// <summary>
	/// Shared by local, removable, network-share and local cloud folders. scanRoot is the resolved
	/// path and may differ from source.Location.
	/// </summary>
	private async Task<SourceScanResult> ScanPhysicalSourceAsync(
		MediaLibrarySource source,
		string scanRoot,
		string unavailableDetail,
		CancellationToken cancellationToken)
	{
		// Runs before the existence check so a generated fixture root can be created and filled on
		// its first scan.
		EnsureGeneratedFixtureSourceFiles(source, scanRoot, cancellationToken);
		// The access scope lasts until the method returns, after the awaited Task.Run, so the
		// whole walk runs inside it.
		using var folderAccess = _folderAccess?.Enter(new MauiFolderAccessTarget(scanRoot, source.AccessToken));

		if (!Directory.Exists(scanRoot))
		{
			return new SourceScanResult(
				source,
				MediaLibrarySourceStatus.Offline,
				Array.Empty<MediaLibraryItem>(),
				unavailableDetail);
		}

		try
		{
			// The synchronous directory walk runs on the thread pool so the caller's thread is not
			// blocked.
			var items = await Task.Run(
				() => ScanLocalSource(source, cancellationToken, scanRoot),
				cancellationToken).ConfigureAwait(false);
			return new SourceScanResult(source, MediaLibrarySourceStatus.Online, items, Cacheable: true);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
		{
			return new SourceScanResult(source, MediaLibrarySourceStatus.Error, Array.Empty<MediaLibraryItem>(), ex.Message);
		}
	}

	/// <summary>
	/// Fills the generated fixture root only when the source is marked as a fixture and has the
	/// generated identity, and only while the root holds no files at all.
	/// </summary>
	private void EnsureGeneratedFixtureSourceFiles(MediaLibrarySource source, string scanRoot, CancellationToken cancellationToken)
	{
		if (!source.IsFixture || !IsGeneratedFixtureSourceIdentity(source))
		{
			return;
		}

		if (GeneratedFixtureRootAlreadyHasFiles(scanRoot))
		{
			return;
		}

		MediaLibraryFixtureSourceFactory.EnsureFixtureFiles(scanRoot, _options.DemoItemCount, cancellationToken);
	}

	private static bool GeneratedFixtureRootAlreadyHasFiles(string scanRoot)
	{
		try
		{
			// Any file at any depth counts. Any() stops the recursive enumeration at the first
			// file found.
			return Directory.Exists(scanRoot) && Directory.EnumerateFiles(scanRoot, "*", SearchOption.AllDirectories).Any();
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// An unreadable root counts as empty, so fixture generation is attempted.
			return false;
		}
	}

	/// <summary>
	/// Public classification by extension, with or without a leading dot and in any case. Example:
	/// "MP4" becomes ".MP4" and matches Video. A blank extension gives Other and false. An unknown
	/// extension also gives Other but returns false, which callers use to skip the file.
	/// </summary>
	public static bool TryClassify(string extension, out MediaLibraryKind kind)
	{
		if (string.IsNullOrWhiteSpace(extension))
		{
			kind = MediaLibraryKind.Other;
			return false;
		}

		var normalized = extension.StartsWith('.') ? extension : "." + extension;
		if (VideoExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Video;
			return true;
		}
		if (AudioExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Audio;
			return true;
		}
		if (PictureExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Picture;
			return true;
		}
		if (DocumentExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Document;
			return true;
		}
		if (ProjectExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Project;
			return true;
		}
		if (DiscImageExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.DiscImage;
			return true;
		}
		if (TextExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Text;
			return true;
		}
		if (CodeExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Code;
			return true;
		}
		if (OtherMediaExtensions.Contains(normalized))
		{
			kind = MediaLibraryKind.Other;
			return true;
		}

		kind = MediaLibraryKind.Other;
		return false;
	}

	/// <summary>
	/// Walks folders depth first with an explicit stack, starting at depth 0. Files are listed in
	/// every folder popped, but subfolders are pushed only below MaxTraversalDepth. Example with a
	/// maximum of 2: files at depths 0, 1 and 2 are listed, and nothing deeper is visited.
	/// </summary>
	private IReadOnlyList<MediaLibraryItem> ScanLocalSource(MediaLibrarySource source, CancellationToken cancellationToken, string? scanRoot = null)
	{
		// Uses an absolute root so the relative paths and SourceRootPath are consistent.
		var root = Path.GetFullPath(scanRoot ?? source.Location);
		var items = new List<MediaLibraryItem>();
		var folders = new Stack<(string Path, int Depth)>();
		folders.Push((root, 0));

		while (folders.Count > 0)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var (folder, depth) = folders.Pop();

			foreach (var file in EnumerateFilesSafe(folder))
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Files are hidden by name only, meaning a leading dot. Folders also have their
				// Hidden attribute checked.
				if (!_options.IncludeHiddenFiles && IsHiddenByName(file))
				{
					continue;
				}

				var extension = Path.GetExtension(file);
				if (!TryClassify(extension, out var kind))
				{
					continue;
				}

				var fileInfo = new FileInfo(file);
				var relativePath = GetRelativePath(root, file);
				// Example: source id "abc" and file root/Movies/a.mp4 give Id "abc:Movies/a.mp4",
				// FolderPath "Movies", Name "a" and Extension "MP4".
				var item = new MediaLibraryItem
				{
					Id = source.Id + ":" + NormalizeSeparators(relativePath),
					SourceId = source.Id,
					SourceName = source.Name,
					SourceRootPath = root,
					SourceAccessToken = source.AccessToken,
					Name = Path.GetFileNameWithoutExtension(file),
					RelativePath = NormalizeSeparators(relativePath),
					FullPath = file,
					FolderPath = NormalizeSeparators(Path.GetDirectoryName(relativePath) ?? ""),
					Extension = extension.TrimStart('.').ToUpperInvariant(),
					Kind = kind,
					SizeBytes = fileInfo.Exists ? fileInfo.Length : 0,
					CreatedAtUtc = fileInfo.Exists ? fileInfo.CreationTimeUtc : DateTimeOffset.MinValue,
					ModifiedAtUtc = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTimeOffset.MinValue,
					IsCached = false
				};
				items.Add(EnrichItem(item));
			}

			// Files of a folder at the maximum depth are listed, but its subfolders are not
			// queued.
			if (depth >= _options.MaxTraversalDepth)
			{
				continue;
			}

			// Reversing before pushing makes the stack pop subfolders in enumeration order.
			foreach (var directory in EnumerateDirectoriesSafe(folder).Reverse())
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (!_options.IncludeHiddenFiles && IsHidden(directory))
				{
					continue;
				}

				folders.Push((directory, depth + 1));
			}
		}

		return items;
	}

	/// <summary>
	/// Returns nothing for a folder whose enumeration cannot be started because of IO or access
	/// errors, so one bad folder does not fail the scan.
	/// </summary>
	private static IEnumerable<string> EnumerateFilesSafe(string folder)
	{
		try
		{
			return Directory.EnumerateFiles(folder);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return Array.Empty<string>();
		}
	}

	private static IEnumerable<string> EnumerateDirectoriesSafe(string folder)
	{
		try
		{
			// Links and junctions are not followed. A folder whose attributes cannot be read is
			// treated as a reparse point and skipped as well.
			return Directory.EnumerateDirectories(folder).Where(directory => !IsReparsePoint(directory));
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return Array.Empty<string>();
		}
	}

	private static bool IsHidden(string path)
	{
		try
		{
			return IsHiddenByName(path) || File.GetAttributes(path).HasFlag(FileAttributes.Hidden);
		}
		catch
		{
			// If attributes cannot be read, the folder counts as visible and is still traversed,
			// unless IsReparsePoint skips it.
			return false;
		}
	}

	private static bool IsHiddenByName(string path) =>
		Path.GetFileName(path).StartsWith(".", StringComparison.Ordinal);

	private static bool IsReparsePoint(string path)
	{
		try
		{
			return File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint);
		}
		catch
		{
			// Failing to read attributes returns true, so an unreadable folder is left out of
			// traversal.
			return true;
		}
	}

	private static string GetRelativePath(string root, string path)
	{
		try
		{
			return Path.GetRelativePath(root, path);
		}
		catch
		{
			// If no relative path can be computed, the bare file name is used, which places the
			// item at the source root.
			return Path.GetFileName(path);
		}
	}

	/// <summary>
	/// Maps both platform separators to '/' so ids, folder paths and tree keys are the same on
	/// every OS.
	/// </summary>
	private static string NormalizeSeparators(string path) =>
		path.Replace(Path.DirectorySeparatorChar, '/').Replace(Path.AltDirectorySeparatorChar, '/');

	/// <summary>
	/// ItemCount and TotalBytes come from the items passed in, so callers pass an empty list to
	/// report a source with no visible items. lastScannedAtUtc defaults to the current time.
	/// </summary>
	private static MediaLibrarySourceSummary BuildSummary(
		MediaLibrarySource source,
		MediaLibrarySourceStatus status,
		IReadOnlyList<MediaLibraryItem> items,
		string? detail = null,
		DateTimeOffset? lastScannedAtUtc = null,
		DateTimeOffset? scanStartedAtUtc = null,
		DateTimeOffset? scanCompletedAtUtc = null,
		int offlineCachedItemCount = 0,
		string? lastError = null,
		string? scanCursor = null,
		string? resumeState = null) =>
		new()
		{
			Source = source,
			Status = status,
			ItemCount = items.Count,
			TotalBytes = items.Sum(item => item.SizeBytes),
			LastScanStartedAtUtc = scanStartedAtUtc,
			LastScanCompletedAtUtc = scanCompletedAtUtc,
			LastScannedAtUtc = lastScannedAtUtc ?? DateTimeOffset.UtcNow,
			OfflineCachedItemCount = offlineCachedItemCount,
			LastError = lastError,
			ScanCursor = scanCursor,
			ResumeState = resumeState,
			Detail = detail
		};

	/// <summary>
	/// A one-based position for display. Example: index 0 of 3 gives "1/3".
	/// </summary>
	private static string BuildScanCursor(int sourceIndex, int sourceCount) =>
		sourceCount > 0 ? $"{sourceIndex + 1}/{sourceCount}" : "0/0";

	/// <summary>
	/// Builds an item from a provider file entry. Both date fields are set from LastModifiedAt. The
	/// display name falls back from the provider name to the path's file name, then to the relative
	/// path itself.
	/// </summary>
	private static MediaLibraryItem? BuildCloudItem(MediaLibrarySource source, string providerId, CloudStorageFile file)
	{
		var relativePath = NormalizeSeparators(file.RelativePath);
		var extension = Path.GetExtension(relativePath);
		if (!TryClassify(extension, out var kind))
		{
			return null;
		}

		var displayName = string.IsNullOrWhiteSpace(file.Name) ? Path.GetFileNameWithoutExtension(relativePath) : Path.GetFileNameWithoutExtension(file.Name);
		return new MediaLibraryItem
		{
			Id = source.Id + ":" + NormalizeSeparators(relativePath),
			SourceId = source.Id,
			SourceName = source.Name,
			Name = string.IsNullOrWhiteSpace(displayName) ? relativePath : displayName,
			RelativePath = relativePath,
			FullPath = BuildCloudFullPath(source, providerId, relativePath),
			FolderPath = NormalizeSeparators(Path.GetDirectoryName(relativePath) ?? ""),
			Extension = extension.TrimStart('.').ToUpperInvariant(),
			ProviderItemId = file.Id,
			Kind = kind,
			SizeBytes = file.Size,
			CreatedAtUtc = file.LastModifiedAt,
			ModifiedAtUtc = file.LastModifiedAt,
			IsVirtual = true,
			IsCached = false
		};
	}

	private static string BuildCloudFullPath(MediaLibrarySource source, string providerId, string relativePath)
	{
		var account = NullIfWhiteSpace(source.ProviderAccount) ?? NullIfWhiteSpace(source.ProviderAccessKey) ?? "default";
		return $"cloud://{providerId}/{Uri.EscapeDataString(account)}/{NormalizeSeparators(relativePath)}";
	}

	/// <summary>
	/// Eleven fixed items, one or more per kind, come first. Generated items then top the list up
	/// to DemoItemCount. Because targetCount is never below 11, the fixed items are always present.
	/// </summary>
	private IReadOnlyList<MediaLibraryItem> BuildDemoItems(MediaLibrarySource source)
	{
		var now = DateTimeOffset.UtcNow;
		var items = new List<MediaLibraryItem>
		{
			DemoItem(source, "Grand Canyon", "Pictures/Trips/Southwest/Grand Canyon.jpg", MediaLibraryKind.Picture, 8_200_000, now.AddDays(-2)),
			DemoItem(source, "City Walk", "Movies/Documentaries/City Walk.mov", MediaLibraryKind.Video, 860_000_000, now.AddDays(-9)),
			DemoItem(source, "Studio Session", "Music/Sessions/Studio Session.mp3", MediaLibraryKind.Audio, 74_000_000, now.AddDays(-4)),
			DemoItem(source, "Portfolio", "Documents/PDF/Portfolio.pdf", MediaLibraryKind.Document, 3_400_000, now.AddDays(-6)),
			DemoItem(source, "Quarterly Deck", "Documents/Decks/Quarterly Deck.pptx", MediaLibraryKind.Document, 18_400_000, now.AddDays(-15)),
			DemoItem(source, "Novel", "Books/Ebooks/Novel.epub", MediaLibraryKind.Document, 1_900_000, now.AddDays(-23)),
			DemoItem(source, "Archive", "Archives/Disc Images/Archive.iso", MediaLibraryKind.DiscImage, 4_600_000_000, now.AddDays(-68)),
			DemoItem(source, "Readme", "Documents/Notes/Readme.md", MediaLibraryKind.Text, 42_000, now.AddDays(-1)),
			DemoItem(source, "Component", "Source/Components/Component.razor", MediaLibraryKind.Code, 64_000, now.AddDays(-3)),
			DemoItem(source, "Trailer Edit", "Projects/Video/Trailer Edit.prproj", MediaLibraryKind.Project, 9_200_000, now.AddDays(-21)),
			DemoItem(source, "Unknown", "Inbox/Unknown.assetbin", MediaLibraryKind.Other, 580_000, now.AddDays(-8))
		};
		var targetCount = Math.Max(items.Count, _options.DemoItemCount);
		AddGeneratedDemoItems(source, items, targetCount, now);
		return items.Take(targetCount).ToList();
	}

	/// <summary>
	/// Fills the remaining count kind by kind, each up to its cap: 1,000 pictures, then 600 videos,
	/// and so on. The last call gives Other whatever is left. Example: DemoItemCount 1500 leaves
	/// 1489 to fill, which gives 1000 pictures and 489 videos.
	/// </summary>
	private static void AddGeneratedDemoItems(
		MediaLibrarySource source,
		List<MediaLibraryItem> items,
		int targetCount,
		DateTimeOffset now)
	{
		var remaining = Math.Max(0, targetCount - items.Count);
		if (remaining == 0)
		{
			return;
		}

		AddGeneratedKind(source, items, ref remaining, 1_000, MediaLibraryKind.Picture, "Pictures/Library", "Travel Frame", "jpg", 4_200_000, now);
		AddGeneratedKind(source, items, ref remaining, 600, MediaLibraryKind.Video, "Movies/Clips", "Video Clip", "mp4", 420_000_000, now);
		AddGeneratedKind(source, items, ref remaining, 600, MediaLibraryKind.Audio, "Music/Albums", "Audio Track", "mp3", 9_400_000, now);
		AddGeneratedKind(source, items, ref remaining, 350, MediaLibraryKind.Document, "Documents/PDF", "Document Brief", "pdf", 1_800_000, now);
		AddGeneratedKind(source, items, ref remaining, 160, MediaLibraryKind.Document, "Documents/Decks", "Slide Deck", "pptx", 12_800_000, now);
		AddGeneratedKind(source, items, ref remaining, 120, MediaLibraryKind.Text, "Documents/Notes", "Markdown Note", "md", 36_000, now);
		AddGeneratedKind(source, items, ref remaining, 120, MediaLibraryKind.Code, "Source/Samples", "Source File", "razor", 52_000, now);
		AddGeneratedKind(source, items, ref remaining, 40, MediaLibraryKind.DiscImage, "Archives/Disc Images", "Disc Image", "iso", 3_200_000_000, now);
		AddGeneratedKind(source, items, ref remaining, 20, MediaLibraryKind.Project, "Projects/Video", "Project Timeline", "prproj", 8_800_000, now);
		// Passing remaining as the requested count makes Other take all that is left, so remaining
		// ends at zero.
		AddGeneratedKind(source, items, ref remaining, remaining, MediaLibraryKind.Other, "Inbox/Unknown", "Unknown Asset", "assetbin", 480_000, now);
	}

	/// <summary>
	/// Adds up to requestedCount items of one kind and subtracts the number added from remaining
	/// through the ref parameter.
	/// </summary>
	private static void AddGeneratedKind(
		MediaLibrarySource source,
		List<MediaLibraryItem> items,
		ref int remaining,
		int requestedCount,
		MediaLibraryKind kind,
		string folderRoot,
		string namePrefix,
		string extension,
		long baseSize,
		DateTimeOffset now)
	{
		var count = Math.Min(remaining, requestedCount);
		for (var index = 1; index <= count; index++)
		{
			// Four items go in each collection folder. Example: index 5 gives collection 2, so the
			// path is "Pictures/Library/Collection 002/Travel Frame 0005.jpg".
			var collection = ((index - 1) / 4) + 1;
			var folder = $"{folderRoot}/Collection {collection:000}";
			var name = $"{namePrefix} {index:0000}";
			var relativePath = $"{folder}/{name}.{extension}";
			items.Add(DemoItem(
				source,
				name,
				relativePath,
				kind,
				baseSize + (index * 1_337L),
				now.AddDays(-(index % 180))));
		}

		remaining -= count;
	}

	/// <summary>
	/// Demo paths already use '/', so Id and FullPath are joined directly. IsVirtual marks items
	/// that have no real file.
	/// </summary>
	private static MediaLibraryItem DemoItem(MediaLibrarySource source, string name, string relativePath, MediaLibraryKind kind, long sizeBytes, DateTimeOffset modifiedAtUtc) =>
		new()
		{
			Id = source.Id + ":" + relativePath,
			SourceId = source.Id,
			SourceName = source.Name,
			Name = name,
			RelativePath = relativePath,
			FullPath = source.Location + "/" + relativePath,
			FolderPath = NormalizeSeparators(Path.GetDirectoryName(relativePath) ?? ""),
			Extension = Path.GetExtension(relativePath).TrimStart('.').ToUpperInvariant(),
			Kind = kind,
			SizeBytes = sizeBytes,
			CreatedAtUtc = modifiedAtUtc,
			ModifiedAtUtc = modifiedAtUtc,
			IsVirtual = true
		};

	/// <summary>
	/// Always returns a usable document. A blank value, corrupt JSON, null or an unsupported
	/// version all give an empty cache at the current version.
	/// </summary>
	private MediaLibraryScanCacheDocument LoadScanCache()
	{
		var serialized = _preferences.Get(ScanCachePreferenceKey, "");
		if (string.IsNullOrWhiteSpace(serialized))
		{
			return new MediaLibraryScanCacheDocument(ScanCacheVersion, Array.Empty<MediaLibrarySourceCacheEntry>());
		}

		try
		{
			var cache = JsonSerializer.Deserialize<MediaLibraryScanCacheDocument>(serialized, JsonOptions);
			// Older supported versions keep their entries. Only the Version field is raised to the
			// current value.
			return cache?.Version is >= 1 and <= ScanCacheVersion
				? cache with { Version = ScanCacheVersion }
				: new MediaLibraryScanCacheDocument(ScanCacheVersion, Array.Empty<MediaLibrarySourceCacheEntry>());
		}
		catch (JsonException)
		{
			return new MediaLibraryScanCacheDocument(ScanCacheVersion, Array.Empty<MediaLibrarySourceCacheEntry>());
		}
	}

	private void SaveScanCache(MediaLibraryScanCacheDocument cache)
	{
		_preferences.Set(ScanCachePreferenceKey, JsonSerializer.Serialize(cache, JsonOptions));
	}

	private MediaLibraryScanProgressDocument? LoadScanProgress()
	{
		var serialized = _preferences.Get(ScanProgressPreferenceKey, "");
		if (string.IsNullOrWhiteSpace(serialized))
		{
			return null;
		}

		try
		{
			var progress = JsonSerializer.Deserialize<MediaLibraryScanProgressDocument>(serialized, JsonOptions);
			// Any version other than the current one means no progress.
			return progress?.Version == ScanProgressVersion ? progress : null;
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private void SaveScanProgress(MediaLibraryScanProgressDocument progress)
	{
		_preferences.Set(ScanProgressPreferenceKey, JsonSerializer.Serialize(progress, JsonOptions));
	}

	private void ClearScanProgress()
	{
		// An empty string makes LoadScanProgress return null.
		_preferences.Set(ScanProgressPreferenceKey, "");
	}

	/// <summary>
	/// Removes every entry sharing the source's id or its fingerprint, then appends a fresh one.
	/// This keeps at most one entry per id. Items are stored with IsCached false, and
	/// BuildCachedItems sets it to true when they are read back.
	/// </summary>
	private static MediaLibraryScanCacheDocument UpsertCacheEntry(
		MediaLibraryScanCacheDocument cache,
		MediaLibrarySource source,
		MediaLibrarySourceSummary summary,
		IReadOnlyList<MediaLibraryItem> items)
	{
		var fingerprint = BuildSourceFingerprint(source);
		var sources = cache.Sources
			.Where(entry => !string.Equals(entry.SourceId, source.Id, StringComparison.Ordinal) &&
				!string.Equals(entry.SourceFingerprint, fingerprint, StringComparison.Ordinal))
			.ToList();
		sources.Add(new MediaLibrarySourceCacheEntry(
			source.Id,
			fingerprint,
			DateTimeOffset.UtcNow,
			items.Select(item => item with { IsCached = false }).ToList(),
			summary));
		return cache with { Sources = sources };
	}

	/// <summary>
	/// Prefers an entry matching both id and fingerprint. Otherwise it takes any entry with the
	/// same fingerprint, such as a source re-added under a new id. An entry with the same id but a
	/// changed configuration is never used.
	/// </summary>
	private static MediaLibrarySourceCacheEntry? FindCacheEntry(MediaLibraryScanCacheDocument cache, MediaLibrarySource source)
	{
		var fingerprint = BuildSourceFingerprint(source);
		return cache.Sources.FirstOrDefault(entry =>
			string.Equals(entry.SourceId, source.Id, StringComparison.Ordinal) &&
			string.Equals(entry.SourceFingerprint, fingerprint, StringComparison.Ordinal))
			?? cache.Sources.FirstOrDefault(entry =>
				string.Equals(entry.SourceFingerprint, fingerprint, StringComparison.Ordinal));
	}

	/// <summary>
	/// Re-binds cached items to the source's current id, name, resolved root and access token. Item
	/// ids and paths stay as they were cached.
	/// </summary>
	private IReadOnlyList<MediaLibraryItem> BuildCachedItems(MediaLibrarySource source, MediaLibrarySourceCacheEntry cache) =>
		cache.Items.Select(item => item with
		{
			SourceId = source.Id,
			SourceName = source.Name,
			SourceRootPath = ResolveSourceRootPath(source.Location),
			SourceAccessToken = source.AccessToken,
			IsCached = true
		}).ToList();

	/// <summary>
	/// The provider's result is layered over the item. The icon is replaced only when non-blank,
	/// MIME type and duration only when non-null, and capabilities always. Dates are filled only
	/// where the item holds the MinValue placeholder.
	/// </summary>
	private MediaLibraryItem EnrichItem(MediaLibraryItem item)
	{
		var providerInfo = _fileInfoProviders.GetFileInfo(item);
		var enriched = item with
		{
			FileInfoProviderId = providerInfo.ProviderId,
			PreviewIcon = string.IsNullOrWhiteSpace(providerInfo.Icon) ? item.PreviewIcon : providerInfo.Icon,
			MimeType = providerInfo.MimeType ?? item.MimeType,
			Capabilities = providerInfo.Capabilities,
			Duration = providerInfo.Duration ?? item.Duration,
			CreatedAtUtc = item.CreatedAtUtc == DateTimeOffset.MinValue && providerInfo.CreatedAtUtc is not null ? providerInfo.CreatedAtUtc.Value : item.CreatedAtUtc,
			ModifiedAtUtc = item.ModifiedAtUtc == DateTimeOffset.MinValue && providerInfo.ModifiedAtUtc is not null ? providerInfo.ModifiedAtUtc.Value : item.ModifiedAtUtc
		};
		return enriched;
	}

	/// <summary>
	/// Appends the cache sentence after the scan detail, or uses it alone when the detail is blank.
	/// </summary>
	private static string BuildCachedDetail(string? detail, DateTimeOffset cachedAtUtc)
	{
		var cacheDetail = $"Showing cached listing from {cachedAtUtc:u}.";
		return string.IsNullOrWhiteSpace(detail) ? cacheDetail : detail + " " + cacheDetail;
	}

	/// <summary>
	/// Builds one root node per source in summary order, each holding only that source's items.
	/// </summary>
	private static IReadOnlyList<MediaLibraryFolderNode> BuildFolderTree(
		IEnumerable<MediaLibrarySource> sources,
		IReadOnlyList<MediaLibraryItem> items)
	{
		return sources
			.Select(source =>
			{
				var sourceItems = items.Where(item => string.Equals(item.SourceId, source.Id, StringComparison.Ordinal)).ToList();
				return BuildSourceFolderNode(source, sourceItems);
			})
			.ToList();
	}

	/// <summary>
	/// Items with no folder count at the root. Every other item adds 1 to its own folder's
	/// ItemCount and to the TotalItemCount of each ancestor segment. Example: one item in "A" and
	/// one in "A/B" give A own 1, total 2, and A/B own 1, total 1. Keys ignore case, and the first
	/// spelling seen names the node.
	/// </summary>
	private static MediaLibraryFolderNode BuildSourceFolderNode(
		MediaLibrarySource source,
		IReadOnlyList<MediaLibraryItem> sourceItems)
	{
		var candidates = new Dictionary<string, FolderCandidate>(StringComparer.OrdinalIgnoreCase);
		var ownCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		var totalCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		var sourceRootItemCount = 0;

		foreach (var item in sourceItems)
		{
			if (string.IsNullOrWhiteSpace(item.FolderPath))
			{
				sourceRootItemCount++;
				continue;
			}

			ownCounts[item.FolderPath] = ownCounts.GetValueOrDefault(item.FolderPath) + 1;
			foreach (var folder in ExpandFolderSegments(item.SourceId, item.FolderPath))
			{
				candidates.TryAdd(folder.Path, folder);
				totalCounts[folder.Path] = totalCounts.GetValueOrDefault(folder.Path) + 1;
			}
		}

		// Groups folders by parent path, with top-level folders under "". Each group is sorted by
		// name ignoring case in the current culture.
		var childrenByParent = candidates.Values
			.GroupBy(folder => folder.ParentPath, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(
				group => group.Key,
				group => (IReadOnlyList<FolderCandidate>)group.OrderBy(folder => folder.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
				StringComparer.OrdinalIgnoreCase);
		var children = BuildFolderChildren(source.Id, "", childrenByParent, ownCounts, totalCounts);
		return new MediaLibraryFolderNode
		{
			Id = "source:" + source.Id,
			SourceId = source.Id,
			Name = source.Name,
			Path = "",
			ItemCount = sourceRootItemCount,
			TotalItemCount = sourceItems.Count,
			Children = children
		};
	}

	/// <summary>
	/// Builds child nodes recursively from the parent-path lookup. A path with no children ends the
	/// recursion with an empty list.
	/// </summary>
	private static IReadOnlyList<MediaLibraryFolderNode> BuildFolderChildren(
		string sourceId,
		string parentPath,
		IReadOnlyDictionary<string, IReadOnlyList<FolderCandidate>> childrenByParent,
		IReadOnlyDictionary<string, int> ownCounts,
		IReadOnlyDictionary<string, int> totalCounts)
	{
		if (!childrenByParent.TryGetValue(parentPath, out var children))
		{
			return Array.Empty<MediaLibraryFolderNode>();
		}

		return children.Select(folder => new MediaLibraryFolderNode
		{
			Id = "folder:" + sourceId + ":" + folder.Path,
			SourceId = sourceId,
			Name = folder.Name,
			Path = folder.Path,
			ItemCount = ownCounts.GetValueOrDefault(folder.Path),
			TotalItemCount = totalCounts.GetValueOrDefault(folder.Path),
			Children = BuildFolderChildren(sourceId, folder.Path, childrenByParent, ownCounts, totalCounts)
		}).ToList();
	}

	private sealed record FolderCandidate(string SourceId, string Name, string Path, string ParentPath);

	/// <summary>
	/// Yields every ancestor prefix with its parent. Example: "A/B/C" yields A (parent ""), A/B
	/// (parent A) and A/B/C (parent A/B). Empty segments are dropped, so "A//B" behaves like "A/B".
	/// </summary>
	private static IEnumerable<FolderCandidate> ExpandFolderSegments(string sourceId, string folderPath)
	{
		var parts = folderPath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		var path = "";
		foreach (var part in parts)
		{
			var parent = path;
			path = string.IsNullOrWhiteSpace(path) ? part : path + "/" + part;
			yield return new FolderCandidate(sourceId, part, path, parent);
		}
	}

	/// <summary>
	/// Cacheable defaults to false. Only successful physical and provider-backed cloud scans set
	/// it, so demo listings and timed-out scans never reach the cache.
	/// </summary>
	private sealed record SourceScanResult(
		MediaLibrarySource Source,
		MediaLibrarySourceStatus Status,
		IReadOnlyList<MediaLibraryItem> Items,
		string? Detail = null,
		bool Cacheable = false);

	/// <summary>
	/// Merges the configured defaults into the stored list. Each default replaces all stored
	/// sources with its identity and takes the position of the first of them, or is appended when
	/// none match. Example: [X, D', Y], where D' shares D's identity, becomes [X, D, Y], and the
	/// configured default wins over the stored copy.
	/// </summary>
	private IReadOnlyList<MediaLibrarySource> ApplyDefaultSourcePolicy(IEnumerable<MediaLibrarySource> sources)
	{
		var normalized = NormalizeSources(sources);
		// Nothing is merged when defaults are not forced, none are configured, or the user saved
		// an empty list.
		if (!_options.AlwaysIncludeDefaultSources || _options.DefaultSources.Count == 0 || AreDefaultSourcesSuppressed())
		{
			return normalized;
		}

		var merged = normalized.ToList();
		foreach (var defaultSource in NormalizeSources(_options.DefaultSources))
		{
			var existingIndex = -1;
			// Walking backwards lets RemoveAt run without shifting the indexes still to be
			// visited. existingIndex ends at the lowest matching position.
			for (var index = merged.Count - 1; index >= 0; index--)
			{
				if (HasSameSourceIdentity(merged[index], defaultSource))
				{
					existingIndex = index;
					merged.RemoveAt(index);
				}
			}

			if (existingIndex < 0 || existingIndex > merged.Count)
			{
				merged.Add(defaultSource);
				continue;
			}

			merged.Insert(existingIndex, defaultSource);
		}

		// Normalizing again removes any duplicates introduced by the merge.
		return NormalizeSources(merged);
	}

	private bool AreDefaultSourcesSuppressed() =>
		string.Equals(_preferences.Get(DefaultSourcesSuppressedPreferenceKey, ""), "1", StringComparison.Ordinal);

	/// <summary>
	/// Strips generated fixture sources from the stored list only once. The flag is set before the
	/// stripped list is returned, and GetSourcesAsync then stores that list because its serialized
	/// form differs.
	/// </summary>
	private IReadOnlyList<MediaLibrarySource> RemoveStoredGeneratedFixtureSourcesOnce(IReadOnlyList<MediaLibrarySource> sources)
	{
		if (string.Equals(_preferences.Get(GeneratedFixtureSourceCleanupPreferenceKey, ""), "1", StringComparison.Ordinal))
		{
			return sources;
		}

		_preferences.Set(GeneratedFixtureSourceCleanupPreferenceKey, "1");
		return sources.Where(source => !IsGeneratedFixtureSourceIdentity(source)).ToList();
	}

	private void SetDefaultSourcesSuppressed(bool suppressed)
	{
		_preferences.Set(DefaultSourcesSuppressedPreferenceKey, suppressed ? "1" : "");
	}

	/// <summary>
	/// Compares the two lists by their serialized JSON, so any change in a field counts as a
	/// difference.
	/// </summary>
	private void SaveNormalizedStoredSourcesIfChanged(
		IReadOnlyList<MediaLibrarySource> storedSources,
		IReadOnlyList<MediaLibrarySource> normalizedSources)
	{
		var storedSerialized = JsonSerializer.Serialize(storedSources, JsonOptions);
		var normalizedSerialized = JsonSerializer.Serialize(normalizedSources, JsonOptions);
		if (!string.Equals(storedSerialized, normalizedSerialized, StringComparison.Ordinal))
		{
			_preferences.Set(SourcesPreferenceKey, normalizedSerialized);
		}
	}

	/// <summary>
	/// Treats two sources as the same if their ids match, or their non-blank stable keys match
	/// ignoring case, or their non-blank locations match ignoring case while the kind or provider
	/// also matches. Only the first argument's key and location are checked for blanks. Example:
	/// two local folders "/Media" and "/media" count as one source.
	/// </summary>
	private static bool HasSameSourceIdentity(MediaLibrarySource source, MediaLibrarySource candidate)
	{
		if (string.Equals(source.Id, candidate.Id, StringComparison.Ordinal))
		{
			return true;
		}

		if (!string.IsNullOrWhiteSpace(source.StableSourceKey) &&
			string.Equals(source.StableSourceKey, candidate.StableSourceKey, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		return !string.IsNullOrWhiteSpace(source.Location) &&
			string.Equals(source.Location, candidate.Location, StringComparison.OrdinalIgnoreCase) &&
			(source.Kind == candidate.Kind ||
				string.Equals(source.ProviderId, candidate.ProviderId, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Normalizes each source, drops demo sources that count as implicit, and merges duplicates so
	/// that a later source replaces an earlier one in the earlier one's position. Example: [A1, B,
	/// A2] becomes [A2, B]. The implicit home-media folders are removed last.
	/// </summary>
	private IReadOnlyList<MediaLibrarySource> NormalizeSources(IEnumerable<MediaLibrarySource> sources)
	{
		var normalized = new List<MediaLibrarySource>();
		foreach (var source in sources.Select(NormalizeSource).Where(source => !string.IsNullOrWhiteSpace(source.Id)).Where(source => !IsLegacyImplicitDemoSource(source)))
		{
			var existingIndex = normalized.FindIndex(existing => HasSameSourceIdentity(existing, source));
			if (existingIndex >= 0)
			{
				normalized[existingIndex] = source;
				continue;
			}

			normalized.Add(source);
		}

		return DropLegacyImplicitHomeMediaSources(normalized);
	}

	/// <summary>
	/// Returns a cleaned copy of one source. Fixture demo and generated-fixture sources are
	/// rewritten to their canonical forms, and all other sources only get trimmed, filled-in or
	/// nulled fields.
	/// </summary>
	private MediaLibrarySource NormalizeSource(MediaLibrarySource source)
	{
		var location = source.Location?.Trim() ?? "";
		// A fixture demo source is rebuilt from CreateDemo and keeps only its Enabled flag and
		// creation time from the stored copy.
		if (source.IsFixture && IsCurrentDemoSourceIdentity(source) && !IsLegacySampleSourceIdentity(source) && !IsLegacySampleDisplayName(source.Name))
		{
			return MediaLibrarySource.CreateDemo(MediaLibrarySource.DemoDisplayName) with
			{
				Enabled = source.Enabled,
				CreatedAtUtc = source.CreatedAtUtc
			};
		}

		if (source.IsFixture && IsGeneratedFixtureSourceIdentity(source))
		{
			// The stored location is kept only when both the stable key and the native identifier
			// are already the canonical ones. Otherwise the root is resolved from options.
			location = string.Equals(source.StableSourceKey, MediaLibrarySource.GeneratedFilesStableSourceKey, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(source.NativeIdentifier, MediaLibrarySource.GeneratedFilesNativeIdentifier, StringComparison.OrdinalIgnoreCase)
					? location
					: MediaLibraryFixtureSourceFactory.ResolveRootPath(_options);
			source = source with
			{
				Id = MediaLibrarySource.GeneratedFilesSourceId,
				Kind = MediaLibrarySourceKind.LocalFolder,
				Location = location,
				ProviderId = "local_fs",
				ProviderAccessKey = null,
				AccessToken = null,
				StableSourceKey = MediaLibrarySource.GeneratedFilesStableSourceKey,
				ProviderContainer = null,
				ProviderAccount = null,
				ProviderRootRelativePath = null,
				NativeIdentifier = MediaLibrarySource.GeneratedFilesNativeIdentifier
			};
		}

		// A blank name falls back to the last segment of the location, then to a label chosen by
		// kind.
		var name = string.IsNullOrWhiteSpace(source.Name)
			? BuildDefaultSourceName(source.Kind, location)
			: source.Name.Trim();
		// A blank id gets a new 32-digit GUID in "N" format. Blank optional strings become null.
		// Removable folders get a stable key and native identifier derived from their volume when
		// those are missing.
		return source with
		{
			Id = string.IsNullOrWhiteSpace(source.Id) ? Guid.NewGuid().ToString("N") : source.Id.Trim(),
			Name = name,
			Location = location,
			ProviderId = NormalizeProviderId(source.ProviderId),
			ProviderAccessKey = NullIfWhiteSpace(source.ProviderAccessKey),
			AccessToken = NullIfWhiteSpace(source.AccessToken),
			StableSourceKey = NullIfWhiteSpace(source.StableSourceKey) ?? BuildLocalSourceStableKey(source.Kind, location),
			ProviderContainer = NullIfWhiteSpace(source.ProviderContainer),
			ProviderAccount = NullIfWhiteSpace(source.ProviderAccount),
			ProviderRootRelativePath = NullIfWhiteSpace(source.ProviderRootRelativePath),
			NativeIdentifier = NullIfWhiteSpace(source.NativeIdentifier) ?? BuildNativeIdentifier(source.Kind, location)
		};
	}

	/// <summary>
	/// Drops a demo source when demos are disallowed, when it has the legacy sample identity or
	/// name, or when it has the current demo identity without being marked as a fixture.
	/// </summary>
	private bool IsLegacyImplicitDemoSource(MediaLibrarySource source) =>
		source.Kind == MediaLibrarySourceKind.Demo &&
		(!_options.AllowDemoSources || IsLegacySampleSourceIdentity(source) || IsLegacySampleDisplayName(source.Name) ||
			(!source.IsFixture && IsCurrentDemoSourceIdentity(source)));

	/// <summary>
	/// Groups candidate local sources by parent folder and removes only those groups that hold all
	/// three names. Example: local_fs sources Movies, Music and Pictures under /home/user are all
	/// removed, but Movies and Music alone are kept.
	/// </summary>
	private static IReadOnlyList<MediaLibrarySource> DropLegacyImplicitHomeMediaSources(IReadOnlyList<MediaLibrarySource> sources)
	{
		var legacySourceIds = sources
			.Select(source => new { Source = source, Parent = TryGetLegacyImplicitHomeMediaParent(source, out var parent) ? parent : null })
			.Where(candidate => candidate.Parent is not null)
			.GroupBy(candidate => candidate.Parent!, StringComparer.OrdinalIgnoreCase)
			.Where(group => LegacyImplicitHomeMediaSourceNames.All(name => group.Any(candidate =>
				string.Equals(candidate.Source.Name, name, StringComparison.OrdinalIgnoreCase))))
			.SelectMany(group => group.Select(candidate => candidate.Source.Id))
			.ToHashSet(StringComparer.Ordinal);
		if (legacySourceIds.Count == 0 || !LegacyImplicitHomeMediaSourceNames.All(name =>
			sources.Any(source => legacySourceIds.Contains(source.Id) && string.Equals(source.Name, name, StringComparison.OrdinalIgnoreCase))))
		{
			// Returns the same list unchanged when no complete trio was found.
			return sources;
		}

		return sources.Where(source => !legacySourceIds.Contains(source.Id)).ToList();
	}

	/// <summary>
	/// Accepts only local_fs local folders named Movies, Music or Pictures whose location ends in a
	/// folder of that same name under a home-like parent, and returns that parent.
	/// </summary>
	private static bool TryGetLegacyImplicitHomeMediaParent(MediaLibrarySource source, out string parent)
	{
		parent = "";
		if (source.Kind != MediaLibrarySourceKind.LocalFolder ||
			!string.Equals(source.ProviderId, "local_fs", StringComparison.OrdinalIgnoreCase) ||
			!LegacyImplicitHomeMediaSourceNames.Contains(source.Name, StringComparer.OrdinalIgnoreCase))
		{
			return false;
		}

		var normalized = NormalizeLocalPathForComparison(source.Location);
		var lastSeparator = normalized.LastIndexOf('/');
		// Rejects locations at the filesystem root, such as "/Movies", which has its separator at
		// index 0, and locations with nothing after the last separator.
		if (lastSeparator <= 0 || lastSeparator >= normalized.Length - 1)
		{
			return false;
		}

		var folderName = normalized[(lastSeparator + 1)..];
		if (!string.Equals(folderName, source.Name, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		parent = normalized[..lastSeparator];
		return IsLikelyUserHomeDirectory(parent);
	}

	/// <summary>
	/// Accepts "/Users/name" or "/home/name" with exactly two segments, or a drive-letter path such
	/// as "C:/Users/name" with three segments.
	/// </summary>
	private static bool IsLikelyUserHomeDirectory(string path)
	{
		var parts = NormalizeLocalPathForComparison(path).Split('/', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 2)
		{
			return false;
		}

		return parts.Length == 2 && (string.Equals(parts[0], "Users", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "home", StringComparison.OrdinalIgnoreCase)) ||
			parts.Length == 3 && parts[0].EndsWith(':') && string.Equals(parts[1], "Users", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Gives a comparison form of a path: a file URI becomes its local path, the path is made
	/// absolute when possible, separators become '/', and trailing slashes are trimmed while a bare
	/// "/" is kept.
	/// </summary>
	private static string NormalizeLocalPathForComparison(string path)
	{
		var normalized = path.Trim();
		if (Uri.TryCreate(normalized, UriKind.Absolute, out var uri) &&
			string.Equals(uri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
		{
			normalized = uri.LocalPath;
		}

		try
		{
			normalized = Path.GetFullPath(normalized);
		}
		catch
		{
			// Keep the user's string if cloud/file-provider URI parsing only approximates a local path.
		}

		normalized = NormalizeSeparators(normalized);
		while (normalized.Length > 1 && normalized.EndsWith("/", StringComparison.Ordinal))
		{
			normalized = normalized[..^1];
		}

		return normalized;
	}

	/// <summary>
	/// Like NormalizeLocalPathForComparison, but keeps the platform separators and trailing
	/// slashes. Strings that cannot be made absolute are returned trimmed.
	/// </summary>
	private static string ResolveSourceRootPath(string path)
	{
		var normalized = path.Trim();
		if (Uri.TryCreate(normalized, UriKind.Absolute, out var uri) &&
			string.Equals(uri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
		{
			normalized = uri.LocalPath;
		}

		try
		{
			return Path.GetFullPath(normalized);
		}
		catch
		{
			return normalized;
		}
	}

	/// <summary>
	/// Any one of the three fields matching is enough, and the same holds for the two checks below.
	/// </summary>
	private static bool IsLegacySampleSourceIdentity(MediaLibrarySource source) =>
		string.Equals(source.Id, MediaLibrarySource.LegacySampleSourceId, StringComparison.Ordinal) ||
		string.Equals(source.StableSourceKey, MediaLibrarySource.LegacySampleStableSourceKey, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(source.Location, MediaLibrarySource.LegacySampleLocation, StringComparison.OrdinalIgnoreCase);

	private static bool IsCurrentDemoSourceIdentity(MediaLibrarySource source) =>
		string.Equals(source.Id, MediaLibrarySource.DemoSourceId, StringComparison.Ordinal) ||
		string.Equals(source.StableSourceKey, MediaLibrarySource.DemoStableSourceKey, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(source.Location, MediaLibrarySource.DemoLocation, StringComparison.OrdinalIgnoreCase);

	private static bool IsGeneratedFixtureSourceIdentity(MediaLibrarySource source) =>
		string.Equals(source.Id, MediaLibrarySource.GeneratedFilesSourceId, StringComparison.Ordinal) ||
		string.Equals(source.StableSourceKey, MediaLibrarySource.GeneratedFilesStableSourceKey, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(source.NativeIdentifier, MediaLibrarySource.GeneratedFilesNativeIdentifier, StringComparison.OrdinalIgnoreCase);

	private static bool IsLegacySampleDisplayName(string name) =>
		string.Equals(name.Trim(), MediaLibrarySource.LegacySampleDisplayName, StringComparison.OrdinalIgnoreCase);

	private static string? ResolveCloudRootRelativePath(MediaLibrarySource source)
	{
		if (!string.IsNullOrWhiteSpace(source.ProviderRootRelativePath))
		{
			return NormalizeSeparators(source.ProviderRootRelativePath);
		}

		if (Uri.TryCreate(source.Location, UriKind.Absolute, out var uri))
		{
			if (string.Equals(uri.Scheme, "cloud", StringComparison.OrdinalIgnoreCase) &&
				string.Equals(uri.Host, source.ProviderId, StringComparison.OrdinalIgnoreCase))
			{
				var parts = Uri.UnescapeDataString(uri.AbsolutePath).Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Skip(1);
				var relativePath = NormalizeSeparators(string.Join('/', parts));
				return string.IsNullOrWhiteSpace(relativePath) ? null : relativePath;
			}

			if (string.Equals(uri.Scheme, "cloud", StringComparison.OrdinalIgnoreCase))
			{
				var relativePath = NormalizeSeparators(Uri.UnescapeDataString(uri.AbsolutePath).Trim('/'));
				return string.IsNullOrWhiteSpace(relativePath) ? null : relativePath;
			}
		}

		return Directory.Exists(source.Location) ? null : NullIfWhiteSpace(source.Location);
	}

	/// <summary>
	/// Succeeds for an existing folder given as a plain path or as a file URI. path keeps the input
	/// when nothing resolves.
	/// </summary>
	private static bool TryResolveExistingPhysicalPath(string location, out string path)
	{
		path = location;
		if (string.IsNullOrWhiteSpace(location))
		{
			return false;
		}

		if (Directory.Exists(location))
		{
			return true;
		}

		if (Uri.TryCreate(location, UriKind.Absolute, out var uri) &&
			string.Equals(uri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase) &&
			Directory.Exists(uri.LocalPath))
		{
			path = uri.LocalPath;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true for any non-URI string, and for a file URI as its local path, without checking
	/// that either exists. Other URIs count only if a folder with that exact string exists.
	/// </summary>
	private static bool TryResolvePhysicalCloudScanRoot(string location, out string path)
	{
		path = location;
		if (string.IsNullOrWhiteSpace(location))
		{
			return false;
		}

		if (!Uri.TryCreate(location, UriKind.Absolute, out var uri))
		{
			return true;
		}

		if (string.Equals(uri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
		{
			path = uri.LocalPath;
			return true;
		}

		return Directory.Exists(location);
	}

	private static bool TryResolveNetworkSharePath(string location, out string path)
	{
		if (TryResolveExistingPhysicalPath(location, out path))
		{
			return true;
		}

		if (!Uri.TryCreate(location, UriKind.Absolute, out var uri) || !IsNetworkShareScheme(uri.Scheme))
		{
			return false;
		}

		var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(Uri.UnescapeDataString)
			.ToArray();
		// A URI with no path segments names no share, so it cannot be mapped.
		if (parts.Length == 0)
		{
			return false;
		}

		var shareName = parts[0];
		var remainingPath = Path.Combine(parts.Skip(1).ToArray());
		var mountedPath = string.IsNullOrWhiteSpace(remainingPath)
			? Path.Combine("/Volumes", shareName)
			: Path.Combine("/Volumes", shareName, remainingPath);
		if (Directory.Exists(mountedPath))
		{
			path = mountedPath;
			return true;
		}

		return false;
	}

	private static bool IsNetworkShareScheme(string scheme) =>
		scheme.Equals("smb", StringComparison.OrdinalIgnoreCase) ||
		scheme.Equals("afp", StringComparison.OrdinalIgnoreCase) ||
		scheme.Equals("nfs", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Only removable folders get a derived key. Example: "/Volumes/Card/DCIM" has volume root
	/// "/Volumes/Card" and gives "volume:Card". A root with no name gives "volume:" plus the root
	/// path.
	/// </summary>
	private static string? BuildLocalSourceStableKey(MediaLibrarySourceKind kind, string location)
	{
		if (kind != MediaLibrarySourceKind.RemovableFolder || string.IsNullOrWhiteSpace(location))
		{
			return null;
		}

		var volumeRoot = ResolveVolumeRoot(location);
		if (string.IsNullOrWhiteSpace(volumeRoot))
		{
			return null;
		}

		var volumeName = Path.GetFileName(volumeRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		return string.IsNullOrWhiteSpace(volumeName)
			? "volume:" + NormalizeSeparators(volumeRoot)
			: "volume:" + volumeName;
	}

	/// <summary>
	/// Combines the longest matching drive root with its label, format and type, for example
	/// "drive:/Volumes/Card:CARD:exfat:Removable". When drive details cannot be read it falls back
	/// to "drive:" plus the volume root.
	/// </summary>
	private static string? BuildNativeIdentifier(MediaLibrarySourceKind kind, string location)
	{
		if (kind != MediaLibrarySourceKind.RemovableFolder || string.IsNullOrWhiteSpace(location))
		{
			return null;
		}

		var volumeRoot = ResolveVolumeRoot(location);
		if (string.IsNullOrWhiteSpace(volumeRoot))
		{
			return null;
		}

		try
		{
			var drive = DriveInfo.GetDrives()
				.Where(candidate => location.StartsWith(candidate.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(candidate => candidate.RootDirectory.FullName.Length)
				.FirstOrDefault();
			if (drive is not null)
			{
				return string.Join(":",
					"drive",
					NormalizeSeparators(drive.RootDirectory.FullName),
					SafeDriveValue(() => drive.VolumeLabel),
					SafeDriveValue(() => drive.DriveFormat),
					drive.DriveType);
			}
		}
		catch
		{
			// Physical enumerator remains the fallback when native metadata is not available.
		}

		return "drive:" + NormalizeSeparators(volumeRoot);
	}

	/// <summary>
	/// Example: "/Volumes/Card/DCIM" gives "/Volumes/Card", and "/Volumes/" gives "/Volumes". Other
	/// paths use the longest matching drive root, or null when none matches or drives cannot be
	/// listed.
	/// </summary>
	private static string? ResolveVolumeRoot(string location)
	{
		var normalized = NormalizeSeparators(location);
		if (normalized.StartsWith("/Volumes/", StringComparison.OrdinalIgnoreCase))
		{
			var volumeName = normalized["/Volumes/".Length..]
				.Split('/', StringSplitOptions.RemoveEmptyEntries)
				.FirstOrDefault();
			return string.IsNullOrWhiteSpace(volumeName) ? "/Volumes" : "/Volumes/" + volumeName;
		}

		try
		{
			return DriveInfo.GetDrives()
				.Select(drive => drive.RootDirectory.FullName)
				.Where(root => location.StartsWith(root, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(root => root.Length)
				.FirstOrDefault();
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Reading drive properties can throw for unready drives. Failures and blank values both become
	/// "unknown", so the identifier is still built.
	/// </summary>
	private static string SafeDriveValue(Func<string?> read)
	{
		try
		{
			var value = read();
			return string.IsNullOrWhiteSpace(value) ? "unknown" : value.Trim();
		}
		catch
		{
			return "unknown";
		}
	}

	/// <summary>
	/// Joins configuration fields with newlines and lowercases the result. Null fields become empty
	/// strings. Id, Name, Enabled and AccessToken are left out, so renaming or toggling a source
	/// still matches its cache entry.
	/// </summary>
	private static string BuildSourceFingerprint(MediaLibrarySource source)
	{
		var values = new object?[]
		{
			source.Kind,
			source.Location,
			source.ProviderId,
			source.ProviderAccessKey,
			source.StableSourceKey,
			source.ProviderContainer,
			source.ProviderAccount,
			source.ProviderRootRelativePath,
			source.NativeIdentifier
		};
		return string.Join("\n", values).Trim().ToLowerInvariant();
	}

	/// <summary>
	/// Depends on order. Adding, removing, reordering or reconfiguring any source changes it, which
	/// makes saved scan progress unusable.
	/// </summary>
	private static string BuildSourceListFingerprint(IEnumerable<MediaLibrarySource> sources) =>
		string.Join("\n---\n", sources.Select(BuildSourceFingerprint)).Trim().ToLowerInvariant();

	/// <summary>
	/// Maps "icloud" in any case to "icloud_drive". Blank values become null, and other ids are
	/// only trimmed.
	/// </summary>
	private static string? NormalizeProviderId(string? providerId)
	{
		var normalized = NullIfWhiteSpace(providerId);
		if (normalized is null)
		{
			return null;
		}

		return normalized.Equals("icloud", StringComparison.OrdinalIgnoreCase)
			|| normalized.Equals("iCloud", StringComparison.OrdinalIgnoreCase)
			? "icloud_drive"
			: normalized;
	}

	private static string? NullIfWhiteSpace(string? value) =>
		string.IsNullOrWhiteSpace(value) ? null : value.Trim();

	/// <summary>
	/// Uses the location's last segment. Example: "/Volumes/Card/" gives "Card". When the location
	/// has no usable name, a label is chosen by kind.
	/// </summary>
	private static string BuildDefaultSourceName(MediaLibrarySourceKind kind, string location)
	{
		if (!string.IsNullOrWhiteSpace(location))
		{
			var name = Path.GetFileName(location.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			if (!string.IsNullOrWhiteSpace(name))
			{
				return name;
			}
		}

		return kind switch
		{
			MediaLibrarySourceKind.RemovableFolder => "Removable media",
			MediaLibrarySourceKind.CloudDrive => "Cloud media",
			MediaLibrarySourceKind.NetworkShare => "Network media",
			MediaLibrarySourceKind.Demo => MediaLibrarySource.DemoDisplayName,
			_ => "Local media"
		};
	}

	private sealed record MediaLibraryScanCacheDocument(
		int Version,
		IReadOnlyList<MediaLibrarySourceCacheEntry> Sources);

	/// <summary>
	/// SourceFingerprint lets FindCacheEntry find an entry after the source's id has changed, and
	/// CachedAtUtc appears in the cached-listing detail text.
	/// </summary>
	private sealed record MediaLibrarySourceCacheEntry(
		string SourceId,
		string SourceFingerprint,
		DateTimeOffset CachedAtUtc,
		IReadOnlyList<MediaLibraryItem> Items,
		MediaLibrarySourceSummary Summary);

	/// <summary>
	/// NextSourceIndex is the first source that still needs a live scan. The resume is valid only
	/// when SourceListFingerprint matches the current source list.
	/// </summary>
	private sealed record MediaLibraryScanProgressDocument(
		int Version,
		string SourceListFingerprint,
		int NextSourceIndex,
		DateTimeOffset UpdatedAtUtc);
}
