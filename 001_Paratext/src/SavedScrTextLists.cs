/*
 * Holds named lists of project names, each shown by its Name, gathered in a plain list type.
 */
using System.Collections.Generic;

namespace Paratext
{
    public class SavedScrTextLists : List<SavedScrTextList>
    {
        public SavedScrTextLists()
        {
        }
    }


    public class SavedScrTextList
    {
        public string Name = "";
        public System.Collections.Generic.List<string> ScrTextNames =
            new System.Collections.Generic.List<string>();

        /// <summary>
        /// Lets list controls show the entry by its Name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

}
