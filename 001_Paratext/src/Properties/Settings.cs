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
