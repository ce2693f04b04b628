using System;
using System.IO;
using System.Text.Json.Serialization;

namespace BrinoRex.Modules.MediaLibrary.Models
{
	/// <summary>
	/// En indexerad mediafil.
	/// </summary>
	public sealed record MediaLibraryItem
	{
		/// <summary>
		/// Hämtar eller anger fillistans stabila id.
		/// </summary>
		public string Id { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger id för source/volymen.
		/// </summary>
		public string SourceId { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger visningsnamn för source/volymen.
		/// </summary>
		public string SourceName { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger source-volymens rotsökväg i provider-namespacet.
		/// </summary>
		public string SourceRootPath { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger sessionens åtkomstnyckel för source:n.
		/// Persisteras inte i listcachen.
		/// </summary>
		[JsonIgnore]
		public string? SourceAccessToken { get; init; }

		/// <summary>
		/// Hämtar eller anger filnamnet utan sökväg.
		/// </summary>
		public string Name { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger sökvägen relativt source/volymen.
		/// </summary>
		public string RelativePath { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger den fullständiga provider-sökvägen.
		/// </summary>
		public string FullPath { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger den relativa mappsökvägen.
		/// </summary>
		public string FolderPath { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger filändelsen.
		/// </summary>
		public string Extension { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger provider-itemets stabila id.
		/// </summary>
		public string? ProviderItemId { get; init; }

		/// <summary>
		/// Hämtar eller anger FileInfo-providerns id.
		/// </summary>
		public string FileInfoProviderId { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger providerns preview-ikon.
		/// </summary>
		public string PreviewIcon { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger MIME-typ när den är känd.
		/// </summary>
		public string? MimeType { get; init; }

		/// <summary>
		/// Hämtar eller anger filtypen.
		/// </summary>
		public MediaLibraryKind Kind { get; init; } = MediaLibraryKind.Other;

		/// <summary>
		/// Hämtar eller anger providerns kända read capabilities.
		/// </summary>
		public MediaLibraryFileCapabilities Capabilities { get; init; } = MediaLibraryFileCapabilities.Metadata;

		/// <summary>
		/// Hämtar eller anger filstorleken i byte.
		/// </summary>
		public long SizeBytes { get; init; }

		/// <summary>
		/// Hämtar eller anger skapad tid i UTC.
		/// </summary>
		public DateTimeOffset CreatedAtUtc { get; init; }

		/// <summary>
		/// Hämtar eller anger senast ändrad tid i UTC.
		/// </summary>
		public DateTimeOffset ModifiedAtUtc { get; init; }

		/// <summary>
		/// Hämtar eller anger varaktighet när providerns index innehåller den.
		/// </summary>
		public TimeSpan? Duration { get; init; }

		/// <summary>
		/// Hämtar eller anger om objektet är virtuellt och kanske inte kan öppnas.
		/// </summary>
		public bool IsVirtual { get; init; }

		/// <summary>
		/// Hämtar eller anger om objektets identitet matchade en cachad provider-databas.
		/// </summary>
		public bool IsCached { get; init; }
	}
}
