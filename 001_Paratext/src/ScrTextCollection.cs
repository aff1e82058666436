/*
 * Keeps one static set of scripture projects keyed by name, plus a cache of language objects.
 * Initialize runs once: it checks the registration, reads the settings folder from the registry,
 * makes sure English loads, then builds a ScrText for each .ssf file found there. Whole-book
 * projects go into the dictionary, while chapter-per-file projects wait in a separate list until
 * UpgradeByChapterProject converts and adds them. Add and Remove rebuild the sorted name list
 * before raising the changed event, so listeners see the updated order. Initialize must run first,
 * because settingsDirectory and scrTextNames are unset until then.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NetLoc;
using Paratext;
using ElleTro;
using ElleTro.Library;

namespace Paratext
{
	public class ScrTextCollection
	{
		/// <summary>
		/// Keyed by ScrText.Name with the default case-sensitive comparer, so lookups must use the
		/// project's exact name.
		/// </summary>
		static readonly Dictionary<string, ScrText> scrTexts = new Dictionary<string, ScrText>();
		/// <summary>
		/// Get records a name here the first time it returns that project, once it has set the
		/// project's books present from the files on disk; the stored value is always true.
		/// </summary>
		static readonly Dictionary<string, bool> scrTextsBooksPresentSet = new Dictionary<string, bool>();
		/// <summary>
		/// Filled lazily by GetLanguage; entries stay cached until the process ends and are never
		/// removed.
		/// </summary>
		static Dictionary<string, ScrLanguage> scrLangs = new Dictionary<string, ScrLanguage>();
		/// <summary>
		/// Sorted copy of the dictionary's keys; it stays null until Initialize or Add calls
		/// SetScrTextNames, so ScrTextNames and ScrTexts need one of those first.
		/// </summary>
		static List<string> scrTextNames;

		public static event EventHandler<ScrTextCollectionChangedEventArgs> ScrTextCollectionChanged;
		public static event EventHandler<ScrTextBooksPresentChangedEventArgs> ScrTextBooksPresentChanged;
		public static event EventHandler<ScrTextForceReloadEventArgs> ScrTextForceReload;

		/// <summary>
		/// Keeps the file names in their original case, while loaded projects are stored under
		/// their lowercased names.
		/// </summary>
		static List<string> byChapterProjects = new List<string>();
		/// <summary>
		/// Set before any work, so a second call returns at once even if the first one threw
		/// partway through.
		/// </summary>
		static bool initialized = false;
		static bool registrationOK = false;
		/// <summary>
		/// Gets one line per project that failed to load, such as "abc.ssf: message".
		/// </summary>
		static string errorMessages = "";
		static string settingsDirectory;
		static string cmsDirectory;

		public static string SettingsDirectory
		{
			get { return settingsDirectory; }
		}

		public static string CMSDirectory
		{
			get { return cmsDirectory; }
		}

		ScrTextCollection()
		{
			// no-op: private constructor to keep us from making instances of the collection.
		}

		#region public interface

		static public string ErrorMessages
		{ get { return errorMessages; } }

		static public void Initialize()
		{
			if (initialized)
				return;

			initialized = true;

			string name = RegistrationInfo.GetRegistrationName();
			string code = RegistrationInfo.GetRegistrationCode();
			// The result is only stored; projects still load whether or not the check passes.
			registrationOK = RegistrationInfo.ValidateRegistrationCode(name, code);

			var keyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\";
			// Only a string value is accepted; a missing value or one of another type stops
			// Initialize with an exception.
			object keyValue = RegistryU.GetValIfExists(keyPath);
			if (keyValue is string)
				settingsDirectory = (string)keyValue;
			else
				throw new ApplicationException(Localizer.Str("Could not read:") + " " + keyPath);

			SetCmsDirectory();
			if (!Directory.Exists(settingsDirectory))
				throw new ApplicationException(Localizer.Str("My Paratext Projects directory does not exist: ") + settingsDirectory);

			// make sure we can get a handle on the language engine.
			try
			{
				// Loads and caches English so that a broken language setup fails here with a clear
				// message instead of later.
				GetLanguage("English");
			}
			catch (Exception e)
			{
				throw new ApplicationException(Localizer.Str("Cannot load English language") + ": " + e.Message);
			}

			List<string> names = new List<string>();
			string pattern = "*" + ".ssf";
			string[] filenames = Directory.GetFiles(SettingsDirectory, pattern);
			foreach (string fileName in filenames)
				names.Add(Path.GetFileNameWithoutExtension(fileName));

			// Sorting makes projects load, and errors get listed, in name order.
			names.Sort();

			// load each text in our Paratext settings directory (at HKLM; root/settings)
			foreach (string projectName in names)
			{
				if (projectName.Length >= 1)
				{
					// Comparisons use the lowercased name; the project is opened, and
					// byChapterProjects keeps it, under the name as found on disk.
					string lowerCase = projectName.ToLower();
					// skip the special original language texts and temp texts
					if (lowerCase != "lxx"
						&& lowerCase != "grk"
						&& lowerCase != "heb"
						&& lowerCase != "sya"
						&& lowerCase != "tmpbk")
					{
						// For these names the Directory entry in the settings file is rewritten
						// before the project is built, so the project loads from its current
						// folder.
						if (lowerCase == "lxx7" || lowerCase == "grk7" || lowerCase == "heb7"
							|| lowerCase == "lxa7" || lowerCase == "syr7" || lowerCase == "sya7")
						{
							AdjustDirectory(lowerCase);
						}

						try
						{
							ScrText scrText = new ScrText(projectName);

							if (IsValid(scrText, lowerCase))
							{
								// Chapter-per-file projects are held aside and only reach scrTexts
								// through UpgradeByChapterProject.
								if (scrText.FiledByChapter)
									byChapterProjects.Add(projectName);
								else
									scrTexts[scrText.Name] = scrText;
							}
						}
						catch (Exception e)
						{
							// Failures from an unregistered install are dropped silently; every
							// other failure is recorded, and loading moves on to the next file.
							if (!(e is ParatextNotRegisteredException))
								errorMessages += lowerCase + ".ssf: " + e.Message + "\r\n";
						}
					}
				}
			}

			SetScrTextNames();
		}

		/// <summary>
		/// See if the specified ScrText is valid
		/// </summary>
		static bool IsValid(ScrText scrText, string fileName)
		{
			// The name inside the settings file must equal the lowercased file name unless it is a
			// resource text; for example, a Name of "ABC" in abc.ssf passes, while "xyz" is
			// rejected.
			if (scrText.Name.ToLower() != fileName && !scrText.IsResourceText)
				return false;

			return true;
		}

		static void SetCmsDirectory()
		{
			string path = RegistryU.GetString(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\CMS_Directory\");
			// When the registry has no value, the folder defaults to "cms" inside the settings
			// folder.
			if (path == null)
				path = Path.Combine(settingsDirectory, "cms");

			cmsDirectory = path;
		}

		/// <summary>Grabs and returns a copy of the current list of by chapter projects.</summary>
		static public List<string> GetByChapterProjects()
		{
			return new List<string>(byChapterProjects);
		}

		/// <summary>Upgrades the named project from file-by-chapter to whole book format.</summary>
		static public void UpgradeByChapterProject(string name)
		{
			// If conversion throws, the name stays in the pending list; on success Add raises the
			// collection-changed event before the name is removed.
			ScrText scrText = ScrText.ConvertFromByChapter(name);
			Add(scrText);
			byChapterProjects.Remove(name);
		}

		#endregion // public interface

		static void AdjustDirectory(string name)
		{
			string text;
			string pathFile = Path.Combine(SettingsDirectory, name + ".ssf");
			using (StreamReader reader = new StreamReader(pathFile, Encoding.UTF8))
				text = reader.ReadToEnd();

			// Only the first opening tag and the first closing tag are used; the file stays as it
			// is if either is missing or they are out of order.
			int startTag = text.IndexOf("<Directory>", 0);
			int endTag = text.IndexOf("</Directory>", 0);
			if (startTag == -1 || endTag == -1 || startTag > endTag)
				return;

			// The 11 is the length of "<Directory>", so "<Directory>C:\old</Directory>" yields
			// "C:\old".
			string oldDir = text.Substring(startTag + 11, endTag - startTag - 11);
			// Maps the file name to its folder name under the settings folder; for example, both
			// syr7 and sya7 map to "syr".
			switch (name)
			{
				case "grk7":
					name = "grk";
					break;
				case "heb7":
					name = "heb";
					break;
				case "lxx7":
					name = "lxx";
					break;
				case "lxa7":
					name = "lxx";
					break;
				case "syr7":
				case "sya7":
					name = "syr";
					break;
			}

			string newDir = Path.Combine(SettingsDirectory, name);
			// The file is rewritten only when its current folder is missing, the new folder
			// exists, and the two paths differ.
			if (Directory.Exists(oldDir))
				return;

			if (!Directory.Exists(newDir))
				return;

			if (oldDir == newDir)
				return;

			// Only the text between the tags is replaced; the rest of the file is written back
			// unchanged as UTF-8.
			text = text.Substring(0, startTag + 11) + newDir + text.Substring(endTag);
			using (StreamWriter writer = new StreamWriter(pathFile, false, Encoding.UTF8))
				writer.Write(text);
		}

		/// <summary>update our private list with our current set of known scrText names, in sorted order</summary>
		static void SetScrTextNames()
		{
			scrTextNames = new List<string>();
			foreach (string name in scrTexts.Keys)
				scrTextNames.Add(name);

			scrTextNames.Sort();
		}

		static public bool RegistrationOK
		{
			get
			{
				return registrationOK;
			}
		}

		/// <summary>
		/// Treats the string as a joined name (Ex. Name/Source) and returns the ScrText.
		/// </summary>
		/// <param name="joinedScrTextName"></param>
		/// <returns>Null if Name/Source is not joined in this collection</returns>
		static public ScrText GetByJoinedName(string joinedScrTextName)
		{
			// Tries the exact name first, then the part before the first '/'. For "ABC/Src", it
			// returns ABC only if that project's JoinedName is "ABC/Src"; a name without '/' that
			// isn't found returns null.
			ScrText scrText = Get(joinedScrTextName);
			if (scrText != null)
				return scrText;

			string[] parts = joinedScrTextName.Split('/');
			if (parts.Length == 1)
				return null;

			scrText = Get(parts[0]);
			if (scrText != null && scrText.JoinedName == joinedScrTextName)
				return scrText;

			return null;
		}

		// methods for our referenced-by-name scrTexts collection
		/// <summary>
		/// Returns the project with the given name, or null if the project is not present.
		/// </summary>
		static public ScrText Get(string scrTextName)
		{
			if (scrTextName == null)
				return null;

			ScrText scrText;
			if (!scrTexts.TryGetValue(scrTextName, out scrText))
				return null;

			bool isPresent;
			if (!scrTextsBooksPresentSet.TryGetValue(scrTextName, out isPresent))
			{
				scrText.SetBooksPresent();
				scrTextsBooksPresentSet[scrTextName] = true;
			}

			return scrText;
		}

		// methods for our referenced-by-name scrLangs collection
		/// <summary>
		/// Returns the language with the name in question
		/// </summary>
		static public ScrLanguage GetLanguage(string scrLangName)
		{
			ScrLanguage retVal;
			// Any unknown name builds a new ScrLanguage; if the constructor throws, nothing is
			// cached and the exception reaches the caller.
			if (!scrLangs.TryGetValue(scrLangName, out retVal))
			{
				retVal = new ScrLanguage(scrLangName);
				scrLangs[scrLangName] = retVal;
			}

			return retVal;
		}

		static public List<string> ScrTextNames
		{
			// Returns a copy, so callers can't change the stored order.
			get { return new List<string>(scrTextNames); }
		}

		/// <summary>
		/// Get a list of all scrTexts we know about (could be empty but not null)
		/// </summary>
		static public List<ScrText> ScrTexts
		{
			get
			{
				List<ScrText> retVal = new List<ScrText>();
				// Each project is fetched through Get, which also marks it in
				// scrTextsBooksPresentSet.
				foreach (string name in ScrTextNames)
					retVal.Add(Get(name));

				return retVal;
			}
		}

		/// <summary>
		/// Get a list of all our scrTexts we know about that are not resources (could be empty but not null)
		/// </summary>
		static public List<ScrText> ProjectScrTexts
		{
			get
			{
				List<ScrText> retVal = new List<ScrText>();
				foreach (string name in ScrTextNames)
				{
					ScrText scrText = Get(name);
					// Resource texts are recognised by the parameter value "T" and left out.
					if (scrText.GetParameterValue("ResourceText") != "T")
						retVal.Add(scrText);
				}

				return retVal;
			}
		}

		// calls to fire events to notify observers of changes in our state
		#region scrTextCollection changed
		static internal void OnScrTextCollectionChanged()
		{
			// The sender is null because the collection has no instance.
			if (ScrTextCollectionChanged != null)
				ScrTextCollectionChanged(null, new ScrTextCollectionChangedEventArgs());
		}
		#endregion

		#region scrTextBooksPresent changed
		static public void OnScrTextBooksPresentChanged(string scrTextName)
		{
			if (ScrTextBooksPresentChanged != null)
				ScrTextBooksPresentChanged(null, new ScrTextBooksPresentChangedEventArgs(scrTextName));
		}
		#endregion

		#region scrTextForceReload
		static public void OnScrTextForceReload(string scrTextName, string languageName)
		{
			// A project name takes priority and the language is then ignored; an unknown project
			// name makes the dictionary indexer throw KeyNotFoundException.
			if (scrTextName != null)
			{
				scrTexts[scrTextName].Reload();
			}
			else if (languageName != null)
			{
				// The language reloads before the projects that use it, so those projects reload
				// against the fresh language.
				GetLanguage(languageName).Reload();
				foreach (var st in scrTexts.Values)
				{
					if (st.Language == languageName) st.Reload();
				}
			}
			// Raised in every case, even when both names are null and nothing was reloaded.
			if (ScrTextForceReload != null)
				ScrTextForceReload(null, new ScrTextForceReloadEventArgs(scrTextName, languageName));
		}
		#endregion

		#region add and remove scrTexts
		static public bool Add(ScrText scrText)
		{
			// A project with the same name is replaced without a check, so this always returns
			// true.
			scrTexts[scrText.Name] = scrText;
			SetScrTextNames();
			OnScrTextCollectionChanged();

			return true;
		}

		static public bool Remove(ScrText scrText)
		{
			// Returns false, and raises no event, when the name isn't present.
			if (!scrTexts.ContainsKey(scrText.Name))
				return false;

			scrTexts.Remove(scrText.Name);
			SetScrTextNames();
			OnScrTextCollectionChanged();

			return true;
		}

		static public bool ContainsKey(string scrTextName)
		{
			return scrTexts.ContainsKey(scrTextName);
		}
		#endregion
	}

	// support classes for handling scrText events
	#region scrTextCollectionChangedEventArgs
	public class ScrTextCollectionChangedEventArgs : EventArgs
	{
		public ScrTextCollectionChangedEventArgs()
			: base()
		{ }
	}
	#endregion

	#region scrTextBooksPresentChangedEventArgs
	public class ScrTextBooksPresentChangedEventArgs : EventArgs
	{
		readonly public string ScrTextName;
		public ScrTextBooksPresentChangedEventArgs(string scrTextName)
		{
			ScrTextName = scrTextName;
		}
	}
	#endregion

	#region scrTextForceReloadEventArgs
	public class ScrTextForceReloadEventArgs : EventArgs
	{
		readonly public string ScrTextName;
		readonly public string LanguageName;
		/// <summary>
		/// Either name may be null; OnScrTextForceReload passes both as it received them.
		/// </summary>
		public ScrTextForceReloadEventArgs(string scrTextName, string languageName)
		{
			ScrTextName = scrTextName;
			LanguageName = languageName;
		}
	}
	#endregion
}
