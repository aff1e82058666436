/*
 * Wraps a COM scripture-text object held in sctext and forwards names, file-naming, encoding,
 * versification and parameter settings to it. Book or chapter text is read and written through
 * SCReference objects built from VerseRef values. Language-dependent values such as font, size,
 * direction and character categories come from a ScrLanguage engine that LoadLanguage creates on
 * first need, Reload drops, and setting Language replaces. The Joined members merge a HEB or LXX
 * text with GRK when the shared collection holds both, and hide GRK itself. PutText raises
 * TextChanged after each write, and the static SplitIntoChapters breaks USFM book text apart at
 * its \c markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GALBEDEX.ScriptureChecks;
using SCRIPTUREOBJECTSLib;
using System.Text.RegularExpressions;

namespace Paratext
{
	/// <summary>
	/// Implements IGetText and IPutText, so other code can read whole books and write book or
	/// chapter text through this wrapper.
	/// </summary>
	public class ScrTextOld : IGetText, IPutText
	{
		/// <summary>
		/// Creates an empty COM text without loading anything, so directory stays null until the
		/// Directory setter assigns it.
		/// </summary>
		public ScrTextOld()
		{
			sctext = new SCScriptureTextClass();
		}
		public ScrTextOld(string name): this(name, false)
		{
		}
		/// <summary>
		/// When ignoreLoadErrors is true, a failed load is swallowed and directory is left null;
		/// otherwise the load exception propagates unchanged.
		/// </summary>
		public ScrTextOld(string name, bool ignoreLoadErrors)
		{
			try
			{
				sctext = new SCScriptureTextClass();
				sctext.Load(name);
				directory = sctext.Directory;
			}
			catch (Exception)
			{
				if (!ignoreLoadErrors)
					throw;
			}
			// The resource check runs after loading because IsResourceText reads a loaded
			// parameter; access needs both the collection registration flag and the registration
			// info to allow it.
			if (IsResourceText)
			{
				if (!ScrTextCollection.RegistrationOK || !RegistrationInfo.AllowAccessToResources())
					throw new ParatextNotRegisteredException();
			}
		}

		public void Save()
		{
			sctext.Save(Name);
		}

		public void Save(string name)
		{
			sctext.Save(name);
		}

		public void Reload()
		{
			// Name reads through sctext, so it must be captured before the old COM object is
			// released and replaced.
			string oldName = Name;
			Dispose(sctext);
			sctext = new SCScriptureTextClass();
			sctext.Load(oldName);
			// The caches belong to the old settings; nulling languageEngine makes the next
			// LoadLanguage call rebuild it from the reloaded language.
			tagCache.Clear();
			scTagCache.Clear();
			languageEngine = null;
		}

		public string Name
		{
			get { return sctext.Name; }
			set { sctext.Name = value;}
		}

		/// <summary>
		/// When GRK exists alongside HEB or LXX, the pair is shown as one text: GRK returns null so
		/// callers can hide it, HEB gives "HEB/GRK" and LXX gives "LXX/GRK". Any other name, or a
		/// collection without GRK, returns Name unchanged.
		/// </summary>
		public string JoinedName
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK") &&
					(ScrTextCollection.ContainsKey("HEB") || ScrTextCollection.ContainsKey("LXX")))
				{
					if (Name == "GRK")
						return null;
					if (Name == "HEB")
						return "HEB/GRK";
					if (Name == "LXX")
						return "LXX/GRK";
				}
				return Name;
			}
		}

		/// <summary>
		/// Same joining rule as JoinedName applied to full names: HEB or LXX get GRK's full name
		/// appended after a slash, and GRK returns null.
		/// </summary>
		public string JoinedFullName
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK") &&
					(ScrTextCollection.ContainsKey("HEB") || ScrTextCollection.ContainsKey("LXX")))
				{
					if (Name == "GRK")
						return null;
					if (Name == "HEB")
						return FullName + "/" + ScrTextCollection.Get("GRK").FullName;
					if (Name == "LXX")
						return FullName + "/" + ScrTextCollection.Get("GRK").FullName;
				}
				return FullName;
			}
		}


		/// <summary>
		/// Returns null exactly when JoinedName does, so a hidden GRK text gets no label;
		/// otherwise, for example, "HEB/GRK - " followed by the joined full names.
		/// </summary>
		public string JoinedNameAndFullName
		{
			get
			{
				if (JoinedName == null)
					return null;
				return JoinedName + " - " + JoinedFullName;
			}
		}


		/// <summary>
		/// Same joining rule for language names: this text's language, a slash, then GRK's
		/// language.
		/// </summary>
		public string JoinedLanguage
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK") &&
					(ScrTextCollection.ContainsKey("HEB") || ScrTextCollection.ContainsKey("LXX")))
				{
					if (Name == "GRK")
						return null;
					if (Name == "HEB")
						return Language + "/" + ScrTextCollection.Get("GRK").Language;
					if (Name == "LXX")
						return Language + "/" + ScrTextCollection.Get("GRK").Language;
				}

				return Language;
			}
		}

		/// <summary>
		/// this is the directory in which the scripture text was found.  Therefore, changing
		/// it won't have any affect on the save location until you call save.
		/// </summary>
		public string Directory
		{
			get { return directory; }
			set
			{
				// The field and the COM object are updated together so the getter and the COM
				// object stay in step.
				directory = value;
				sctext.Directory = value;
			}
		}
		public bool Editable
		{
			// The COM object stores the flag as an int; any non-zero value reads as true, and
			// writes store 1 or 0.
			get { return sctext.Editable != 0;}
			set { sctext.Editable = value ? 1 : 0 ;}
		}

		public string STYPath
		{
			// StyleSheet returns only a file name, so the stylesheet is always looked up inside
			// the settings directory.
			get { return System.IO.Path.Combine(SettingsDirectory, StyleSheet); }
		}

		public string AnnotatedName
		{
			get
			{
				return Name + " -  " + FullName;
			}
		}

		public string LDSPath
		{
			get
			{
				// The language definition file is named after the language; for example, language
				// English gives English.lds in the settings directory.
				return System.IO.Path.Combine(SettingsDirectory, Language + ".lds");
			}
		}

		public string SSFPath
		{
			get
			{
				return System.IO.Path.Combine(SettingsDirectory, Name + ".ssf");
			}
		}

		public BookSet JoinedBooksPresentSet
		{
			get
			{
				// Starts from this text's own books. HEB then adds the books of GRK and LXX when
				// they exist, LXX adds GRK's books, and any other name keeps only its own set.
				BookSet returnValue = new BookSet(BooksPresentSet);
				if (Name == "HEB" && ScrTextCollection.ContainsKey("GRK"))
				{
					foreach (int bookNum in ScrTextCollection.Get("GRK").BooksPresentSet.SelectedBookNumbers())
						returnValue.Add(bookNum);
				}
				if (Name == "HEB" && ScrTextCollection.ContainsKey("LXX"))
				{
					foreach (int bookNum in ScrTextCollection.Get("LXX").BooksPresentSet.SelectedBookNumbers())
						returnValue.Add(bookNum);
				}
				if (Name == "LXX" && ScrTextCollection.ContainsKey("GRK"))
				{
					foreach (int bookNum in ScrTextCollection.Get("GRK").BooksPresentSet.SelectedBookNumbers())
						returnValue.Add(bookNum);
				}
				return returnValue;
			}
		}

		public BookSet BooksPresentSet
		{
			get
			{
				return new BookSet(sctext.BooksPresent);
			}
			set
			{
				sctext.BooksPresent = value.Books;
			}
		}

		public string FileNameForm
		{
			get { return sctext.FileNameForm;}
			set { sctext.FileNameForm = value;}
		}

		public string FileNamePrePart
		{
			get { return sctext.FileNamePrePart; }
			set { sctext.FileNamePrePart = value; }
		}

		public string FileNamePostPart
		{
			get { return  sctext.FileNamePostPart; }
			set { sctext.FileNamePostPart = value; }
		}

		public string FileNameChapterNumberForm
		{
			get { return sctext.FileNameChapterNumberForm;}
			set { sctext.FileNameChapterNumberForm = value;}
		}

		public string FullName
		{
			get { return sctext.FullName; }
			set { sctext.FullName = value;}
		}

		public string SettingsDirectory
		{
			get
			{
				// Read once from the COM object and cached in settingsDirectory; later changes to
				// Directory do not refresh it.
				if (settingsDirectory == null)
					settingsDirectory = sctext.SettingsDirectory;
				return settingsDirectory;
			}
		}

		public string GetParameterValue(string name)
		{
			return sctext.GetParameterValue(name);
		}

		public virtual void SetParameterValue(string name, string val)
		{
			sctext.SetParameterValue(name, val);
		}

		public ScrVers Versification
		{
			get
			{
				return sctext.Versification;
			}
			set
			{
				sctext.Versification = value;
			}
		}

		public bool IsZipped
		{
			// Parameter flags are true only for the exact value "T"; any other value means false.
			get { return GetParameterValue("Zipped") == "T";}
		}


		public bool IsResourceText
		{
			get { return GetParameterValue("ResourceText") == "T"; }
		}


		/// <summary>
		/// Returns the stored code, or on first use builds a six-digit code from four random bytes.
		/// The unsigned value modulo 1000000 is zero-padded, so 42 becomes "000042". The new code
		/// is stored and the project saved at once, so later calls return the same value.
		/// </summary>
		public string GetAuthorizationCode()
		{
			string authorizationCode = GetParameterValue("AuthorizationCode");
			if (authorizationCode == "")
			{
				byte[] randomBytes = new byte[4];
				using (System.Security.Cryptography.RNGCryptoServiceProvider randomNumberMaker = new System.Security.Cryptography.RNGCryptoServiceProvider())
					randomNumberMaker.GetBytes(randomBytes);
				authorizationCode = String.Format("{0:000000}", (int)(BitConverter.ToUInt32(randomBytes, 0) % 1000000));
				SetParameterValue("AuthorizationCode", authorizationCode);
				Save();
			}
			return authorizationCode;
		}

		/// <summary>
		/// Creates the engine once per load. If the language cannot be loaded, the user is told,
		/// the project language becomes English and an English engine is used. Setting Language
		/// there also assigns languageEngine from the collection before this line replaces it.
		/// </summary>
		private void LoadLanguage()
		{
			if (languageEngine != null)
				return;
			try
			{
				languageEngine = new ScrLanguage(Language);
			}
			catch (Exception)
			{
				MessageBox.Show(string.Format(NetLoc.Localizer.Str("{0}: Could not load language {1}. Switching to English."), Name, Language));
				Language = "English";
				languageEngine = new ScrLanguage(Language);
			}
		}

		/// <summary>
		/// Built on the first CharacterCategorizer call and not cleared by Reload or by setting
		/// Language.
		/// </summary>
		private GALBEDEX.ScriptureChecks.CharacterCategorizer characterCategorizer;

		/// <summary>
		/// this character categorizer gets all letters, combining
		/// characters, medial punctuation, and final punctuation (sentence final)
		/// from the language engine associated with this text.
		/// This is necessary for languages like Amharic whose major sentence
		/// ending characters are not in Unicode at all.
		/// </summary>
		/// <returns></returns>
		public GALBEDEX.ScriptureChecks.CharacterCategorizer CharacterCategorizer()
		{
			if (characterCategorizer != null)
				return characterCategorizer;

			LoadLanguage();

			// The separator defaults to '/' when the language gives an empty General.separator.
			char separator = languageEngine.GetParameterValue("General.separator").Length > 0 ? languageEngine.GetParameterValue("General.separator")[0] : '/';
			int iChr = 0;
			string allChars = "";
			string allMatches = "";
			string singleCharDiacritics = "";
			// Reads Characters.Chr01, Chr02 and so on until an entry reads as empty. Every
			// character except the separator, spaces included, goes into allChars. Each
			// space-separated three-character item with the separator in the middle is a pair.
			// When the first character's uppercase differs from the second, the first goes to
			// singleCharDiacritics and the second to allMatches. For example, "A/a B/b" adds "Aa
			// Bb", "AB" and "ab" respectively.
			while (true)
			{
				++iChr;
				string tag = "Chr" + iChr.ToString("D2");
				string value = languageEngine.GetParameterValue("Characters." + tag);
				if (value == "")
					break;
				foreach (char ch in value)
				{
					if (ch != separator)
						allChars += ch;
				}
				foreach (string str in value.Split())
				{
					if (str.Length == 3 && str[1] == separator)
					{
						char chMatch = str[0];
						char chLower = str[2];
						if (Char.ToUpper(chMatch) != chLower)
						{
							singleCharDiacritics += chMatch;
							allMatches += chLower;
						}
					}
				}
			}
			string medialPunct = languageEngine.GetParameterValue("Punctuation.medial");
			medialPunct += "\u200C\u200D";	//Unicode chars ZWNJ and ZWJ.
			string diacritics = languageEngine.GetParameterValue("Punctuation.diacritics");
			characterCategorizer = new GALBEDEX.ScriptureChecks.CharacterCategorizer(allChars,
				medialPunct, diacritics, allMatches, singleCharDiacritics);
			return characterCategorizer;
		}

		private string GetCVNumber(string text, int offset)
		{
			for (; offset < text.Length && Char.IsWhiteSpace(text[offset]); ++offset)
			{ }
			int cvStart = offset;
			for (; offset < text.Length && !Char.IsWhiteSpace(text[offset]) &&
				text[offset] != '\\'; ++offset)
			{ }
			string cvNum = text.Substring(cvStart, offset - cvStart);
			return cvNum;
		}

		public int DefaultFontSize
		{
			get
			{
				// Int32.Parse throws if the language's General.size is not an integer.
				LoadLanguage();
				string size = languageEngine.GetParameterValue("General.size");
				return Int32.Parse(size);
			}
		}

		public string DefaultFont
		{
			get
			{
				LoadLanguage();
				return languageEngine.GetParameterValue("General.font");
			}
		}

		/// <summary>
		/// Re-write the project files to update dictionaries and to replace
		/// tags with the current tags.  This also will detect discrepancies
		/// in verse numbering.
		/// </summary>
		/// <returns>If the project could not be locked, then return false</returns>
		public bool PersistChanges()
		{
			// Takes a lock over the whole project, passing null for book and chapter, and releases
			// it at once; a null lock means it could not be obtained.
			ITextLock tl = ObtainLock(null, null);
			if (tl == null)
				return false;
			tl.Release();	//Flawfinder: ignore
			return true;
		}

		public bool FiledByChapter
		{
			// A project counts as filed by chapter whenever any chapter-number form is set for its
			// file names.
			get { return FileNameChapterNumberForm != ""; }
		}

		public string Language
		{
			get { return sctext.Language; }
			set
			{
				sctext.Language = value;
				// Replaces the engine with the collection's engine for the new language, so font,
				// size and direction follow at once.
				languageEngine = ScrTextCollection.GetLanguage(sctext.Language);
			}
		}

		public ScrLanguage LanguageEngine
		{
			get
			{
				LoadLanguage();
				return languageEngine;
			}
		}

		#region IGetText Members

		public string GetText(int bookNum)
		{
			// Reads the whole book from chapter 1 verse 0 with mapping in applied.
			return GetText(new VerseRef(bookNum, 1, 0, Versification), false, true);
		}
		#endregion

		#region IPutText Members

		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			// Add and remove are synchronized so handlers can be attached from several threads;
			// PutText reads textChanged directly when raising the event.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { textChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { textChanged -= value; }
		}
		#endregion

		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			// A book missing from the books-present set yields an empty string without a COM call;
			// a COM failure also yields an empty string.
			if (!BooksPresentSet.IsSelected(vref.BookNum))
				return "";
			try
			{
				// The reference is parsed from the VerseRef string under the same versification,
				// and the COM flags are passed as 1 or 0.
				SCReference reference = new SCReferenceClass();
				reference.Versification = vref.Versification;
				reference.Parse(vref.ToString());
				string text = sctext.GetText(reference, singleChapter ? 1 : 0, doMapIn ? 1 : 0);
				return StandardizeCrLfsIfNecessary(text);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				// Some reason the project doesn't have the book!! This bug fix is
				// intended to stop chronic crashing resulting from corrupt
				// BooksPresent values in Settings.xml and .ssf files
				// corresponding to empty actual text.
				if (BooksPresentSet.IsSelected(vref.BookNum))
				{
					BookSet booksPresent = BooksPresentSet;
					booksPresent.Remove(vref.BookNum);
					BooksPresentSet = booksPresent;
				}
				return "";
			}
		}

		/// <summary>
		/// Inspects only the first line break: if it has no preceding CR, every LF becomes CRLF.
		/// For example, "a\nb" becomes "a\r\nb", while "a\r\nb" and text without any LF are
		/// returned unchanged.
		/// </summary>
		public static string StandardizeCrLfsIfNecessary(string text)
		{
			int initialLineBreak = text.IndexOf('\n');
			if (initialLineBreak == -1)
				return text;
			if (initialLineBreak == 0 || text[initialLineBreak - 1] != '\r')
				text = text.Replace("\n", "\r\n");
			return text;
		}

		public ITextLock ObtainLock(string book, string chapter)
		{
			// Locks are requested from ScrTextLock under this project's name.
			return ScrTextLock.ObtainLock(Name, book, chapter);
		}

		public string FileName(SCReference pSCReference, SCReference pSCReferenceFirst,
			SCReference pSCReferenceLast, int fAlwaysReturnName)
		{
			return sctext.FileName(pSCReference, pSCReferenceFirst, pSCReferenceLast, fAlwaysReturnName);
		}

		public string Encoding
		{
			get { return sctext.Encoding; }
			set { sctext.Encoding = value;}
		}

		public SCTag NthTag(int i)
		{
			return sctext.NthTag(i);
		}

		public int TagIndex(string tagName)
		{
			return sctext.TagIndex(tagName);
		}

		public string TextsPresent
		{
			get	{ return sctext.TextsPresent; }
		}

		/// <summary>
		/// Write the text to the project.  The text will be changed in various ways.
		/// Missing \id's will (sometimes) be supplied.  Tags will be standardized.
		/// <para>This function may throw the following exceptions:</para>
		/// code:
		/// E_BadUSFM 0xc2000305
		/// E_Encoding 0xc2000324
		/// E_IDMismatch 0xc2000325
		/// E_IDMissing 0xc2000326
		/// </summary>
		/// <param name="book">book id</param>
		/// <param name="chapter">chapter, or null for the whole book</param>
		/// <param name="doMapOut">whether to map the text out when writing it</param>
		/// <param name="usfm">The new text.</param>
		/// <param name="textLock"></param>
		public void PutText(string book, string chapter, bool doMapOut, string usfm, ITextLock textLock)
		{
			// A null chapter writes the whole book, with the reference at chapter 1 verse 1 and a
			// whole-chapter flag of 0. Otherwise only the given chapter is written.
			VerseRef vref = new VerseRef(book, chapter == null ? "1" : chapter, "1", Versification);
			SCReference reference = new SCReferenceClass();
			reference.Versification = vref.Versification;
			reference.Parse(vref.ToString());
			sctext.PutText(reference, chapter == null ? 0 : 1, doMapOut ? 1 : 0, usfm);
			// Raised only after the COM write returns, so a write that throws raises no event.
			if (textChanged != null)
				textChanged(this, new TextChangedEventArgs(vref.Book, chapter, textLock));
		}

		public bool RightToLeft
		{
			get
			{
				LoadLanguage();
				return languageEngine.RightToLeft;
			}
		}

		public string NthFileName(int iFileNumber, SCReference pSCReferenceFirst, SCReference pSCReferenceLast)
		{
			return sctext.NthFileName(iFileNumber, pSCReferenceFirst, pSCReferenceLast);
		}

		public bool IsEditableText
		{
			get { return GetParameterValue("Editable") == "T";}
		}

		[System.ObsoleteAttribute]
		public int LeftToRight
		{
			get
			{
				if (RightToLeft)
					return 0;
				else
					return 1;
			}
		}

		public override string ToString()
		{
			return Name + " - " + FullName;
		}

		public string StyleSheet
		{
			get
			{
				string styleSheet = sctext.StyleSheet;
				// Only the file name of the stored stylesheet path is returned; the setter passes
				// its value through unchanged.
				return System.IO.Path.GetFileName(styleSheet);

			}
			set
			{
				sctext.StyleSheet = value;
			}
		}

		/// <summary>
		/// Matches a \c marker with the whitespace after it, so each split piece begins with its
		/// chapter number.
		/// </summary>
		static Regex chapterSplitRegex = new Regex(@"\\c\s+", RegexOptions.Compiled);
		static Regex chapterNumberRegex = new Regex(@"^\s*\S+", RegexOptions.Compiled);

		/// <summary>
		/// Returns a list indexed by chapter number minus one, and text with no \c gives an empty
		/// list. Text before the first marker is kept only with chapter 1, and the removed marker
		/// is rebuilt as "\c ". Gaps stay as empty strings, and a repeated chapter throws. For
		/// example, "\id X \c 1 a \c 3 b" gives "\id X \c 1 a ", "", "\c 3 b".
		/// </summary>
		public static List<string> SplitIntoChapters(string bookText)
		{
			List<string> chapters = new List<string>();
			string[] startingChapters = chapterSplitRegex.Split(bookText);
			for (int startingChapter = 1; startingChapter < startingChapters.Length; startingChapter++)
			{
				string currentChapter = startingChapters[startingChapter];
				int chaNum = GetChapterNum(currentChapter);
				if (chaNum == 1)
					currentChapter = startingChapters[0] + @"\c " + currentChapter;
				else
					currentChapter = @"\c " + currentChapter;
				while (chapters.Count < chaNum) chapters.Add("");
				if (chapters[chaNum - 1] != "")
					throw new ArgumentException(@" (\c " + chaNum + ") " + NetLoc.Localizer.Str("Duplicate chapter number."));
				chapters[chaNum - 1] = currentChapter;
			}
			return chapters;
		}

		/// <summary>
		/// Throws ArgumentException when a piece has no non-space text, or when its first word is
		/// not an integer, as with "2a" after \c.
		/// </summary>
		private static int GetChapterNum(string text)
		{
			Match m = chapterNumberRegex.Match(text);
			if (!m.Success)
				throw new ArgumentException(NetLoc.Localizer.Str("Chapter number missing after \\c."));
			string chapterStr = m.Value.Trim();
			int chapter = 0;
			bool success = Int32.TryParse(chapterStr, out chapter);
			if (!success)
				throw new ArgumentException(@"(\c " + chapterStr + ") " +
					NetLoc.Localizer.Str("Invalid chapter number."));
			return chapter;
		}

		/// <summary>
		/// Some requests are currently too complex to handle when the projects is filed one
		/// chapter per file (as an option in Paratext 6.0).
		/// </summary>
		/// <returns>false if the project is filed by whole books</returns>
		public bool GenerateMessageIfFiledByChapter()
		{
			// Shows the localized message and returns true, so callers can stop before handling
			// per-chapter files.
			if (FiledByChapter)
			{
				string messg = NetLoc.Localizer.Str("You must use Paratext 6.x to manipulate " +
					"projects filed one chapter per file.");
				MessageBox.Show(messg);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same test as GenerateMessageIfFiledByChapter, but throws a plain Exception with the
		/// localized message instead of showing it.
		/// </summary>
		public void GenerateExceptionIfFiledByChapter()

		{
			if (FiledByChapter)
			{
				string messg = NetLoc.Localizer.Str("You must use Paratext 6.x to manipulate " +
					"projects stored one chapter per file.");
				throw new Exception(messg);
			}
		}

		private const string WordPrefixesParameter = "WordPrefixes";
		private const string WordSuffixesParameter = "WordSuffixes";

		public string WordPrefixes
		{
			get { return GetParameterValue(WordPrefixesParameter); }
			set
			{
				SetParameterValue(WordPrefixesParameter, value);
				// Clears the cached list so WordPrefixesList is rebuilt from the new value.
				prefixes = null;
			}
		}

		private List<string> prefixes;
		public List<string> WordPrefixesList
		{
			get
			{
				// Built once from the parameter split on whitespace; an empty parameter gives an
				// empty list rather than one empty item. For example, "ba- ka-" gives two items.
				if (prefixes != null)
					return prefixes;
				prefixes = new List<string>();
				if (WordPrefixes != "")
					prefixes = new List<string>(WordPrefixes.Split());
				return prefixes;
			}
		}

		public string WordSuffixes
		{
			get { return GetParameterValue(WordSuffixesParameter); }
			set
			{
				SetParameterValue(WordSuffixesParameter, value);
				suffixes = null;
			}
		}

		private List<string> suffixes;
		public List<string> WordSuffixesList
		{
			get
			{
				// Same caching and splitting rule as WordPrefixesList, cleared by the WordSuffixes
				// setter.
				if (suffixes != null)
					return suffixes;
				suffixes = new List<string>();
				if (WordSuffixes != "")
					suffixes = new List<string>(WordSuffixes.Split());
				return suffixes;
			}
		}

		private void Dispose(SCScriptureText sctext1)
		{
			sctext1.SetParameterValue("x", "!");
		}

		#region Member variables

		/// <summary>
		/// Null until LoadLanguage runs or Language is set; Reload clears it.
		/// </summary>
		private ScrLanguage languageEngine;
		private SCScriptureText sctext;
		/// <summary>
		/// Set from the COM object after a successful load or by the Directory setter; otherwise
		/// null.
		/// </summary>
		private string directory;
		private EventHandler<TextChangedEventArgs> textChanged;
		private Dictionary<string, ScrTag> tagCache = new Dictionary<string, ScrTag>();
		private Dictionary<string, SCTag> scTagCache = new Dictionary<string,SCTag>();
		/// <summary>
		/// Cache for SettingsDirectory, filled on the first read.
		/// </summary>
		private string settingsDirectory;

		#endregion
	}

}
