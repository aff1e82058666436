/*
 * The program's user settings.
 */
using System.Configuration;

namespace Paratext.Properties
{
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>The separator of chapter and verse in the reference a new note starts with.</summary>
		[UserScopedSetting]
		[DefaultSettingValue(":")]
		public string NoteUtils_ReferenceSeparator
		{
			get { return (string)this["NoteUtils_ReferenceSeparator"]; }
			set { this["NoteUtils_ReferenceSeparator"] = value; }
		}
	}
}
