/*
 * Small helpers over a project's stylesheet and paths.
 */
using System.Collections.Generic;
using System.IO;

namespace Paratext
{
	public static class ParatextUtils
	{
		/// <summary>
		/// The project's tag for the marker; a marker its stylesheet lacks gives a tag of unknown
		/// style.
		/// </summary>
		public static ScrTag MarkerToTag(string marker, ScrText scrText)
		{
			return scrText.GetScrTag(marker);
		}

		/// <summary>
		/// The styles of the project's stylesheet, in its order.
		/// </summary>
		public static List<ScrTag> GetTags(ScrText scrText)
		{
			return scrText.ScrStylesheet.Tags;
		}

		/// <summary>
		/// The markers, without backslash, of the project's paragraph styles.
		/// </summary>
		public static List<string> GetParagraphMarkers(ScrText scrText)
		{
			List<string> markers = new List<string>();
			foreach (ScrTag tag in scrText.ScrStylesheet.Tags)
				if (tag.StyleType == ScrStyleType.scParagraphStyle)
					markers.Add(tag.Marker);
			return markers;
		}

		/// <summary>
		/// The folder path ending in a directory separator (a backslash on Windows).
		/// </summary>
		public static string WithBSlash(string folder)
		{
			return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
		}
	}
}
