/*
 * Stand-in for the NetLoc localization library's key of a localizable string: it keeps the
 * English text, which is all the stand-in localizer gives back.
 */
namespace NetLoc
{
    public class LocKey
    {
        internal readonly string English;

        /// <summary>
        /// key names the string for translators; with no translations only english is used.
        /// </summary>
        public LocKey(string key, string english)
        {
            English = english;
        }
    }
}
