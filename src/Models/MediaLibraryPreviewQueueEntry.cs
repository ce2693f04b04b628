using System;

namespace BrinoRex.Modules.MediaLibrary.Models
{
	/// <summary>
	/// En resumerbar post i preview-cachens serverside-kö.
	/// </summary>
	public sealed record MediaLibraryPreviewQueueEntry
	{
		/// <summary>
		/// Hämtar eller anger den deterministiska kön och cachenyckeln.
		/// </summary>
		public string Key { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger mediafilens kända id.
		/// </summary>
		public string ItemId { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger önskad preview-storlek.
		/// </summary>
		public MediaLibraryPreviewSize Size { get; init; }

		/// <summary>
		/// Hämtar eller anger aktuell bearbetningsstatus.
		/// </summary>
		public MediaLibraryPreviewQueueStatus Status { get; init; }

		/// <summary>
		/// Hämtar eller anger tidpunkten då arbetet först begärdes.
		/// </summary>
		public DateTimeOffset RequestedAtUtc { get; init; } = DateTimeOffset.UtcNow;

		/// <summary>
		/// Hämtar eller anger tidpunkten då arbetet avslutades.
		/// </summary>
		public DateTimeOffset? CompletedAtUtc { get; init; }

		/// <summary>
		/// Hämtar eller anger extractionens resultat när arbetet är klart.
		/// </summary>
		public MediaLibraryPreviewResult? Result { get; init; }

		/// <summary>
		/// Hämtar eller anger senaste felmeddelandet.
		/// </summary>
		public string? ErrorMessage { get; init; }
	}
}
