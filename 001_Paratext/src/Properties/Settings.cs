/*
 * The program's user settings.
 */
using System.Configuration;

namespace Paratext.Properties
{
	public sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Mono writes a setting never assigned as empty, and misses a change made inside a
		/// setting's object: each setting is assigned its value before it is saved.
		/// </summary>
		public override void Save()
		{
			foreach (SettingsProperty property in Properties)
				this[property.Name] = this[property.Name];
			base.Save();
		}

		/// <summary>The separator of chapter and verse in the reference a new note starts with.</summary>
		[UserScopedSetting]
		[DefaultSettingValue(":")]
		public string NoteUtils_ReferenceSeparator
		{
			get { return (string)this["NoteUtils_ReferenceSeparator"]; }
			set { this["NoteUtils_ReferenceSeparator"] = value; }
		}

		/// <summary>The named lists of texts saved in the dialog that chooses texts.</summary>
		[UserScopedSetting]
		[DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfSavedScrTextList />")]
		public SavedScrTextLists SavedScrTextLists
		{
			get { return (SavedScrTextLists)this["SavedScrTextLists"]; }
			set { this["SavedScrTextLists"] = value; }
		}

		/// <summary>
		/// Address of the update feed; empty, as it is by default, turns the check for updates off.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string UpdateUrl
		{
			get { return (string)this["UpdateUrl"]; }
			set { this["UpdateUrl"] = value; }
		}
	}
}
