/*
 * ScrTag holds one stylesheet style, and ParseSTYMarkerEntry fills it from the entries that follow
 * its marker, stopping at the next "marker" entry. Numbers are read through atoi and atof, which
 * throw an error naming the style's marker. Keywords are lowercased and looked up in pairs of
 * parallel arrays, where a word's position in the text array selects the enum value at the same
 * position. Text properties are kept as one bit mask that is read and changed only through
 * HasTextProperty, AddTextProperty and RemoveTextProperty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using NetLoc;

namespace Paratext
{
	public class ScrTag
	{
		public bool Bold;
		public int Color;
		public string Description;
		public string Encoding;
		public string Endmarker;
		public int FirstLineIndent;
		public string Fontname;
		public int FontSize;
		public bool Italic;
		public ScrJustificationType JustificationType;
		public int LeftMargin;
		public int LineSpacing;
		public string Marker;
		public string Name;
		public bool NotRepeatable;
		public string OccursUnder;
		public int Rank;
		public int RightMargin;
		public bool SmallCaps;
		public int SpaceAfter;
		public int SpaceBefore;
		public ScrStyleType StyleType;
		public bool Subscript;
		public bool Superscript;
		public TextProperties TextProperties;
		public ScrTextType TextType;
		public bool Underline;
		public string XMLTag;

		public System.Drawing.Color ColorValue
		{
			get
			{
				// Color packs red in the low byte, green in bits 8 to 15 and blue in bits 16 to
				// 23, so 0x0000FF gives R=255, G=0, B=0. The setter packs the same way and drops
				// alpha, and FromArgb with three arguments gives back an opaque colour.
				return System.Drawing.Color.FromArgb(Color & 0x000000FF, (Color >> 8) & 0x000000FF, (Color >> 16) & 0x000000FF);
			}

			set
			{
				Color = (value.B << 16) | (value.G << 8) | value.R;
			}
		}

		/// <summary>
		/// String fields start empty rather than null, so comparisons such as Link and string
		/// building in ToString never meet a null. Numeric fields start at 0.
		/// </summary>
		public ScrTag()
		{
			Description = "";
			Encoding = "";
			Endmarker = "";
			Fontname = "";
			Marker = "";
			Name = "";
			OccursUnder = "";
			XMLTag = "";
			JustificationType = ScrJustificationType.scLeft;
		}

		/// <summary>
		/// Returns true when any bit of the given value is also set in the mask.
		/// </summary>
		public bool HasTextProperty(TextProperties property)
		{
			var mask = (int)TextProperties;
			return (mask & (int)property) != 0;
		}

		public void AddTextProperty(TextProperties property)
		{
			var mask = (int)TextProperties;
			mask |= (int)property;
			TextProperties = (TextProperties)mask;
		}

		public void RemoveTextProperty(TextProperties property)
		{
			var mask = (int)TextProperties;
			mask &= ~(int)property;
			TextProperties = (TextProperties)mask;
		}

		public bool Link { get { return Marker == "jmp"; } }

		/// <summary>
		/// Builds the marker, then the enum names of style type and text type, then a word for each
		/// flag that is set, for example "p scParagraphStyle scVerseText publishable".
		/// </summary>
		public string ToString()
		{
			string str = Marker;
			str += " " + StyleType.ToString();
			str += " " + TextType.ToString();
			if (HasTextProperty(TextProperties.scBook))
				str += " book";
			if (HasTextProperty(TextProperties.scChapter))
				str += " chapter";
			if (HasTextProperty(TextProperties.scVerse))
				str += " verse";
			if (HasTextProperty(TextProperties.scPublishable))
				str += " publishable";
			if (HasTextProperty(TextProperties.scNonpublishable))
				str += " nonpublishable";
			return str;
		}

		/// <summary>
		/// qTag.Marker must already be set, because it drives the "id" check and every error
		/// message. entryIndex is passed by value, so the caller does not learn how far the loop
		/// advanced. The method returns the end-marker tag, or null for a non-character style with
		/// no endmarker entry. An entry name outside the known lowercase list throws.
		/// </summary>
		public static ScrTag ParseSTYMarkerEntry(ScrTag qTag, List<StylesheetEntry> stylesheetEntries, int entryIndex)
		{
			ScrTag EndTag = null;
			// The book flag is set before the loop, so textproperties entries add to it rather
			// than replace it.
			if (qTag.Marker == "id")
				qTag.AddTextProperty(TextProperties.scBook);
			while (entryIndex < stylesheetEntries.Count)
			{
				StylesheetEntry anEntry = stylesheetEntries[entryIndex];
				entryIndex++;
				//if next thing is a fresh marker, bail
				if (anEntry.Marker == "marker")
					break;
				// Entry names are compared case-sensitively. The margin and indent values are
				// floats scaled by 1000 and truncated, so "0.125" is stored as 125. Flag entries
				// such as bold set true whatever their text, and "testylename" is accepted and
				// ignored. OccursUnder collapses runs of spaces, so "c   cp" becomes "c cp".
				if (anEntry.Marker == "name")
					qTag.Name = anEntry.Text;
				else if (anEntry.Marker == "description")
					qTag.Description = anEntry.Text;
				else if (anEntry.Marker == "fontname")
					qTag.Fontname = anEntry.Text;
				else if (anEntry.Marker == "occursunder")
					qTag.OccursUnder = string.Join(" ", anEntry.Text.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries));
				else if (anEntry.Marker == "xmltag")
					qTag.XMLTag = anEntry.Text;
				else if (anEntry.Marker == "encoding")
					qTag.Encoding = anEntry.Text;
				else if (anEntry.Marker == "fontsize")
					qTag.FontSize = atoi(qTag.Marker, "FontSize", anEntry.Text);
				else if (anEntry.Marker == "linespacing")
					qTag.LineSpacing = atoi(qTag.Marker, "LineSpacing", anEntry.Text);
				else if (anEntry.Marker == "spacebefore")
					qTag.SpaceBefore = atoi(qTag.Marker, "SpaceBefore", anEntry.Text);
				else if (anEntry.Marker == "spaceafter")
					qTag.SpaceAfter = atoi(qTag.Marker, "SpaceAfter", anEntry.Text);
				else if (anEntry.Marker == "leftmargin")
					qTag.LeftMargin = (int)(atof(qTag.Marker, "LeftMargin", anEntry.Text) * 1000);
				else if (anEntry.Marker == "firstlineindent")
					qTag.FirstLineIndent = (int)(atof(qTag.Marker, "FirstLineIndent", anEntry.Text) * 1000);
				else if (anEntry.Marker == "rightmargin")
					qTag.RightMargin = (int)(atof(qTag.Marker, "RightMargin", anEntry.Text) * 1000);
				else if (anEntry.Marker == "color")
					qTag.Color = atoi(qTag.Marker, "Color", anEntry.Text);
				else if (anEntry.Marker == "rank")
					qTag.Rank = atoi(qTag.Marker, "Rank", anEntry.Text);
				else if (anEntry.Marker == "justification")
				{
					// The lookup is case-insensitive, so "Both" selects scBoth. Any other word
					// throws.
					string[] justTexts = new string[] {"left", "center", "right", "both"};
					ScrJustificationType[] justTypes = new ScrJustificationType[] {
						ScrJustificationType.scLeft,
						ScrJustificationType.scCenter,
						ScrJustificationType.scRight,
						ScrJustificationType.scBoth};
					int index = new List<string>(justTexts).IndexOf(anEntry.Text.ToLower());
					if (index == -1)
						throw new Exception(qTag.Marker + ": " + Localizer.Str("Invalid \\Justification") + " [" + anEntry.Text + "]");
					qTag.JustificationType = justTypes[index];
				}
				else if (anEntry.Marker == "bold")
					qTag.Bold = true;
				else if (anEntry.Marker == "smallcaps")
					qTag.SmallCaps = true;
				else if (anEntry.Marker == "subscript")
					qTag.Subscript = true;
				else if (anEntry.Marker == "italic")
					qTag.Italic = true;
				else if (anEntry.Marker == "underline")
					qTag.Underline = true;
				else if (anEntry.Marker == "superscript")
					qTag.Superscript = true;
				else if (anEntry.Marker == "testylename")
				{ }
				else if (anEntry.Marker == "notrepeatable")
					qTag.NotRepeatable = true;
				else if (anEntry.Marker == "textproperties")
					ParseTextProperties(qTag, anEntry.Text);
				else if (anEntry.Marker == "texttype")
					ParseTextType(qTag, anEntry.Text);
				else if (anEntry.Marker == "endmarker")
				{
					// A style may declare only one endmarker. A second one throws.
					if (EndTag != null)
						throw new Exception(qTag.Marker + ": " + Localizer.Str("Multiple \\EndMarker's"));
					// An explicit endmarker suppresses the default "*" end marker that is created
					// after the loop.
					EndTag = MakeEndMarker(anEntry.Text);
					qTag.Endmarker = anEntry.Text;
				}
				else if (anEntry.Marker == "styletype")
				{
					// "Character" maps to scCharacterStyle. Any word other than the three listed
					// throws.
					string[] styleTypes = new string[] {"character", "paragraph", "note"};
					ScrStyleType[] styleValues = new ScrStyleType[] {
						ScrStyleType.scCharacterStyle, 
						ScrStyleType.scParagraphStyle, 
						ScrStyleType.scNoteStyle};
					int index = new List<string>(styleTypes).IndexOf(anEntry.Text.ToLower());
					if (index == -1)
						throw new Exception(qTag.Marker + ": " + Localizer.Str(@"Invalid \Styletype [" + anEntry.Text + "]"));
					qTag.StyleType = styleValues[index];
				}
				else
                    throw new Exception(qTag.Marker + ": " + Localizer.Str(@"Invalid marker"));
			}
			// if active marker has no end mkr, then create end mkr

			if (qTag.StyleType == ScrStyleType.scCharacterStyle && EndTag == null)
			{
				// A character style with no endmarker entry gets its marker plus "*", so "w" gets
				// "w*".
				string endMarker = qTag.Marker + "*";
				EndTag = MakeEndMarker(endMarker);
				qTag.Endmarker = endMarker;
			}
			// Character and paragraph styles of type other become publishable unless they are
			// flagged nonpublishable, chapter or verse. The texttype "chapternumber" also maps to
			// scOther, but it sets the chapter flag, so it is skipped here.
			if (qTag.TextType == ScrTextType.scOther &&
					!qTag.HasTextProperty(TextProperties.scNonpublishable) &&
					!qTag.HasTextProperty(TextProperties.scChapter) &&
					!qTag.HasTextProperty(TextProperties.scVerse))
			{
				if (qTag.StyleType == ScrStyleType.scCharacterStyle
				    || qTag.StyleType == ScrStyleType.scParagraphStyle)
				{
					qTag.AddTextProperty(TextProperties.scPublishable);
				}
			}
			return EndTag;
		}

		/// <summary>
		/// Accepts surrounding whitespace and a leading sign under the invariant culture. "12.5",
		/// an empty string and values beyond the int range all throw with the marker, the field
		/// name and the raw text.
		/// </summary>
		static int atoi(string marker, string tag, string text)
		{
			int number;
			if (!int.TryParse(text, NumberStyles.AllowLeadingWhite |
			                 NumberStyles.AllowTrailingWhite |
			                 NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
				throw new Exception(marker + ": " + Localizer.Str("Invalid") + " " + tag + " = " + text);
			return number;
		}

		/// <summary>
		/// The invariant culture makes '.' the decimal point whatever the machine's culture, and
		/// exponents and thousands separators are allowed.
		/// </summary>
		static float atof(string marker, string tag, string text)
		{
			float number;
			if (!float.TryParse(text, NumberStyles.Float |
			                   NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
                throw new Exception(marker + ": " + Localizer.Str("Invalid") + " " + tag + " = " + text);
			return number;
		}

		/// <summary>
		/// The end tag carries only its marker and scEndStyle. Every other field keeps its
		/// constructor default.
		/// </summary>
		private static ScrTag MakeEndMarker(string marker)
		{
			var endTag = new ScrTag();
			endTag.Marker = marker;
			endTag.StyleType = ScrStyleType.scEndStyle;
			return endTag;
		}

		/// <summary>
		/// "versenumber" becomes scVerseText plus the verse flag, and "chapternumber" becomes
		/// scOther plus the chapter flag. The text is lowercased first, so the error message shows
		/// the lowercased word.
		/// </summary>
		private static void ParseTextType(ScrTag qTag, string text)
		{
			text = text.ToLower();
			string[] texts = new string[] {"title", "section", "versetext", "notetext", "other", "backtranslation",
				"translationnote", "versenumber", "chapternumber"};
			ScrTextType[] values = new ScrTextType[] {
				ScrTextType.scTitle, ScrTextType.scSection, ScrTextType.scVerseText,
				ScrTextType.scNoteText, ScrTextType.scOther, ScrTextType.scBackTranslation,
				ScrTextType.scTranslationNote, ScrTextType.scVerseText, ScrTextType.scOther};
			if (text == "chapternumber")
				qTag.AddTextProperty(TextProperties.scChapter);
			if (text == "versenumber")
				qTag.AddTextProperty(TextProperties.scVerse);
			int index = new List<string>(texts).IndexOf(text);
			if (index == -1)
				throw new Exception(qTag.Marker + ": " + Localizer.Str(@"Invalid \TextType [" + text + "]"));
			qTag.TextType = values[index];
		}

		/// <summary>
		/// Split with no arguments breaks on any whitespace, so repeated spaces yield empty items,
		/// which the loop skips. Each word is ORed into the existing mask, so flags build up across
		/// several entries.
		/// </summary>
		private static void ParseTextProperties(ScrTag qTag, string text)
		{
			string[] texts = new string[] {
				"verse", "chapter", "paragraph", "publishable", "vernacular",
				"poetic", "level_1", "level_2", "level_3", "level_4", "level_5",
				"crossreference", "nonpublishable", "nonvernacular", "book",
				"note"};
			TextProperties[] values = new TextProperties[] {
				TextProperties.scVerse, TextProperties.scChapter, TextProperties.scParagraph,
				TextProperties.scPublishable, TextProperties.scVernacular, TextProperties.scPoetic,
				TextProperties.scLevel_1, TextProperties.scLevel_2, TextProperties.scLevel_3,
				TextProperties.scLevel_4, TextProperties.scLevel_5, TextProperties.scCrossReference,
				TextProperties.scNonpublishable, TextProperties.scNonvernacular, TextProperties.scBook,
				TextProperties.scNote};
			text = text.ToLower();
			string[] properties = text.Split();
			foreach (string property in properties)
			{
				if (property.Trim() == "")
					continue;
				int index = new List<string>(texts).IndexOf(property);
				if (index == -1)
					throw new Exception(qTag.Marker + ": " + Localizer.Str(@"Invalid \TextProperties") + " [" + property + "]");
				qTag.AddTextProperty(values[index]);
			}
			// Nonpublishable wins, so "publishable nonpublishable" leaves only the nonpublishable
			// flag set.
			if (qTag.HasTextProperty(TextProperties.scNonpublishable))
				qTag.RemoveTextProperty(TextProperties.scPublishable);
		}
	}
}
