/*
 * A USFM stylesheet read from a .sty file: lines such as "\Marker p" start a style and the lines
 * after it ("\Name", "\StyleType", "\TextProperties", ...) describe it; '#' starts a comment. Each
 * style becomes a ScrTag through ScrTag.ParseSTYMarkerEntry, together with the end-marker tag it
 * makes. A custom stylesheet read after the main one replaces styles of the same marker and adds
 * new ones. A marker the stylesheet lacks gives a tag of unknown style.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Paratext
{
	public class ScrStylesheet
	{
		private readonly List<ScrTag> tags = new List<ScrTag>();
		private readonly Dictionary<string, int> tagIndexes = new Dictionary<string, int>();

		public ScrStylesheet(string styPath)
		{
			Read(styPath);
		}

		public ScrStylesheet(string styPath, string customStyPath)
		{
			Read(styPath);
			Read(customStyPath);
		}

		public List<ScrTag> Tags
		{
			get { return tags; }
		}

		/// <summary>
		/// The tag of the marker, or a tag of unknown style holding the marker when the stylesheet
		/// has none.
		/// </summary>
		public ScrTag GetTag(string marker)
		{
			int index = GetTagIndex(marker);
			if (index >= 0)
				return tags[index];
			ScrTag unknown = new ScrTag();
			unknown.Marker = marker;
			unknown.StyleType = ScrStyleType.scUnknownStyle;
			return unknown;
		}

		/// <summary>
		/// The 0-based index of the marker's tag in Tags, or -1.
		/// </summary>
		public int GetTagIndex(string marker)
		{
			int index;
			return tagIndexes.TryGetValue(marker, out index) ? index : -1;
		}

		private void Read(string path)
		{
			List<StylesheetEntry> entries = new List<StylesheetEntry>();
			foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
			{
				string line = rawLine.Trim();
				if (!line.StartsWith("\\"))
					continue;
				int space = line.IndexOf(' ');
				StylesheetEntry entry = new StylesheetEntry();
				entry.Marker = (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
				entry.Text = space < 0 ? "" : line.Substring(space + 1).Trim();
				entries.Add(entry);
			}

			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].Marker != "marker")
					continue;
				ScrTag tag = new ScrTag();
				tag.Marker = entries[i].Text;
				ScrTag endTag = ScrTag.ParseSTYMarkerEntry(tag, entries, i + 1);
				Add(tag);
				if (endTag != null && GetTagIndex(endTag.Marker) < 0)
					Add(endTag);
			}
		}

		private void Add(ScrTag tag)
		{
			int index = GetTagIndex(tag.Marker);
			if (index >= 0)
				tags[index] = tag;
			else
			{
				tagIndexes[tag.Marker] = tags.Count;
				tags.Add(tag);
			}
		}
	}
}
