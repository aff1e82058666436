/*
 * Stand-in for the SCReferenceClass coclass of the COM type library SCRIPTUREOBJECTSLib. It keeps
 * the book and chapter of the last parsed reference; the verse is read past and not kept.
 */
using Paratext;

namespace SCRIPTUREOBJECTSLib
{
    public class SCReferenceClass : SCReference
    {
        private int bookNum;
        private int chapterNum;

        public ScrVers Versification { get; set; }

        /// <summary>
        /// "GEN 3:1" gives book 1, chapter 3. Text not of that form throws (an unknown book gives
        /// book 0).
        /// </summary>
        public void Parse(string reference)
        {
            string[] bookAndRest = reference.Trim().Split(' ');
            bookNum = Canon.BookIdToNumber(bookAndRest[0].ToUpperInvariant());
            chapterNum = int.Parse(bookAndRest[bookAndRest.Length - 1].Split(':')[0]);
        }

        public int BookNum
        {
            get { return bookNum; }
        }

        public int ChapterNum
        {
            get { return chapterNum; }
        }
    }
}
