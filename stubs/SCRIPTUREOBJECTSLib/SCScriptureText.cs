/*
 * Stand-in for SCScriptureText of the COM type library SCRIPTUREOBJECTSLib: a scripture project
 * whose settings are in <settings folder>/<name>.ssf and whose text is in files in its Directory,
 * one file a book or, in the old layout, one file a chapter. The program reaches it only through
 * ScrTextOld.
 */
using Paratext;

namespace SCRIPTUREOBJECTSLib
{
    public interface SCScriptureText
    {
        /// <summary>
        /// Reads the settings of the named project from its .ssf file.
        /// </summary>
        void Load(string name);

        /// <summary>
        /// Writes the settings to the .ssf file of the given project name.
        /// </summary>
        void Save(string name);

        /// <summary>
        /// "" when the setting is not there.
        /// </summary>
        string GetParameterValue(string name);

        void SetParameterValue(string name, string value);

        /// <summary>
        /// The USFM of the referenced book, or of its chapter when singleChapter is not 0; a
        /// doMapIn other than 0 runs the project's mapin.cct over the bytes first.
        /// </summary>
        string GetText(SCReference reference, int singleChapter, int doMapIn);

        /// <summary>
        /// Writes the USFM as the referenced chapter when chapterOnly is not 0, else as the whole
        /// book; a doMapOut other than 0 runs the project's mapout.cct over the bytes last.
        /// </summary>
        void PutText(SCReference reference, int chapterOnly, int doMapOut, string usfm);

        /// <summary>
        /// The path of the file holding the reference; first and last are set to the first and
        /// last chapter it holds. A file that is not there gives "" unless fAlwaysReturnName is
        /// not 0.
        /// </summary>
        string FileName(SCReference pSCReference, SCReference pSCReferenceFirst, SCReference pSCReferenceLast,
            int fAlwaysReturnName);

        /// <summary>
        /// The path of the project's text file number iFileNumber (0-based, books present in canon
        /// order, chapters in order), with first and last set as FileName does; "" past the end.
        /// </summary>
        string NthFileName(int iFileNumber, SCReference pSCReferenceFirst, SCReference pSCReferenceLast);

        /// <summary>
        /// The style at a 0-based place in the stylesheet, or null past its end.
        /// </summary>
        SCTag NthTag(int i);

        /// <summary>
        /// The 0-based place of a marker in the stylesheet, or -1.
        /// </summary>
        int TagIndex(string tagName);

        string Name { get; set; }
        string Directory { get; set; }
        string BooksPresent { get; set; }
        string FileNameForm { get; set; }
        string FileNamePrePart { get; set; }
        string FileNamePostPart { get; set; }
        string FileNameChapterNumberForm { get; set; }
        string FullName { get; set; }
        string Language { get; set; }
        string Encoding { get; set; }
        string StyleSheet { get; set; }
        string SettingsDirectory { get; }

        /// <summary>
        /// Like BooksPresent, but found on disk: '1' for each book that has a text file.
        /// </summary>
        string TextsPresent { get; }

        /// <summary>
        /// 1 when the project may be edited, else 0.
        /// </summary>
        int Editable { get; set; }

        ScrVers Versification { get; set; }
    }
}
