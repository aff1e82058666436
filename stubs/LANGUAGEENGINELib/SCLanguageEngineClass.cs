/*
 * Stand-in for the SCLanguageEngineClass coclass of the COM type library LANGUAGEENGINELib. The
 * program gives it a bare language name (e.g. "English") and reads that language's .lds itself
 * through ScrLanguage; nothing asks this engine anything after loading, so it keeps nothing.
 */
namespace LANGUAGEENGINELib
{
    public class SCLanguageEngineClass : SCLanguageEngine
    {
        /// <summary>
        /// Takes the language name and does nothing with it.
        /// </summary>
        public void LoadLDS(string languageName)
        {
        }
    }
}
