using System;
using Paratext;
using Paratext.FormattedEditor;
using onlyconnect;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Handles events in the editor related to figures in USFM.
    /// </summary>
    internal class FigureEditHandler : BasicEditHandler
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        private ScriptureEditorControl scriptureEditor;

        public FigureEditHandler(ScriptureEditorControl scriptureEditor)
            : base(scriptureEditor.EditorControl)
        {
            this.scriptureEditor = scriptureEditor;
        }

        /// <summary>
        /// Event handler for \fig insertion, triggered by typing the space bar.
        /// </summary>
        public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
        {
            if (e.EventType == "mouseup")
            {
                IHTMLDOMNode node = e.SrcElement as IHTMLDOMNode;
                if (node.childNodes.length == 0)
                    return S_FALSE;
                IHTMLDOMNode childNode = node.childNodes.item(0) as IHTMLDOMNode;
                if (childNode.nodeValue == null)
                    return S_FALSE;
                string value = childNode.nodeValue.ToString();
                if (value.StartsWith("figure:"))
                {
                    value = value.Substring("figure:".Length);
                    FigurePropertiesForm propertiesForm = new FigurePropertiesForm(scriptureEditor.ScriptureText);
                    propertiesForm.LoadData(value);
                    if (propertiesForm.ShowDialog() == DialogResult.OK)
                        (node as IHTMLElement).innerText = propertiesForm.SaveData();
                    propertiesForm.Dispose();
                    return S_OK; // Don't let the original handler handle these events
                }
            }

            if (e.EventType == "keypress" && e.keyCode == (int)Keys.Space)
            {
                // The space bar has been pressed, so check if the preceding text is \fig, in which case properties popup
                // should be shown to insert image.
                IHTMLSelectionObject selObj = htmlEditor.HtmlDocument2.GetSelection();
                if (!(selObj.createRange() is IHTMLTxtRange))
                    return S_FALSE;
                var selRange = (IHTMLTxtRange)selObj.createRange();
                selRange.collapse(true);
                selRange.moveStart("character", -4);
                if (selRange.text == @"\fig")
                {
                    selRange.text = "";
                    scriptureEditor.InsertFigure();
                    return S_OK; // Don't let the original handler handle these events
                }
            }
            return S_FALSE;
        }
    }
}
