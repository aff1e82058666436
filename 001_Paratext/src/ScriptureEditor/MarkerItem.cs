/*
 * Holds one dropdown row: the marker, its name, a basic flag taken from "(basic)" in the tag
 * description, and its color and font. Font stays null unless the tag's size is positive.
 */
using System;
using System.Drawing;

namespace Paratext.ScriptureEditor
{
    public class MarkerItem
    {
        public string Marker;
        public string Name;
        public bool Basic;
        public Color ForeColor;
        public Font Font;

        public MarkerItem() { }

        public MarkerItem(ScrTag tag)
        {
            Marker = tag.Marker;
            Name = tag.Name;
            Basic = tag.Description.Contains("(basic)");
            ForeColor = tag.ColorValue;
            if (tag.FontSize > 0)
                Font = new Font(tag.Fontname, tag.FontSize,
                    (tag.Bold ? FontStyle.Bold : 0) | (tag.Italic ? FontStyle.Italic : 0) |
                    (tag.Underline ? FontStyle.Underline : 0));
        }
    }
}
