using System;
using System.Collections.Generic;


namespace Paratext
{
	public abstract class UsfmParser
	{
		protected List<UsfmToken> tokens;
		protected ScrText scrText;
		protected string paraMarker;
		protected string noteMarker;
		protected string charMarker;
		protected string charEndMarker;
		protected string noteEndMarker;
		bool inBookLine;

		public UsfmParser(ScrText scrText)
		{
			this.scrText = scrText;
		}

		#region Abstract methods
		protected abstract void HandleBegin();
		protected abstract void HandleEnd();
		protected abstract void HandleBeginBookLine(List<UsfmToken> tokens, int i, string id);
		protected abstract void HandleEndBookLine();
		protected abstract void HandleBeginPara(List<UsfmToken> tokens, int i, bool unknown);
		protected abstract void HandleEndPara();
		protected abstract void HandleBeginChar(List<UsfmToken> tokens, int i, bool closed, bool unknown);
		protected abstract void HandleEndChar();
		protected abstract void HandleBeginNote(List<UsfmToken> tokens, int i, string caller, bool closed);
		protected abstract void HandleEndNote();
		protected abstract void HandleText(List<UsfmToken> tokens, int i, string text);
		protected abstract void HandleChapter(List<UsfmToken> tokens, int i, string number);
		protected abstract void HandleVerse(List<UsfmToken> tokens, int i, string number);
		protected abstract void HandleUnmatchedEndMarker(List<UsfmToken> tokens, int i);
		protected abstract void HandleFigure(List<UsfmToken> tokens, int i, string desc, string file, string size, string loc, string copy, string cap, string reference);
		protected abstract void HandleLink(List<UsfmToken> tokens, int i, string display, string target);
		#endregion
		
				
		public virtual void BeginParsing()
		{
			paraMarker = null;
			noteMarker = null;
			charMarker = null;
			charEndMarker = null;
			noteEndMarker = null;
			tokens = null;
			inBookLine = false;
			HandleBegin();
		}

		public virtual void EndParsing()
		{
			CloseCharStyle();
			CloseNoteStyle();
			CloseParaStyle();

			HandleEnd();
		}
		
		public virtual void Parse(string usfm)
		{
			Parse(UsfmToken.Tokenize(scrText, usfm));
		}
		
		public virtual void Parse(List<UsfmToken> tokens)
		{
			this.tokens = tokens;
			for (int i = 0; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				bool unknownPara = false;
				if (token.Type == UsfmTokenType.Unknown && noteMarker == null && !IsCharOrUnknownTagClosed(i))
					unknownPara = true;
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Paragraph:
						CloseCharStyle();
						CloseNoteStyle();
						CloseParaStyle();
						break;
					case UsfmTokenType.Verse:
					case UsfmTokenType.Character:
						CloseCharStyle();
						break;
					case UsfmTokenType.Note:
						CloseCharStyle();
						CloseNoteStyle();
						break;
					case UsfmTokenType.End:
						if (token.Marker.Equals(charEndMarker))
							CloseCharStyle();
						else if (token.Marker.Equals(noteEndMarker))
						{
							CloseCharStyle();
							CloseNoteStyle();
						}
						else
							HandleUnmatchedEndMarker(tokens, i);
						break;
					case UsfmTokenType.Unknown:
						if (unknownPara)
						{
							CloseCharStyle();
							CloseNoteStyle();
							CloseParaStyle();
						}
						else
							CloseCharStyle();
						break;

				}

				switch (token.Type)
				{
					case UsfmTokenType.Book:
						paraMarker = token.Marker;
						inBookLine = true;
						HandleBeginBookLine(tokens, i, token.Data[0]);
						break;
					case UsfmTokenType.Chapter:
						HandleChapter(tokens, i, token.Data[0]);
						break;
					case UsfmTokenType.Verse:
						HandleVerse(tokens, i, token.Data[0]);
						break;
					case UsfmTokenType.Paragraph:
						paraMarker = token.Marker;
						HandleBeginPara(tokens, i, false);
						break;
					case UsfmTokenType.Character:
						if (ParatextUtils.MarkerToTag(token.Marker, scrText).Name.EndsWith("- link") && i < tokens.Count - 2 && tokens[i + 1].Text != null && tokens[i + 1].Text.Contains("|") && tokens[i + 2].Type == UsfmTokenType.End && tokens[i + 2].Marker == token.EndMarker)
						{
							// Handle a link extension
							HandleLink(tokens, i, tokens[i + 1].Text.Substring(0, tokens[i + 1].Text.IndexOf("|")), tokens[i + 1].Text.Substring(tokens[i + 1].Text.IndexOf("|") + 1));
							i += 2;
						}
						else if (token.Marker == "fig" && i < tokens.Count - 2 && tokens[i + 1].Text != null &&tokens[i + 1].Text.Split('|').Length == 7 && tokens[i + 2].Type == UsfmTokenType.End && tokens[i + 2].Marker == token.EndMarker)
						{
							// Handle a figure element
							string[] data = tokens[i + 1].Text.Split('|');
							HandleFigure(tokens, i, data[0], data[1], data[2], data[3], data[4], data[5], data[6]);
							i += 2;
						}
						else
						{
							charMarker = token.Marker;
							charEndMarker = token.EndMarker;
							HandleBeginChar(tokens, i, IsCharOrUnknownTagClosed(i), false);
						}
						break;
					case UsfmTokenType.Note:
						noteMarker = token.Marker;
						noteEndMarker = token.EndMarker;
						HandleBeginNote(tokens, i, token.Data[0], IsNoteTagClosed(i));
						break;
					case UsfmTokenType.Unknown:
						if (unknownPara)
						{
							paraMarker = token.Marker;
							HandleBeginPara(tokens, i, true);
						}
						else
						{
							charMarker = token.Marker;
							charEndMarker = token.EndMarker;
							HandleBeginChar(tokens, i, IsCharOrUnknownTagClosed(i), true);
						}
						break;
					case UsfmTokenType.Text:
						HandleText(tokens, i, token.Text);
						break;
				}
			}
		}


		void CloseParaStyle()
		{
			if (paraMarker != null)
			{
				if (inBookLine)
					HandleEndBookLine();
				else
					HandleEndPara();
				paraMarker = null;
				inBookLine = false;
			}
		}

		void CloseNoteStyle()
		{
			if (noteMarker != null)
			{
				noteMarker = null;
				noteEndMarker = null;
				HandleEndNote();
			}
		}

		void CloseCharStyle()
		{
			if (charMarker != null)
			{
				charMarker = null;
				charEndMarker = null;
				HandleEndChar();
			}
		}

		bool IsNoteTagClosed(int index)
		{
			for (int i = index + 1; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Note:
						return false;
					case UsfmTokenType.End:
						if (token.Marker == noteEndMarker)
							return true;
						break;
				}
			}
			return false;
		}

		bool IsCharOrUnknownTagClosed(int index)
		{
			for (int i = index + 1; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Character:
					case UsfmTokenType.Note:
					case UsfmTokenType.Unknown:
						return false;
					case UsfmTokenType.End:
						if (token.Marker == tokens[index].EndMarker)
							return true;
						if (noteEndMarker != null && token.Marker == noteEndMarker)
							return false;
						break;
				}
			}
			return false;
		}
	}
}
