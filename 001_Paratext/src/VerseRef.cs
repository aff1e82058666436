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

		/// <summary>
		/// Verses of each chapter of each book of the canon in the English versification (the
		/// King James Version's).
		/// </summary>
		private static readonly int[][] lastVerses = {
			new[] { 31, 25, 24, 26, 32, 22, 24, 22, 29, 32, 32, 20, 18, 24, 21, 16, 27, 33, 38, 18, 34, 24, 20, 67, 34, 35, 46, 22, 35, 43, 55, 32, 20, 31, 29, 43, 36, 30, 23, 23, 57, 38, 34, 34, 28, 34, 31, 22, 33, 26 },
			new[] { 22, 25, 22, 31, 23, 30, 25, 32, 35, 29, 10, 51, 22, 31, 27, 36, 16, 27, 25, 26, 36, 31, 33, 18, 40, 37, 21, 43, 46, 38, 18, 35, 23, 35, 35, 38, 29, 31, 43, 38 },
			new[] { 17, 16, 17, 35, 19, 30, 38, 36, 24, 20, 47, 8, 59, 57, 33, 34, 16, 30, 37, 27, 24, 33, 44, 23, 55, 46, 34 },
			new[] { 54, 34, 51, 49, 31, 27, 89, 26, 23, 36, 35, 16, 33, 45, 41, 50, 13, 32, 22, 29, 35, 41, 30, 25, 18, 65, 23, 31, 40, 16, 54, 42, 56, 29, 34, 13 },
			new[] { 46, 37, 29, 49, 33, 25, 26, 20, 29, 22, 32, 32, 18, 29, 23, 22, 20, 22, 21, 20, 23, 30, 25, 22, 19, 19, 26, 68, 29, 20, 30, 52, 29, 12 },
			new[] { 18, 24, 17, 24, 15, 27, 26, 35, 27, 43, 23, 24, 33, 15, 63, 10, 18, 28, 51, 9, 45, 34, 16, 33 },
			new[] { 36, 23, 31, 24, 31, 40, 25, 35, 57, 18, 40, 15, 25, 20, 20, 31, 13, 31, 30, 48, 25 },
			new[] { 22, 23, 18, 22 },
			new[] { 28, 36, 21, 22, 12, 21, 17, 22, 27, 27, 15, 25, 23, 52, 35, 23, 58, 30, 24, 42, 15, 23, 29, 22, 44, 25, 12, 25, 11, 31, 13 },
			new[] { 27, 32, 39, 12, 25, 23, 29, 18, 13, 19, 27, 31, 39, 33, 37, 23, 29, 33, 43, 26, 22, 51, 39, 25 },
			new[] { 53, 46, 28, 34, 18, 38, 51, 66, 28, 29, 43, 33, 34, 31, 34, 34, 24, 46, 21, 43, 29, 53 },
			new[] { 18, 25, 27, 44, 27, 33, 20, 29, 37, 36, 21, 21, 25, 29, 38, 20, 41, 37, 37, 21, 26, 20, 37, 20, 30 },
			new[] { 54, 55, 24, 43, 26, 81, 40, 40, 44, 14, 47, 40, 14, 17, 29, 43, 27, 17, 19, 8, 30, 19, 32, 31, 31, 32, 34, 21, 30 },
			new[] { 17, 18, 17, 22, 14, 42, 22, 18, 31, 19, 23, 16, 22, 15, 19, 14, 19, 34, 11, 37, 20, 12, 21, 27, 28, 23, 9, 27, 36, 27, 21, 33, 25, 33, 27, 23 },
			new[] { 11, 70, 13, 24, 17, 22, 28, 36, 15, 44 },
			new[] { 11, 20, 32, 23, 19, 19, 73, 18, 38, 39, 36, 47, 31 },
			new[] { 22, 23, 15, 17, 14, 14, 10, 17, 32, 3 },
			new[] { 22, 13, 26, 21, 27, 30, 21, 22, 35, 22, 20, 25, 28, 22, 35, 22, 16, 21, 29, 29, 34, 30, 17, 25, 6, 14, 23, 28, 25, 31, 40, 22, 33, 37, 16, 33, 24, 41, 30, 24, 34, 17 },
			new[] { 6, 12, 8, 8, 12, 10, 17, 9, 20, 18, 7, 8, 6, 7, 5, 11, 15, 50, 14, 9, 13, 31, 6, 10, 22, 12, 14, 9, 11, 12, 24, 11, 22, 22, 28, 12, 40, 22, 13, 17, 13, 11, 5, 26, 17, 11, 9, 14, 20, 23, 19, 9, 6, 7, 23, 13, 11, 11, 17, 12, 8, 12, 11, 10, 13, 20, 7, 35, 36, 5, 24, 20, 28, 23, 10, 12, 20, 72, 13, 19, 16, 8, 18, 12, 13, 17, 7, 18, 52, 17, 16, 15, 5, 23, 11, 13, 12, 9, 9, 5, 8, 28, 22, 35, 45, 48, 43, 13, 31, 7, 10, 10, 9, 8, 18, 19, 2, 29, 176, 7, 8, 9, 4, 8, 5, 6, 5, 6, 8, 8, 3, 18, 3, 3, 21, 26, 9, 8, 24, 13, 10, 7, 12, 15, 21, 10, 20, 14, 9, 6 },
			new[] { 33, 22, 35, 27, 23, 35, 27, 36, 18, 32, 31, 28, 25, 35, 33, 33, 28, 24, 29, 30, 31, 29, 35, 34, 28, 28, 27, 28, 27, 33, 31 },
			new[] { 18, 26, 22, 16, 20, 12, 29, 17, 18, 20, 10, 14 },
			new[] { 17, 17, 11, 16, 16, 13, 13, 14 },
			new[] { 31, 22, 26, 6, 30, 13, 25, 22, 21, 34, 16, 6, 22, 32, 9, 14, 14, 7, 25, 6, 17, 25, 18, 23, 12, 21, 13, 29, 24, 33, 9, 20, 24, 17, 10, 22, 38, 22, 8, 31, 29, 25, 28, 28, 25, 13, 15, 22, 26, 11, 23, 15, 12, 17, 13, 12, 21, 14, 21, 22, 11, 12, 19, 12, 25, 24 },
			new[] { 19, 37, 25, 31, 31, 30, 34, 22, 26, 25, 23, 17, 27, 22, 21, 21, 27, 23, 15, 18, 14, 30, 40, 10, 38, 24, 22, 17, 32, 24, 40, 44, 26, 22, 19, 32, 21, 28, 18, 16, 18, 22, 13, 30, 5, 28, 7, 47, 39, 46, 64, 34 },
			new[] { 22, 22, 66, 22, 22 },
			new[] { 28, 10, 27, 17, 17, 14, 27, 18, 11, 22, 25, 28, 23, 23, 8, 63, 24, 32, 14, 49, 32, 31, 49, 27, 17, 21, 36, 26, 21, 26, 18, 32, 33, 31, 15, 38, 28, 23, 29, 49, 26, 20, 27, 31, 25, 24, 23, 35 },
			new[] { 21, 49, 30, 37, 31, 28, 28, 27, 27, 21, 45, 13 },
			new[] { 11, 23, 5, 19, 15, 11, 16, 14, 17, 15, 12, 14, 16, 9 },
			new[] { 20, 32, 21 },
			new[] { 15, 16, 15, 13, 27, 14, 17, 14, 15 },
			new[] { 21 },
			new[] { 17, 10, 10, 11 },
			new[] { 16, 13, 12, 13, 15, 16, 20 },
			new[] { 15, 13, 19 },
			new[] { 17, 20, 19 },
			new[] { 18, 15, 20 },
			new[] { 15, 23 },
			new[] { 21, 13, 10, 14, 11, 15, 14, 23, 17, 12, 17, 14, 9, 21 },
			new[] { 14, 17, 18, 6 },
			new[] { 25, 23, 17, 25, 48, 34, 29, 34, 38, 42, 30, 50, 58, 36, 39, 28, 27, 35, 30, 34, 46, 46, 39, 51, 46, 75, 66, 20 },
			new[] { 45, 28, 35, 41, 43, 56, 37, 38, 50, 52, 33, 44, 37, 72, 47, 20 },
			new[] { 80, 52, 38, 44, 39, 49, 50, 56, 62, 42, 54, 59, 35, 35, 32, 31, 37, 43, 48, 47, 38, 71, 56, 53 },
			new[] { 51, 25, 36, 54, 47, 71, 53, 59, 41, 42, 57, 50, 38, 31, 27, 33, 26, 40, 42, 31, 25 },
			new[] { 26, 47, 26, 37, 42, 15, 60, 40, 43, 48, 30, 25, 52, 28, 41, 40, 34, 28, 41, 38, 40, 30, 35, 27, 27, 32, 44, 31 },
			new[] { 32, 29, 31, 25, 21, 23, 25, 39, 33, 21, 36, 21, 14, 23, 33, 27 },
			new[] { 31, 16, 23, 21, 13, 20, 40, 13, 27, 33, 34, 31, 13, 40, 58, 24 },
			new[] { 24, 17, 18, 18, 21, 18, 16, 24, 15, 18, 33, 21, 14 },
			new[] { 24, 21, 29, 31, 26, 18 },
			new[] { 23, 22, 21, 32, 33, 24 },
			new[] { 30, 30, 21, 23 },
			new[] { 29, 23, 25, 18 },
			new[] { 10, 20, 13, 18, 28 },
			new[] { 12, 17, 18 },
			new[] { 20, 15, 16, 16, 25, 21 },
			new[] { 18, 26, 17, 22 },
			new[] { 16, 15, 15 },
			new[] { 25 },
			new[] { 14, 18, 19, 16, 14, 20, 28, 13, 28, 39, 40, 29, 25 },
			new[] { 27, 26, 18, 17, 20 },
			new[] { 25, 25, 22, 19, 14 },
			new[] { 21, 22, 18 },
			new[] { 10, 29, 24, 21, 21 },
			new[] { 13 },
			new[] { 14 },
			new[] { 25 },
			new[] { 20, 29, 22, 11, 14, 17, 17, 13, 21, 11, 19, 17, 18, 20, 8, 21, 18, 24, 21, 15, 27, 21 } };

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
		/// The last verse of the chapter in its versification.
		/// </summary>
		public int LastVerse
		{
			get
			{
				if (bookNum < 1 || bookNum > lastVerses.Length || chapterNum < 1 || chapterNum > lastVerses[bookNum - 1].Length)
					return 1;
				return lastVerses[bookNum - 1][chapterNum - 1];
			}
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
