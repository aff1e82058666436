/*
 * Passes mouse events from the editor's HTML to annotation objects. On mouseup over an annotation
 * span, or over an image inside one, the span's id is looked up in AnnotationMap, and the matching
 * annotation handles the click with the button, whether the icon was hit and the click position.
 * On mousemove over such an image the cursor becomes a hand.
 */
using System;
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
    public class AnnotationClickEditHandler : BasicEditHandler
    {
        /// <summary>
        /// Every event returns this value, so the editor's own handling still runs afterwards.
        /// </summary>
        private const int S_FALSE = 1;

        /// <summary>
        /// Map of annotation IDs to annotation objects. This will be populated after
        /// the editor has concluded generating the formatted display (in PreProcessFormattedText).
        /// </summary>
        public Dictionary<string, Annotation> AnnotationMap;

        public AnnotationClickEditHandler(UsfmEditorControl editorControl)
            : base(editorControl)
        {
        }

        public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
        {
            if (e.EventType.Equals("mouseup"))
            {
                bool isIcon = false;
                IHTMLElement elem = e.SrcElement;
                if (elem.tagName == "IMG")
                {
                    // The icon image sits inside the annotation span, so the span becomes the
                    // element and the click is flagged as an icon click.
                    elem = elem.parentElement;
                    isIcon = true;
                }
                if (elem.tagName == "SPAN" && elem.className != null
                    && elem.className.StartsWith("annot_"))
                {
                    // perform click action
                    Annotation annotation;
                    // AnnotationMap stays null until the formatted display has been built, and
                    // clicks are ignored until then; ids with no entry are ignored too.
                    if (AnnotationMap != null && AnnotationMap.TryGetValue(GetAnnotationId(elem), out annotation))
                    {
                        annotation.Click(e.Button, isIcon, editorControl.HtmlEditor,
                            new System.Drawing.Point(e.ClientX, e.ClientY));
                    }
                }
            }
            if (e.EventType.Equals("mousemove"))
            {
                IHTMLElement elem = e.SrcElement;
                if (elem.tagName == "IMG")
                {
                    elem = elem.parentElement;
                    // Only the icon image gets the hand cursor; hovering over annotated text
                    // leaves the cursor as it is here.
                    if (elem.tagName == "SPAN" && elem.className != null
                        && elem.className.StartsWith("annot_"))
                    {
                        editorControl.Cursor = Cursors.Hand;
                    }
                }
            }
            return S_FALSE;
        }

        private string GetAnnotationId(IHTMLElement elem)
        {
            IHTMLDOMNode node = elem as IHTMLDOMNode;
            // The id is the value of the span's last child node; if that node has no value, the id
            // is an empty string.
            IHTMLDOMNode comment = node.lastChild;
            if (comment.nodeValue == null)
                return "";
            return comment.nodeValue.ToString();
        }
    }
}
