/*
 * The books of the canon in their standard order, each with its 3-letter id: the Old Testament
 * (1-39), the New Testament (40-66), then the deuterocanonical books. Book numbers are 1-based.
 */
using System;

namespace Paratext
{
	public static class Canon
	{
		private static readonly string[] bookIds = {
			"GEN", "EXO", "LEV", "NUM", "DEU", "JOS", "JDG", "RUT", "1SA", "2SA", "1KI", "2KI", "1CH",
			"2CH", "EZR", "NEH", "EST", "JOB", "PSA", "PRO", "ECC", "SNG", "ISA", "JER", "LAM", "EZK",
			"DAN", "HOS", "JOL", "AMO", "OBA", "JON", "MIC", "NAM", "HAB", "ZEP", "HAG", "ZEC", "MAL",
			"MAT", "MRK", "LUK", "JHN", "ACT", "ROM", "1CO", "2CO", "GAL", "EPH", "PHP", "COL", "1TH",
			"2TH", "1TI", "2TI", "TIT", "PHM", "HEB", "JAS", "1PE", "2PE", "1JN", "2JN", "3JN", "JUD",
			"REV",
			"TOB", "JDT", "ESG", "WIS", "SIR", "BAR", "LJE", "S3Y", "SUS", "BEL", "1MA", "2MA", "3MA",
			"4MA", "1ES", "2ES", "MAN", "PS2", "ODA", "PSS" };

		private const int lastOTBook = 39;
		private const int lastNTBook = 66;

		public static int LastBook
		{
			get { return bookIds.Length; }
		}

		/// <summary>
		/// 1 gives "GEN"; a number outside the canon gives "".
		/// </summary>
		public static string BookNumberToId(int bookNum)
		{
			return bookNum >= 1 && bookNum <= bookIds.Length ? bookIds[bookNum - 1] : "";
		}

		/// <summary>
		/// "GEN" gives 1; an unknown id gives 0.
		/// </summary>
		public static int BookIdToNumber(string id)
		{
			return Array.IndexOf(bookIds, id) + 1;
		}

		public static bool IsBookOT(string id)
		{
			int bookNum = BookIdToNumber(id);
			return bookNum >= 1 && bookNum <= lastOTBook;
		}

		public static bool IsBookNT(string id)
		{
			int bookNum = BookIdToNumber(id);
			return bookNum > lastOTBook && bookNum <= lastNTBook;
		}
	}
}
