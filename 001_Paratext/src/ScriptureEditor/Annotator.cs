using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// This class is responsible for annotating usfx with annotations from all AnnotationSources
    /// </summary>
    public class Annotator
    {
        /// <summary>
        /// Annotation sources for the application. Pathway and Paratext each register an instance
        /// of their annotation source with the Annotator, which then incorporates annotations from
        /// all annotation sources into formatted displays.
        /// </summary>
        public List<AnnotationSource> AnnotationSources = new List<AnnotationSource>();

        /// <summary>
        /// Annotates a book of USFX represented by the given navigator, and returns a mapping of
        /// unique annotation IDs to their corresponding annotations.
        /// </summary>
        /// <param name="nav">A navigator over book-level USFX</param>
        /// <param name="textName">The short name of the text containing the book</param>
        /// <param name="book">The book number</param>
        /// <returns>a mapping of unique annotation IDs to their corresponding annotations.</returns>
        public Dictionary<string, Annotation> AnnotateUsfx(XPathNavigator nav, string textName,
            string book)
        {
            Dictionary<string, Annotation> annotMap = new Dictionary<string, Annotation>();
            ScrText scrText = ScrTextCollection.Get(textName);
            // Create a dummy VerseRef we can pass down into the AnnotationSources.
            // This VerseRef is a single verse VerseRef except when overlapping
            // annotations are discovered, in which case we have to split the annotation into
            // two pieces that span the overlap.
            VerseRef vref = new VerseRef();
            vref.Book = book;
            vref.Versification = scrText.Versification;

            // Find all chapter and verse elements. Process as a progression through a stream. Header
            // chapters might not be one number, which is why we have to start as chapter 1.
            // In most documents there's only one chapter and we never leave chapter 1.
            // Made the following one forward-only XPath so a full addressing schema like /usx/book/para/content/ref | /usx/book/chapter | /usx/book/para/content/verse does not have to iterate all nodes, waste time and crash, dependend on sequence and contents.
            foreach (XPathNavigator curr in nav.Select("//book | //chapter[@number!='1'] | //verse"))
            {
                if (curr.Matches("book"))
                {
                    vref.Chapter = "1";
                    vref.Verse = "0"; // verse 0 sorts to the end.
                }
                if (curr.Matches("chapter"))
                {
                    vref.Chapter = curr.GetAttribute("number", "");
                    vref.Verse = "0"; // verse 0 sorts to the end.
                }
                else if (curr.Matches("verse"))
                {
                    vref.Verse = curr.GetAttribute("number", "");
                }

                List<TextFragment> fragments = UsfxFragmenter.FindFragments(curr, 0, false);

                foreach (AnnotationSource source in AnnotationSources)
                {
                    // Obtain all annotations for the current VerseRef.
                    foreach (Annotation ann in source.GetAnnotations(textName, vref))
                    {
                        // Search fragments for the text span of the annotation.
                        string id = null;
                        // In certain combinations of empty verses and ones with
                        // text, changing the text of one verse may cause
                        // the annotations for the following ones to get bumped
                        // from the previous verse to the one that now has text. As
                        // a stop-gap until we can insert the correct verse tags in
                        // the USFM and hence XML, we make an exception for a text
                        // selection that starts at the beginning of the first text
                        // fragment. This effectively forces the annotation to be
                        // added to the previous verse, if any, instead of at the
                        // beginning of the verse in which it is actually given.
                        // (This only catches the first such annotation in the verse,
                        // but that's better than nothing and more than many
                        // applications will need for now.)
                        bool isOverlap = (ann.ScriptureSelection.StartPosition == 0);
                        if (!isOverlap)
                        {
                            id = SpliceAnnotation(ann, fragments);
                            if (id == null)
                                isOverlap = true;
                        }
                        if (isOverlap)
                        {
                            // If fragments contain no text matching the text span of the annotation,
                            // then we see if we can attach the annotation's icon to the verse element
                            // it belongs to.
                            id = System.Guid.NewGuid().ToString();
                            XPathNavigator newnav = curr.CreateNavigator();
                            newnav.AppendChildElement("", "annot", null, null);
                            newnav = newnav.SelectSingleNode("annot[last()]");
                            newnav.CreateAttribute("", "id", "", id);
                            newnav.CreateAttribute("", "style", "", ann.Style);
                            if (ann.Icon != null)
                            {
                                newnav.CreateAttribute("", "icon", "", ann.Icon);
                            }
                        }
                        if (id != null)
                            annotMap[id] = ann;
                        // We have to refind the fragments now because overlaps that
                        // we span and/or annotations to adjacent fragments may have
                        // split the fragments since we last found them. (Ideally,
                        // FindFragments would test for adjacent fragments and combine
                        // them.)
                        fragments = UsfxFragmenter.FindFragments(curr, 0, false);
                    }
                }
            }
            return annotMap;
        }

        /// <summary>
        /// Annotates a USFX fragment represented by the given navigator, and returns a mapping of
        /// unique annotation IDs to their corresponding annotations.
        /// </summary>
        /// <param name="nav">A navigator over a USFX fragment</param>
        /// <param name="textName">The short name of the text containing the book</param>
        /// <param name="verseRef">VerseRef containing the USFX fragment</param>
        /// <param name="offset">If the USFX fragment begins in the middle of a verse, this offset specifies
        /// the character offset in the verse at which the fragment begins.</param>
        /// <returns>a mapping of unique annotation IDs to their corresponding annotations.</returns>
        public Dictionary<string, Annotation> AnnotateUsfxFragment(XPathNavigator nav, string textName,
            VerseRef verseRef, int offset)
        {
            Dictionary<string, Annotation> annotMap = new Dictionary<string, Annotation>();
            // Find all chapter and verse elements. Process as progression through stream.
            List<TextFragment> fragments;
            string id;

            foreach (AnnotationSource source in AnnotationSources)
            {
                foreach (Annotation ann in source.GetAnnotations(textName, verseRef))
                {
                    // If this is a point on icon annotation, we have no text to search for in the usfx.
                    if (ann.ScriptureSelection.SelectedText != "")
                    {

                        // Search fragments for the text span of the annotation.
                        fragments = UsfxFragmenter.FindFragments(nav, offset, false);
                        id = SpliceAnnotation(ann, fragments);
                        if (id != null)
                            annotMap[id] = ann;
                    }
                }
            }
            return annotMap;
        }

        /// <summary>
        /// Searches the given list of text fragments for the text in the given annotation. If it is
        /// found, an annotation tag is inserted into the usfx in the text fragment, and the tag id
        /// is returned (so it can be mapped to an Annotation object). If the text is not found, then
        /// this method returns null.
        /// </summary>
        /// <param name="annot">Annotation object to process</param>
        /// <param name="fragments">Text fragments, representing usfx text content (not structure)</param>
        /// <returns>The ID of the inserted annotation tag, or null if the annotation could
        /// not be spliced into the usfx</returns>
        private string SpliceAnnotation(Annotation annot, List<TextFragment> fragments)
        {
            TextFragment fragment;
            int idx = 0;

            if (TextFragment.FindClosestSubstring(fragments, annot.ScriptureSelection.SelectedText,
                    annot.ScriptureSelection.StartPosition, out fragment, out idx))
            {
                XPathNavigator nav = (fragment.Tag as XPathNavigator).CreateNavigator();
                string prefix = nav.Value.Substring(0, idx);
                string postfix = nav.Value.Substring(idx + annot.ScriptureSelection.SelectedText.Length);
                string id = System.Guid.NewGuid().ToString();
                nav.SetValue(prefix);
                nav.InsertElementAfter("", "annot", null, annot.ScriptureSelection.SelectedText);
                nav.MoveToNext();
                nav.CreateAttribute("", "id", "", id);
                nav.CreateAttribute("", "style", "", annot.Style);
                if (annot.Icon != null)
                {
                    nav.CreateAttribute("", "icon", "", annot.Icon);
                }
                nav.InsertAfter("<![CDATA[" + postfix + "]]>");
                return id;
            }
            else
                return null;
        }
    }
}
