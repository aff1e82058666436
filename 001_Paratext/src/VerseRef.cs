/*
 * A scripture reference: book, chapter and verse in a versification. The verse is kept as the
 * text of a verse marker, so it may be a bridge such as "1-2" or carry a segment letter such as
 * "5a"; VerseNum is its first number. Text such as "MAT 1:1" parses into a reference, and
 * ToString gives that form back. Two references are equal when book, chapter, verse text and
 * versification agree.
 */
using System;
using System.Text.RegularExpressions;

namespace Paratext
{
	public class VerseRef
	{
		/// <summary>
		/// Chapters of each book of the canon in the English versification.
		/// </summary>
		private static readonly int[] lastChapters = {
			50, 40, 27, 36, 34, 24, 21, 4, 31, 24, 22, 25, 29, 36, 10, 13, 10, 42, 150, 31, 12, 8, 66,
			52, 5, 48, 12, 14, 3, 9, 1, 4, 7, 3, 3, 3, 2, 14, 4,
			28, 16, 24, 21, 28, 16, 16, 13, 6, 6, 4, 4, 5, 3, 6, 4, 3, 1, 13, 5, 5, 3, 5, 1, 1, 1, 22 };

		private static readonly Regex referenceRegex = new Regex(@"^\s*(\w{3})\s+(\d+):(\S+)\s*$");
		private static readonly Regex verseRegex = new Regex(@"^(\d+)([a-zA-Z]*)");

		private int bookNum;
		private int chapterNum;
		private int verseNum;
		private string verse = "";
		private ScrVers versification;

		/// <summary>
		/// Parses text such as "MAT 1:1" in the English versification.
		/// </summary>
		public VerseRef(string reference)
		{
			Match m = referenceRegex.Match(reference ?? "");
			if (!m.Success || Canon.BookIdToNumber(m.Groups[1].Value.ToUpperInvariant()) == 0)
				throw new VerseRefException("Invalid reference: " + reference);
			bookNum = Canon.BookIdToNumber(m.Groups[1].Value.ToUpperInvariant());
			chapterNum = int.Parse(m.Groups[2].Value);
			Verse = m.Groups[3].Value;
			versification = ScrVers.English;
		}

		/// <summary>
		/// No book, chapter or verse yet (not Valid), in the English versification; Parse fills it.
		/// </summary>
		public VerseRef()
		{
		}

		public VerseRef(int bookNum, int chapterNum, int verseNum, ScrVers versification)
		{
			this.bookNum = bookNum;
			this.chapterNum = chapterNum;
			VerseNum = verseNum;
			this.versification = versification;
		}

		/// <summary>
		/// A null or empty chapter gives chapter 0.
		/// </summary>
		public VerseRef(string book, string chapter, string verse, ScrVers versification)
		{
			bookNum = Canon.BookIdToNumber(book);
			int.TryParse(chapter, out chapterNum);
			Verse = verse;
			this.versification = versification;
		}

		public VerseRef(VerseRef other)
		{
			bookNum = other.bookNum;
			chapterNum = other.chapterNum;
			verseNum = other.verseNum;
			verse = other.verse;
			versification = other.versification;
		}

		/// <summary>
		/// Takes book, chapter and verse from text such as "MAT 1:1", keeping the versification;
		/// text that does not parse throws VerseRefException and leaves the reference as it was.
		/// </summary>
		public void Parse(string reference)
		{
			VerseRef parsed = new VerseRef(reference);
			bookNum = parsed.bookNum;
			chapterNum = parsed.chapterNum;
			Verse = parsed.verse;
		}

		/// <summary>
		/// True when the book is one of the canon and the chapter is 1 or more.
		/// </summary>
		public bool Valid
		{
			get { return Canon.BookNumberToId(bookNum) != "" && chapterNum >= 1; }
		}

		/// <summary>
		/// English is the only versification there is, so no verse moves.
		/// </summary>
		public void ChangeVersification(ScrVers newVersification)
		{
			versification = newVersification;
		}

		public VerseRef Clone()
		{
			return new VerseRef(this);
		}

		/// <summary>
		/// Moves to the next verse of the chapter; the versification's verse counts are not known,
		/// so it never leaves the chapter.
		/// </summary>
		public void NextVerse()
		{
			VerseNum = verseNum + 1;
		}

		/// <summary>
		/// Moves to verse 1 of the next chapter, or of the next book's first chapter after the
		/// book's last chapter; false (and no move) after the last book.
		/// </summary>
		public bool NextChapter()
		{
			if (chapterNum < LastChapter)
			{
				chapterNum++;
				VerseNum = 1;
				return true;
			}
			return NextBook();
		}

