using System;
using Paratext;
using System.Windows.Forms;
using System.Xml.XPath;
using onlyconnect;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// The event args for AnnotationChanged events.  These specify the name of the Scripture text
    /// for which an AnnotationSource has annotations that have changed.
    /// </summary>
    public class AnnotationsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Short name of the Scripture text for which an AnnotationSource has annotations that have changed.
        /// </summary>
        public readonly string ScrTextName;
        public AnnotationsChangedEventArgs(string scrTextName)
        {
            ScrTextName = scrTextName;
        }
    }
}
