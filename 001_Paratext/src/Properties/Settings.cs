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
	}
}
