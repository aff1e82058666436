/*
 * Stand-in for the NetLoc localization library: it has no translations, so every string is the
 * English text it is given.
 */
using System.Windows.Forms;

namespace NetLoc
{
    public class Localizer
    {
        private static readonly Localizer defaultLocalizer = new Localizer();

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

        /// <summary>The localizer of the user interface language.</summary>
        public static Localizer Default
        {
            get { return defaultLocalizer; }
        }

        /// <summary>The user interface language: always English.</summary>
        public string LanguageId
        {
            get { return "en"; }
        }

        /// <summary>Translates the control's texts: there is nothing to translate them to.</summary>
        public static void Ctrl(Control control)
        {
        }
    }
}
