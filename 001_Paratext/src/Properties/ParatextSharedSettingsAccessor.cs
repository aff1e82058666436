/*
 * Gives a static way to reset this library's stored settings to their defaults.
 */
using Paratext.Properties;

namespace Paratext.Properties
{
    public class ParatextSharedSettingsAccessor
    {
        public static void Reset()
        {
            Settings.Default.Reset();
        }
    }
}
