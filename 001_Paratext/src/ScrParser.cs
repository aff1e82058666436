/*
 * Reads a book's marked-up text through ScrText, tokenizes it with UsfmToken.Tokenize, and walks
 * the tokens with a ScrParserState that, after each UpdateState call, reports the current verse,
 * tags and offset. GetUsfmTokens is the single source of tokens for all reference-based methods,
 * and it can keep token lists in a per-parser dictionary keyed by book, chapter and flags. The
 * walkers split the stream wherever the state's verse changes, yielding plain text, markup, or
 * classified ParatextTextToken objects linked into a chain. VerseText, VerseUsfm and VerseTokens
 * are the simple result holders, and StylesheetEntry pairs a marker with text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using GALBEDEX.ScriptureChecks;

namespace Paratext
{
	/// <summary>
	/// This class parses a book and cleans out all special USFM so you only have plain text left
	/// </summary>
    public class ScrParser
    {
        private ScrText scrText;
        /// <summary>
        /// Built only when useCache is true; otherwise it stays null and is never read, because
        /// every lookup checks useCache first.
        /// </summary>
        private Dictionary<string, List<UsfmToken>> tokenCache;
        private bool useCache = true;

        public ScrParser(ScrText scrText, bool useCache)
        {
            this.scrText = scrText;
            this.useCache = useCache;

            if (useCache)
                tokenCache = new Dictionary<string, List<UsfmToken>>();
        }

        /// <summary>
        /// Clears cache
        /// </summary>
        public void ClearCache()
        {
            // Also creates the dictionary on a parser built without caching, but GetUsfmTokens
            // still ignores it while useCache is false.
            tokenCache = new Dictionary<string, List<UsfmToken>>();
        }

        /// <summary>
        /// Gets the usfm tokens for the verse specified
        /// </summary>
        public VerseTokens GetVerseTokens(VerseRef verseRef, bool doMapIn, bool exact)
        {
            // Tokens always come from a single chapter, so only verse markers of verseRef's
            // chapter are searched.
            List<UsfmToken> tokens = GetUsfmTokens(verseRef, true, doMapIn);
			int foundIndex = -1;
		    VerseRef foundVerseRef = null;
			// When verseRef carries a segment, the comparisons below include the segment;
			// otherwise segments are ignored.
			bool hasSegment = verseRef.Segment.Length > 0;
		    // One reference is reused for every verse marker and only its Verse is overwritten, so
		    // a match must be cloned before the loop changes it again.
		    var checkRef = new VerseRef(verseRef.Book, verseRef.Chapter, "0", scrText.Versification);
		    for (int i = 0; i < tokens.Count; i++)
                if (tokens[i].Type == UsfmTokenType.Verse)
                {
			        int compare;
		            checkRef.Verse = tokens[i].Data[0];
					// Exact mode accepts only a marker whose reference equals verseRef and returns
					// null if none does.
					if (exact)
					{
						if (!checkRef.Equals(verseRef))
							continue;
						foundIndex = i;
						foundVerseRef = checkRef.Clone();
						break;
					}
					if (hasSegment)
						compare = checkRef.BBBCCCVVVS().CompareTo(verseRef.BBBCCCVVVS());
					else
						compare = checkRef.BBBCCCVVV().CompareTo(verseRef.BBBCCCVVV());
			        // Non-exact mode keeps the last marker at or before the target and stops on an
			        // equal one. Example: target 3:5 with markers 3:1 to 3:4 and 3:6 selects 3:4,
			        // since 3:6 compares greater and is never recorded.
			        if (compare <= 0)
			        {
				        foundIndex = i;
				        foundVerseRef = checkRef.Clone();
			        }
			        if (compare == 0)
						break;
                }

			// No marker at or before the target, such as an empty chapter, gives null rather than
			// an empty result.
			if (foundIndex == -1)
				return null;
			VerseTokens foundItem = new VerseTokens();
			foundItem.VerseRef = foundVerseRef;
			foundItem.Tokens = new List<UsfmToken>();
            // Collects the found marker and everything after it up to, but not including, the next
            // verse marker, or up to the end of the chapter.
            for (int i = foundIndex; i < tokens.Count; i++)
            {
                if (i > foundIndex && tokens[i].Type == UsfmTokenType.Verse)
                    break;
                foundItem.Tokens.Add(tokens[i]);
            }
            return foundItem;
        }

		/// <summary>
		/// Returns verse text, or an error message in case of an exception.
		/// </summary>
		public string GetVerseTextSafe(VerseRef verseRef, bool doMapIn)
		{
			try
			{
				return GetVerseText(verseRef, doMapIn);
			}
			catch (Exception e)
			{
				// Any exception becomes a text result of the form "*** ref: message ***", so
				// callers never see the failure itself.
				return "*** " + verseRef.ToString() + ": " + e.Message + " ***";
			}
		}

        /// <summary>
        /// Extracts the plain text for the verse specified from the usfm passed in
        /// </summary>
        public string GetVerseText(VerseRef verseRef, bool doMapIn)
        {
            List<UsfmToken> tokens = GetUsfmTokens(verseRef, true, doMapIn);
            // The state starts at verse 0 of the chapter, so text before the first verse marker is
            // checked against verse 0.
            ScrParserState state = new ScrParserState(scrText, new VerseRef(verseRef.Book, verseRef.Chapter, "0", scrText.Versification));

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);
                // Only text tokens that the state marks as verse text and whose current verse
                // overlaps verseRef are kept, so a requested range or a bridged verse in the text
                // both match.
                if ((tokens[i].Type == UsfmTokenType.Text) && state.IsVerseText && VerseRef.AreOverlappingVersesRanges(verseRef, state.VerseRef))
                    text.Append(tokens[i].Text);
            }

            // Leading whitespace is cut before spaces are regularized, so a verse that opens after
            // a paragraph marker does not start with a space.
            return UsfmToken.RegularizeSpaces(text.ToString().TrimStart());
        }

        public VerseUsfm GetVerseUsfm(VerseRef verseRef, bool doMapIn, bool exact)
        {
            var verseTokens = GetVerseTokens(verseRef, doMapIn, exact);
            if (verseTokens == null)
                return null;
            return verseTokens.ToVerseUsfm();
        }

        public IEnumerable<VerseUsfm> VerseUsfm(string usfm, int bookNum)
        {
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfm);

            return VerseUsfm(tokens, bookNum);
        }

        public IEnumerable<VerseUsfm> VerseUsfm(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            List<UsfmToken> tokens = GetUsfmTokens(vref, singleChapter, doMapIn);

            return VerseUsfm(tokens, vref.BookNum);
        }

        public IEnumerable<VerseText> VerseText(int bookNum, int chapterNum, bool mapIn)
        {
            // A chapter of 0 means the whole book: it reads from chapter 1 with singleChapter
            // false. Chapter 5 reads only chapter 5.
            return VerseText(new VerseRef(bookNum, (chapterNum > 0 ? chapterNum : 1), 0, scrText.Versification), (chapterNum != 0), mapIn);
        }

        public IEnumerable<VerseText> VerseText(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            List<UsfmToken> tokens = GetUsfmTokens(vref, singleChapter, doMapIn);

            return VerseText(tokens, vref.BookNum);
        }

        public IEnumerable<VerseText> VerseText(string usfm, int bookNum)
        {
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfm);

            return VerseText(tokens, bookNum);
        }

        /// <summary>
        /// Splits the token stream into consecutive chunks, one per verse the state passes through,
        /// with each chunk's markup rebuilt from its tokens.
        /// </summary>
        private IEnumerable<VerseUsfm> VerseUsfm(List<UsfmToken> tokens, int bookNum)
        {
            StringBuilder text = new StringBuilder(1000);
            VerseUsfm vu = new VerseUsfm(new VerseRef(bookNum, 1, 0, scrText.Versification), "");
            ScrParserState state = new ScrParserState(scrText, new VerseRef(vu.VerseRef));

            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);

                // The token that changes the verse, usually the verse marker, is compared before
                // it is appended, so it starts the new verse's chunk rather than ending the old
                // one.
                if (!object.Equals(state.VerseRef, vu.VerseRef))
                {
                    vu.Usfm = text.ToString();

                    // Chunks made only of whitespace are dropped, which skips an empty verse 0
                    // before the first real content.
                    if (vu.Usfm.Trim().Length > 0)
                        yield return vu;

                    vu = new VerseUsfm(new VerseRef(state.VerseRef), "");
                    text.Length = 0;
                }

                text.Append(tokens[i].ToUsfm());
            }

            // The last chunk is yielded when it has any characters at all; this check is not
            // trimmed.
            if (text.Length > 0)
            {
                vu.Usfm = text.ToString();
                yield return vu;
            }
        }

        /// <summary>
        /// Works like the markup splitter above but keeps only text tokens the state marks as verse
        /// text, so headings, notes and other non-verse text are left out.
        /// </summary>
        private IEnumerable<VerseText> VerseText(List<UsfmToken> tokens, int bookNum)
        {
            StringBuilder text = new StringBuilder(1000);
            var vt = new VerseText(new VerseRef(bookNum, 1, 0, scrText.Versification), "");
            ScrParserState state = new ScrParserState(scrText, new VerseRef(vt.VerseRef));

            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);

                if (!object.Equals(state.VerseRef, vt.VerseRef))
                {
                    // Spaces are regularized first and leading whitespace is then trimmed, so a
                    // chunk that is only whitespace becomes empty and is skipped.
                    vt.Text = UsfmToken.RegularizeSpaces(text.ToString()).TrimStart();

                    if (vt.Text.Trim().Length > 0)
                        yield return vt;

                    vt = new VerseText(new VerseRef(state.VerseRef), "");
                    text.Length = 0;
                }

                if (state.IsVerseText && tokens[i].Type == UsfmTokenType.Text)
                    text.Append(tokens[i].Text);
            }

            if (text.Length > 0)
            {
                vt.Text = UsfmToken.RegularizeSpaces(text.ToString());
                yield return vt;
            }
        }

        private List<UsfmToken> GetUsfmTokens(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            List<UsfmToken> tokens;
            // The key covers everything that changes what is read. Example: book GEN, chapter 1,
            // single chapter, mapped in gives "GEN/1/True/True".
            string key = vref.Book + "/" + vref.Chapter + "/" + singleChapter + "/" + doMapIn;
            // A cache hit returns the same list object stored earlier, so a caller that alters the
            // list alters what later calls receive.
            if (useCache && tokenCache.TryGetValue(key, out tokens))
                return tokens;

            string usfm = scrText.GetText(vref, singleChapter, doMapIn);

            tokens = UsfmToken.Tokenize(scrText, usfm);
            if (useCache)
                tokenCache[key] = tokens;
            return tokens;
        }

        public List<ParatextTextToken> GetTextTokens(int bookNum, int chapterNum, bool doMapIn)
        {
            // Unlike VerseText, a chapter of 0 is passed through unchanged and only turns off
            // singleChapter.
            return GetTextTokens(new VerseRef(bookNum, chapterNum, 0, scrText.Versification), (chapterNum != 0), doMapIn);
        }

        public List<ParatextTextToken> GetTextTokens(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            List<UsfmToken> tokens = GetUsfmTokens(vref, singleChapter, doMapIn);

            // The walk always starts from chapter 1 verse 0 of the book, whatever chapter vref
            // names.
            return GetTextTokens(new VerseRef(vref.Book, "1", "0", vref.Versification), tokens);
        }

        /// <summary>
        /// Turns tokens into checkable text pieces, each tagged with its verse, offset, paragraph,
        /// note and character tags, a text type, and flags marking the first piece of a paragraph
        /// or a note.
        /// </summary>
        public List<ParatextTextToken> GetTextTokens(VerseRef vref, List<UsfmToken> tokens)
        {
            var result = new List<ParatextTextToken>();
            // These flags stay set until the next emitted text piece takes them, so that piece is
            // marked as the first in its paragraph or note.
            bool paraStart = false, noteStart = false;
            ScrParserState state = new ScrParserState(scrText, vref);
            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);

                // Leaving a note cancels a pending note start, so it cannot attach to text outside
                // the note.
                if (state.NoteTag == null)
                    noteStart = false;

                switch (tokens[i].Type)
                {
                    case UsfmTokenType.Paragraph:
                    case UsfmTokenType.Unknown:
                        // Only a marker the state reports as starting a paragraph sets the flag;
                        // it also cancels a pending note start.
                        if (state.ParaStart)
                        {
                            paraStart = true;
                            noteStart = false;
                        }
                        break;
                    case UsfmTokenType.Note:
                        noteStart = true;
                        break;
                }

                switch (tokens[i].Type)
                {
                    case UsfmTokenType.Text:
                        if (state.IsPublishable)
                        {
                            // Link text of the form "a|b" emits only the part after the bar, with
                            // a trailing space. Example: "abc|Target" gives "Target " at
                            // VerseOffset + 4, the length of "abc" plus the bar.
                            if (state.CharTag != null && state.CharTag.Marker == "link")
                            {
                                if (tokens[i].Text.Split('|').Length == 2)
                                {
                                    result.Add(new ParatextTextToken(tokens[i].Text.Split('|')[1] + " ", state.VerseRef,
                                        state.VerseOffset + tokens[i].Text.Split('|')[0].Length + 1, state.ParaTag,
                                        state.NoteTag, state.CharTag, TextType.Other, paraStart, noteStart));
                                    noteStart = false;
                                    paraStart = false;
                                    // Leaving the switch here skips the general text handling
                                    // below, so the whole link text is not emitted a second time.
                                    break;
                                }
                            }
                            if (state.CharTag != null && state.CharTag.Marker == "fig")
                            {
                                // Figure text with exactly seven bar-separated fields emits only
                                // fields 3 to 6, each with a trailing space; other shapes fall
                                // through to the general text handling.
                                if (tokens[i].Text.Split('|').Length == 7)
                                {
                                    string[] s = tokens[i].Text.Split('|');
                                    int startOffset = state.VerseOffset;
                                    for (int j = 0; j < 7; j++)
                                    {
                                        if (j >= 4)
                                        {
                                            result.Add(new ParatextTextToken(s[j] + " ", state.VerseRef, startOffset,
                                                state.ParaTag, state.NoteTag, state.CharTag, TextType.Other, paraStart,
                                                noteStart));
                                        }
                                        else if (j == 3)
                                        {
                                            var resToken = new ParatextTextToken(s[j] + " ", state.VerseRef, startOffset,
                                                state.ParaTag, state.NoteTag, state.CharTag, TextType.Other, paraStart,
                                                noteStart);
                                            resToken.Locale = "en_US";
                                            result.Add(resToken);
                                        }
                                        // Each field's offset adds the lengths of the earlier
                                        // fields plus one per bar. Example: "a|b|c|d|e|f|g" puts
                                        // field 3 at VerseOffset + 6 and field 4 at VerseOffset +
                                        // 8.
                                        startOffset += s[j].Length + 1;
                                    }
                                    noteStart = false;
                                    paraStart = false;
                                    break;
                                }
                            }
                            TextType tt;
                            // Note text takes precedence, so text inside a note within a verse is
                            // typed as Note, not Verse.
                            if (state.NoteTag != null)
                                tt = TextType.Note;
                            else if (state.IsVerseText)
                                tt = TextType.Verse;
                            else
                                tt = TextType.Other;
                            result.Add(new ParatextTextToken(tokens[i].Text, state.VerseRef, state.VerseOffset,
                                state.ParaTag, state.NoteTag, state.CharTag, tt, paraStart, noteStart));
                            noteStart = false;
                            paraStart = false;
                        }
                        break;
                    // Chapter and verse numbers are added even when the state is not publishable,
                    // and they leave the start flags set for the following text.
                    case UsfmTokenType.Chapter:
                        result.Add(new ParatextTextToken(tokens[i].Data[0], state.VerseRef, state.VerseOffset,
                            state.ParaTag, state.NoteTag, state.CharTag, TextType.ChapterNumber, paraStart, noteStart));
                        break;
                    case UsfmTokenType.Verse:
                        result.Add(new ParatextTextToken(tokens[i].Data[0], state.VerseRef, state.VerseOffset,
                            state.ParaTag, state.NoteTag, state.CharTag, TextType.VerseNumber, paraStart, noteStart));
                        break;
                }

                if (state.IsPublishable)
                {
                    // When a paragraph starts in verse text and the next token is not text, an
                    // empty Verse piece is added just after this token's markup so the paragraph
                    // start is still recorded. The index check stops this from reading past the
                    // last token.
                    if (paraStart && i < tokens.Count - 1 && tokens[i + 1].Type != UsfmTokenType.Text &&
                        state.IsVerseText)
                    {
                        result.Add(new ParatextTextToken("", state.VerseRef, state.VerseOffset + tokens[i].ToUsfm().Length,
                            state.ParaTag, state.NoteTag, state.CharTag, TextType.Verse, paraStart, noteStart));
                        paraStart = false;
                    }
                    // An empty Note piece does the same for a note whose next token is not text.
                    if (noteStart && i < tokens.Count - 1 && tokens[i + 1].Type != UsfmTokenType.Text)
                    {
                        result.Add(new ParatextTextToken("", state.VerseRef, state.VerseOffset + tokens[i].ToUsfm().Length,
                            state.ParaTag, state.NoteTag, state.CharTag, TextType.Note, paraStart, noteStart));
                        noteStart = false;
                    }
                }
            }

            // Links each piece to its neighbours; the first has no previous piece and the last has
            // no next one.
            for (int i = 0; i < result.Count; i++)
            {
                result[i].PrevToken = (i > 0 ? result[i - 1] : null);
                result[i].NextToken = (i < result.Count - 1 ? result[i + 1] : null);
            }

            return result;
        }

        /// <summary>
        /// Extracts the usfm for the verse specified from the usfm passed in
        /// </summary>
        public string ExtractVerseUsfm(string usfm, VerseRef usfmVerse, VerseRef findVerse)
        {
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfm);
            return ExtractVerseUsfm(usfmVerse, findVerse, tokens);
        }

        /// <summary>
        /// Extracts the usfm for the verse specified from the tokens passed in
        /// </summary>
        private string ExtractVerseUsfm(VerseRef usfmVerse, VerseRef findVerse, List<UsfmToken> tokens)
        {
            // usfmVerse is the reference the given text starts at, so verse changes are tracked
            // from there.
            ScrParserState state = new ScrParserState(scrText, usfmVerse);

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);

                // Keeps the markup of every token whose current verse overlaps findVerse,
                // including the verse marker that opens it.
                if (VerseRef.AreOverlappingVersesRanges(state.VerseRef, findVerse))
                    text.Append(tokens[i].ToUsfm());
            }
            return text.ToString();
        }

        /// <summary>
        /// Extracts the usfm for a verse range specified from the usfm passed in
        /// </summary>
        public string ExtractVerseRangeUsfm(string usfm, VerseRef usfmVerse, VerseRef startVerse, VerseRef endVerse)
        {
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfm);

            ScrParserState state = new ScrParserState(scrText, usfmVerse);

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                state.UpdateState(tokens, i);

                // Both ends are inclusive, and tokens before the first verse marker are tested
                // against usfmVerse.
                if (state.VerseRef >= startVerse && state.VerseRef <= endVerse)
                    text.Append(tokens[i].ToUsfm());
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Holds one verse's plain text as returned by the VerseText methods.
    /// </summary>
    public class VerseText
    {
        public VerseRef VerseRef;
        public string Text;

        public VerseText()
        { }
        public VerseText(VerseRef verseRef, string text)
        {
            VerseRef = verseRef;
            Text = text;
        }

        override public String ToString()
        {
            return VerseRef + " - " + Text;
        }
    }

    /// <summary>
    /// Holds one verse's markup as returned by the VerseUsfm methods.
    /// </summary>
    public class VerseUsfm
    {
        public VerseRef VerseRef;
        public string Usfm;

        public VerseUsfm()
        { }
        public VerseUsfm(VerseRef verseRef, string usfm)
        {
            VerseRef = verseRef;
            Usfm = usfm;
        }

        override public String ToString()
        {
            return VerseRef + " - " + Usfm;
        }

        /// <summary>
        /// Hashes only the reference. Objects that are equal always have equal references, so equal
        /// objects always share a hash.
        /// </summary>
        override public int GetHashCode()
        {
            return VerseRef.GetHashCode();
        }

        /// <summary>
        /// Two results are equal only when both the reference and the markup match.
        /// </summary>
        override public bool Equals(Object obj)
        {
            return (obj is VerseUsfm &&
                    (obj as VerseUsfm).VerseRef.Equals(VerseRef) &&
                    (obj as VerseUsfm).Usfm == Usfm);
        }
    }

    /// <summary>
    /// Holds the tokens of one verse, from its marker up to the next one, as built by
    /// GetVerseTokens.
    /// </summary>
    public class VerseTokens
    {
        public VerseRef VerseRef;
        public List<UsfmToken> Tokens;

        public VerseTokens()
        { }

        public VerseTokens(VerseRef verseRef, List<UsfmToken> tokens)
        {
            VerseRef = verseRef;
            Tokens = tokens;
        }

        /// <summary>
        /// Rebuilds the verse's markup by joining each token's markup in order, and gives the
        /// result a clone of VerseRef.
        /// </summary>
        public VerseUsfm ToVerseUsfm()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var token in Tokens)
            {
                sb.Append(token.ToUsfm());
            }
            return new VerseUsfm(VerseRef.Clone(), sb.ToString());
        }

        override public String ToString()
        {
            return VerseRef + " - Tokens";
        }

        override public int GetHashCode()
        {
            return VerseRef.GetHashCode();
        }

        /// <summary>
        /// Token lists are compared element by element in order, so the same tokens in another
        /// order are not equal.
        /// </summary>
        override public bool Equals(Object obj)
        {
            return (obj is VerseTokens &&
                    (obj as VerseTokens).VerseRef.Equals(VerseRef) &&
                    (obj as VerseTokens).Tokens.SequenceEqual(Tokens));
        }
    }

	public class StylesheetEntry
	{
		public string Marker;
		public string Text;

		public override string ToString()
		{
			// Shows the marker with a leading backslash; for example, a Marker of "p" gives "\p".
			return "\\" + Marker;
		}
	}
}