		/// <summary>
		/// Moves to verse 1 of the previous chapter, or of the previous book's last chapter at the
		/// book's first chapter; false (and no move) in the first book's first chapter.
		/// </summary>
		public bool PreviousChapter()
		{
			if (chapterNum > 1)
			{
				chapterNum--;
				VerseNum = 1;
				return true;
			}
			if (!PreviousBook())
				return false;
			chapterNum = LastChapter;
			return true;
		}

		/// <summary>
		/// Moves to 1:1 of the next book of the canon; false (and no move) after the last one.
		/// </summary>
		public bool NextBook()
		{
			if (bookNum >= Canon.LastBook)
				return false;
			bookNum++;
			chapterNum = 1;
			VerseNum = 1;
			return true;
		}

		/// <summary>
		/// Moves to 1:1 of the previous book of the canon; false (and no move) in the first one.
		/// </summary>
		public bool PreviousBook()
		{
			if (bookNum <= 1)
				return false;
			bookNum--;
			chapterNum = 1;
			VerseNum = 1;
			return true;
		}

		public int CompareTo(VerseRef other)
		{
			int result = BBBCCCVVV().CompareTo(other.BBBCCCVVV());
			return result != 0 ? result : string.CompareOrdinal(Segment, other.Segment);
		}

		public int BookNum
		{
			get { return bookNum; }
			set { bookNum = value; }
		}

		/// <summary>
		/// The 3-letter book id, such as MAT.
		/// </summary>
		public string Book
		{
			get { return Canon.BookNumberToId(bookNum); }
			set { bookNum = Canon.BookIdToNumber(value); }
		}

		public int ChapterNum
		{
			get { return chapterNum; }
			set { chapterNum = value; }
		}

		public string Chapter
		{
			get { return chapterNum.ToString(); }
			set { int.TryParse(value, out chapterNum); }
		}

		public int VerseNum
		{
			get { return verseNum; }
			set
			{
				verseNum = value;
				verse = value.ToString();
			}
		}

		/// <summary>
		/// The verse as written in its marker: "5", "5a" or the bridge "1-2".
		/// </summary>
		public string Verse
		{
			get { return verse; }
			set
			{
				verse = value ?? "";
				Match m = verseRegex.Match(verse);
				verseNum = m.Success ? int.Parse(m.Groups[1].Value) : 0;
			}
		}

		/// <summary>
		/// The letter after the verse number, such as "a" in "5a"; empty when there is none.
		/// </summary>
		public string Segment
		{
			get
			{
				Match m = verseRegex.Match(verse);
				return m.Success ? m.Groups[2].Value : "";
			}
		}

		public ScrVers Versification
		{
			get { return versification; }
			set { versification = value; }
		}

		/// <summary>
		/// The last chapter of the book in its versification.
		/// </summary>
		public int LastChapter
		{
			get { return bookNum >= 1 && bookNum <= lastChapters.Length ? lastChapters[bookNum - 1] : 1; }
		}

		/// <summary>
		/// Book, chapter and first verse number as one number, BBBCCCVVV.
		/// </summary>
		public int BBBCCCVVV()
		{
			return bookNum * 1000000 + chapterNum * 1000 + verseNum;
		}

		/// <summary>
		/// BBBCCCVVV followed by the segment, for comparisons that include segments.
		/// </summary>
		public string BBBCCCVVVS()
		{
			return BBBCCCVVV().ToString("000000000") + Segment;
		}

		/// <summary>
		/// True when both are in the same chapter of the same book and their verses, each a verse
		/// or a bridge, share a verse number.
		/// </summary>
		public static bool AreOverlappingVersesRanges(VerseRef a, VerseRef b)
		{
			if (a.bookNum != b.bookNum || a.chapterNum != b.chapterNum)
				return false;
			int aFirst, aLast, bFirst, bLast;
			a.VerseRange(out aFirst, out aLast);
			b.VerseRange(out bFirst, out bLast);
			return aFirst <= bLast && bFirst <= aLast;
		}

		private void VerseRange(out int first, out int last)
		{
			first = verseNum;
			last = verseNum;
			int dash = verse.IndexOf('-');
			if (dash >= 0)
			{
				Match m = verseRegex.Match(verse.Substring(dash + 1));
				if (m.Success)
					last = int.Parse(m.Groups[1].Value);
			}
		}

		public static bool operator >=(VerseRef a, VerseRef b)
		{
			return a.BBBCCCVVV() >= b.BBBCCCVVV();
		}

		public static bool operator <=(VerseRef a, VerseRef b)
		{
			return a.BBBCCCVVV() <= b.BBBCCCVVV();
		}

		public override bool Equals(object obj)
		{
			VerseRef other = obj as VerseRef;
			return other != null && other.bookNum == bookNum && other.chapterNum == chapterNum
				&& other.verse == verse && other.versification == versification;
		}

		public override int GetHashCode()
		{
			return BBBCCCVVV() ^ verse.GetHashCode();
		}

		public override string ToString()
		{
			return Book + " " + chapterNum + ":" + verse;
		}
	}
}
