/*
 * Hosts two scripture editor panes in a split container. The left pane shows the new text as a
 * diff against the old text, and it can be edited when a put-text source is given. The optional
 * right pane renders the same diff from the old side. Both panes convert their USFM through
 * ConvertUsfmToDiffXmlNew/Old, which share one cached diff token list keyed by the last USFM
 * diffed. Setup must run before any other member: it wires the editor events once, sets the XSL
 * parameters, then loads text. Navigation and undo work on HTML comment nodes carrying "diffid:"
 * ids that match the token ids, moving to another chapter or book when the loaded passage has no
 * diff left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NetLoc;
using onlyconnect;
using Paratext.FormattedEditor;
using Paratext.ScriptureEditor;
using Paratext.UsfmDiff;

namespace Paratext.UsfmDiff
{
/// <summary>
/// The left editor, uiScrEditor1, drives everything: its reference, USFM and modified state are
/// what this control reads and saves. uiScrEditor2 only follows it, and its panel is collapsed
/// unless twoPane is set.
/// </summary>
public class ScrDiffControl :
  System.Windows.Forms.UserControl
{
  public ScrDiffControl()
  {
    InitializeComponent();

    // Runs after InitializeComponent, so the designer-created child controls exist when the
    // control is localized.
    Localizer.Ctrl(this);
  }

  #region Properties

  /// <summary>
  /// Only stored here; it is copied onto the left editor when PromptAndSave runs, so setting it has
  /// no effect until then.
  /// </summary>
  public bool AutoSaveChanges
  {
    get
    {
      return this.autoSaveChanges;
    }
    set
    {
      this.autoSaveChanges = value;
    }
  }

  #endregion

  #region Methods

  /// <summary>
  /// Can be called again to load a new comparison. oldGetText is wrapped so old text is always read
  /// in English versification. newPutText may be null, and then no undo menu items are ever added.
  /// </summary>
  public void Setup(ScrText scrText, IGetText oldGetText, 
    IGetText newGetText, IPutText newPutText, VerseRef verseRef, 
    bool byChapter, bool twoPane, bool hideRemovedText,
    ScriptureView view)
  {
    this.scrText = scrText;
    this.oldGetText = new ScrDiffIGetText(oldGetText);
    this.newGetText = newGetText;
    this.newPutText = newPutText;
    this.byChapter = byChapter;
    this.twoPane = twoPane;
    this.hideRemovedText = hideRemovedText;
    // Clearing both caches makes CreateDiffTokens recompute even when the new USFM equals the text
    // diffed last, since the old source may differ now.
    currentUsfm = null;
    currentDiffTokens = null;

    // Handlers are attached only on the first call; attaching them again on later calls would
    // subscribe them twice.
    if (firstSetup)
    {
      // Each pane gets its own converter: the left one diffs its own USFM, while the right one
      // ignores its input and diffs the left pane's USFM.
      uiScrEditor1.EditorControl.ConvertUsfmToUsfx = 
        ConvertUsfmToDiffXmlNew;
      uiScrEditor2.EditorControl.ConvertUsfmToUsfx = 
        ConvertUsfmToDiffXmlOld;
      // Only the left pane's reformat is hooked; in two-pane mode it cascades a reformat of the
      // right pane so both show the same diff.
      uiScrEditor1.EditorControl.AfterReformat += 
        EditorControl_AfterReformat;
      uiScrEditor1.EditorControl.ContextMenuEditHandler.
        CreateContextMenu += ContextMenuEditHandler_CreateContextMenu;
      uiScrEditor2.EditorControl.ContextMenuEditHandler.
        CreateContextMenu += ContextMenuEditHandler_CreateContextMenu;

      uiScrEditor1.ReferenceChanged += uiScrEditor1_ReferenceChanged;
      uiScrEditor2.ReferenceChanged += uiScrEditor2_ReferenceChanged;

      // With keyboard zoom off, zoom changes only through the Zoom property, which copies the left
      // pane's level to the right pane.
      uiScrEditor1.EditorControl.KeyboardZoomEnabled = false;
      uiScrEditor2.EditorControl.KeyboardZoomEnabled = false;

      HtmlUtilities.PreventControlSelection(uiScrEditor1.EditorControl.
        HtmlEditor);
      HtmlUtilities.PreventControlSelection(uiScrEditor2.EditorControl.
        HtmlEditor);

      firstSetup = false;
    }
    
    uiScrEditor1.Setup();
    uiScrEditor2.Setup();

    // In single-pane mode the right pane is only hidden; it is still set up and loaded below.
    uiSplitContainer.Panel2Collapsed = !twoPane;

    uiScrEditor1.EditorControl.XslParams["UnchangedChapterPre"] =
    uiScrEditor2.EditorControl.XslParams["UnchangedChapterPre"] =
      Localizer.Str("Chapter ");
    uiScrEditor1.EditorControl.XslParams["UnchangedChapterPost"] =
    uiScrEditor2.EditorControl.XslParams["UnchangedChapterPost"] =
      Localizer.Str(" unchanged");

    // Runs before LoadText so that the first render already uses these XSL parameters.
    SetupShowHide();
    SetupDoubleSpacing();
    SetupHideUnchangedPara();

    // fake edit handler to force it to use tooltips
    List<EditHandler> optionalHandlers = new List<EditHandler>();
    optionalHandlers.Add(new RemovedTextToolTipEditHandler(
      uiScrEditor1.EditorControl));

    // The left pane loads first, with the putter and the tooltip handler, since the right pane's
    // converter diffs the left pane's text and this editor renders at once. The right pane loads
    // last, with no put text and no handlers. The left reference is then copied to the right pane
    // so both show the same passage.
    uiScrEditor1.LoadText(scrText, view, verseRef, byChapter, this.newGetText, 
      newPutText, optionalHandlers);
    uiScrEditor2.LoadText(scrText, view, verseRef, byChapter, this.newGetText, 
      null, null);
    uiScrEditor2.Reference = uiScrEditor1.Reference;
  }

  /// <summary>
  /// Keeps the right pane's rendering in step whenever the left pane reformats, for example after
  /// an undo edits its HTML.
  /// </summary>
  void EditorControl_AfterReformat(object sender, EventArgs e)
  {
    if (twoPane)
      uiScrEditor2.Reformat();
  }

  /// <summary>
  /// Runs inside the left editor's Perform call. It puts the caret at the document start and
  /// searches forward; it moves to later chapters of the current book only when the loaded passage
  /// has no diff.
  /// </summary>
  public void GotoFirstDiff()
  {
    uiScrEditor1.EditorControl.Perform(new ThreadStart(delegate()
    {
      onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(
        this.uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);
      if (selection == null)
        return;

      // Moving by a huge negative character count puts the range at the document start, and
      // collapsing to its start leaves a caret there for NextDiffElement to search from.
      selection.move("character", int.MinValue + 1);
      selection.collapse(true);
      selection.select();

      NextDiff(true);
    }));
  }

  /// <summary>
  /// Serves both panes' context menus, and only when the left pane has a putter. An undo-all item
  /// is always added. If the clicked element's last child is a diffid comment whose id is in the
  /// current token list, an item that undoes that one change is added above it.
  /// </summary>
  void ContextMenuEditHandler_CreateContextMenu(object sender, 
    CreateContextMenuEventArgs e)
  {
    if (this.newPutText == null)
      return;

    var undoAll = new ToolStripMenuItem(byChapter ? 
      Localizer.Str("Undo All Changes In Chapter") :
      Localizer.Str("Undo All Changes In Book"));
    undoAll.Click += delegate { UndoAllChanges(e.EditorControl); };
    e.ContextMenuStrip.Items.Insert(0, undoAll);
    if (e.HtmlEvent.SrcElement == null)
      return;

    onlyconnect.IHTMLDOMNode node = e.HtmlEvent.SrcElement as 
      onlyconnect.IHTMLDOMNode;
    // The diff id is expected in the last child of the clicked element, as a comment whose value
    // is "diffid:" followed by the id.
    node = node.lastChild;
    if (node == null || node.nodeValue == null || 
      !node.nodeValue.ToString().StartsWith("diffid:"))
    {
      return;
    }

    // Substring(7) strips the seven-character "diffid:" prefix, so "diffid:42" gives "42".
    var id = node.nodeValue.ToString().Substring(7);
    var index = currentDiffTokens.FindIndex(delegate (DiffToken t)
    { return t.Id == id; });
    if (index == -1)
      return;

    // A Remove directly followed by an Add, or an Add directly preceded by a Remove, counts as one
    // replacement, and both tokens are undone together. For example, with tokens [Remove id 5, Add
    // id 6], clicking either one gives change = {5, 6}.
    DiffToken[] change = null;
    if (currentDiffTokens[index].Op == DiffTokenOps.Remove && 
      index < currentDiffTokens.Count - 1 && 
      currentDiffTokens[index + 1].Op == DiffTokenOps.Add)
    {
      change = new DiffToken[] { currentDiffTokens[index],
        currentDiffTokens[index + 1] };
    }
    else if (currentDiffTokens[index].Op == DiffTokenOps.Add && 
      index > 0 && currentDiffTokens[index - 1].Op == DiffTokenOps.Remove)
    {
      change = new DiffToken[] { currentDiffTokens[index - 1],
        currentDiffTokens[index] };
    }

    ToolStripMenuItem undoChange = null;
    if (change != null)
    {
      undoChange = new ToolStripMenuItem(Localizer.Str("Undo Changed Text"));
      undoChange.Click += delegate 
      { UndoDiffChange(change[0].Id, change[1].Id); };
    }
    else
    {
      // For a lone token, undoing an Add drops the added text and undoing a Remove restores the
      // removed text.
      undoChange = new ToolStripMenuItem(currentDiffTokens[index].Op == 
        DiffTokenOps.Add ? Localizer.Str("Undo Added Text") : 
        Localizer.Str("Undo Removed Text"));
      undoChange.Click += delegate { UndoDiffChange(id); };
    }
    // Inserting at index 0 after undoAll puts this item above the undo-all item.
    e.ContextMenuStrip.Items.Insert(0, undoChange);
  }

  /// <summary>
  /// Replaces the left pane's USFM with the old text for the current reference, which reverts every
  /// change in the passage; the right pane is then reformatted to match.
  /// </summary>
  void UndoAllChanges(Paratext.FormattedEditor.FormattedEditorControl editorControl)
  {
    this.uiScrEditor1.EditorControl.ChangeUsfm(oldGetText.GetText(
      uiScrEditor1.Reference, byChapter, 
      uiScrEditor1.View.Settings.DoMapping));
    
    if (twoPane)
      this.uiScrEditor2.Reformat();
  }

  /// <summary>
  /// Reverts the changes with the given ids. When the left pane is editable, its HTML is edited in
  /// place: added spans are emptied and removed text is reinserted as USFM. Otherwise the USFM is
  /// rebuilt from the token list.
  /// </summary>
  void UndoDiffChange(params string[] diffIds)
  {
    if (uiScrEditor1.Editable)
    {
      // edit html directly to allow html formatting to be preserved
      List<onlyconnect.IHTMLElement> removeNodes = new 
        List<onlyconnect.IHTMLElement>();
      // Matches comment nodes (DOM node type 8) whose diffid is one of the requested ids.
      foreach (onlyconnect.IHTMLDOMNode comment in HtmlUtilities.ForwardDOM(
        uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2.GetBody() as 
        onlyconnect.IHTMLDOMNode, true))
      {
        if (comment.nodeType == 8 && comment.nodeValue != null && 
          comment.nodeValue.ToString().StartsWith("diffid:") && 
          Array.IndexOf(diffIds, 
            comment.nodeValue.ToString().Substring(7)) != -1)
        {
          // A comment inside a "diffadd" element marks added text; that element is collected here
          // and emptied after the walk.
          if ((comment.parentNode as onlyconnect.IHTMLElement).className == 
            "diffadd")
          {
            removeNodes.Add(comment.parentNode as onlyconnect.IHTMLElement);
          }
          else
          {
            // Any other match is removed text. Its token's USFM is looked up by id and inserted
            // before the comment, with a space on each side.
            string usfm = null;
            foreach (DiffToken token in currentDiffTokens)
            {
              if (token.Id == comment.nodeValue.ToString().Substring(7))
              {
                usfm = token.Token.ToUsfm();
                break;
              }
            }
            if (usfm != null)
            {
              (comment as onlyconnect.IHTMLElement).insertAdjacentHTML(
                "beforeBegin", " " + usfm + " ");
            }
          }
        }
      }
      
      // Clearing innerText leaves each empty diffadd element in place; Reformat then re-renders
      // the pane.
      foreach (onlyconnect.IHTMLElement element in removeNodes)
      {
        element.innerText = "";
      }

      this.uiScrEditor1.Reformat();
    }
    else
    {
      // Unchanged and added tokens are kept, except for the ids being undone: for those, removed
      // text is restored and added text is dropped. For example, [Keep "a", Remove "b", Add "c",
      // Keep "d"] with ids {b, c} gives "a" + " b " + "d".
      StringBuilder newUsfm = new StringBuilder();
      foreach (var token in currentDiffTokens)
      {
        if (Array.IndexOf(diffIds, token.Id) != -1)
        {
          if (token.Op == DiffTokenOps.Remove)
            newUsfm.Append(" " + token.Token.ToUsfm() + " ");
        }
        else if (token.Op != DiffTokenOps.Remove)
        {
          newUsfm.Append(token.Token.ToUsfm());
        }
      }
      // Setting Usfm replaces the left pane's text; the right pane is then reformatted to match.
      this.uiScrEditor1.EditorControl.Usfm = newUsfm.ToString();
      if (twoPane)
        this.uiScrEditor2.Reformat();
    }
  }

  /// <summary>
  /// Tells each stylesheet which diff operation to hide. In two-pane mode the left pane hides
  /// removals and the right pane hides additions. In single-pane mode the left pane hides removals
  /// only when hideRemovedText is set, and the right pane hides nothing.
  /// </summary>
  private void SetupShowHide()
  {
    this.uiScrEditor2.EditorControl.XslParams["HideDiffOp"] = 
      twoPane ? "add" : "";
    this.uiScrEditor1.EditorControl.XslParams["HideDiffOp"] = 
      twoPane || hideRemovedText ? "remove" : "";
  }

  /// <summary>
  /// Pushes the stored AutoSaveChanges onto the left editor first, since only the left pane holds
  /// edits.
  /// </summary>
  public bool PromptAndSave()
  {
    this.uiScrEditor1.AutoSaveChanges = this.autoSaveChanges;
    return this.uiScrEditor1.PromptAndSave();
  }

  public bool Editable
  {
    get
    {
      return this.uiScrEditor1.Editable;
    }
  }

  /// <summary>
  /// Returns true without saving when the left pane is unmodified; otherwise returns the left
  /// editor's save result.
  /// </summary>
  public bool Save()
  {
    if (!this.uiScrEditor1.Modified)
      return true;
    return this.uiScrEditor1.Save();
  }

  /// <summary>
  /// Runs inside the left editor's Perform call. It sets the document encoding to UTF-16
  /// little-endian and writes the source with a matching Encoding.Unicode writer, overwriting any
  /// existing file.
  /// </summary>
  public void ExportHtml(String path)
  {
    uiScrEditor1.EditorControl.Perform(new ThreadStart(delegate()
    {
      this.uiScrEditor1.EditorControl.HtmlEditor.DocumentEncoding = 
        onlyconnect.EncodingType.UNICODE_LITTLE;
      StreamWriter swExport = new StreamWriter(path, false, 
        System.Text.Encoding.Unicode);
      swExport.WriteLine(this.uiScrEditor1.EditorControl.HtmlEditor.
        GetDocumentSource());
      swExport.Close();
    }));
  }

  #endregion

  #region Properties
        
  /// <summary>
  /// Setting any of these three view options updates the XSL parameters, then reformats the left
  /// pane and, in two-pane mode, the right pane, so the change shows at once.
  /// </summary>
  [Browsable(false), ReadOnlyAttribute(true)]
  public bool DoubleSpaced
  {
    get
    {
      return doubleSpaced;
    }
    set
    {
      doubleSpaced = value;
      this.SetupDoubleSpacing();
      this.uiScrEditor1.Reformat();
      if (twoPane)
        uiScrEditor2.Reformat();
    }
  }

  [Browsable(false), ReadOnlyAttribute(true)]
  public bool HideUnchangedPara
  {
    get
    {
      return hideUnchangedPara;
    }
    set
    {
      hideUnchangedPara = value;
      this.SetupHideUnchangedPara();
      this.uiScrEditor1.Reformat();
      if (twoPane)
        uiScrEditor2.Reformat();
    }
  }

  [Browsable(false), ReadOnlyAttribute(true)]
  public bool HideRemovedText
  {
    get
    {
      return hideRemovedText;
    }
    set
    {
      hideRemovedText = value;
      this.SetupShowHide();
      this.uiScrEditor1.Reformat();
      if (twoPane)
        uiScrEditor2.Reformat();
    }
  }

  /// <summary>
  /// Adds "line-height:2;" to each paragraph's style when double spaced. The right pane is updated
  /// only in two-pane mode; Setup calls this again after twoPane changes.
  /// </summary>
  private void SetupDoubleSpacing()
  {
    this.uiScrEditor1.EditorControl.XslParams["ExtraParaStyle"] = 
      (doubleSpaced ? "line-height:2;" : "");
    if (twoPane)
      this.uiScrEditor2.EditorControl.XslParams["ExtraParaStyle"] =
        (doubleSpaced ? "line-height:2;" : "");
  }

  private void SetupHideUnchangedPara()
  {
    this.uiScrEditor1.EditorControl.XslParams["HideUnchangedPara"] = 
      hideUnchangedPara;
    if (twoPane)
      this.uiScrEditor2.EditorControl.XslParams["HideUnchangedPara"] = 
          hideUnchangedPara;
  }

  /// <summary>
  /// Reads and writes only the left pane's reference; the right pane follows it through the
  /// ReferenceChanged handlers.
  /// </summary>
  [Browsable(false), ReadOnlyAttribute(true)]
  public VerseRef Reference
  {
    get
    {
      return uiScrEditor1.Reference;
    }
    set
    {
      uiScrEditor1.Reference = value;
    }
  }

  /// <summary>
  /// Backing delegate for ReferenceChanged. The Synchronized accessors lock on this instance while
  /// a handler is added or removed.
  /// </summary>
  private EventHandler referenceChanged;
  public event EventHandler ReferenceChanged
  { 
    [System.Runtime.CompilerServices.MethodImpl(
      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    add { referenceChanged += value; }
    [System.Runtime.CompilerServices.MethodImpl(
      System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    remove { referenceChanged -= value; }
  }

  /// <summary>
  /// Moves the selection to the next diff after the caret. If none remains, it steps forward one
  /// chapter, or one book when not by chapter, and loads the first passage whose texts differ. It
  /// returns false at the end of the text, at a book boundary when currentBookOnly is set, or when
  /// no selection is available.
  /// </summary>
  public bool NextDiff(bool currentBookOnly)
  {
    if (NextDiffElement())
      return true;

    try
    {
      Cursor.Current = Cursors.WaitCursor;

      // Works on a clone, so the displayed reference changes only once a differing passage is
      // found.
      var reference = uiScrEditor1.Reference.Clone();
      bool thereAreMoreChapters;
      string oldUsfm, newUsfm;

      // Texts that are equal after trimming, or equal after ComparableUsfm, count as unchanged,
      // and that passage is skipped.
      do
      {
        if (byChapter)
          thereAreMoreChapters = reference.NextChapter();
        else
          thereAreMoreChapters = reference.NextBook();
        if (!thereAreMoreChapters)
          return false;
        if (currentBookOnly && reference.BookNum != uiScrEditor1.Reference.BookNum)
          return false;

        oldUsfm = oldGetText.GetText(reference, byChapter,
          uiScrEditor1.View.Settings.DoMapping);
        newUsfm = newGetText.GetText(reference, byChapter,
          uiScrEditor1.View.Settings.DoMapping);
      } while (oldUsfm.Trim() == newUsfm.Trim() || 
        UsfmEditorControl.ComparableUsfm(oldUsfm) == 
        UsfmEditorControl.ComparableUsfm(newUsfm));

      // Loading the new reference re-renders the left pane; the caret is then put at its start so
      // the search finds the passage's first diff.
      uiScrEditor1.Reference = reference;
      onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(
        uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);
      if (selection == null)
        return false;

      selection.move("character", int.MinValue + 1);
      selection.collapse(true);
      selection.select();

      NextDiffElement();
      
      return true;
    }
    finally
    {
      Cursor.Current = Cursors.Default;
    }
  }
  
  /// <summary>
  /// Selects the left pane's diff comment and, in two-pane mode, the right-pane comment with the
  /// same "diffid:" value, so both panes scroll to the same change. The right pane is left as it is
  /// when no match exists.
  /// </summary>
  void SelectDiffNode(onlyconnect.IHTMLDOMNode diffNode)
  {
    SelectCommentNode(diffNode, 
      uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);

    if (twoPane)
    {
      var diffValue = diffNode.nodeValue.ToString();
      foreach (onlyconnect.IHTMLDOMNode comment in HtmlUtilities.ForwardDOM(
        uiScrEditor2.EditorControl.HtmlEditor.HtmlDocument2.GetBody() as 
        onlyconnect.IHTMLDOMNode, false))
      {
        if (comment.nodeType == 8 && 
            comment.nodeValue.ToString() == diffValue)
        {
          SelectCommentNode(comment, uiScrEditor2.EditorControl.HtmlEditor.
            HtmlDocument2);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Walks backwards from the comment to the nearest text node (DOM node type 3), puts a collapsed
  /// caret at its end and scrolls it into view with context. Does nothing if there is no selection
  /// or no text node.
  /// </summary>
  static void SelectCommentNode(onlyconnect.IHTMLDOMNode node, onlyconnect.IHTMLDocument2 doc)
  {
    onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(doc);
    if (selection == null)
      return;
    foreach (onlyconnect.IHTMLDOMNode textNode in HtmlUtilities.ReverseDOM(
      node, false))
    {
      if (textNode.nodeType == 3)
      {
        HtmlUtilities.MoveRangeToTextNode(selection, textNode);
        selection.collapse(false);
        selection.select();
        HtmlUtilities.ScrollIntoViewWithContext(selection, 1);
        break;
      }
    }
  }

  /// <summary>
  /// Searches forward from the element after the caret for a diffid comment that comes after at
  /// least one text node; comments met before any text are skipped. Returns false when no such
  /// comment is found.
  /// </summary>
  private bool NextDiffElement()
  {
    onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(
      uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);
    if (selection == null)
      return false;
    onlyconnect.IHTMLElement nextElement = 
      HtmlUtilities.GetNextElement(selection);
    if (nextElement == null)
      return false;

    bool seenTextNode = false;
    foreach (onlyconnect.IHTMLDOMNode node in HtmlUtilities.ForwardDOM(
      nextElement as onlyconnect.IHTMLDOMNode, false))
    {
      if (node.nodeType == 3)
        seenTextNode = true;
      if (node.nodeType == 8 && 
      node.nodeValue.ToString().StartsWith("diffid:"))
      {
        if (seenTextNode)
        {
          SelectDiffNode(node);
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Works like NextDiff but goes backwards. It has no book limit and skips passages only by the
  /// ComparableUsfm comparison. On a new passage it moves the caret to the end before searching
  /// back.
  /// </summary>
  public bool PrevDiff()
  {
    if (PrevDiffElement())
      return true;

    try
    {
      Cursor.Current = Cursors.WaitCursor;

      var reference = uiScrEditor1.Reference.Clone();
      bool thereAreMoreChapters;
      string oldUsfm, newUsfm;

      do
      {
        if (byChapter)
          thereAreMoreChapters = reference.PreviousChapter();
        else
          thereAreMoreChapters = reference.PreviousBook();
        if (!thereAreMoreChapters)
          return false;

        oldUsfm = oldGetText.GetText(reference, byChapter,
          uiScrEditor1.View.Settings.DoMapping);
        newUsfm = newGetText.GetText(reference, byChapter,
          uiScrEditor1.View.Settings.DoMapping);
      } while (UsfmEditorControl.ComparableUsfm(oldUsfm) == 
        UsfmEditorControl.ComparableUsfm(newUsfm));

      uiScrEditor1.Reference = reference;
      onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(
        uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);
      if (selection == null)
        return false;

      // Moving by int.MaxValue characters puts the range at the document end, and collapse(true)
      // leaves the caret there.
      selection.move("character", int.MaxValue);
      selection.collapse(true);
      selection.select();

      PrevDiffElement();

      return true;
    }
    finally
    {
      Cursor.Current = Cursors.Default;
    }
  }

  /// <summary>
  /// Walks backwards from the element before the caret. A diffid comment counts only after a text
  /// node has been passed (or when it is that element) and when a forward walk from it reaches a
  /// text node; it is then selected in both panes.
  /// </summary>
  private bool PrevDiffElement()
  {
    onlyconnect.IHTMLTxtRange selection = HtmlUtilities.GetSelection(
      uiScrEditor1.EditorControl.HtmlEditor.HtmlDocument2);
    if (selection == null)
      return false;
    onlyconnect.IHTMLElement previousElement = 
      HtmlUtilities.GetPreviousElement(selection);
    if (previousElement == null)
      return false;

    // A diffid comment before the caret, as after a chapter's last change, is a change of its own.
    bool seenTextNode = ((onlyconnect.IHTMLDOMNode)previousElement).nodeType == 8 &&
      ((onlyconnect.IHTMLDOMNode)previousElement).nodeValue.ToString().StartsWith("diffid:");
    foreach (onlyconnect.IHTMLDOMNode node in HtmlUtilities.ReverseDOM(
      previousElement as onlyconnect.IHTMLDOMNode, seenTextNode))
    {
      if (node.nodeType == 3)
        seenTextNode = true;
      if (node.nodeType == 8 && 
      node.nodeValue.ToString().StartsWith("diffid:"))
      {
        if (seenTextNode)
        {
          foreach (onlyconnect.IHTMLDOMNode textNode in 
                   HtmlUtilities.ForwardDOM(node, false))
          {
            if (textNode.nodeType == 3)
            {
              SelectDiffNode(node);
              return true;
            }
          }
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Exposes the left pane, the only one that can be edited or saved.
  /// </summary>
  public ScriptureEditorControl LeftEditorControl
  {
    get
    {
      return this.uiScrEditor1;
    }
  }

  #endregion

  #region Event Processing

  /// <summary>
  /// Mirrors the left reference into the right pane, then raises this control's ReferenceChanged.
  /// ignoreReferenceChanges is set around the assignment so the right pane's handler does not copy
  /// the reference back.
  /// </summary>
  void uiScrEditor1_ReferenceChanged(object sender, EventArgs e)
  {
    if (twoPane && !ignoreReferenceChanges)
    {
      try
      {
        ignoreReferenceChanges = true;
        uiScrEditor2.Reference = uiScrEditor1.Reference;
      }
      finally
      {
        ignoreReferenceChanges = false;
      }
    }
    if (referenceChanged != null)
      referenceChanged(this, EventArgs.Empty);
  }

  /// <summary>
  /// Copies a reference chosen in the right pane to the left. The guard stops the left handler from
  /// pushing it back to the right, but that handler still raises ReferenceChanged.
  /// </summary>
  void uiScrEditor2_ReferenceChanged(object sender, EventArgs e)
  {
    if (ignoreReferenceChanges)
      return;
    try
    {
      ignoreReferenceChanges = true;
      uiScrEditor1.Reference = uiScrEditor2.Reference;
    }
    finally
    {
      ignoreReferenceChanges = false;
    }
  }

  /// <summary>
  /// Converter for the left pane: it diffs the given USFM against the old text and renders the
  /// tokens with DiffToXml(true).
  /// </summary>
  XmlDocument ConvertUsfmToDiffXmlNew(ScrText scrText, string usfm)
  {
    this.CreateDiffTokens(usfm);

    DiffToXml diffToXml = new DiffToXml(true);
    return diffToXml.ConvertToXmlDocument(currentDiffTokens);
  }

  /// <summary>
  /// Converter for the right pane: it always diffs the left pane's USFM and renders the same tokens
  /// with DiffToXml(false).
  /// </summary>
  XmlDocument ConvertUsfmToDiffXmlOld(ScrText scrText, string usfm)
  {
    // for some reason this method gets called by ChangeUsfm with the text 
    // of the second pane.
    usfm = this.uiScrEditor1.EditorControl.Usfm;

    this.CreateDiffTokens(usfm);

    DiffToXml diffToXml = new DiffToXml(false);
    return diffToXml.ConvertToXmlDocument(currentDiffTokens);
  }

  /// <summary>
  /// Rebuilds currentDiffTokens only when the USFM differs from the last one diffed. The old text
  /// for the left pane's reference is normalized before diffing. Because both converters pass the
  /// left pane's USFM, a two-pane reformat computes the diff once.
  /// </summary>
  private void CreateDiffTokens(string usfm)
  {
    if (usfm != currentUsfm)
    {
      string oldUsfm = UsfmEditorControl.NormalizeUsfm(oldGetText.GetText(
        uiScrEditor1.Reference, byChapter, uiScrEditor1.View.Settings.
        DoMapping));
      currentDiffTokens = new List<DiffToken>();
      currentDiffTokens.AddRange(DiffToken.DiffUsfm(scrText, oldUsfm, usfm));
      currentUsfm = usfm;
    }
  }

  /// <summary>
  /// Sets the left pane's zoom and, in two-pane mode, copies the left pane's resulting zoom to the
  /// right pane.
  /// </summary>
  public double Zoom
  {
    get
    {
      return this.uiScrEditor1.Zoom;
    }
    set
    {
      this.uiScrEditor1.Zoom = value;
      if (twoPane)
      {
        this.uiScrEditor2.Zoom = this.uiScrEditor1.Zoom;
      }
    }
  }

  /// <summary>
  /// Prints only the left pane's document, inside the editor's Perform call.
  /// </summary>
  public void Print()
  {
    uiScrEditor1.EditorControl.Perform(new ThreadStart(delegate()
    {
      this.uiScrEditor1.EditorControl.HtmlEditor.Print(true);
    }));
  }

  #endregion

  #region Member Variables

  // UI components
  private System.ComponentModel.IContainer components;
  private ScriptureEditorControl uiScrEditor1;
  private System.Windows.Forms.SplitContainer uiSplitContainer;
  private Paratext.ScriptureEditor.ScriptureEditorControl uiScrEditor2;
  private System.Windows.Forms.Timer timer1;

  // other classes
  private ScrText scrText;
  /// <summary>
  /// After Setup this is always a ScrDiffIGetText wrapper around the caller's old source.
  /// </summary>
  private IGetText oldGetText;
  private IGetText newGetText;
  private IPutText newPutText;
  private bool byChapter;
  private bool twoPane;
  private bool doubleSpaced;
  private bool hideUnchangedPara;
  private bool hideRemovedText;
  /// <summary>
  /// The USFM that currentDiffTokens was computed from; null forces a new diff.
  /// </summary>
  private string currentUsfm;
  /// <summary>
  /// Token list shared by both converters, the context menu and undo; its ids match the "diffid:"
  /// comments in the rendered HTML.
  /// </summary>
  private List<DiffToken> currentDiffTokens;
  private bool autoSaveChanges;
  /// <summary>
  /// Re-entrancy guard shared by the two ReferenceChanged handlers.
  /// </summary>
  private bool ignoreReferenceChanges;
  /// <summary>
  /// Lets Setup wire the editor events only on its first call.
  /// </summary>
  private bool firstSetup = true;

  #endregion

  #region Distributed Dispose, Auto-Generated Methods and Code

  /// <summary>
  /// Disposes the designer's component container, then the base control.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Component Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    this.components = new System.ComponentModel.Container();
    this.uiSplitContainer = new System.Windows.Forms.SplitContainer();
    this.uiScrEditor1 = new Paratext.ScriptureEditor.ScriptureEditorControl();
    this.uiScrEditor2 = new Paratext.ScriptureEditor.ScriptureEditorControl();
    this.timer1 = new System.Windows.Forms.Timer(this.components);
    this.uiSplitContainer.Panel1.SuspendLayout();
    this.uiSplitContainer.Panel2.SuspendLayout();
    this.uiSplitContainer.SuspendLayout();
    this.SuspendLayout();
    // 
    // uiSplitContainer
    // 
    this.uiSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
    this.uiSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
    this.uiSplitContainer.Location = new System.Drawing.Point(0, 0);
    this.uiSplitContainer.Margin = new System.Windows.Forms.Padding(2);
    this.uiSplitContainer.Name = "uiSplitContainer";
    // 
    // uiSplitContainer.Panel1
    // 
    this.uiSplitContainer.Panel1.Controls.Add(this.uiScrEditor1);
    // 
    // uiSplitContainer.Panel2
    // 
    this.uiSplitContainer.Panel2.Controls.Add(this.uiScrEditor2);
    this.uiSplitContainer.Panel2Collapsed = true;
    this.uiSplitContainer.Size = new System.Drawing.Size(354, 246);
    this.uiSplitContainer.SplitterDistance = 176;
    this.uiSplitContainer.SplitterWidth = 3;
    this.uiSplitContainer.TabIndex = 1;
    // 
    // uiScrEditor1
    // 
    this.uiScrEditor1.AutoSaveChanges = false;
    this.uiScrEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
    this.uiScrEditor1.Location = new System.Drawing.Point(0, 0);
    this.uiScrEditor1.Name = "uiScrEditor1";
    this.uiScrEditor1.Size = new System.Drawing.Size(350, 242);
    this.uiScrEditor1.TabIndex = 0;
    this.uiScrEditor1.UseMarkerPopup = true;
    // 
    // uiScrEditor2
    // 
    this.uiScrEditor2.AutoSaveChanges = false;
    this.uiScrEditor2.Dock = System.Windows.Forms.DockStyle.Fill;
    this.uiScrEditor2.Location = new System.Drawing.Point(0, 0);
    this.uiScrEditor2.Name = "uiScrEditor2";
    this.uiScrEditor2.Size = new System.Drawing.Size(92, 96);
    this.uiScrEditor2.TabIndex = 0;
    this.uiScrEditor2.UseMarkerPopup = true;
    // 
    // ScrDiffControl
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Controls.Add(this.uiSplitContainer);
    this.Margin = new System.Windows.Forms.Padding(2);
    this.Name = "ScrDiffControl";
    this.Size = new System.Drawing.Size(354, 246);
    this.uiSplitContainer.Panel1.ResumeLayout(false);
    this.uiSplitContainer.Panel2.ResumeLayout(false);
    this.uiSplitContainer.ResumeLayout(false);
    this.ResumeLayout(false);

  }
  #endregion

  #endregion
}

/// <summary>
/// Wraps the old text source so every request is made in English versification. Its TextChanged
/// accepts and drops subscriptions.
/// </summary>
class ScrDiffIGetText : IGetText
{
  public ScrDiffIGetText(IGetText igetText)
  {
    this.igetText = igetText;
  }

  public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
  {
    // the versification of scrWindow and scrWindow2 can sometimes be 
    // unexpected, hence messing up the diff
    VerseRef convVref = vref.Clone();
    // Changing only the clone leaves the caller's reference untouched.
    convVref.Versification = ScrVers.English;
    return igetText.GetText(convVref, singleChapter, doMapIn);
  }

  public event EventHandler<TextChangedEventArgs> TextChanged
  {
    add
    {
    }
    remove
    {
    }
  }

  IGetText igetText;
}
}
