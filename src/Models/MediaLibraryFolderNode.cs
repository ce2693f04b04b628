using System;
using System.Collections.Generic;
using System.IO;

namespace BrinoRex.Modules.MediaLibrary.Models
{
	/// <summary>
	/// Folderstruktur för medielibraryvyn.
	/// </summary>
	public sealed record MediaLibraryFolderNode
	{
		/// <summary>
		/// Hämtar eller anger nodens stabila identitet.
		/// </summary>
		public string Id { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger källvolymens id.
		/// </summary>
		public string SourceId { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger visningsnamnet.
		/// </summary>
		public string Name { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger relativ sökväg från källroten.
		/// </summary>
		public string Path { get; init; } = "";

		/// <summary>
		/// Hämtar eller anger antal direkta mediafiler i mappen.
		/// </summary>
		public int ItemCount { get; init; }

		/// <summary>
		/// Hämtar eller anger antal mediafiler rekursivt.
		/// </summary>
		public int TotalItemCount { get; init; }

		/// <summary>
		/// Hämtar eller anger undermappar.
		/// </summary>
		public IReadOnlyList<MediaLibraryFolderNode> Children { get; init; } = Array.Empty<MediaLibraryFolderNode>();
	}
}
