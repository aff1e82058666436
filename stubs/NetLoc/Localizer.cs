/*
 * Stand-in for the NetLoc localization library: it has no translations, so every string is the
 * English text it is given.
 */
namespace NetLoc
{
    public class Localizer
    {
        public static string Str(string english)
        {
            return english;
        }
    }
}
