/*
 * Represents one scripture project whose settings live in an XML .ssf file, read into a string
 * dictionary that backs almost every property and is written back by Save. Loading runs in two
 * stages: BasicLoad reads the settings and applies defaults, then ExtendedLoad builds the
 * byte-to-text converter and the optional mapin/mapout CC tables. The language engine and
 * stylesheet are built lazily on first use and reset by Reload. GetText decodes a book file, or a
 * zip entry through a one-slot MRU cache, and optionally cuts out one chapter with
 * SplitIntoChapters. PutText runs the reverse path: it splices a chapter into the book, encodes
 * it, backs up the old file, writes the new one and updates the books-present string.
 */
namespace Paratext
{
	using System;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Windows.Forms;
	using System.Text;
	using System.Collections.Generic;
	using Utilities;

	using ICSharpCode.SharpZipLib.Zip;
	using NetLoc;

	/// <summary>
	/// This object represents the data in an an SFM file. This is what it contains:
	///    1. Parameters. These are stored in a Paratext .ssf file.
	///    2. Stylesheet. This is a part of the parameters.
	///    3. Font Information.
	///    4. The actual SFM text
	/// </summary>
	public class ScrText : IGetText, IPutText
	{
		/// <summary>
		/// Every setting from the .ssf file, keyed by element name; Save writes each pair back as
		/// an element, so any key added here is persisted.
		/// </summary>
		private Dictionary<string, string> parametersDictionary = new Dictionary<string, string>();
		/// <summary>
		/// Built lazily by LoadLanguage; null means it has not been loaded yet or was reset by
		/// Reload or the Language setter.
		/// </summary>
		private ScrLanguage languageEngine = null;
		private ScrStylesheet scrStylesheet = null;
		/// <summary>
		/// CC tables from mapin.cct and mapout.cct in the project Directory; each is null when its
		/// file is absent, which HasMapIn and HasMapOut report.
		/// </summary>
		private CCTable mapin = null;
		private CCTable mapout = null;
		/// <summary>
		/// Converts between stored bytes and strings according to the Encoding parameter; rebuilt
		/// whenever Encoding is set.
		/// </summary>
		private TECKitWrapper tecKitWrapper = null;

		// A class used to extract data from a zip file.
		private Unzip unzipper = null;

		// The zip file (may be null). Text in SFM files is stored in this as text files.
		// This one remains open whenever the SFMText object is alive.
		private ZipFile zipFile = null;

		// Cache of book contents, with most recently used first.
		// keys is bookNum, data is text of the book
		private MRUCache<int, byte[]> bookDataCache = null;

		/// <summary>
		/// Matches a backslash, c and at least one whitespace character, so "\c 5" is a split point
		/// but "\c5" and "\ca" are not; the marker and its whitespace are removed by Split.
		/// </summary>
		private static Regex chapterSplitRegex = new Regex(@"\\c\s+", RegexOptions.Compiled);
		/// <summary>
		/// Leading whitespace followed by digits at the start of the text that follows a removed \c
		/// marker, e.g. " 12 \v 1" matches " 12".
		/// </summary>
		private static Regex chapterNumberRegex = new Regex(@"^\s*\d+", RegexOptions.Compiled);

		/*
		 * Constructors
		 */

		public ScrText()
		{
		}

		/// <summary>
		/// Does not ignore load errors: a missing settings file or a failing converter load throws.
		/// </summary>
		public ScrText(string name) : this(name, false)
		{
		}

		/// <summary>
		/// With ignoreLoadErrors set, a missing .ssf is tolerated and converter failures are
		/// swallowed, but an empty name or the registration check in BasicLoad still throws.
		/// </summary>
		public ScrText(string name, bool ignoreLoadErrors)
		{
			BasicLoad(name, ignoreLoadErrors);
			if (ignoreLoadErrors)
			{
				try
				{
					ExtendedLoad(name);
				}
				catch (Exception)
				{}
			}
			else
				ExtendedLoad(name);
		}

		/*
		 * Public Functions
		 */

		private void BasicLoad(string name, bool ignoreLoadErrors)
		{
			// Resolves the settings path: a bare name gets ".ssf" and the settings directory, so
			// "ABC" becomes SettingsDirectory\ABC.ssf, while a name that already has an extension
			// or a directory is used as given.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Name cannot be empty");

			string path = name;
			if (Path.GetExtension(path) == "")
				path = path + ".ssf";

			if (Path.GetDirectoryName(path) == "")
				path = Path.Combine(SettingsDirectory, path);

			// The file is read when it exists, or when errors are not ignored so that a missing
			// file surfaces as an exception.
			if (File.Exists(path) || !ignoreLoadErrors)
				ReadSsfFile(path);

			// Falls back to the file name when the settings carry no Name element, which is always
			// the case when no file was read.
			if (Name == "")
				Name = Path.GetFileNameWithoutExtension(path);

			// Resource texts may only be opened when the collection's registration check and the
			// registration info both allow it.
			if (IsResourceText)
			{
				if (!ScrTextCollection.RegistrationOK || !RegistrationInfo.AllowAccessToResources())
					throw new ParatextNotRegisteredException();
			}

			if (this.StyleSheet == "")
				this.StyleSheet = "usfm.sty";

			// These two markers are forced on every load, overriding whatever the settings file
			// held.
			SetParameterValue("ChapterMarker", "c");
			SetParameterValue("VerseMarker", "v");
		}

		/// <summary>
		/// Runs both load stages without swallowing errors; Reload uses it after clearing its
		/// cached objects.
		/// </summary>
		public void Load(string name)
		{
			BasicLoad(name, false);
			ExtendedLoad(name);
		}

		/// <summary>
		/// Runs after all parameters are read, so the converters see the final Encoding and
		/// Directory even though SetParameterValue already reloaded some of them while the file was
		/// being parsed.
		/// </summary>
		private void ExtendedLoad(string name)
		{
			LoadEncoding();
			LoadMapin();
			LoadMapout();
		}

		/// <summary>
		/// Uses the fixed file name in the project Directory; the value of the Mapout parameter
		/// itself is not consulted.
		/// </summary>
		private void LoadMapout()
		{
			string mapoutPath = Path.Combine(Directory, "mapout.cct");
			if (File.Exists(mapoutPath))
			{
				mapout = new CCTable(mapoutPath);
			}
			else
				mapout = null;
		}

		private void LoadMapin()
		{
			string mapinPath = Path.Combine(Directory, "mapin.cct");
			if (File.Exists(mapinPath))
			{
				mapin = new CCTable(mapinPath);
			}
			else
				mapin = null;
		}

		/// <summary>
		/// Rebuilds the converter from the current Encoding name, using the shared settings
		/// directory.
		/// </summary>
		private void LoadEncoding()
		{
			tecKitWrapper = new TECKitWrapper(this.Encoding, SettingsDirectory);
		}

		public bool HasMapIn
		{
			get
			{
				return (mapin != null);
			}
		}

		public bool HasMapOut
		{
			get
			{
				return (mapout != null);
			}
		}

