/*
 * Stand-in for SCReference of the COM type library SCRIPTUREOBJECTSLib: a scripture reference
 * given to a project text object, filled by parsing text such as "GEN 1:1".
 */
using Paratext;

namespace SCRIPTUREOBJECTSLib
{
    public interface SCReference
    {
        ScrVers Versification { get; set; }

        /// <summary>
        /// Reads a reference of the form "BOOK chapter:verse", e.g. "GEN 1:1" or "GEN 1:0".
        /// </summary>
        void Parse(string reference);

        /// <summary>
        /// The 1-based canon number of the parsed book.
        /// </summary>
        int BookNum { get; }

        int ChapterNum { get; }
    }
}
