/*
 * Stand-in for the NetLoc localization library: it has no translations, so every string is the
 * English text it is given.
 */
using System.Windows.Forms;

namespace NetLoc
{
    public class Localizer
    {
        public static string Str(string english)
        {
            return english;
        }

        /// <summary>
        /// The key of an enum value; its English text is the value's name.
        /// </summary>
        public static LocKey EnumToLok(System.Enum value)
        {
            return new LocKey(value.GetType().Name + "." + value, value.ToString());
        }

        public static string Str(LocKey key)
        {
            return key.English;
        }

        /// <summary>Localizes a control's texts; in English they stay as they are.</summary>
        public static void Ctrl(Control control)
        {
        }
    }
}
