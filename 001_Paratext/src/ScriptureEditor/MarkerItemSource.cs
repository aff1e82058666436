/*
 * Builds the list of marker items to offer at the caret, in one of three modes fixed at
 * construction. Paragraph mode replays the paragraph markers before the caret onto a stack with
 * TagValidator and keeps each paragraph tag the stack would accept next. The character modes keep
 * character tags whose OccursUnder list names the current paragraph or note marker. Body mode also
 * keeps note tags while IncludeNotes is set. Lists are sorted basic first, then by marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NetLoc;

namespace Paratext.ScriptureEditor
{
    public class MarkerItemSource
    {
        public enum Modes
        {
            Paragraph,
            BodyCharacter,
            NoteCharacter
        }

        private ScrText scrText;
        private Modes mode;
        /// <summary>
        /// Read only in BodyCharacter mode, to decide whether note tags are offered.
        /// </summary>
        private bool includeNotes = true;

        public MarkerItemSource(ScrText scrText, Modes mode)
        {
            this.scrText = scrText;
            this.mode = mode;
        }

        public bool IncludeNotes
        {
            get { return includeNotes; }
            set { includeNotes = value; }
        }

        public List<MarkerItem> GetMarkerItems(UsfmEditorControl editorControl)
        {
            switch (mode)
            {
                case Modes.Paragraph:
                    return GetParagraphMarkerItems(editorControl);
                case Modes.BodyCharacter:
                case Modes.NoteCharacter:
                    return GetCharacterMarkerItems(editorControl);
            }

            // Reached only for a mode value outside the three named members.
            throw new ArgumentException("Invalid mode");
        }

        private List<MarkerItem> GetCharacterMarkerItems(UsfmEditorControl editorControl)
        {
            List<MarkerItem> markerItems = new List<MarkerItem>();
            ScrTag paraStyle;
            ScrTag noteStyle;
            ScrTag charStyle;
            switch (mode)
            {
                case Modes.BodyCharacter:
                    paraStyle = editorControl.GetParagraphStyle();
                    // With no paragraph style at the caret, the list is empty.
                    if (paraStyle == null)
                        return markerItems;
                    foreach (ScrTag tag in ParatextUtils.GetTags(scrText))
                    {
                        if (includeNotes && tag.StyleType == ScrStyleType.scNoteStyle)
                        {
                            markerItems.Add(new MarkerItem(tag));
                        }
                        else if (tag.StyleType == ScrStyleType.scCharacterStyle)
                        {
                            // OccursUnder is split on single spaces and matched exactly, so "p q"
                            // allows "p" and "q" but not "q1".
                            List<string> occursUnder = new List<string>(tag.OccursUnder.Split(' '));
                            if (occursUnder.Contains(paraStyle.Marker))
                                markerItems.Add(new MarkerItem(tag));
                        }
                    }

                    break;
                case Modes.NoteCharacter:
                    noteStyle = editorControl.GetNoteStyle();
                    // With no note style at the caret, the list is empty.
                    if (noteStyle == null)
                        return markerItems;
                    foreach (ScrTag tag in ParatextUtils.GetTags(scrText))
                    {
                        if (tag.StyleType == ScrStyleType.scCharacterStyle)
                        {
                            List<string> occursUnder = new List<string>(tag.OccursUnder.Split(' '));
                            if (occursUnder.Contains(noteStyle.Marker))
                                markerItems.Add(new MarkerItem(tag));
                        }
                    }

                    break;
            }

            markerItems.Sort(new MarkerItemComparer());
            // When the caret is inside a character style, the tag for its end marker is put first,
            // ahead of the sorted items.
            charStyle = editorControl.GetCharacterStyle();
            if (charStyle != null)
                markerItems.Insert(0,
                    new MarkerItem(ParatextUtils.MarkerToTag(charStyle.Endmarker, editorControl.ScriptureText)));
            return markerItems;
        }

        private List<MarkerItem> GetParagraphMarkerItems(UsfmEditorControl editorControl)
        {
            List<MarkerItem> markerItems = new List<MarkerItem>();
            foreach (ScrTag allowedTag in GetValidParagraphTags(editorControl))
            {
                markerItems.Add(new MarkerItem(allowedTag));
            }

            markerItems.Sort(new MarkerItemComparer());
            return markerItems;
        }

        private static List<ScrTag> GetPreviousParagraphTags(UsfmEditorControl editorControl)
        {
            List<ScrTag> tagList = new List<ScrTag>(editorControl.GetPreviousTags());
            tagList.Reverse();
            return tagList;
        }

        /// <summary>
        /// Used to calculate the list of valid paragraph markers from the previous paragraph markers.
        /// </summary>
        private static List<ScrTag> GetValidParagraphTags(UsfmEditorControl editorControl)
        {
            // Keeps only the paragraph tags, reverses them and replays them one by one onto
            // paragraphStack.
            List<ScrTag> previousTags = new List<ScrTag>(editorControl.GetPreviousTags());
            previousTags = previousTags.FindAll(delegate (ScrTag test)
            {
                return test.StyleType == ScrStyleType.scParagraphStyle;
            });
            previousTags.Reverse();
            List<ScrTag> paragraphStack = new List<ScrTag>();
            foreach (ScrTag scrTag in previousTags)
            {
                TagValidator.AddParagraphTagToStack(paragraphStack, scrTag);
            }

            List<ScrTag> markerTagsAfterLastParagraphTag = new List<ScrTag>();
            foreach (ScrTag scrTag in ParatextUtils.GetTags(editorControl.ScriptureText))
            {
                if (scrTag.StyleType == ScrStyleType.scParagraphStyle)
                {
                    // Each candidate is tried on a copy, so the real stack stays the same for
                    // every candidate, and the boolean from AddParagraphTagToStack decides whether
                    // the tag is kept.
                    List<ScrTag> cloneStack = new List<ScrTag>(paragraphStack);
                    if (TagValidator.AddParagraphTagToStack(cloneStack, scrTag))
                        markerTagsAfterLastParagraphTag.Add(scrTag);
                }
            }

            return markerTagsAfterLastParagraphTag;
        }

        public class MarkerItemComparer : IComparer<MarkerItem>
        {
            public int Compare(MarkerItem x, MarkerItem y)
            {
                // When both items are basic or both are not, markers are ordered by string
                // CompareTo. Otherwise the basic one comes first: with x basic and y not,
                // false.CompareTo(true) is -1, so x sorts ahead.
                if (x.Basic == y.Basic)
                    return x.Marker.CompareTo(y.Marker);
                return y.Basic.CompareTo(x.Basic);
            }
        }
    }
}
