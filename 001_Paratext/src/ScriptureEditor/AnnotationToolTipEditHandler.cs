using System.Collections.Generic;
using Paratext;
using Paratext.FormattedEditor;
using onlyconnect;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Handles events in the editor related to scripture to scripture annotations.
    /// </summary>
    internal class AnnotationToolTipEditHandler : ToolTipEditHandler
    {
        /// <summary>
        /// Map of annotation IDs to annotation objects. This will be populated after
        /// the editor has concluded generating the formatted display (in PreProcessFormattedText).
        /// </summary>
        public Dictionary<string, Annotation> AnnotationMap;

        public AnnotationToolTipEditHandler(UsfmEditorControl editorControl)
            : base(editorControl)
        {
        }

        protected override bool IsMatch(IHTMLElement elem)
        {
            // Omit matches on the icon, since the icon has its own tooltip.
            bool isIcon = false;
            if (elem.tagName == "IMG")
            {
                elem = elem.parentElement;
                isIcon = true;
            }
            Annotation ann;
            return (AnnotationMap != null
                && AnnotationMap.TryGetValue(GetAnnotationId(elem), out ann)
                && (isIcon || ann.Icon == null));
        }

        protected override string GetTipText(IHTMLElement elem)
        {
            if (elem.tagName == "IMG")
            {
                elem = elem.parentElement;
            }
            Annotation ann;
            if (AnnotationMap != null && AnnotationMap.TryGetValue(GetAnnotationId(elem), out ann))
            {
                return ann.HoverText;
            }
            return "";
        }

        private string GetAnnotationId(IHTMLElement elem)
        {
            IHTMLDOMNode node = elem as IHTMLDOMNode;
            IHTMLDOMNode comment = node.lastChild;
            if (comment == null || comment.nodeValue == null)
                return "";
            return comment.nodeValue.ToString();
        }
    }
}