		/// <summary>
		/// Copies the font name and size from the language engine into the parameters first, which
		/// forces LoadLanguage and may show its fallback message.
		/// </summary>
		public void Save(string path)
		{
			SetParameterValue("DefaultFont", DefaultFont);
			SetParameterValue("DefaultFontSize", DefaultFontSize.ToString());
			SaveWithoutTriggerLoadsOfOtherObjects(path);
		}

		/// <summary>
		/// Writes the settings without reading DefaultFont or DefaultFontSize, so the language
		/// engine is not loaded; ReadSsfFile relies on this while it is still loading.
		/// </summary>
		public void SaveWithoutTriggerLoadsOfOtherObjects(string path)
		{
			// A null path saves over the project's own .ssf file in the settings directory.
			if (path == null)
				path = SSFPath;

			XmlWriterSettings settings= new XmlWriterSettings();
			settings.Indent = true;
			settings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(path, settings))
			{
				// Root element; ReadSsfFile treats it as a container and does not store it as a
				// parameter.
				writer.WriteStartElement("ScriptureText");

				// Each parameter becomes one child element whose name is the key, so a key must be
				// a valid XML element name.
				foreach (string parmName in parametersDictionary.Keys)
					writer.WriteElementString(parmName, parametersDictionary[parmName]);

				// Write naming
				writer.WriteStartElement("Naming");
				// The four file naming values are written as attributes of Naming; they are also
				// in the dictionary, so they appear as elements as well.
				writer.WriteAttributeString("PrePart", FileNamePrePart);
				writer.WriteAttributeString("PostPart", FileNamePostPart);
				writer.WriteAttributeString("BookNameForm", FileNameForm);
				writer.WriteAttributeString("ChapterNumberForm", FileNameChapterNumberForm);
				writer.WriteEndElement();

				writer.WriteEndElement();
				writer.Flush();
			}
		}

		public void Save()
		{
			Save(null);
		}

		/// <summary>
		/// The stylesheet is cleared before Load so the next ScrStylesheet access rebuilds it from
		/// the reloaded StyleSheet name; the language engine is cleared afterwards so the next use
		/// reloads it.
		/// </summary>
		public void Reload()
		{
			// Store name
			string name = Name;

			// Reset the stylesheet.
			scrStylesheet = null;

			// Reload yourselves.
			Load(name);

			// Erase the language engine since it may have changed.
			languageEngine = null;
		}

		/// <summary>
		/// Built on first access from the named stylesheet in the settings directory, merged with
		/// custom.sty from the project Directory when that file exists.
		/// </summary>
		public ScrStylesheet ScrStylesheet
		{
			get
			{
				if (scrStylesheet == null)
				{
					string stylePath = Path.Combine(SettingsDirectory, StyleSheet);
					string customPath = Path.Combine(Directory, "custom.sty");
					if (File.Exists(customPath))
						scrStylesheet = new ScrStylesheet(stylePath, customPath);
					else
						scrStylesheet = new ScrStylesheet(stylePath);
				}
				return scrStylesheet;
			}
		}

		/// <summary>
		/// Parses the XML as a flat list: an element name becomes the current parameter and the
		/// text that follows is stored under it; ScriptureText and File reset the name so their own
		/// text is ignored.
		/// </summary>
		private void ReadSsfFile(string path)
		{
			// Clearing first means a reload drops parameters that are no longer in the file.
			parametersDictionary.Clear();

			string curParamName = "";
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				XmlReader svr = XmlReader.Create(fs);
				while (svr.Read())
				{
					if (svr.NodeType == XmlNodeType.Element)
					{
						// Naming carries its values as attributes and is handled separately; any
						// other element, however deeply nested, is treated as a parameter name.
						if (svr.Name == "ScriptureText" || svr.Name == "File")
							curParamName = "";
						else if (svr.Name == "Naming")
						{
							ProcessNamingElement(svr);
						}
						else
							curParamName = svr.Name;
					}
					else if (svr.NodeType == XmlNodeType.Text)
					{
						// Text that arrives while no parameter name is current, for example
						// directly under the root, is dropped.
						if (curParamName != "")
							SetParameterValue(curParamName, svr.Value);
					}
				}
			}

