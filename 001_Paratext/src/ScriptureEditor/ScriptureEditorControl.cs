/*
 * Binds a USFM editor to a scripture text: it reads a book or chapter through IGetText, renders it
 * with the view's CSS and forward XSLT, and writes it back through IPutText using the reverse
 * XSLT. The editor starts read-only and becomes editable only once a text lock is held, which is
 * requested lazily on focus, click or keypress; when another party requests that lock, the user is
 * asked to save. The current verse is worked out from the selection by walking back to the nearest
 * element whose id has the form "cv<chapter>_<verse>", and setting Reference moves the caret to
 * such an element, reloading first when the book or chapter changes. Outside changes to the text
 * reload the display, and annotation sources add CSS at setup and annotations on every USFX pass.
 * LoadText must run first, because the reference, save and selection members depend on the fields
 * it fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using onlyconnect;
using NetLoc;
using Paratext.FormattedEditor;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Wraps uiUsfmEditorControl. The state fields below are filled by SetupText and SetReference,
    /// and most members assume a LoadText call has already run.
    /// </summary>
    public class ScriptureEditorControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised again from LinkClickedEditHandler, with this control as the sender.
        /// </summary>
        public event EventHandler<LinkClickedEventArgs> LinkClicked;

        /// <summary>
        /// Its TextChanged event is subscribed in SetupText and unsubscribed when the text is
        /// replaced and in Dispose.
        /// </summary>
        private ScrText scrText;
        /// <summary>
        /// Supplies USFM for loadedRef; in the simple LoadText overload it is the ScrText itself.
        /// </summary>
        private IGetText iGetText;
        /// <summary>
        /// When null the control is read-only: no reverse transform is passed to the editor,
        /// SetEditability never enables editing, and Save returns false.
        /// </summary>
        private IPutText iPutText;
        private ScriptureView view;
        /// <summary>
        /// Reference used to fetch the shown text, already converted to scrText's versification.
        /// Only its book matters, plus its chapter when byChapter is set.
        /// </summary>
        private VerseRef loadedRef;
        /// <summary>
        /// Verse at the caret. It is null right after a load until the selection is examined, and
        /// Reference then falls back to loadedRef.
        /// </summary>
        private VerseRef currentRef;
        /// <summary>
        /// When true, a single chapter is loaded, locked and saved; when false, the whole book.
        /// </summary>
        private bool byChapter;
        /// <summary>
        /// Normalized USFM as last loaded or saved. It is the baseline for Modified,
        /// NonTrivialModified and Revert. It is null before the first load and while switching
        /// references, and empty when the source had no text.
        /// </summary>
        private string loadedUsfm;
        /// <summary>
        /// A non-null lock is one of the four conditions for editability; it is released on a
        /// reference switch and in Dispose.
        /// </summary>
        private ITextLock textLock;
        /// <summary>
        /// Set while iPutText.ObtainLock runs, so that events fired during that call cannot start a
        /// second lock request.
        /// </summary>
        private bool obtainingTextLock;
        /// <summary>
        /// When true, PromptAndSave saves without asking the user.
        /// </summary>
        private bool autoSaveChanges;

        /// <summary>
        /// Kept as fields so the USFX pass can hand each of them the new annotation map.
        /// </summary>
        private AnnotationClickEditHandler annotationClickEditHandler;
        private AnnotationToolTipEditHandler annotationToolTipEditHandler;
        private MarkerDropdownEditHandler markerDropdownEditHandler;
        /// <summary>
        /// Kept so the View setter can rebuild the handler chain with the same extra handlers.
        /// </summary>
        private List<EditHandler> extraEditHandlers;

        /// <summary>
        /// The marker popup is enabled only when this flag and view.Settings.UseMarkerPopup are
        /// both true.
        /// </summary>
        private bool useMarkerPopup = true;

        public ScriptureEditorControl()
        {
            InitializeComponent();

            Localizer.Ctrl(this);

            // The context menu is rebuilt each time it opens, so items reflect the current caret
            // and editability.
            uiUsfmEditorControl.ContextMenuEditHandler.CreateContextMenu +=
                    ContextMenuEditHandler_CreateContextMenu;

            HtmlUtilities.PreventControlSelection(uiUsfmEditorControl.HtmlEditor);

            // Both handlers listen to the same event and run in subscription order: reference and
            // lock tracking first, then caller selection adjustment.
            uiUsfmEditorControl.HtmlEditor.HtmlEvent +=
                    HtmlEditor_HtmlEvent;

            uiUsfmEditorControl.HtmlEditor.HtmlEvent +=
                    CallerSelector;
        }

        public void Setup()
        {
        }

        public bool AutoSaveChanges
        {
            get { return autoSaveChanges; }
            set { autoSaveChanges = value; }
        }

        /// <summary>
        /// On each menu opening, every item gets Setup(this) before its Text, Enabled and Shortcut
        /// are read. Items appear in the order they were added, and duplicates are not filtered.
        /// </summary>
        private List<IScriptureEditorRightClickMenuItem> rightClickMenuItems =
            new List<IScriptureEditorRightClickMenuItem>();

        public void AddRightClickMenuItem(IScriptureEditorRightClickMenuItem rightClickMenuItem)
        {
            rightClickMenuItems.Add(rightClickMenuItem);
        }

        private List<AnnotationSource> annotationSources =
                new List<AnnotationSource>();

        /// <summary>
        /// Duplicates are ignored, so the change handler is subscribed only once. A source's CSS is
        /// read only by SetupText, so its styles appear after the next LoadText or View change.
        /// </summary>
        public void AddAnnotationSource(AnnotationSource annotationSource)
        {
            if (annotationSources.Contains(annotationSource))
                return;
            annotationSources.Add(annotationSource);
            annotationSource.AnnotationsChanged += annotationSource_AnnotationsChanged;
        }

        /// <summary>
        /// The list drives the CSS built in SetupText, the annotation pass over USFX, and the
        /// unsubscribing done in Dispose.
        /// </summary>
        public void RemoveAnnotationSource(AnnotationSource annotationSource)
        {
            annotationSources.Remove(annotationSource);
            annotationSource.AnnotationsChanged -= annotationSource_AnnotationsChanged;
        }

        /// <summary>
        /// Only changes for the text currently shown trigger a reformat; events naming other texts
        /// are ignored.
        /// </summary>
        private void annotationSource_AnnotationsChanged(object sender, AnnotationsChangedEventArgs e)
        {
            if (scrText != null && e.ScrTextName == scrText.Name)
                Reformat();
        }

        public event EventHandler ReferenceChanged;

        public void Reformat()
        {
            uiUsfmEditorControl.Reformat();
        }

        public UsfmEditorControl EditorControl
        {
            get { return uiUsfmEditorControl; }
        }

        /// <summary>
        /// The setter can update the handler directly only after SetupText has created it. Before
        /// that, SetupText reads the field itself.
        /// </summary>
        public bool UseMarkerPopup
        {
            get
            {
                return useMarkerPopup;
            }
            set
            {
                useMarkerPopup = value;
                // markerDropdownEditHandler and view are assigned together in SetupText, so view
                // is non-null whenever this branch runs.
                if (markerDropdownEditHandler != null)
                    markerDropdownEditHandler.Enabled = view.Settings.UseMarkerPopup && useMarkerPopup;
            }
        }

        /// <summary>
        /// The text is its own reader, and its own writer only when scr.Editable is true; otherwise
        /// the control opens read-only and has no extra handlers.
        /// </summary>
        public bool LoadText(ScrText scr, ScriptureView view, VerseRef verseRef, bool byChapter)
        {
            return LoadText(scr, view, verseRef, byChapter, scr, (scr.Editable ? scr : null), null);
        }

        /// <summary>
        /// Returns the byChapter flag exactly as passed. A null verseRef leaves the handlers set up
        /// but no text loaded, because the Reference setter ignores null.
        /// </summary>
        public bool LoadText(ScrText scr, ScriptureView view, VerseRef verseRef, bool byChapter,
                             IGetText iGetText, IPutText iPutText, List<EditHandler> extraEditHandlers)
        {
            SetupText(scr, view, byChapter, iGetText, iPutText, extraEditHandlers);

            // Clearing both references makes SetReference take its reload branch as a fresh load,
            // without the save prompt that is asked only when something was loaded.
            loadedRef = null;
            currentRef = null;
            Reference = verseRef;

            return this.byChapter;
        }

        /// <summary>
        /// Rebuilds the handler chain, the CSS and both transforms, then configures the editor; it
        /// always leaves the editor read-only until SetEditability runs. Callers are LoadText and
        /// the View setter.
        /// </summary>
        private void SetupText(ScrText scr, ScriptureView view, bool byChapter,
                               IGetText iGetText, IPutText iPutText, List<EditHandler> extraEditHandlers)
        {
            // Detaches from the previous text so its changes no longer reload this control, and so
            // reusing the same text does not subscribe twice.
            if (scrText != null)
                scrText.TextChanged -= scrText_TextChanged;
            scrText = scr;
            this.view = view;
            this.byChapter = byChapter;
            this.iGetText = iGetText;
            this.iPutText = iPutText;
            this.extraEditHandlers = extraEditHandlers;
            scrText.TextChanged += scrText_TextChanged;

            // Handler order is the order of these Add calls. Extra handlers always come after the
            // built-in ones.
            var editHandlers = new List<EditHandler>();

            if (view.Settings.PartiallyEditable)
                // Note that this must be the first EditHandler.
                editHandlers.Add(new PartiallyEditableEditHandler(this.uiUsfmEditorControl));

            editHandlers.Add(new NextPrevVerseEditHandler(this));
            markerDropdownEditHandler = new MarkerDropdownEditHandler(uiUsfmEditorControl, this,
                    new MarkerItemSource(scrText, MarkerItemSource.Modes.BodyCharacter),
                    new MarkerItemSource(scrText, MarkerItemSource.Modes.Paragraph),
                    view.Settings.UseMarkerPopup && useMarkerPopup);
            editHandlers.Add(markerDropdownEditHandler);
            annotationToolTipEditHandler = new AnnotationToolTipEditHandler(uiUsfmEditorControl);
            editHandlers.Add(annotationToolTipEditHandler);
            annotationClickEditHandler = new AnnotationClickEditHandler(uiUsfmEditorControl);
            editHandlers.Add(annotationClickEditHandler);
            editHandlers.Add(new NoteToolTipEditHandler(uiUsfmEditorControl));
            editHandlers.Add(new NoteEditorEditHandler(this));
            editHandlers.Add(new FigureEditHandler(this));
            // Whether typing a backslash is allowed comes from the view settings.
            editHandlers.Add(new KeyPressEditHandler(uiUsfmEditorControl, true, view.Settings.AllowsBackslash));
            var linkClickedEditHandler = new LinkClickedEditHandler(this);
            linkClickedEditHandler.LinkClicked += linkClickedEditHandler_LinkClicked;
            editHandlers.Add(linkClickedEditHandler);
            editHandlers.Add(new AutoCorrectEditHandler(uiUsfmEditorControl, scrText));

            // A null list simply adds nothing.
            if (extraEditHandlers != null)
                editHandlers.AddRange(extraEditHandlers);

            // CSS is joined with CRLF in this order: base, view, then each annotation source. For
            // rules of equal specificity, later ones win under the CSS cascade.
            string css = ScriptureView.ScriptureBaseCSS + "\r\n" + view.Css;
            foreach (AnnotationSource annotationSource in annotationSources)
                css += "\r\n" + annotationSource.Css;

            // If the forward XSLT fails to compile, the line and message are shown and an
            // ArgumentException is thrown. The fields assigned above already hold the new values
            // at that point.
            var forwardTransform = new XslCompiledTransform();
            try
            {
                // TrustedXslt allows the document() function and embedded script, and
                // XmlUrlResolver resolves xsl:include and xsl:import.
                forwardTransform.Load(XmlReader.Create(new StringReader(view.XsltForward)), XsltSettings.TrustedXslt, new XmlUrlResolver());
            }
            catch (XsltException ex)
            {
                MessageBox.Show(this, String.Format("Error in transform at line {0}: {1}", ex.LineNumber, ex.Message),
                                      "Transform Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new ArgumentException("Invalid forward transform");
            }

            // A view without a reverse XSLT can only display text; SetEditability and
            // ObtainTextLock both require one.
            XslCompiledTransform reverseTransform;
            if (view.XsltReverse != null)
            {
                reverseTransform = new XslCompiledTransform();
                try
                {
                    reverseTransform.Load(XmlReader.Create(new StringReader(view.XsltReverse)), XsltSettings.TrustedXslt, new XmlUrlResolver());
                }
                catch (XsltException ex)
                {
                    MessageBox.Show(this, String.Format("Error in reverse transform at line {0}: {1}", ex.LineNumber, ex.Message),
                                          "Transform Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new ArgumentException("Invalid reverse transform");
                }
            }
            else
                reverseTransform = null;

            // The reverse transform is handed over only when there is a writer, so read-only
            // setups never convert edits back.
            uiUsfmEditorControl.Setup(scrText, css, forwardTransform,
                    iPutText != null ? reverseTransform : null,
                    new XmlUrlResolver(), editHandlers);
            uiUsfmEditorControl.AutomaticReformating = view.Settings.AutomaticReformating;
            // Always starts read-only; editing turns on through SetEditability once a text and a
            // lock are both present.
            uiUsfmEditorControl.Editable = false;
        }

        /// <summary>
        /// Reloads the display when the shown text is changed by someone else.
        /// </summary>
        private void scrText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes made under this control's own lock, such as its own Save, are skipped.
            if (e.TextLock == textLock)
                return;

            if (currentRef == null)
                return;
            if (e.Book != currentRef.Book)
                return;
            // A null e.Chapter is treated as a book-wide change and reloads. For example, with
            // chapter 3 shown by chapter, a change to chapter 5 is ignored but a change to chapter
            // 3 or to the whole book reloads.
            if (byChapter && e.Chapter != currentRef.Chapter && e.Chapter != null)
                return;

            // Replaces the editor content from the source, so any unsaved edits in the editor are
            // replaced too.
            LoadText();
        }

        /// <summary>
        /// False when the last loaded text was the empty string.
        /// </summary>
        public bool TextPresent
        {
            get { return loadedUsfm != ""; }
        }

        /// <summary>
        /// TextPresentChanged fires after every LoadUsfm, and EditableChanged after every
        /// SetEditability, whether or not the value actually changed.
        /// </summary>
        public event EventHandler TextPresentChanged;
        public event EventHandler EditableChanged;

        private void linkClickedEditHandler_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (LinkClicked != null)
                LinkClicked(this, e);
        }

        /// <summary>
        /// Menu layout: standard items, custom items followed by a separator, the debugging item,
        /// and Insert Verse Number only when the editor is editable.
        /// </summary>
        private void ContextMenuEditHandler_CreateContextMenu(object sender, CreateContextMenuEventArgs e)
        {
            uiUsfmEditorControl.AddStandardContextMenuItems(e.ContextMenuStrip);

            // Refreshes currentRef before the custom items' Setup runs, so they see the verse
            // under the caret.
            UpdateCurrentReference();

            if (rightClickMenuItems.Count > 0)
            {
                foreach (var rightClickMenuItem in rightClickMenuItems)
                {
                    // Setup runs before Text and Enabled are read, so each item can reflect the
                    // current state.
                    rightClickMenuItem.Setup(this);
                    var newContextMenuItem = new ToolStripMenuItem(
                            rightClickMenuItem.Text, null, rightClickMenuItem.Execute, rightClickMenuItem.Shortcut);
                    newContextMenuItem.Enabled = rightClickMenuItem.Enabled;
                    e.ContextMenuStrip.Items.Add(newContextMenuItem);
                }
                e.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            // Zero means no shortcut key.
            e.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Localizer.Str("Copy Debugging Info to Clipboard"), null,
                    delegate { CopySourceToClipboard(); }, 0));

            // Ctrl+K is shown as the shortcut of the verse number item.
            if (this.Editable)
            {
                e.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                e.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Localizer.Str("Insert Verse Number"), null,
                        delegate { InsertVerseNumber(); }, Keys.Control | Keys.K));
            }
        }

        /// <summary>
        /// Holds the debugging report between the menu click and the timer tick; copySourceCount is
        /// set to 10 and counted down in the tick handler when Clipboard.SetText throws.
        /// </summary>
        private string copySourceText;
        private int copySourceCount;

        /// <summary>
        /// Builds the report and hands the clipboard write to copySourceTimer instead of writing it
        /// right away.
        /// </summary>
        private void CopySourceToClipboard()
        {
            var b = new StringBuilder();
            var usfm = uiUsfmEditorControl.Usfm;

            string usfx;
            string processedUsfx;
            string xhtml;
            string roundtrippedUsfm;

            // The round trip works on the current editor contents, whereas the first section of
            // the report prints loadedUsfm, the text as last loaded or saved.
            uiUsfmEditorControl.RoundtripUsfm(usfm, out usfx, out processedUsfx, out xhtml, out roundtrippedUsfm);

            b.AppendLine("USFM------------------------------------");
            b.AppendLine(loadedUsfm);
            b.AppendLine("USFX------------------------------------");
            b.AppendLine(usfx);
            b.AppendLine("Processed USFX--------------------------");
            b.AppendLine(processedUsfx);
            b.AppendLine("XHTML-----------------------------------");
            b.AppendLine(xhtml);
            b.AppendLine("HTML-----------------------------------");
            b.AppendLine(uiUsfmEditorControl.HtmlEditor.GetDocumentSource());
            b.AppendLine("Roundtripped USFM-----------------------");
            b.AppendLine(roundtrippedUsfm);

            copySourceText = b.ToString();

            // The first attempt happens 500 ms after the click. The Tick handler is attached here
            // and detached on the tick, so each run holds one subscription.
            copySourceTimer.Interval = 500;
            copySourceTimer.Tick += copySourceTimer_Tick;
            copySourceCount = 10;

            copySourceTimer.Start();
        }

        /// <summary>
        /// Stops and detaches itself before trying, so each start of the timer gives one copy
        /// attempt.
        /// </summary>
        private void copySourceTimer_Tick(object sender, EventArgs e)
        {
            copySourceTimer.Stop();
            copySourceTimer.Tick -= copySourceTimer_Tick;
            try
            {
                // Clipboard.SetText throws when the clipboard cannot be opened, for example while
                // another process holds it.
                Clipboard.SetText(copySourceText);
                MessageBox.Show(Localizer.Str("Source copied to clipboard"));
            }
            catch (Exception)
            {
                if (--copySourceCount <= 0)
                    MessageBox.Show(Localizer.Str("Copy to clipboard failed"));
                else
                {
                    copySourceTimer.Tick += copySourceTimer_Tick;
                    copySourceTimer.Start();
                }
            }
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, which the clipboard calls require.
        /// </summary>
        private System.Windows.Forms.Timer copySourceTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// The getter prefers the caret verse and falls back to loadedRef.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public VerseRef Reference
        {
            get
            {
                return (currentRef != null ? currentRef : loadedRef);
            }
            set
            {
                // Null values and calls made before any SetupText are ignored.
                if (value == null)
                    return;
                if (view == null)
                    return;
                SetReference(value);
            }
        }

        /// <summary>
        /// Moves to a verse and reloads first when that verse lies outside what is loaded.
        /// </summary>
        private void SetReference(VerseRef verseRef)
        {
            // Works on a clone so the caller's object is not converted to another versification.
            var verseRefClone = new VerseRef(verseRef);
            
            // translation when the text has a different versification
            verseRefClone.ChangeVersification(scrText.Versification);

            // A reload happens when nothing is loaded, the book differs, or, in chapter mode, the
            // chapter differs. For example, with MAT 5 loaded by chapter, MAT 6:1 reloads while
            // MAT 5:20 only moves the caret.
            if (loadedRef == null ||
                    loadedRef.Book != verseRefClone.Book ||
                    (byChapter && loadedRef.Chapter != verseRefClone.Chapter))
            {
                // If the user cancels the save prompt, the old text stays loaded and Reference
                // still reports the old position; ReferenceChanged is raised anyway.
                if (loadedRef != null && PromptAndSave())
                {
                    if (ReferenceChanged != null)
                        ReferenceChanged(this, EventArgs.Empty);
                    return;
                }

                // With the baseline null, Modified reports false while the switch is in progress.
                loadedUsfm = null;

                loadedRef = verseRefClone.Clone();
                currentRef = null;
                // A lock held for the old book or chapter is exchanged for one on the new
                // loadedRef. If no lock was held, none is taken until the user interacts with the
                // editor.
                if (textLock != null)
                {
                    textLock.Release();
                    textLock = null;
                    ObtainTextLock();
                }
                // Loading replaces the editor contents before ModifyCurrentReference places the
                // caret.
                LoadText();
            }

            // Runs on every call, so a reference inside the loaded chapter only moves the caret.
            ModifyCurrentReference(verseRefClone);
        }

        /// <summary>
        /// Fetches loadedRef through iGetText and shows it; the result depends on byChapter and the
        /// view's mapping setting.
        /// </summary>
        private void LoadText()
        {
            try
            {
                string usfm = iGetText.GetText(loadedRef, byChapter, view.Settings.DoMapping);
                // An empty chapter in a book that has text gets a bare chapter marker, so the
                // editor is not blank. Chapter 1:0 is used as the test for whether the book has
                // text. For example, an empty chapter 7 becomes "\c 7\r\n", while an empty chapter
                // 1 stays empty.
                if (usfm == "" && byChapter && loadedRef.ChapterNum != 1 &&
                        iGetText.GetText(new VerseRef(loadedRef.Book, "1", "0", loadedRef.Versification), byChapter, view.Settings.DoMapping) != "")
                    usfm = "\\c " + loadedRef.Chapter + "\r\n";
                LoadUsfm(usfm);
            }
            catch (ChapterizationException ex)
            {
                // Only a message is shown. The editor keeps its previous content, and loadedUsfm
                // is not changed.
                MessageBox.Show(String.Format(Localizer.Str("Problem with chapters ({0}). Please switch off By Chapter setting and verify chapter numbers."), ex.Message));
            }
        }

        /// <summary>
        /// Called when another party asks for the lock. Setting e.Cancel keeps the lock; clearing
        /// textLock gives it up and makes the editor read-only.
        /// </summary>
        private void textLock_LockRequested(object sender, CancelEventArgs e)
        {
            // With no live editor or document there is nothing to save, so the lock is given up
            // without a prompt; SetEditability is skipped once the editor is disposed.
            if (uiUsfmEditorControl.IsDisposed || 
                    uiUsfmEditorControl.HtmlEditor.HtmlDocument2 == null)
            {
                textLock = null;
                if (!uiUsfmEditorControl.IsDisposed)
                    SetEditability();
                return;
            }

            // PromptAndSave returns true only when the user pressed Cancel, which keeps the lock.
            // Saving, reverting or having no changes all give it up.
            if (PromptAndSave())
                e.Cancel = true;
            else
            {
                textLock = null;
                SetEditability();
            }
        }

        /// <summary>
        /// The normalized string is stored both as the baseline and as the editor content, so
        /// Modified is false right after a load.
        /// </summary>
        private void LoadUsfm(string usfm)
        {
            // NormalizeUsfm is applied before storing the baseline.
            loadedUsfm = UsfmEditorControl.NormalizeUsfm(usfm);
            uiUsfmEditorControl.Usfm = loadedUsfm;
            SetEditability();
            if (TextPresentChanged != null)
                TextPresentChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Editing needs all four: a writer, a reverse transform, non-empty loaded text and a held
        /// lock.
        /// </summary>
        private void SetEditability()
        {
            uiUsfmEditorControl.Editable =
                    iPutText != null &&
                    view.XsltReverse != null &&
                    loadedUsfm != "" &&
                    textLock != null;
            if (EditableChanged != null)
                EditableChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only when the user chose Cancel, and callers then abort their operation. In
        /// every other case the changes are saved, reverted or absent, and it returns false.
        /// </summary>
        public bool PromptAndSave()
        {
            if (!Modified)
                return false;
            // A null Reference means nothing is loaded.
            if (Reference == null)
                return false;
            // With auto-save on, the user is never asked.
            if (autoSaveChanges)
            {
                Save();
                return false;
            }

            string msg;
            // Changes that leave EssentialUsfm unchanged are saved without asking. Only
            // differences in the essential form reach the Yes/No/Cancel dialog.
            if (NonTrivialModified)
                msg = String.Format(Localizer.Str(
                        "{0} has changed, do you wish to save it?\n" +
                        "Yes to save, No to undo all changes, Cancel to cancel the operation."
                    ), ScriptureText.Name + " " + Reference.Book);
            else
            {
                Save();
                return false;
            }

            // The book name in the message comes from Reference, so it names the verse under the
            // caret when one is known.
            var res = MessageBox.Show(this, msg, Localizer.Str("Save Edits"),
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (res == DialogResult.Yes)
                Save();
            else if (res == DialogResult.No)
                Revert();
            // No reloads the baseline through Revert, so the editor matches the last load or save.
            return res == DialogResult.Cancel;
        }

        /// <summary>
        /// The setter needs an earlier LoadText, because it reads the current view and scrText.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public ScriptureView View
        {
            get
            {
                return view;
            }
            set
            {
                // If the mapping setting does not change, or the text has no mapping in either
                // direction, the USFM is the same under both views. The view can then be swapped
                // in place, keeping unsaved edits.
                if (view.Settings.DoMapping == value.Settings.DoMapping ||
                        (!scrText.HasMapIn && !scrText.HasMapOut))
                {
                    // The edited USFM is captured before SetupText rebuilds the editor.
                    string changes = uiUsfmEditorControl.Usfm;
                    SetupText(scrText, value, byChapter, iGetText, iPutText, extraEditHandlers);
                    LoadUsfm(loadedUsfm);
                    // The baseline is loaded first and the captured edits are applied on top, so
                    // Modified still compares against the last load or save.
                    uiUsfmEditorControl.ChangeUsfm(changes);
                    // Puts the caret back on the same verse; if currentRef is null, the Reference
                    // setter ignores it.
                    Reference = currentRef;
                }
                else
                {
                    // A mapping change alters the USFM itself, so pending edits are settled first
                    // and the text is reloaded from the source. Cancel leaves the old view in
                    // place.
                    if (PromptAndSave())
                        return;
                    LoadText(scrText, value, Reference, byChapter, iGetText, iPutText, extraEditHandlers);
                }
            }
        }

        [Browsable(false), ReadOnly(true)]
        public double Zoom
        {
            get { return uiUsfmEditorControl.Zoom; }
            set { uiUsfmEditorControl.Zoom = value; }
        }

        /// <summary>
        /// Returns true only when iPutText.PutText completed.
        /// </summary>
        public bool Save()
        {
            if (loadedUsfm == null || iPutText == null)
                return false;

            // A lock may not be held yet, for example when the user never focused the editor; if
            // none can be obtained, the save fails.
            ObtainTextLock();
            if (textLock == null)
                return false;

            var currentUsfm = uiUsfmEditorControl.Usfm;

            try
            {
                // A null chapter means the whole book is written; the mapping flag and the lock go
                // along with the text.
                iPutText.PutText(loadedRef.Book, (byChapter ? loadedRef.Chapter : null),
                       view.Settings.DoMapping, currentUsfm, textLock);
            }
            catch (EncodingException ex)
            {
                // The rejected character is shown as four hexadecimal digits; for example,
                // character 257 appears as "(0x0101)".
                MessageBox.Show(Localizer.Str("Encoding for project does not allow saving this chracter") + ": " +
                        "(0x" + String.Format("{0:X4}", (int)ex.ProblemCharacter) + ")");
                return false;
            }
            catch (ChapterizationException ex)
            {
                MessageBox.Show(ex.Message + " - " +
                        Localizer.Str("Problem writing chapter. Please verify chapter number at top."));
                return false;
            }
            // The saved text becomes the new baseline, so Modified is false after a successful
            // save.
            loadedUsfm = uiUsfmEditorControl.Usfm;

            return true;
        }

        /// <summary>
        /// Discards editor edits by reloading the baseline. It does nothing before the first load.
        /// </summary>
        public void Revert()
        {
            if (loadedUsfm == null)
                return;
            LoadUsfm(loadedUsfm);
        }

        /// <summary>
        /// Returns an empty string when there is no selection range.
        /// </summary>
        public string SelectedText
        {
            get
            {
                IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
                if (txtRange == null)
                    return "";
                return txtRange.text;
            }
        }

        public void Undo()
        {
            uiUsfmEditorControl.Undo();
        }

        public void Redo()
        {
            uiUsfmEditorControl.Redo();
        }

        public void Cut()
        {
            uiUsfmEditorControl.Cut();
        }

        public void Copy()
        {
            uiUsfmEditorControl.Copy();
        }

        public void Paste()
        {
            uiUsfmEditorControl.Paste();
        }

        [Browsable(false), ReadOnly(true)]
        public bool Editable
        {
            get { return uiUsfmEditorControl.Editable; }
        }

        /// <summary>
        /// Compares the ComparableUsfm forms of the editor text and the baseline, so only
        /// differences that survive that form count.
        /// </summary>
        public bool Modified
        {
            get
            {
                if (loadedUsfm == null)
                    return false;

                // Ignore books that don't have text present, so that small
                // whitespace edits in a blank document are not taken as changes.
                if (scrText != null && loadedRef != null && !scrText.BooksPresentSet.IsSelected(loadedRef.BookNum))
                    return false;

                // Both sides are converted the same way before the comparison.
                var currentUsfm = UsfmEditorControl.ComparableUsfm(uiUsfmEditorControl.Usfm);
                var comparableLoadedUsfm = UsfmEditorControl.ComparableUsfm(loadedUsfm);
                return currentUsfm != comparableLoadedUsfm;
            }
        }

        /// <summary>
        /// Uses the coarser EssentialUsfm form, which PromptAndSave uses to tell trivial changes
        /// from real ones.
        /// </summary>
        public bool NonTrivialModified
        {
            get
            {
                var editedUsfm = UsfmEditorControl.EssentialUsfm(uiUsfmEditorControl.Usfm);
                var loadedEssentialUsfm = UsfmEditorControl.EssentialUsfm(loadedUsfm);
                return (editedUsfm != loadedEssentialUsfm);
            }
        }

        public bool CanUndo
        {
            get { return uiUsfmEditorControl.CanUndo; }
        }

        public bool CanRedo
        {
            get { return uiUsfmEditorControl.CanRedo; }
        }

        /// <summary>
        /// Cut and paste follow editability, while copying is always allowed.
        /// </summary>
        public bool CanCut
        {
            get { return Editable; }
        }

        public bool CanCopy
        {
            get { return true; }
        }

        public bool CanPaste
        {
            get { return Editable; }
        }

        /// <summary>
        /// True when the verse after the caret stays in the same chapter and has no marker yet. It
        /// needs a non-null currentRef.
        /// </summary>
        public bool CanInsertVerseNumber
        {
            get
            {
                // Works on a clone so currentRef is not advanced.
                var verseRef = currentRef.Clone();
                verseRef.NextVerse();
                // For example, NextVerse from the last verse of a chapter leaves the chapter, so
                // no number is offered.
                if (verseRef.Book != currentRef.Book || verseRef.Chapter != currentRef.Chapter)
                    return false;
                // An exact search finds an existing marker for that verse, for example an element
                // with id "cv3_17".
                if (FindVerseRefElement(verseRef, true) != null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Requires an editable editor and a view that allows notes.
        /// </summary>
        public bool CanInsertNote
        {
            get
            {
                return Editable && view.Settings.AllowsInsertNote;
            }
        }

        /// <summary>
        /// Inserts a footnote with marker "f" at the selection and reformats so it is drawn.
        /// Without a selection it does nothing.
        /// </summary>
        public void InsertNote()
        {
            IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(this.EditorControl.HtmlEditor.HtmlDocument2);
            if (txtRange != null)
            {
                NoteUtils.InsertNote(this, txtRange, "f");
                uiUsfmEditorControl.Reformat();
            }
        }

        public void InsertFigure()
        {
            var dlg = new FigurePropertiesForm(ScriptureText);
            // Colons in the reference become dots; for example, a reference text "JHN 3:16"
            // becomes "JHN 3.16".
            dlg.LoadData("||col||||" + Reference.ToString().Replace(':', '.'));
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                var txtRange = HtmlUtilities.GetSelection(this.EditorControl.HtmlEditor.HtmlDocument2);
                if (txtRange != null)
                    txtRange.pasteHTML(@"\fig " + dlg.SaveData() + @"\fig*");
            }
            // Reformat runs whether or not the dialog was confirmed.
            dlg.Dispose();
            Reformat();
        }

        public void DoPrint(bool selectionOnly)
        {
            uiUsfmEditorControl.HtmlEditor.Print(false);
        }

        public ScrText ScriptureText
        {
            get { return scrText; }
        }

        /// <summary>
        /// Selection changes update the current verse. Focus, keypress and click are when the lock
        /// is requested, so editing becomes possible the first time the user interacts.
        /// </summary>
        void HtmlEditor_HtmlEvent(object s, HtmlEventArgs e)
        {
            if (e.Event.EventType == "selectionchange")
            {
                UpdateCurrentReference();
            }
            else if (e.Event.EventType == "focusin" ||
                     e.Event.EventType == "keypress" ||
                     e.Event.EventType == "click")
            {
                // ObtainTextLock returns at once when a lock is already held or being obtained.
                ObtainTextLock();
            }
        }

        /// <summary>
        /// Takes a lock only when text is loaded, none is held, no request is in progress, and both
        /// a writer and a reverse transform exist.
        /// </summary>
        private void ObtainTextLock()
        {
            // The lock covers the loaded chapter in chapter mode, or the whole book otherwise.
            if (loadedRef != null && textLock == null &&
                    !obtainingTextLock && iPutText != null && view.XsltReverse != null)
            {
                try
                {
                    obtainingTextLock = true;
                    textLock = iPutText.ObtainLock(
                            loadedRef.Book, (byChapter ? loadedRef.Chapter : null));
                    // A null result means the lock was refused, and the editor stays read-only.
                    if (textLock != null)
                        textLock.LockRequested += textLock_LockRequested;
                    // Called even when the lock is refused, so EditableChanged listeners see the
                    // outcome.
                    SetEditability();
                }
                finally
                {
                    // Cleared in finally, so an exception from ObtainLock does not block later
                    // attempts.
                    obtainingTextLock = false;
                }
            }
        }

        /// <summary>
        /// Adjusts only a selection whose start lies inside a note caller element.
        /// </summary>
        void CallerSelector(object s, HtmlEventArgs e)
        {
            if (e.Event.EventType == "selectionchange")
            {
                IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
                if (txtRange == null)
                    return;

                // If selection start is immediately left of a caller, then
                // see if we can expand start just to the right of the caller.

                IHTMLTxtRange dupTxtRange = txtRange.duplicate();
                // Only the start point of the selection is examined.
                dupTxtRange.collapse(true);
                if (!NoteUtils.IsElementCaller(dupTxtRange.parentElement()))
                    return;

                var newStartTxtRange = dupTxtRange.duplicate();
                // Covers the whole text of the caller element, so its start is the caller's first
                // position.
                newStartTxtRange.moveToElementText(dupTxtRange.parentElement());

                // If the character before the start is still inside a caller, the start is not at
                // the caller's first position and the selection is left alone.
                dupTxtRange.move("character", -1);
                if (NoteUtils.IsElementCaller(dupTxtRange.parentElement()))
                    return;

                // Moves only the start point; the end of the selection stays where it was.
                txtRange.setEndPoint("StartToStart", newStartTxtRange);
                txtRange.select();
            }
        }

        public void SetFocus()
        {
            uiUsfmEditorControl.SetFocus();
        }

        /// <summary>
        /// ReferenceChanged fires only when the computed verse differs from currentRef, and always
        /// on the first computation.
        /// </summary>
        private void UpdateCurrentReference()
        {
            var newRef = DetermineCurrentReference();
            if (currentRef == null || !newRef.Equals(currentRef))
            {
                currentRef = newRef;
                if (ReferenceChanged != null)
                    ReferenceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Falls back to verse 0 of the loaded chapter, or of chapter 1 in book mode, when there is
        /// no selection or no verse marker before it. For example, a caret in a book's introduction
        /// gives chapter 1, verse 0. It requires loadedRef.
        /// </summary>
        private VerseRef DetermineCurrentReference()
        {
            VerseRef vref;
            IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
            if (txtRange != null)
            {
                IHTMLElement elem = FindVerseRefElement(txtRange);
                if (elem != null)
                    return GetReferenceForElement(elem);
            }
            vref = new VerseRef();
            vref.Book = loadedRef.Book;
            if (byChapter)
                vref.Chapter = loadedRef.Chapter;
            else
                vref.Chapter = "1";
            vref.Verse = "0";
            vref.Versification = scrText.Versification;
            return vref;
        }

        /// <summary>
        /// Returns the nearest marker element at or before the range, or null when the range comes
        /// before every marker.
        /// </summary>
        public IHTMLElement FindVerseRefElement(IHTMLTxtRange txtRange)
        {
            // The backward walk starts from the element just before the range.
            IHTMLElement elem = HtmlUtilities.GetPreviousElement(txtRange);
            if (elem == null)
                return null;
            // The first element whose id parses as a reference wins.
            foreach (IHTMLElement e in HtmlUtilities.Reverse(elem, true))
            {
                var e_vref = GetReferenceForElement(e);
                if (e_vref != null)
                    return e;
            }
            return null;
        }

        /// <summary>
        /// Places the caret just after the marker element for the verse, or after the closest
        /// earlier one, and scrolls it into view.
        /// </summary>
        private void ModifyCurrentReference(VerseRef verseRef)
        {
            uiUsfmEditorControl.Perform(() =>
                {
                    // A non-exact search lets references without their own marker land on the
                    // preceding verse.
                    IHTMLElement elem = FindVerseRefElement(verseRef, false);
                    if (elem != null)
                    {
                        IHTMLBodyElement htmlBody =
                                uiUsfmEditorControl.HtmlEditor.HtmlDocument2.GetBody() as IHTMLBodyElement;
                        IHTMLTxtRange txtRange = htmlBody.createTextRange();
                        txtRange.moveToElementText(elem);
                        // Collapsing to the end and moving one character puts the caret after the
                        // marker's text.
                        txtRange.collapse(false);
                        txtRange.move("character", 1);

                        // In partially editable views the caret moves forward until it reaches
                        // editabletext. A move of less than one character means the end of the
                        // document, which ends the loop.
                        if (view.Settings.PartiallyEditable)
                        {
                            // Forward past any non-editable text
                            while (txtRange.parentElement().className != "editabletext")
                            {
                                if (txtRange.move("character", 1) < 1)
                                    break;
                            }
                        }

                        txtRange.select();
                        HtmlUtilities.ScrollIntoViewWithContext(txtRange, 1);
                    }
                });
        }

        /// <summary>
        /// In exact mode it returns only an element whose reference Equals verseRef. Otherwise it
        /// returns the matching element or the last earlier one in the same chapter, or null when
        /// the target comes before every marker.
        /// </summary>
        private IHTMLElement FindVerseRefElement(VerseRef verseRef, bool exact)
        {
            IHTMLElement candidate = null;
            // "cv<chapter>_0" is the chapter's own marker, so the search starts at the chapter.
            IHTMLElement start = (uiUsfmEditorControl.HtmlEditor.HtmlDocument2 as IHTMLDocument3).getElementById(
                    "cv" + verseRef.Chapter + "_0");
            if (start == null && exact)
                return null;
            // Without a chapter marker, a non-exact search scans from the body.
            if (start == null)
                start = uiUsfmEditorControl.HtmlEditor.HtmlDocument2.GetBody();
            // When the target has a segment, segments are compared too; otherwise verse numbers
            // alone are compared.
            bool isSegmented = verseRef.Segment.Length > 0;
            foreach (IHTMLElement elem in HtmlUtilities.Forward(start, true))
            {
                var vref = GetReferenceForElement(elem);
                if (vref != null)
                {
                    // Markers are assumed to be in document order, so the first marker of a later
                    // chapter ends the search.
                    if (vref.ChapterNum > verseRef.ChapterNum)
                        break;
                    else if (exact)
                    {
                        if (vref.Equals(verseRef))
                            return elem;
                    }
                    else
                    {
                        // For example, a target of 3:5 in a chapter with markers for 3:4 and 3:6
                        // only returns the 3:4 element.
                        int cmp;
                        if (isSegmented)
                            cmp = vref.BBBCCCVVVS().CompareTo(verseRef.BBBCCCVVVS());
                        else
                            cmp = vref.BBBCCCVVV().CompareTo(verseRef.BBBCCCVVV());
                        if (cmp == 0)
                            return elem;
                        else if (cmp < 0)
                            candidate = elem;
                    }
                }
            }
            // In exact mode a miss returns null rather than the nearest candidate.
            return (exact ? null : candidate);
        }

        /// <summary>
        /// Parses ids of the form "cv&lt;chapter&gt;_&lt;verse&gt;"; for example, "cv12_3" gives
        /// chapter "12" and verse "3". Ids without the prefix or the underscore give null.
        /// </summary>
        public VerseRef GetReferenceForElement(IHTMLElement elem)
        {
            if (elem.id == null)
                return null;
            if (!elem.id.StartsWith("cv"))
                return null;
            int posUnder = elem.id.IndexOf('_');
            if (posUnder == -1)
                return null;
            VerseRef vref = new VerseRef();
            // Ids carry no book, so the loaded book is used and the result is only meaningful for
            // the shown text.
            vref.Book = loadedRef.Book;
            // Everything between the prefix and the first underscore is the chapter, and
            // everything after the underscore is the verse.
            vref.Chapter = elem.id.Substring(2, posUnder - 2);
            vref.Verse = elem.id.Substring(posUnder + 1);
            vref.Versification = scrText.Versification;
            return vref;
        }

        /// <summary>
        /// Makes the same checks as CanInsertVerseNumber, then writes the next verse marker over
        /// the selection. It returns false when the next verse would leave the chapter, already has
        /// a marker, or there is no selection.
        /// </summary>
        public bool InsertVerseNumber()
        {
            var verseRef = currentRef.Clone();
            verseRef.NextVerse();
            if (verseRef.Book != currentRef.Book || verseRef.Chapter != currentRef.Chapter)
                return false;
            if (FindVerseRefElement(verseRef, true) != null)
                return false;
            IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(this.EditorControl.HtmlEditor.HtmlDocument2);
            if (txtRange == null)
                return false;
            // Any selected text is replaced by the marker. For example, with the caret in 3:16, "
            // \v 17 " is written.
            txtRange.text = @" \v " + verseRef.Verse + @" ";
            Reformat();
            return true;
        }

        /// <summary>
        /// Wired to the editor's ProcessUsfx event in InitializeComponent. It marks invalid markers
        /// with a status attribute in the USFX XML, then builds the annotation map.
        /// </summary>
        private void uiUsfmEditorControl_ProcessUsfx(object sender, ProcessXmlEventArgs args)
        {
            XPathNodeIterator nodes;
            // One stack is shared by all paragraph-level nodes, which are checked in document
            // order, so each check depends on the ones before it.
            var tagStack = new List<ScrTag>();

            // Validate paragraph markers.
            nodes = args.XmlDocument.CreateNavigator().Select("//para | //book | //chapter");
            while (nodes.MoveNext())
            {
                // Nodes that AddParagraphTagToStack rejects are marked invalid.
                if (!TagValidator.AddParagraphTagToStack(tagStack, ParatextUtils.MarkerToTag(nodes.Current.GetAttribute("style", ""), scrText)))
                    InsertStyleStatus(nodes.Current, "invalid");
            }

            // Validate character markers in relation to paragraph markers.
            nodes = args.XmlDocument.CreateNavigator().Select("//char | //verse | //link | //figure");
            while (nodes.MoveNext())
            {
                XPathNavigator parent;
                // A character-level node inside a note is judged against the nearest note's style,
                // otherwise against the enclosing paragraph. Nodes with neither are not checked.
                XPathNavigator note = nodes.Current.SelectSingleNode("ancestor::note[1]");
                if (note != null)
                    parent = note;
                else
                    parent = nodes.Current.SelectSingleNode("ancestor::para[1]");
                if (parent != null)
                {
                    ScrTag tag = ParatextUtils.MarkerToTag(nodes.Current.GetAttribute("style", ""), scrText);
                    // OccursUnder is a space-separated list of allowed parent styles; for example,
                    // "p q1" accepts a parent styled p or q1.
                    List<string> parents = new List<string>(tag.OccursUnder.Split(' '));
                    if (!parents.Contains(parent.GetAttribute("style", ""))) InsertStyleStatus(nodes.Current, "invalid");
                }
            }

            // All registered sources annotate the same USFX. The resulting map replaces the
            // previous one on both annotation handlers, which requires SetupText to have run and
            // loadedRef to be set.
            Annotator annotator = new Annotator();
            annotator.AnnotationSources.AddRange(annotationSources);
            var aMap = annotator.AnnotateUsfx(args.XmlDocument.CreateNavigator(), scrText.Name, loadedRef.Book);
            annotationClickEditHandler.AnnotationMap = aMap;
            annotationToolTipEditHandler.AnnotationMap = aMap;
        }

        /// <summary>
        /// Inserts the given status into the node if it does not have a status already.
        /// </summary>
        private static void InsertStyleStatus(XPathNavigator node, string status)
        {
            XPathNavigator markerNode = node.CreateNavigator();
            // GetAttribute returns an empty string for a missing attribute, so the first status
            // written is kept.
            if (markerNode.GetAttribute("status", "") == "") markerNode.CreateAttribute("", "status", "", status);
        }

        /// <summary>
        /// Converts a range into a verse, its selected text and a USFM offset from that verse's
        /// marker.
        /// </summary>
        public ScriptureSelection TranslateRange(IHTMLTxtRange txtRange)
        {
            var scrSel = new ScriptureSelection();

            // A range containing a backslash or a "<!--usfm:" comment spans raw markers and is
            // rejected as too complex.
            if (txtRange.htmlText != null)
                if (txtRange.htmlText.Contains("\\") || txtRange.htmlText.Contains("<!--usfm:"))
                    throw new SelectionComplexException();
            scrSel.SelectedText = (txtRange.text != null ? txtRange.text : "");

            // The start verse is the nearest marker before the range; if there is none,
            // SelectionNotFoundException is thrown.
            var startElem = FindVerseRefElement(txtRange);
            if (startElem == null)
                throw new SelectionNotFoundException();

            scrSel.VerseRef = GetReferenceForElement(startElem);
            // The offset is measured from the start verse's marker element.
            scrSel.StartPosition = uiUsfmEditorControl.FindUsfmPosition(txtRange, startElem);

            return scrSel;
        }

        [Browsable(false), ReadOnly(true)]
        public ScriptureSelection Selection
        {
            // Throws when there is no selection, and trims the range before translating it.
            get
            {
                IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
                if (txtRange == null)
                    throw new SelectionNotFoundException();
                HtmlUtilities.TrimSelection(txtRange);
                return TranslateRange(txtRange);
            }
            // Moves to the verse first, which may reload the text, then selects the stored
            // position relative to that verse's marker.
            set
            {
                uiUsfmEditorControl.Perform(() =>
                {
                    // SetReference already places the caret, so an empty selection at offset 0
                    // needs nothing more.
                    SetReference(value.VerseRef);
                    IHTMLElement startElem = FindVerseRefElement(value.VerseRef, true);
                    if (startElem == null)
                        throw new SelectionNotFoundException();

                    // The exact marker for the verse must exist, or SelectionNotFoundException is
                    // thrown.
                    if (value.SelectedText == "" && value.StartPosition == 0)
                        return;

                    // Find the first non-zero verse ref element after the start element.
                    IHTMLElement stopElem = null;
                    foreach (IHTMLDOMNode node in HtmlUtilities.ForwardDOM(startElem as IHTMLDOMNode, false))
                    {
                        if (node.nodeType == 1 && GetReferenceForElement(node as IHTMLElement) != null)
                        {
                            stopElem = node as IHTMLElement;
                            break;
                        }
                    }

                    // The callback is passed only when there is text to match, so the note editor
                    // can open only for a non-empty selection.
                    if (value.SelectedText == "")
                        uiUsfmEditorControl.SelectUsfmSelection(value, startElem, 0, stopElem, null);
                    else
                        uiUsfmEditorControl.SelectUsfmSelection(value, startElem, 0, stopElem,
                            SelectionInUsfmRange);
                });
            }
        }

        /// <summary>
        /// Opens the note edit form when the matched USFM node sits inside a note caller.
        /// </summary>
        private void SelectionInUsfmRange(ScriptureSelection scrSel, IHTMLDOMNode usfmRangeNode)
        {
            IHTMLElement parentElement = usfmRangeNode.parentNode as IHTMLElement;
            if (NoteUtils.IsElementCaller(parentElement))
            {
                NoteUtils.ShowNoteEditForm(parentElement, this);
            }
        }

        /// <summary>
        /// Returns the verse at the end of the selection, or currentRef when there is no selection
        /// or no marker before its end.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public VerseRef SelectionEndReference
        {
            get
            {
                IHTMLTxtRange txtRange = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
                if (txtRange != null)
                {
                    // Collapsing to the end makes the backward search start from the selection's
                    // end point.
                    txtRange.collapse(false);
                    IHTMLElement elem = FindVerseRefElement(txtRange);
                    if (elem != null)
                        return GetReferenceForElement(elem);
                }
                return currentRef;
            }
        }

        /// <summary>
        /// Detaches from the text and the annotation sources so their events no longer call into
        /// this control, and releases the lock so others can edit. This runs whatever the disposing
        /// flag is.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (scrText != null)
                scrText.TextChanged -= scrText_TextChanged;
            if (annotationSources != null)
                foreach (AnnotationSource annotationSource in annotationSources)
                    annotationSource.AnnotationsChanged -= annotationSource_AnnotationsChanged;
            // A lock still held is released so the book or chapter does not stay locked.
            if (textLock != null)
            {
                textLock.Release();
                textLock = null;
            }

            // The base class disposes the child controls afterwards.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private UsfmEditorControl uiUsfmEditorControl;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.uiUsfmEditorControl = new UsfmEditorControl();
            this.SuspendLayout();
            // 
            // uiUsfmEditorControl
            // 
            this.uiUsfmEditorControl.BackColor = System.Drawing.Color.White;
            this.uiUsfmEditorControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiUsfmEditorControl.Location = new System.Drawing.Point(0, 0);
            this.uiUsfmEditorControl.Margin = new System.Windows.Forms.Padding(2);
            this.uiUsfmEditorControl.Name = "uiUsfmEditorControl";
            this.uiUsfmEditorControl.PerformLateActivation = true;
            this.uiUsfmEditorControl.Size = new System.Drawing.Size(296, 253);
            this.uiUsfmEditorControl.TabIndex = 0;
            this.uiUsfmEditorControl.ProcessUsfx += new Paratext.ScriptureEditor.UsfmEditorControl.ProcessUsfxHandler(this.uiUsfmEditorControl_ProcessUsfx);
            // 
            // ScriptureEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.uiUsfmEditorControl);
            this.Name = "ScriptureEditorControl";
            this.Size = new System.Drawing.Size(296, 253);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
