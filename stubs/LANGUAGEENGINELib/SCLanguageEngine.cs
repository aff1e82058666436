/*
 * Stand-in for SCLanguageEngine of the COM type library LANGUAGEENGINELib: a language engine that
 * loads a language's settings (.lds) by name.
 */
namespace LANGUAGEENGINELib
{
    public interface SCLanguageEngine
    {
        void LoadLDS(string languageName);
    }
}