			// Some .ssf files contain a path in the StyleSheet element.
			// Remove the path.
			string styleSheet = GetParameterValue("StyleSheet");
			// A StyleSheet value that includes a path is reduced to its file name and saved back
			// at once, except for zipped projects.
			if (Path.GetFileName(styleSheet) != styleSheet)
			{
				StyleSheet = Path.GetFileName(styleSheet);
				if (!IsZipped)
					this.SaveWithoutTriggerLoadsOfOtherObjects(path);
			}
		}

		/// <summary>
		/// Moves through the attributes of the current Naming element; any attribute other than the
		/// four known ones aborts the load with InvalidDataException.
		/// </summary>
		private void ProcessNamingElement(XmlReader svr)
		{
			if (!svr.HasAttributes)
				return;

			while (svr.MoveToNextAttribute())
			{
				if (svr.Name == "PrePart")
					FileNamePrePart = svr.Value;
				else if (svr.Name == "PostPart")
					FileNamePostPart = svr.Value;
				else if (svr.Name == "BookNameForm")
					FileNameForm = svr.Value;
				else if (svr.Name == "ChapterNumberForm")
					FileNameChapterNumberForm = svr.Value;
				else
					throw new InvalidDataException("Unknown attribute " + svr.Name);
			}
		}

		/// <summary>
		/// When GRK is present together with HEB or LXX, GRK is shown only as part of the combined
		/// name: GRK gives null, HEB gives "HEB/GRK", LXX gives "LXX/GRK". Without that pairing
		/// every project shows its own name.
		/// </summary>
		public string JoinedName
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK"))
				{
					if (ScrTextCollection.ContainsKey("HEB")
						|| ScrTextCollection.ContainsKey("LXX")
						)
					{
						if (this.Name == "GRK")
							return null;
						else if (this.Name == "HEB")
							return "HEB/GRK";
						else if (this.Name == "LXX")
							return "LXX/GRK";
						else
							return this.Name;
					}
				}
				return this.Name;
			}
		}

		/// <summary>
		/// Follows the same pairing rule as JoinedName, appending GRK's full name after a slash for
		/// HEB and LXX.
		/// </summary>
		public string JoinedFullName
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK"))
				{
					if (ScrTextCollection.ContainsKey("HEB")
						|| ScrTextCollection.ContainsKey("LXX")
						)
					{
						if (this.Name == "GRK")
							return null;
						else if (this.Name == "HEB")
							return this.FullName + "/" + ScrTextCollection.Get("GRK").FullName;
						else if (this.Name == "LXX")
							return this.FullName + "/" + ScrTextCollection.Get("GRK").FullName;
						else
							return this.FullName;
					}
				}
				return this.FullName;
			}
		}

		/// <summary>
		/// Null when JoinedName is null, i.e. for GRK while it is paired, so callers can skip that
		/// entry.
		/// </summary>
		public string JoinedNameAndFullName
		{
			get
			{
				string joinedName = JoinedName;
				if (joinedName == null)
					return null;

				return joinedName + " - " + JoinedFullName;
			}
		}

		/// <summary>
		/// Same pairing rule, joining this project's language with GRK's language.
		/// </summary>
		public string JoinedLanguage
		{
			get
			{
				if (ScrTextCollection.ContainsKey("GRK"))
				{
					if (ScrTextCollection.ContainsKey("HEB")
						|| ScrTextCollection.ContainsKey("LXX")
						)
					{
						if (this.Name == "GRK")
							return null;
						else if (this.Name == "HEB")
							return this.Language + "/" + ScrTextCollection.Get("GRK").Language;
						else if (this.Name == "LXX")
							return this.Language + "/" + ScrTextCollection.Get("GRK").Language;
						else
							return this.Language;
					}
				}
				return this.Language;
			}
		}

		/// <summary>
		/// HEB and LXX hand NT books to GRK when GRK exists; HEB also hands books that are in
		/// neither testament to LXX. Any other project or book returns this.
		/// </summary>
		public ScrText GetJoinedText(string book)
		{
			if (this.Name == "HEB" || this.Name == "LXX")
			{
				if (Canon.IsBookNT(book) && ScrTextCollection.ContainsKey("GRK"))
					return ScrTextCollection.Get("GRK");
			}
			// A book that is neither NT nor OT is routed to LXX only for HEB.
			if (this.Name == "HEB" && !Canon.IsBookNT(book) && !Canon.IsBookOT(book)
				&& ScrTextCollection.ContainsKey("LXX"))
			{
				return ScrTextCollection.Get("LXX");
			}
			return this;
		}

		/// <summary>
		/// Starts from this project's own books and adds the books of the projects that
		/// GetJoinedText may route to, so the result matches what the joined text can supply.
		/// </summary>
		public BookSet JoinedBooksPresentSet
		{
			get
			{
				BookSet bookSet = new BookSet(BooksPresentSet);
				// LXX might contain deutero books.
				if (Name == "HEB" && ScrTextCollection.ContainsKey("GRK"))
				{
					foreach (int book in ScrTextCollection.Get("GRK").BooksPresentSet.SelectedBookNumbers())
						bookSet.Add(book);
				}
				if (Name == "HEB" && ScrTextCollection.ContainsKey("LXX"))
				{
					foreach (int book in ScrTextCollection.Get("LXX").BooksPresentSet.SelectedBookNumbers())
						bookSet.Add(book);
				}
				if (Name == "LXX" && ScrTextCollection.ContainsKey("GRK"))
				{
					foreach (int book in ScrTextCollection.Get("GRK").BooksPresentSet.SelectedBookNumbers())
						bookSet.Add(book);
				}
				return bookSet;
			}
		}

		public string STYPath
		{
			get
			{
				return Path.Combine(SettingsDirectory, this.StyleSheet);
			}
		}

		public string AnnotatedName
		{
			get
			{
				return this.Name + " -  " + this.FullName;
			}
		}

		public string LDSPath
		{
			get
			{
				return Path.Combine(SettingsDirectory, Language + ".lds");
			}
		}

		/// <summary>
		/// Always in the settings directory, named after Name, regardless of the path the project
		/// was loaded from.
		/// </summary>
		public string SSFPath
		{
			get
			{
				return Path.Combine(SettingsDirectory, Name + ".ssf");
			}
		}

		public string SettingsDirectory
		{
			get
			{
				return ScrTextCollection.SettingsDirectory;
			}
		}

		/// <summary>
		/// Yields the live dictionary entries, so setting a parameter while enumerating throws from
		/// the enumerator.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> AllParameters
		{
			get
			{
				foreach (KeyValuePair<string, string> entry in parametersDictionary)
					yield return entry;
			}
		}

		/// <summary>
		/// Returns parameter value associated with parmName, or empty string if no parameter is
		/// associated with parmName.
		/// </summary>
		public string GetParameterValue(string parmName)
		{
			// A missing key and a key stored with an empty value both read as "", which many
			// properties treat as "not set".
			string value;
			if (parametersDictionary.TryGetValue(parmName, out value))
				return value;
			else
				return "";
		}

		/// <summary>
		/// Sets the value of a parameter, reloading the converters it affects.
		/// </summary>
		public void SetParameterValue(string parmName, string parmValue)
		{
			// Adding or overwriting always succeeds; the three converter parameters reload their
			// converter immediately, so a bad encoding or CC table fails here.
			parametersDictionary[parmName] = parmValue;
			if (parmName == "Encoding")
				LoadEncoding();
			else if (parmName == "Mapin")
				LoadMapin();
			else if (parmName == "Mapout")
				LoadMapout();
		}

		public string Name
		{
			get
			{
				return GetParameterValue("Name");
			}
			set
			{
				SetParameterValue("Name", value);
			}
		}

		public string Directory
		{
			get
			{
				// Without an explicit Directory parameter the project folder is
				// SettingsDirectory\Name.
				string directory = GetParameterValue("Directory");
				if (directory == "")
					return Path.Combine(SettingsDirectory, Name);
				else
					return directory;
			}
			set
			{
				SetParameterValue("Directory", value);
			}
		}

		/// <summary>
		/// Makes it at least as long as the last book in the canon.
		/// </summary>
		public string BooksPresent
		{
			get
			{
				string val = GetParameterValue("BooksPresent");
				// One character per book, position n-1 for book n, '1' for present; short values
				// are padded with '0' up to Canon.LastBook so indexing never runs past the end.
				for (; val.Length < Canon.LastBook; val += "0") ;
				return val;
			}
			set
			{
				SetParameterValue("BooksPresent", value);
			}
		}

		public BookSet BooksPresentSet
		{
			get
			{
				return new BookSet(this.BooksPresent);
			}
			set
			{
				this.BooksPresent = value.Books;
			}
		}

		/// <summary>
		/// The name of the encoding selected by the user for this project.
		/// </summary>
		public string Encoding
		{
			get
			{
				return GetParameterValue("Encoding");
			}
			set
			{
				SetParameterValue("Encoding", value);
			}
		}

		/// <summary>
		/// The language engine's font size; a missing or non-numeric General.size value gives its
		/// default, 10.
		/// </summary>
		public int DefaultFontSize
		{
			get
			{
				LoadLanguage();
				return languageEngine.FontSize;
			}
		}

		/// <summary>
		/// The default font for this project
		/// </summary>
		public string DefaultFont
		{
			get
			{
				LoadLanguage();
				return languageEngine.GetParameterValue("General.font");
			}
		}

		/// <summary>
		/// Stored as "T" or "F"; any other stored value reads as false.
		/// </summary>
		public bool Editable
		{
			get
			{
				return (GetParameterValue("Editable") == "T");
			}
			set
			{
				SetParameterValue("Editable", value ? "T" : "F");
			}
		}

		/// <summary>
		/// Indicates what form of book name to use when constructing file names.
		/// </summary>
		public string FileNameForm
		{
			get
			{
				return GetParameterValue("FileNameBookNameForm");
			}
			set
			{
				SetParameterValue("FileNameBookNameForm", value);
			}
		}

		/// <summary>
		/// A string added on to the bookname and number.
		/// </summary>
		public string FileNamePostPart
		{
			get
			{
				return GetParameterValue("FileNamePostPart");
			}
			set
			{
				SetParameterValue("FileNamePostPart", value);
			}
		}

		/// <summary>
		/// A string that preceeds the book name.
		/// </summary>
		public string FileNamePrePart
		{
			get
			{
				return GetParameterValue("FileNamePrePart");
			}
			set
			{
				SetParameterValue("FileNamePrePart", value);
			}
		}

		/// <summary>
		/// Form of the chapter number in file names. Not used anymore.
		/// </summary>
		public string FileNameChapterNumberForm
		{
			get
			{
				return GetParameterValue("FileNameChapterNumberForm");
			}
			set
			{
				SetParameterValue("FileNameChapterNumberForm", value);
			}
		}
		public string FullName
		{
			get
			{
				return GetParameterValue("FullName");
			}
			set
			{
				SetParameterValue("FullName", value);
			}
		}
		/// <summary>
		/// A non-empty chapter number form marks an old one-file-per-chapter project;
		/// FiledByChapter tests the same thing.
		/// </summary>
		public bool IsByChapter
		{
			get
			{
				return FileNameChapterNumberForm.Length > 0;
			}
		}
		public bool IsResourceText
		{
			get
			{
				return GetParameterValue("ResourceText") == "T";
			}
		}
		public bool RightToLeft
		{
			get
			{
				LoadLanguage();
				return languageEngine.RightToLeft;
			}
		}
		public bool IsEditableText
		{
			get
			{
				return (GetParameterValue("Editable") == "T");
			}
		}
		/// <summary>
		/// True if text is stored as single zip file.
		/// </summary>
		public bool IsZipped
		{
			get
			{
				return GetParameterValue("Zipped") == "T";
			}
		}

		/// <summary>
		/// The name of the stylesheet component of this project. No load is
		/// done to the stylesheet when this retrieved.
		/// </summary>
		public string StyleSheet
		{
			get
			{
				string s = GetParameterValue("StyleSheet");
				return Path.GetFileName(s);
			}
			set
			{
				SetParameterValue("StyleSheet", value);
			}
		}

		/// <summary>
		/// Stored as the integer value of the enum; an empty or non-numeric value falls back to
		/// English.
		/// </summary>
		public ScrVers Versification
		{
			get
			{
				string versString = GetParameterValue("Versification");
				int vers;
				if (versString == "" || !int.TryParse(versString, out vers))
					return ScrVers.English;
				else
					return (ScrVers)vers;
			}
			set
			{
				SetParameterValue("Versification", ((int)value).ToString());
			}
		}

		/// <summary>
		/// Returns false only when a book file could not be deleted, in which case the folders and
		/// settings are left in place.
		/// </summary>
		public bool DeleteProject()
		{
			// Zipped projects keep all books in one archive, so deleting that archive removes
			// every book.
			if (IsZipped)
				FileUtilities.SHDeleteFile(Path.Combine(Directory, Name + ".zip"));
			else
			{
				// Also rewrites BooksPresent and saves the settings, which are removed below
				// anyway.
				if (!DeleteBooks(BooksPresentSet))
					return false;
			}

			// Removes the figures subfolder, then the RCS subfolder together with its version
			// list, then the .BAK files (as PutText names them) and the project folder itself.
			if (FileUtilities.FolderExists(Path.Combine(Directory, "figures")))
			{
				FileUtilities.SHDeleteFiles(Path.Combine(Directory, "figures"), "*");
				FileUtilities.RemoveFolder(Path.Combine(Directory, "figures"));
			}

			if (FileUtilities.FolderExists(Path.Combine(Directory, "RCS")))
			{
				FileUtilities.SHDeleteFiles(Path.Combine(Directory, "RCS"), "*");
				FileUtilities.RemoveFolder(Path.Combine(Directory, "RCS"));
				FileUtilities.SHDeleteFile(Path.Combine(Directory, "DraftVersions.lst"));
			}

			if (FileUtilities.FolderExists(Directory))
			{
				FileUtilities.SHDeleteFiles(Directory, "*.BAK");
				FileUtilities.RemoveFolder(Directory);
			}

			// The settings file and the collection entry are removed last, so a failed book
			// deletion leaves the project fully registered.
			FileUtilities.SHDeleteFile(Path.Combine(SettingsDirectory, Name + ".ssf"));
			ScrTextCollection.Remove(this);
			return true;
		}

		/// <summary>
		/// Deletes files one book at a time and stops at the first failure; only when every
		/// deletion succeeds is the shrunken present set written, saved and announced to the
		/// collection.
		/// </summary>
		public bool DeleteBooks(BookSet books)
		{
			bool suc = true;
			BookSet newBooksPresentSet = BooksPresentSet;
			foreach (int bookNum in books.SelectedBookNumbers())
			{
				if (!DeleteOneBook(bookNum))
				{
					suc = false;
					break;
				}
				else
					newBooksPresentSet.Remove(bookNum);
			}
			if (suc)
			{
				BooksPresent = newBooksPresentSet.Books;
				Save();
				ScrTextCollection.OnScrTextBooksPresentChanged(this.Name);
			}
			return suc;
		}

		/// <summary>
		/// Builds a reference to verse 1:1 of the book only to obtain its number, then deletes the
		/// file FileName gives for it.
		/// </summary>
		private bool DeleteOneBook(int bookNum)
		{
			VerseRef verseRef = new VerseRef(Canon.BookNumberToId(bookNum) + " 1:1");
			verseRef.Versification = Versification;
			string fileName = FileName(verseRef.BookNum);
			return FileUtilities.SHDeleteFile(fileName);
		}

		/// <summary>
		/// Name of the language engine related to this project.
		/// </summary>
		public string Language
		{
			get
			{
				return GetParameterValue("Language");
			}
			set
			{
				// The engine is dropped and reloaded at once so an unknown language is handled
				// immediately by LoadLanguage's fallback.
				this.SetParameterValue("Language", value);
				this.languageEngine = null;
				LoadLanguage(); // fail on the spot if the language is not locatable
			}
		}

		/// <summary>
		/// Do a lazy load of the languageEngine for this project.
		/// This code is idempotent, so it is not an issue if two
		/// threads are trying to do the first load. The last one
		/// in will win.
		/// </summary>
		private void LoadLanguage()
		{
			if (languageEngine != null)
				return;

			// An empty Language is replaced with English before loading.
			if (Language == "")
				SetParameterValue("Language", "English");
			try
			{
				languageEngine = ScrTextCollection.GetLanguage(Language);
			}
			catch (Exception)
			{
				// A language that fails to load is reported in a message box and replaced by
				// English, both in the engine and in the stored parameter.
				MessageBox.Show(string.Format(Localizer.Str("{0}: Could not load language {1}. Switching to English."),
					Name, Language));
				languageEngine = ScrTextCollection.GetLanguage("English");
				SetParameterValue("Language", "English");
			}
		}

		public GALBEDEX.ScriptureChecks.CharacterCategorizer CharacterCategorizer()
		{
			this.LoadLanguage();
			return this.languageEngine.CharacterCategorizer;
		}

		public ScrTag GetScrTag(string marker)
		{
			return ScrStylesheet.GetTag(marker);
		}

		/// <summary>
		/// Skips leading whitespace, then takes characters up to the next whitespace or backslash;
		/// "  12\v 1" gives "12", and text holding only whitespace gives "".
		/// </summary>
		private string GetCVNumber(string text, int offset)
		{
			for (; offset < text.Length && Char.IsWhiteSpace(text[offset]); offset++) ;
			int start = offset;

			for (; offset < text.Length && !Char.IsWhiteSpace(text[offset])
				&& text[offset] != '\\'; offset++) ;

			return text.Substring(start, offset - start);
		}

		public string GetVerseText(VerseRef vref, bool doMapIn)
		{
			ScrParser sp = new ScrParser(this, false);
			return sp.GetVerseText(vref, doMapIn);
		}

		/// <summary>
		/// This command is used for all kinds of changes, not just persisting
		/// </summary>
		public bool PersistChanges()
		{
			// Succeeds when a lock with no book or chapter can be obtained; the lock is released
			// at once.
			ITextLock textLock = ObtainLock(null, null);
			if (textLock == null)
				return false;
			textLock.Release();
			return true;
		}

		/// <summary>
		/// Indicates whether the ScrText is filed by chapter (true) or by book (false).
		/// True is no longer supported.
		/// </summary>
		public bool FiledByChapter
		{
			get
			{
				return (FileNameChapterNumberForm != "");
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

		/// <summary>
		/// This method returns the text of a given book, but only if the book is not filed by chapter
		/// </summary>
		public string GetText(int bookNum)
		{
			// Whole book with mapin applied; chapter 1, verse 0 only identifies the book.
			return GetText(new VerseRef(bookNum, 1, 0, this.Versification), false, true);
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		/// <summary>
		/// Returns the entire contents of a book (of the single chapter) from the sfm file using the correct encoding.
		/// </summary>
		/// <param name="vref">Usually there is one Book in a file, a chapter number is used if singleChapter is true</param>
		/// <param name="singleChapter">If true, return the text of a single chapter, otherwise return full text of the book.</param>
		/// <param name="doMapIn">Whether to apply mapin, if any.</param>
		/// <returns>Empty string if the file doesn't exist, or if the book doesn't exist</returns>
		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			// Books not marked present return "" without touching the disk or the archive.
			if (!BooksPresentSet.IsSelected(vref.BookNum))
				return "";

			string bookFilename = FileName(vref.BookNum);

			// Either grab the data from the cache or read the data from disk
			byte[] data;
			if (IsZipped)
			{
				// The archive is opened once and kept open; the cache holds a single book, so
				// switching books rereads from the archive.
				if (zipFile == null)
				{
					zipFile = new ZipFile(Path.Combine(Directory, Name + ".zip"));
					bookDataCache = new MRUCache<int, byte[]>(1, (bookNum) =>
					{
						// Entries use the same name a by-book file would have; a missing entry
						// yields an empty byte array, which decodes to an empty text.
						ZipEntry ze = zipFile.GetEntry(CreateTextFileName(bookNum, 0));
						if (ze == null)
							return new byte[0]; // No such book.
						zipFile.Password = "ZIP_PASSWORD_PLACEHOLDER";
						var inputStream = zipFile.GetInputStream(ze);
						var outData = new byte[ze.Size];
						// Read may return fewer bytes than requested, so the loop keeps reading
						// until the buffer for ze.Size bytes is filled or the stream ends.
						int offset = 0;
						int cb;
						while ((cb = inputStream.Read(outData, offset, outData.Length - offset)) > 0)
						{
							offset += cb;
						}
						inputStream.Dispose();
						return outData;
					});
				}
				data = bookDataCache.Get(vref.BookNum);
			}
			else
			{
				// A present book whose file is missing also gives "".
				if (!File.Exists(bookFilename))
				{
					if (BooksPresentSet.IsSelected(vref.BookNum))
					{
						BookSet booksPresent = BooksPresentSet;
						booksPresent.Remove(vref.BookNum);
						BooksPresentSet = booksPresent;
					}
					return "";
				}
				data = File.ReadAllBytes(bookFilename);
			}

			string text;
			// Mapin works on raw bytes before decoding, and only when the caller asks for it and a
			// table was loaded.
			if (doMapIn && mapin != null)
				text = tecKitWrapper.Convert(mapin.Run(data));
			else
				text = tecKitWrapper.Convert(data);

			string textData = text;
			// Chapter numbers outside 1..count give ""; a split error is tagged with the book
			// before being rethrown.
			if (singleChapter)
			{
				try
				{
					List<string> split = SplitIntoChapters(text);
					if (vref.ChapterNum <= split.Count && vref.ChapterNum >= 1)
						textData = split[vref.ChapterNum - 1];
					else
						textData = "";
				}
				catch (ChapterizationException ce)
				{
					ce.Book = vref.Book;
					throw;
				}
			}
			// Every result, including "", ends with CRLF; see StandardizeCrLfsIfNecessary.
			textData = StandardizeCrLfsIfNecessary(textData);
			return textData;
		}

		/// <summary>
		/// We standardize line endings to CRLF.
		/// If the first LF in the input is not preceded by a CR, all LFs are converted to CRLFs.
		/// (The method no-ops on line endings if the first LF is already preceded by a CR.)
		/// Furthermore, we want the string to end in a CRLF so we can append another string (which always
		/// will begin with a marker and a whitespace char or two.)
		/// </summary>
		static public string StandardizeCrLfsIfNecessary(string text)
		{
			// Only the first LF decides: "a\nb\r\nc" has a bare LF first, so every LF is expanded,
			// which also turns the existing CRLF into CR CR LF.
			int ich = text.IndexOf('\n');

			// no LFs at all - we won't mess with converting it.
			if (ich == -1)
				return text + "\r\n";

			// An LF at position 0 has no CR before it, so the text is converted.
			if (ich == 0 || text[ich-1] != '\r')
				text = text.Replace("\n", "\r\n");

			// Example: "a\nb" becomes "a\r\nb", which does not end in LF, so "\r\n" is appended to
			// give "a\r\nb\r\n".
			if (text.Length < 1 || text[text.Length - 1] != '\n')
			{
				text += "\r\n";
			}

			return text;
		}

		/// <summary>
		/// This returns an ITextLock object. Guaranteed to have an editable book.
		/// </summary>
		/// <param name="book">Is the name of the book associated with the lock.</param>
		/// <param name="chapter">is the number of the chapter (usually zero) associated
		/// with this lock.</param>
		/// <returns>A book/chapter lock that can be used to change text.</returns>
		public ITextLock ObtainLock(string book, string chapter)
		{
			return ScrTextLock.ObtainLock(Name, book, chapter);
		}

		/// <summary>
		/// Gets the nth tag
		/// </summary>
		public ScrTag NthTag(int iTagNumber)
		{
			// Indexes past the end of the tag list give null instead of throwing.
			if (iTagNumber >= ScrStylesheet.Tags.Count)
				return null;
			ScrTag tag = ScrStylesheet.Tags[iTagNumber];
			return tag;
		}

		/// <summary>
		/// Index into 0-based array of styles.
		/// </summary>
		public int TagIndex(string tagName)
		{
			return ScrStylesheet.GetTagIndex(tagName);
		}

		/// <summary>
		/// Returns a new ScrParser object initialized for this project
		/// </summary>
		public ScrParser Parser()
		{
			return new ScrParser(this, false);
		}

		/// <summary>
		/// Replaces one chapter, or the whole book when chapter is null or the book file does not
		/// exist yet, and writes the result in the project's encoding.
		/// </summary>
		public void PutText(string book, string chapter, bool doMapOut, string usfm, ITextLock textLock)
		{
			VerseRef reference = new VerseRef(book, chapter, "0", Versification);
			// Always targets the by-book file name, because by-chapter projects are rejected just
			// below.
			string bookFilename = Path.Combine(this.Directory, CreateTextFileName(reference.BookNum, 0));

			if (IsZipped || !IsEditableText)
				throw new ApplicationException("Read-only text");
			if (IsByChapter)
				throw new InvalidOperationException("Can't save by chapter");

			string newText;
			// The existing book is decoded so the new chapter can be spliced into it.
			if (chapter != null && File.Exists(bookFilename))
			{
				byte[] data = File.ReadAllBytes(bookFilename);
				string text = tecKitWrapper.Convert(data);
				if (doMapOut && mapin != null)
					text = tecKitWrapper.Convert(mapin.Run(data));

				// The incoming text must hold exactly the one chapter being replaced, or chapter 1
				// without a marker, before it may be spliced.
				ValidateChapterNumber(reference, usfm);

				try
				{
					// If the book has three chapters and chapter 5 is saved, slots 4 and 5 are
					// added as "" and slot 5 receives the text. Joining with no separator works
					// because every chapter text starts with its own \c marker.
					List<string> split = SplitIntoChapters(text);
					// Old file had missing chapters, synthesize them.
					while (split.Count < reference.ChapterNum)
					{
						split.Add("");
					}
					split[reference.ChapterNum - 1] = usfm;
					newText = string.Join("", split.ToArray());
				}
				catch (ChapterizationException ce)
				{
					ce.Book = book;
					throw;
				}
			}
			else
			{
				// Without a chapter the given text becomes the whole book, replacing anything on
				// disk.
				newText = usfm;
			}
			newText = StandardizeCrLfsIfNecessary(newText);

			bool badEncoding;
			// Any character the encoding cannot represent aborts the save before the old file is
			// touched.
			byte[] encodedText = tecKitWrapper.Convert(newText, out badEncoding);
			if (badEncoding)
				throw new EncodingException("Encoding error for " + bookFilename, '?');
			if (doMapOut && mapout != null)
				encodedText = mapout.Run(encodedText);

			string fileBackedUp;
			// The current file is moved to a .BAK copy first, so the new file is written to a name
			// that no longer exists.
			fileBackedUp = CreateBackupFile(bookFilename);
			/* now write the actual file */
			try
			{
				File.WriteAllBytes(bookFilename, encodedText);
			}
			catch
			{
				// Restore the backup copy.
				try
				{
					// On a failed write the partial file is removed and the backup moved back;
					// failures in either step are ignored so the original error is always
					// reported.
					File.Delete(bookFilename);
				}
				catch
				{}
				try
				{
					File.Move(fileBackedUp, bookFilename);
				}
				catch
				{}
				throw new ApplicationException(Localizer.Str("Could not write new copy of file"));
			}

			// Save the new Books Present set if changed
			var bookPresence = BooksPresentSet;
			// A book saved for the first time is added to BooksPresent, saved, and the project
			// reloaded.
			if (!bookPresence.IsSelected(reference.BookNum))
			{
				bookPresence.Add(book);
				BooksPresentSet = bookPresence;
				Save();
				Reload();
			}

			// Listeners receive the book, chapter and lock of this save, after the file and
			// settings are written.
			if (TextChanged != null)
				TextChanged(this, new TextChangedEventArgs(book, chapter, textLock));
		}

		/// <summary>
		/// Splitting on \c gives one piece per marker plus one: usfm "\c 3 \v 1 text" for chapter 3
		/// gives ["", "3 \v 1 text"], which passes because nothing precedes the marker and the
		/// number matches.
		/// </summary>
		private void ValidateChapterNumber(VerseRef verseRef, string usfm)
		{
			string errorDesc = "";
			string[] pieces = chapterSplitRegex.Split(usfm);
			// Chapter 1 may be sent with no \c marker at all, for example a book holding only
			// introduction text.
			if (pieces.Length == 1 && verseRef.ChapterNum == 1)
				return;
			// Checks run in order and only the first problem is reported; for chapter 1, text
			// before the marker is allowed because it belongs to chapter 1.
			if (pieces.Length <= 1)
				errorDesc = Localizer.Str("No chapter marker present.");
			else if (pieces.Length > 2)
				errorDesc = Localizer.Str("Multiple chapter markers present.");
			else if (verseRef.ChapterNum != 1 && pieces[0] != "")
				errorDesc = Localizer.Str("Text present before chapter marker.");
			else if (GetChapterNum(pieces[1]) != verseRef.ChapterNum)
				errorDesc = Localizer.Str("Wrong chapter number");

			if (errorDesc != "")
				throw new ChapterizationException(Name + " " + verseRef.ToString() + ": " + errorDesc);
		}

		/// <summary>
		/// Moves the file to the same name with a .BAK extension, replacing any older backup, and
		/// returns that path even when there was no file to back up.
		/// </summary>
		private static string CreateBackupFile(string filename)
		{
			string bakPath;
			bakPath = Path.ChangeExtension(filename, ".BAK");
			if (File.Exists(filename))
			{
				try
				{
					// An existing backup is made writable and deleted first because File.Move
					// fails when the target exists; errors here are ignored and surface through
					// the move.
					FileUtilities.MakeFileWritable(bakPath);
					File.Delete(bakPath);
				}
				catch {}
				try
				{
					File.Move(filename, bakPath);
				}
				catch
				{
					throw new ApplicationException(Localizer.Str("Could not create backup copy of file"));
				}
				FileUtilities.MakeFileWritable(bakPath);
			}
			// PutText relies on this path to move the backup back when writing fails.
			return bakPath;
		}

		/// <summary>
		/// Maps book numbers to file name codes: below 10 they are zero padded (5 gives "05"), 10
		/// to 39 are kept, 40 to 99 are shifted up by one (40 gives "41"), and 100 onward use a
		/// letter and a digit (100 gives "A0", 110 gives "B0", 120 gives "C0").
		/// </summary>
		private string CreateTextFileName(int iBook, int iChapter)
		{
			string bookNum;
			if (iBook < 10)
				bookNum = "0" + iBook.ToString();
			else if (iBook < 40)
				bookNum = iBook.ToString();
			else if (iBook < 100)
				bookNum = (iBook + 1).ToString();
			else if (iBook < 110)
				bookNum = "A" + (iBook - 100).ToString();
			else if (iBook < 120)
				bookNum = "B" + (iBook - 110).ToString();
			else
				bookNum = "C" + (iBook - 120).ToString();

			string path = "";
			// By-chapter projects keep each book's chapter files in a subfolder named after the
			// book ID.
			if (IsByChapter)
				path = Canon.BookNumberToId(iBook) + "\\";

			path += this.FileNamePrePart;

			// FileNameForm "MAT" uses the book ID alone, "40" or "41" the numeric code alone, and
			// any other value the code followed by the ID; with an empty prefix, book 40 in that
			// last form gives "41" + ID + FileNamePostPart.
			if (this.FileNameForm == "MAT")
				path += Canon.BookNumberToId(iBook);
			else if (this.FileNameForm == "40" || this.FileNameForm == "41")
				path += bookNum;
			else
			{
				path += bookNum;
				path += Canon.BookNumberToId(iBook);
			}

			// Chapter numbers are appended only for by-chapter projects: form "01" pads to two
			// digits, form "1" does not.
			if (IsByChapter && FileNameChapterNumberForm == "01")
				path += string.Format("{0:00}", iChapter);
			else if (IsByChapter && FileNameChapterNumberForm == "1")
				path += String.Format("{0}", iChapter);
			path += FileNamePostPart;
			return path;
		}

		/// <summary>
		/// Returns a string representing the object for display.
		/// </summary>
		public override string ToString()
		{
			return Name + " - " + FullName;
		}

		/// <summary>
		/// Does a best-efforts breakdown of the chapter based on the \c markers in this book.
		/// </summary>
		public static List<string> SplitIntoChapters(string bookText)
		{
			// Returns chapter texts indexed by chapter number minus one; slots for chapters that
			// never occur stay "".
			List<string> retVal = new List<string>();

			// The expression says we split on the
			// existing \cNN markers. If the book begins with a \cNN marker
			// the first string is empty.
			string[] split = chapterSplitRegex.Split(bookText);
			// Text without any \c marker is returned as a single chapter 1.
			if (split.Length == 1)
			{
				// No chapters found. Assume everything is chapter one.
				retVal.Add(bookText);
				return retVal;
			}

			// Trace for "\id X\r\n\c 1 a\c 2 b": pieces are ["\id X\r\n", "1 a", "2 b"]; chapter 1
			// becomes "\id X\r\n\c 1 a" and chapter 2 becomes "\c 2 b". The rebuilt marker always
			// uses one space, whatever whitespace the original had.
			for (int i = 1; i < split.Length; i++)
			{
				string text = split[i];
				// When the first chapter is not 1, the text before it is put in slot 0 on its own;
				// a later chapter 1 then collides with that slot and is reported as a duplicate
				// unless the text was empty.
				int chapNum = GetChapterNum(text);

				// Text before the first chapter gets its own slot when the first chapter is not chapter 1.
				if (i == 1 && chapNum != 1)
					retVal.Add(split[0]);

				// Text before chapter one goes with chapter one.
				if (chapNum == 1)
					text = split[0] + @"\c " + text;
				else
					// Need to add the \c marker back at the front. It was lost
					// in the Regex.Split call.
					text = @"\c " + text;

				// Make sure the list is big enough...
				while (retVal.Count < chapNum)
					retVal.Add("");

				// A slot that already holds text means the same number appeared twice, e.g. two
				// "\c 3" markers.
				if (retVal[chapNum - 1] != "")
				{
					throw new ChapterizationException(Localizer.Str("Duplicate chapter number: ") + chapNum.ToString());
				}

				// ...and finally add the text.
				retVal[chapNum - 1] = text;
			}

			return retVal;
		}

		/// <summary>
		/// Reads the leading number after a removed \c marker; no digits, or a number too large for
		/// int, throws ChapterizationException.
		/// </summary>
		private static int GetChapterNum(string text)
		{
			// look for digits skipping whitespace...
			Match mtch = chapterNumberRegex.Match(text);
			if (!mtch.Success)
				throw new ChapterizationException(Localizer.Str(@"Chapter number missing/invalid after \c."));
			string examine = mtch.Value.Trim();

			int chapNum = 0;
			if (!int.TryParse(examine, out chapNum))
			{
				throw new ChapterizationException(Localizer.Str("Invalid chapter number: ") + examine);
			}
			return chapNum;
		}

		/// <returns>
		/// File name of the book at the given back.
		/// </returns>
		public string FileName(int bookNum)
		{
			// Numbers past the last canon book give ""; File.Exists on that returns false, so
			// callers treat such books as absent.
			if (bookNum > Canon.LastBook)
				return "";

			string name = CreateTextFileName(bookNum, 0);
			return Path.Combine(Directory, name);
		}

		/// <returns>
		/// Footnote caller character
		/// </returns>
		public string NthCaller(int callerNum)
		{
			// Callers are chosen from a space-separated list, by default the letters a to z.
			string callerSequence = GetParameterValue("CallerSequence");
			if (callerSequence.Trim() == "")
				callerSequence = "a b c d e f g h i j k l m n o p q r s t u v w x y z";
			string[] seq = callerSequence.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// The 1-based caller number wraps around the list: with 26 callers, 1 gives "a", 26
			// gives "z" and 27 gives "a" again.
			int realNum = (callerNum - 1) % seq.Length;	// recycle
			return seq[realNum];
		}

		/// <summary>
		/// If the books present isn't correct, then correct it.
		/// </summary>
		/// <returns>True if the books present changed.</returns>
		public bool SetBooksPresent()
		{
			// Zipped and resource projects keep their stored value because their books are not
			// separate files to check.
			if (IsZipped || IsResourceText)
				return false;

			string oldValue = BooksPresent;

			string newValue = "";
			// Rebuilds the string from disk, one '1' or '0' per book in canon order, and stores it
			// without saving the settings file.
			for (int iBook = 1; iBook <= Canon.LastBook; ++iBook)
			{
				string fileName = FileName(iBook);
				if (File.Exists(fileName))
					newValue += "1";
				else
				{
					newValue += "0";
				}
			}

			BooksPresent = newValue;

			return oldValue != newValue;
		}

		/// <summary>
		/// Generates a dialog if the the object is filed by chapter to
		/// notify the user that this is not supported.
		/// </summary>
		/// <returns>True if the app is filed by chapter.</returns>
		public bool GenerateMessageIfFiledByChapter()
		{
			// Shows the message only for by-chapter projects and returns whether it did.
			if (FiledByChapter)
			{
				string sRes = Localizer.Str("You must use Paratext 6.x to manipulate projects filed one chapter per file.");
				MessageBox.Show(sRes);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Generates an exception if the code has encountered a section of the code
		/// incompatible with Filed By Chapter methodology. Since we are dropping support
		/// for this methodology this should almost never be encountered.
		/// </summary>
		public void GenerateExceptionIfFiledByChapter()
		{
			// Throws a plain Exception with a localized message for by-chapter projects.
			if (FiledByChapter)
			{
				string reason = Localizer.Str("You must use Paratext 6.x to manipulate projects stored one chapter per file.");
				throw new Exception(reason);
			}
		}

		// Definition of WordPrefixes property

		private const string WordPrefixesParameter = "WordPrefixes";

		/// <summary>
		/// Gets/sets space delimited set of prefixes strings, which when joined together with a
		/// word, should be treated as one sequence of characters.
		/// </summary>
		public string WordPrefixes
		{
			get
			{
				return GetParameterValue(WordPrefixesParameter);
			}
			set
			{
				// Clears the cached list so WordPrefixesList splits the new value on next access.
				SetParameterValue(WordPrefixesParameter, value);
				prefixes = null;
			}
		}

		/// <summary>
		/// Cached split of WordPrefixes; null means it must be rebuilt.
		/// </summary>
		private List<string> prefixes = null;

		/// <summary>
		/// Gets the list of prefix strings, which when joined together with a
		/// word, should be treated as one sequence of characters.
		/// </summary>
		public List<string> WordPrefixesList
		{
			get
			{
				// Split() with no arguments splits on any whitespace, so two adjacent spaces
				// produce an empty string in the list.
				if (prefixes != null)
					return prefixes;

				prefixes = new List<string>();
				if (this.WordPrefixes != "")
				{
					prefixes = new List<string>(this.WordPrefixes.Split());
				}
				return prefixes;
			}
		}

		// Definition of WordSuffixes property

		private const string WordSuffixesParameter = "WordSuffixes";

		/// <summary>
		/// Gets/sets space delimited set of suffix strings, which when joined together with a
		/// word, should be treated as one sequence of characters.
		/// </summary>
		public string WordSuffixes
		{
			get
			{
				return GetParameterValue(WordSuffixesParameter);
			}
			set
			{
				SetParameterValue(WordSuffixesParameter, value);
				suffixes = null;
			}
		}

		/// <summary>
		/// Cached split of WordSuffixes, rebuilt after the setter clears it.
		/// </summary>
		private List<string> suffixes = null;

		/// <summary>
		/// Gets the list of suffix strings, which when joined together with a
		/// word, should be treated as one word.
		/// </summary>
		public List<string> WordSuffixesList
		{
			get
			{
				if (suffixes != null)
					return suffixes;

				suffixes = new List<string>();
				if (this.WordSuffixes != "")
				{
					suffixes = new List<string>(this.WordSuffixes.Split());
				}
				return suffixes;
			}
		}

		/// <summary>
		/// Converts a one-file-per-chapter project to one file per book: reads every chapter,
		/// copies the whole folder as a backup, clears the chapter form, writes each book with
		/// PutText and then removes the per-book chapter folders.
		/// </summary>
		internal static ScrText ConvertFromByChapter(string scrTextName)
		{
			ScrTextOld scrText = new ScrTextOld(scrTextName);
			if (scrText.FileNameChapterNumberForm == "")
				throw new ArgumentException("Not filed by chapter");

			StringBuilder errorChapters = new StringBuilder();
			Dictionary<int, string> book2Text = new Dictionary<int, string>();
			// Chapters are read from 1 to the versification's last chapter of each book, so
			// chapters beyond that number are not collected.
			foreach (int bookNum in scrText.BooksPresentSet.SelectedBookNumbers())
			{
				StringBuilder bookText = new StringBuilder();
				// Assume that chapter numbers go from from 1 to n with no gaps.
				VerseRef vref = new VerseRef(bookNum, 1, 0, scrText.Versification);
				int lastChapter = vref.LastChapter;
				for (int iCh = 1; iCh <= lastChapter; iCh++)
				{
					vref.ChapterNum = iCh;

					// Chapters that cannot be read are reported and skipped.
					string text;
					// A COMException while reading a chapter adds it to the warning list and the
					// chapter is skipped.
					try
					{
						text = scrText.GetText(vref, true, false);
					}
					catch (System.Runtime.InteropServices.COMException)
					{
						errorChapters.AppendFormat("{0} {1}  ", vref.Book, vref.Chapter);
						continue;
					}
					// A null character array makes TrimStart remove all leading whitespace.
					text = text.TrimStart((char[])null);
					// Strip duplicating \id lines - chapters of Esther started with /id ESG.
					if (iCh > 1 && text.StartsWith(@"\id"))
					{
						// A later chapter that repeats an \id line loses everything up to the next
						// backslash; if there is none, the whole chapter is dropped.
						int at = text.IndexOf('\\', 3);
						if (at == -1)
							continue;
						text = text.Substring(at);
					}
					if (text != "")
						bookText.Append(text);
				}
				book2Text[bookNum] = bookText.ToString();
			}

			// Back up the by-chapter folder, then switch the project to by-book.
			int i = 0;
			string dirBackup;
			// Picks the first unused backup folder name, trying suffix 0, then 1 and so on, so
			// earlier backups are never overwritten.
			do
			{
				dirBackup = scrText.Directory + "_BY_CHAPTER_BACKUP" + i;
				i++;
			} while (System.IO.Directory.Exists(dirBackup));
			FileUtilities.CopyFolder(scrText.Directory, dirBackup);
			// Saving with an empty chapter form is what turns the project into a by-book project
			// for the ScrText loaded next.
			scrText.FileNameChapterNumberForm = "";
			scrText.Save();

			// Reloaded from the saved settings to confirm the switch took effect before any book
			// file is written.
			ScrText newScrText = new ScrText(scrTextName);
			if (newScrText.FileNameChapterNumberForm != "")
				throw new InvalidOperationException("Failed to switch to by book");

			foreach (int bookNum in newScrText.BooksPresentSet.SelectedBookNumbers())
			{
				VerseRef vref = new VerseRef(bookNum, 1, 0, newScrText.Versification);
				// A null chapter makes PutText write each collected book text as a whole new file.
				newScrText.PutText(vref.Book, null, false, book2Text[bookNum], null);
			}

			// Now that new one is works, remove the old folder and book related files.
			newScrText = new ScrText(scrTextName);
			// The per-book subfolders are named after the book ID and only the by-chapter layout
			// used them, so deleting them leaves the new book files untouched.
			foreach (int bookNum in newScrText.BooksPresentSet.SelectedBookNumbers())
			{
				string dir = Path.Combine(newScrText.Directory, Canon.BookNumberToId(bookNum));
				if (System.IO.Directory.Exists(dir))
				{
					// Remove files for by-chapter-directories but not by-book-directories.
					FileUtilities.DeleteFolder(new DirectoryInfo(dir));
				}
			}

			// Unreadable chapters are reported once, after the conversion has finished.
			if (errorChapters.Length > 0)
			{
				MessageBox.Show(String.Format(Localizer.Str("Warning: The following chapters could not be found: {0}"),
					errorChapters.ToString()),
					"", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return newScrText;
		}

		/// <returns>
		/// True if file exists and is nonempty and not just whitespace. Ignores whitespace.
		/// </returns>
		public bool BookPresent(int bookNum)
		{
			// Decodes the whole book through GetText, so an absent book, a missing file or a book
			// holding only whitespace all count as not present.
			string text = GetText(bookNum).Trim();
			return text != "";
		}
	}
}
