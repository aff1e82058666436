/*
 * Stand-in for the SCScriptureTextClass coclass of the COM type library SCRIPTUREOBJECTSLib, which
 * the program uses to read old projects kept one file a chapter. Its settings are read from and
 * written to <settings folder>/<name>.ssf in the XML form ScrText uses: a ScriptureText root, one
 * element a setting, and a Naming element whose PrePart, PostPart, BookNameForm and
 * ChapterNumberForm attributes give the parts of the text file names. Text files are named as
 * ScrText.CreateTextFileName names them: a by-book project has Directory/<pre><book><post>, a
 * by-chapter project (ChapterNumberForm "01" or "1") has Directory/<BOOK ID>/<pre><book><chapter><post>.
 * Text is decoded and encoded with the code page number in the Encoding setting; a byte order
 * mark at the start of a file is dropped on reading, and none is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Paratext;

namespace SCRIPTUREOBJECTSLib
{
    public class SCScriptureTextClass : SCScriptureText
    {
        /// <summary>
        /// Every setting of the .ssf file by element name, written back in this order by Save.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();

        /// <summary>
        /// A \c marker and its chapter number; the text of a chapter runs from its marker to the next.
        /// </summary>
        private static Regex chapterRegex = new Regex(@"\\c\s+(\d+)");
        private static Regex markerRegex = new Regex(@"^\s*\\Marker\s+(\S+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The markers of the stylesheet at markersPath, in file order; read on first need.
        /// </summary>
        private List<string> markers;
        private string markersPath;

        /// <summary>
        /// Reads the settings file the same flat way ScrText does: an element names the setting
        /// that its text sets, ScriptureText and File are containers, and the Naming attributes
        /// set the four file name settings. A project without a Name setting takes the name given.
        /// </summary>
        public void Load(string name)
        {
            parameters.Clear();
            string curParamName = "";
            using (FileStream fs = new FileStream(SsfPath(name), FileMode.Open, FileAccess.Read))
            {
                XmlReader reader = XmlReader.Create(fs);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ScriptureText" || reader.Name == "File")
                            curParamName = "";
                        else if (reader.Name == "Naming")
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "PrePart")
                                    FileNamePrePart = reader.Value;
                                else if (reader.Name == "PostPart")
                                    FileNamePostPart = reader.Value;
                                else if (reader.Name == "BookNameForm")
                                    FileNameForm = reader.Value;
                                else if (reader.Name == "ChapterNumberForm")
                                    FileNameChapterNumberForm = reader.Value;
                            }
                        }
                        else
                            curParamName = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.Text && curParamName != "")
                        parameters[curParamName] = reader.Value;
                }
            }
            if (Name == "")
                Name = name;
        }

        /// <summary>
        /// Writes every setting as an element, then the Naming element, as ScrText saves.
        /// </summary>
        public void Save(string name)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(SsfPath(name), settings))
            {
                writer.WriteStartElement("ScriptureText");
                foreach (KeyValuePair<string, string> parameter in parameters)
                    writer.WriteElementString(parameter.Key, parameter.Value);
                writer.WriteStartElement("Naming");
                writer.WriteAttributeString("PrePart", FileNamePrePart);
                writer.WriteAttributeString("PostPart", FileNamePostPart);
                writer.WriteAttributeString("BookNameForm", FileNameForm);
                writer.WriteAttributeString("ChapterNumberForm", FileNameChapterNumberForm);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public string GetParameterValue(string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : "";
        }

        public void SetParameterValue(string name, string value)
        {
            parameters[name] = value;
        }

        /// <summary>
        /// A by-chapter project gives the chapter's file, or every chapter file of the book from
        /// chapter 1 on, joined as they are. A by-book project gives its book file, or the part of
        /// it from the chapter's \c marker to the next. A file that is not there gives "".
        /// </summary>
        public string GetText(SCReference reference, int singleChapter, int doMapIn)
        {
            if (ByChapter)
            {
                if (singleChapter != 0)
                    return ReadText(FilePath(reference.BookNum, reference.ChapterNum), doMapIn);
                StringBuilder bookText = new StringBuilder();
                foreach (int chapterNum in FileChapters(reference.BookNum))
                    bookText.Append(ReadText(FilePath(reference.BookNum, chapterNum), doMapIn));
                return bookText.ToString();
            }
            string text = ReadText(FilePath(reference.BookNum, 0), doMapIn);
            if (singleChapter == 0)
                return text;
            string chapterText;
            SplitIntoChapters(text).TryGetValue(reference.ChapterNum, out chapterText);
            return chapterText ?? "";
        }

        /// <summary>
        /// A by-chapter project gets the chapter's file, or one file for each \c of the book text.
        /// A by-book project gets its book file, with the chapter put in place of the old one when
        /// chapterOnly is set. The book is then marked present (the settings are not saved).
        /// </summary>
        public void PutText(SCReference reference, int chapterOnly, int doMapOut, string usfm)
        {
            int bookNum = reference.BookNum;
            if (ByChapter && chapterOnly != 0)
                WriteText(FilePath(bookNum, reference.ChapterNum), usfm, doMapOut);
            else if (ByChapter)
            {
                foreach (KeyValuePair<int, string> chapter in SplitIntoChapters(usfm))
                    WriteText(FilePath(bookNum, chapter.Key), chapter.Value, doMapOut);
            }
            else
            {
                if (chapterOnly != 0)
                {
                    SortedDictionary<int, string> chapters = SplitIntoChapters(ReadText(FilePath(bookNum, 0), doMapOut));
                    chapters[reference.ChapterNum] = usfm;
                    usfm = string.Concat(chapters.Values);
                }
                WriteText(FilePath(bookNum, 0), usfm, doMapOut);
            }
            BookSet books = new BookSet(BooksPresent);
            books.Add(bookNum);
            BooksPresent = books.Books;
        }

        public string FileName(SCReference pSCReference, SCReference pSCReferenceFirst, SCReference pSCReferenceLast,
            int fAlwaysReturnName)
        {
            int bookNum = pSCReference.BookNum;
            string path = FilePath(bookNum, pSCReference.ChapterNum);
            int firstChapter = ByChapter ? pSCReference.ChapterNum : 1;
            int lastChapter = firstChapter;
            if (!ByChapter)
            {
                foreach (int chapterNum in SplitIntoChapters(ReadText(path, 0)).Keys)
                    lastChapter = chapterNum;
            }
            string bookId = Canon.BookNumberToId(bookNum);
            pSCReferenceFirst.Parse(bookId + " " + firstChapter + ":0");
            pSCReferenceLast.Parse(bookId + " " + lastChapter + ":0");
            return fAlwaysReturnName != 0 || File.Exists(path) ? path : "";
        }

        public string NthFileName(int iFileNumber, SCReference pSCReferenceFirst, SCReference pSCReferenceLast)
        {
            int fileNumber = 0;
            foreach (int bookNum in new BookSet(BooksPresent).SelectedBookNumbers())
            {
                foreach (int chapterNum in FileChapters(bookNum))
                {
                    if (fileNumber++ == iFileNumber)
                    {
                        SCReference reference = new SCReferenceClass();
                        reference.Parse(Canon.BookNumberToId(bookNum) + " " + chapterNum + ":0");
                        return FileName(reference, pSCReferenceFirst, pSCReferenceLast, 1);
                    }
                }
            }
            return "";
        }

        public SCTag NthTag(int i)
        {
            List<string> styleMarkers = Markers();
            return i < styleMarkers.Count ? new SCTagClass(styleMarkers[i]) : null;
        }

        /// <summary>
        /// The marker is given without its backslash, e.g. "p".
        /// </summary>
        public int TagIndex(string tagName)
        {
            return Markers().IndexOf(tagName);
        }

        public string Name
        {
            get { return GetParameterValue("Name"); }
            set { SetParameterValue("Name", value); }
        }

        /// <summary>
        /// Without a Directory setting the project folder is <settings folder>/<Name>.
        /// </summary>
        public string Directory
        {
            get
            {
                string directory = GetParameterValue("Directory");
                return directory == "" ? Path.Combine(SettingsDirectory, Name) : directory;
            }
            set { SetParameterValue("Directory", value); }
        }

        /// <summary>
        /// One character a book in canon order, '1' for a book present.
        /// </summary>
        public string BooksPresent
        {
            get { return GetParameterValue("BooksPresent"); }
            set { SetParameterValue("BooksPresent", value); }
        }

        /// <summary>
        /// "MAT" names files by book id, "40" or "41" by book number, anything else by both.
        /// </summary>
        public string FileNameForm
        {
            get { return GetParameterValue("FileNameBookNameForm"); }
            set { SetParameterValue("FileNameBookNameForm", value); }
        }

        public string FileNamePrePart
        {
            get { return GetParameterValue("FileNamePrePart"); }
            set { SetParameterValue("FileNamePrePart", value); }
        }

        public string FileNamePostPart
        {
            get { return GetParameterValue("FileNamePostPart"); }
            set { SetParameterValue("FileNamePostPart", value); }
        }

        /// <summary>
        /// "" for a by-book project; "01" (two digits or more) or "1" for the chapter number in
        /// the file names of a by-chapter project.
        /// </summary>
        public string FileNameChapterNumberForm
        {
            get { return GetParameterValue("FileNameChapterNumberForm"); }
            set { SetParameterValue("FileNameChapterNumberForm", value); }
        }

        public string FullName
        {
            get { return GetParameterValue("FullName"); }
            set { SetParameterValue("FullName", value); }
        }

        public string Language
        {
            get { return GetParameterValue("Language"); }
            set { SetParameterValue("Language", value); }
        }

        /// <summary>
        /// The code page number of the text files, e.g. "65001" for UTF-8 or "1252".
        /// </summary>
        public string Encoding
        {
            get { return GetParameterValue("Encoding"); }
            set { SetParameterValue("Encoding", value); }
        }

        /// <summary>
        /// The stylesheet's file name in the settings folder.
        /// </summary>
        public string StyleSheet
        {
            get { return GetParameterValue("StyleSheet"); }
            set { SetParameterValue("StyleSheet", value); }
        }

        public string SettingsDirectory
        {
            get { return ScrTextCollection.SettingsDirectory; }
        }

        public string TextsPresent
        {
            get
            {
                StringBuilder present = new StringBuilder();
                for (int bookNum = 1; bookNum <= Canon.LastBook; bookNum++)
                    present.Append(FileChapters(bookNum).Count > 0 ? '1' : '0');
                return present.ToString();
            }
        }

        /// <summary>
        /// Stored as "T" or "F", as ScrText stores it.
        /// </summary>
        public int Editable
        {
            get { return GetParameterValue("Editable") == "T" ? 1 : 0; }
            set { SetParameterValue("Editable", value != 0 ? "T" : "F"); }
        }

        /// <summary>
        /// Stored as the number of the versification, as ScrText stores it; none gives English.
        /// </summary>
        public ScrVers Versification
        {
            get
            {
                int vers;
                return int.TryParse(GetParameterValue("Versification"), out vers) ? (ScrVers)vers : ScrVers.English;
            }
            set { SetParameterValue("Versification", ((int)value).ToString()); }
        }

        private bool ByChapter
        {
            get { return FileNameChapterNumberForm != ""; }
        }

        private string SsfPath(string name)
        {
            return Path.Combine(SettingsDirectory, name + ".ssf");
        }

        /// <summary>
        /// The text file of a book, or of a chapter of a by-chapter project. Book numbers in names
        /// run 01-39, then 41-99 from MAT on, then A0, B0, C0 and on from book 100.
        /// </summary>
        private string FilePath(int bookNum, int chapterNum)
        {
            string bookCode;
            if (bookNum < 10)
                bookCode = "0" + bookNum;
            else if (bookNum < 40)
                bookCode = bookNum.ToString();
            else if (bookNum < 100)
                bookCode = (bookNum + 1).ToString();
            else if (bookNum < 110)
                bookCode = "A" + (bookNum - 100);
            else if (bookNum < 120)
                bookCode = "B" + (bookNum - 110);
            else
                bookCode = "C" + (bookNum - 120);

            string bookId = Canon.BookNumberToId(bookNum);
            string name = FileNamePrePart;
            if (FileNameForm == "MAT")
                name += bookId;
            else if (FileNameForm == "40" || FileNameForm == "41")
                name += bookCode;
            else
                name += bookCode + bookId;

            if (!ByChapter)
                return Path.Combine(Directory, name + FileNamePostPart);
            name += FileNameChapterNumberForm == "1" ? chapterNum.ToString() : chapterNum.ToString("00");
            return Path.Combine(Directory, bookId, name + FileNamePostPart);
        }

        /// <summary>
        /// The chapters that start a file of the book: 1, 2, ... up to the first chapter file that
        /// is not there, or just 1 for the book file of a by-book project.
        /// </summary>
        private List<int> FileChapters(int bookNum)
        {
            List<int> chapters = new List<int>();
            if (!ByChapter)
            {
                if (File.Exists(FilePath(bookNum, 0)))
                    chapters.Add(1);
                return chapters;
            }
            for (int chapterNum = 1; File.Exists(FilePath(bookNum, chapterNum)); chapterNum++)
                chapters.Add(chapterNum);
            return chapters;
        }

        /// <summary>
        /// Chapter texts by number; text before the first \c goes with the first chapter, and
        /// text without any \c is chapter 1.
        /// </summary>
        private static SortedDictionary<int, string> SplitIntoChapters(string usfm)
        {
            SortedDictionary<int, string> chapters = new SortedDictionary<int, string>();
            MatchCollection chapterMarkers = chapterRegex.Matches(usfm);
            if (chapterMarkers.Count == 0)
                chapters[1] = usfm;
            for (int i = 0; i < chapterMarkers.Count; i++)
            {
                int start = i == 0 ? 0 : chapterMarkers[i].Index;
                int end = i + 1 < chapterMarkers.Count ? chapterMarkers[i + 1].Index : usfm.Length;
                int chapterNum = int.Parse(chapterMarkers[i].Groups[1].Value);
                string earlier;
                chapters.TryGetValue(chapterNum, out earlier);
                chapters[chapterNum] = earlier + usfm.Substring(start, end - start);
            }
            return chapters;
        }

        /// <summary>
        /// The decoded text of a file without a leading byte order mark (so that chapters join
        /// cleanly), or "" when it is not there; mapin.cct in Directory is run over the bytes
        /// first when doMapIn is set and the table is there.
        /// </summary>
        private string ReadText(string path, int doMapIn)
        {
            if (!File.Exists(path))
                return "";
            byte[] data = File.ReadAllBytes(path);
            string mapinPath = Path.Combine(Directory, "mapin.cct");
            if (doMapIn != 0 && File.Exists(mapinPath))
                data = new CCTable(mapinPath).Run(data);
            string text = TextEncoding.GetString(data);
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        /// <summary>
        /// Encodes and writes the text, making the book folder when needed; mapout.cct in
        /// Directory is run over the bytes last when doMapOut is set and the table is there.
        /// </summary>
        private void WriteText(string path, string text, int doMapOut)
        {
            byte[] data = TextEncoding.GetBytes(text);
            string mapoutPath = Path.Combine(Directory, "mapout.cct");
            if (doMapOut != 0 && File.Exists(mapoutPath))
                data = new CCTable(mapoutPath).Run(data);
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        private System.Text.Encoding TextEncoding
        {
            get { return System.Text.Encoding.GetEncoding(int.Parse(Encoding)); }
        }

        private List<string> Markers()
        {
            string path = Path.Combine(SettingsDirectory, Path.GetFileName(StyleSheet));
            if (markers == null || markersPath != path)
            {
                markers = new List<string>();
                markersPath = path;
                foreach (string line in File.ReadAllLines(path))
                {
                    Match m = markerRegex.Match(line);
                    if (m.Success)
                        markers.Add(m.Groups[1].Value);
                }
            }
            return markers;
        }
    }
}
