/*
 * Shows an owner-drawn tooltip beside editor elements that a subclass picks out through IsMatch,
 * with text taken from GetTipText. On mousemove the nearest matching ancestor is found. When it
 * differs from the current element, the tip text is stored, measured and shown next to the
 * element's first character. The Popup and Draw handlers size and paint the tip from that stored
 * text, with the project's default font and right-to-left flags. The tip hides when the pointer
 * leaves matching elements, on mousedown, and when the top-level form deactivates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Paratext;
using Paratext.FormattedEditor;
using onlyconnect;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Shows an owner drawn tooltip when the mouse moves over matching elements in the editor.
    /// </summary>
    internal abstract class ToolTipEditHandler : BasicEditHandler
    {
        private const int S_FALSE = 1;

        private ToolTip toolTip;
        /// <summary>
        /// This is the element whose tooltip was last shown; a repeated mousemove over it does not
        /// show the tooltip again.
        /// </summary>
        private IHTMLElement curElem;
        private UsfmEditorControl usfmEditorControl;
        /// <summary>
        /// This flag keeps the Deactivate subscription to one, and it is set even when no form is
        /// found, so no subscription is tried again.
        /// </summary>
        private bool listeningForDeactivation;
        /// <summary>
        /// This text must be set before Show, because toolTip_Popup and toolTip_Draw read it.
        /// </summary>
        private string toolTipText;

        /// <summary>
        /// True if the element should show a tooltip.
        /// </summary>
        protected abstract bool IsMatch(IHTMLElement elem);

        /// <summary>
        /// Text of the tooltip for the element.
        /// </summary>
        protected abstract string GetTipText(IHTMLElement elem);

        public ToolTipEditHandler(UsfmEditorControl editorControl)
            : base(editorControl)
        {
            usfmEditorControl = editorControl;
            toolTip = new ToolTip();
            toolTip.OwnerDraw = true;
            toolTip.Popup += new PopupEventHandler(toolTip_Popup);
            toolTip.Draw += new DrawToolTipEventHandler(toolTip_Draw);
        }

        public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
        {
            if (e.EventType.Equals("mousemove"))
            {
                IHTMLElement elem = FindMatchingAncestor(e.SrcElement);
                if (elem != null)
                {
                    if (elem != curElem)
                    {
                        if (!listeningForDeactivation)
                        {
                            Form form = editorControl.TopLevelControl as Form;
                            if (form != null)
                                form.Deactivate += new EventHandler(ToolTipEditHandler_Deactivate);
                            listeningForDeactivation = true;
                        }

                        // Place the tooltip beside the first character of the element.
                        IHTMLBodyElement body = htmlEditor.HtmlDocument2.GetBody() as IHTMLBodyElement;
                        // A range over the element, collapsed to its start and moved one
                        // character, gives bounding metrics for the first character.
                        IHTMLTxtRange range = body.createTextRange();
                        range.moveToElementText(elem);
                        range.collapse(true);
                        range.move("character", 1);
                        mshtml.IHTMLTextRangeMetrics metrics = range as mshtml.IHTMLTextRangeMetrics;
                        Point bottomRight = new Point(metrics.offsetLeft + metrics.boundingWidth, metrics.offsetTop + metrics.boundingHeight);
                        Point topRight = new Point(metrics.offsetLeft + metrics.boundingWidth, metrics.offsetTop);

                        toolTipText = GetTipText(elem);
                        Size tipSize = GetToolTipSize();
                        // The tip sits 10 px right of and 5 px below the character. For example, a
                        // bottom-right of (100, 40) gives (110, 45). If a tip 60 px tall would
                        // pass the screen's working area, it goes to (110, top - 65) instead.
                        Point location = new Point(bottomRight.X + 10, bottomRight.Y + 5);
                        // Show above the text if it would not fit on the screen below it.
                        if (htmlEditor.PointToScreen(location).Y + tipSize.Height > Screen.FromControl(htmlEditor).WorkingArea.Bottom)
                            location = new Point(topRight.X + 10, topRight.Y - tipSize.Height - 5);

                        toolTip.Show(toolTipText, htmlEditor, location);
                        curElem = elem;
                    }
                }
                else if (curElem != null)
                {
                    // The pointer has left all matching elements, so clearing curElem lets the
                    // tooltip show again on the next entry.
                    toolTip.Hide(htmlEditor);
                    curElem = null;
                }
            }
            if (e.EventType.Equals("mousedown") && curElem != null && toolTip.Active)
            {
                // curElem is kept here, so the tip stays hidden while the pointer remains on the
                // same element.
                toolTip.Hide(htmlEditor);
            }
            return S_FALSE;
        }

        private IHTMLElement FindMatchingAncestor(IHTMLElement elem)
        {
            foreach (IHTMLElement ancestor in HtmlUtilities.Ancestors(elem, true))
            {
                if (IsMatch(ancestor))
                    return ancestor;
            }
            return null;
        }

        private void toolTip_Popup(object sender, PopupEventArgs e)
        {
            e.ToolTipSize = GetToolTipSize();
        }

        private Size GetToolTipSize()
        {
            using (Font font = GetToolTipFont())
            {
                TextFormatFlags flags = TextFormatFlags.WordBreak;
                if (usfmEditorControl.ScriptureText.RightToLeft)
                    flags |= TextFormatFlags.Right | TextFormatFlags.RightToLeft;
                // The text is measured with word wrap against a proposed 300 by 100 box, and this
                // size is used both before showing and in Popup.
                return TextRenderer.MeasureText(toolTipText, font, new Size(300, 100), flags);
            }
        }

        private Font GetToolTipFont()
        {
            // A new Font is made on each call; callers dispose of it through using.
            return new Font(usfmEditorControl.ScriptureText.DefaultFont, usfmEditorControl.ScriptureText.DefaultFontSize);
        }

        private void toolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            using (Font font = GetToolTipFont())
            {
                e.DrawBackground();
                e.DrawBorder();
                TextFormatFlags flags = TextFormatFlags.WordBreak;
                if (usfmEditorControl.ScriptureText.RightToLeft)
                    flags |= TextFormatFlags.Right | TextFormatFlags.RightToLeft;
                TextRenderer.DrawText(e.Graphics, toolTipText, font, e.Bounds, Color.Black, flags);
            }
        }

        private void ToolTipEditHandler_Deactivate(object sender, EventArgs e)
        {
            // Once the editor is disposed, the handler unsubscribes itself from the form and does
            // nothing else.
            if (editorControl.IsDisposed)
            {
                (sender as Form).Deactivate -= new EventHandler(ToolTipEditHandler_Deactivate);
                return;
            }
            toolTip.Hide(editorControl);
        }
    }
}
