/*
 * Generates a CSS stylesheet as text from a project's formatting markers. CreateCSS first writes a
 * base .usfm rule with the project's default font, zoomed size and, for right-to-left projects,
 * the text direction. It then walks the project's tags by index and writes one .usfm_ rule per
 * tag, skipping end and note-content styles. FormatScaledInt converts indents and margins from
 * thousandths of an inch into zoomed inch values. Nothing is kept between calls.
 */
using System.Text;
using System.Globalization;
using System.Drawing;

using Paratext;
using ScrStyleType = Paratext.ScrStyleType;
using UsfmTag = Paratext.ScrTag;
using ScrJustificationType = Paratext.ScrJustificationType;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Keeps no fields, so one instance can build stylesheets for any number of projects and zoom
    /// levels.
    /// </summary>
    internal class CSSCreator
    {
        /// <summary>
        /// Reads only scrText and zoom; a zoom of 1.0 leaves every point, percent and inch value as
        /// the tag defines it.
        /// </summary>
        public string CreateCSS(ScrText scrText, double zoom)
        {
            var cssBuilder = new StringBuilder();
            // Read once and used for every tag, so left and right justification and margins are
            // all mirrored the same way.
            bool isRTL = scrText.LanguageEngine.RightToLeft;

            // .usfm is the base class for all usfm tags
            cssBuilder.AppendLine(".usfm {");
            cssBuilder.AppendFormat(" font-family:\"{0}\";\n", scrText.DefaultFont);
            // InvariantCulture keeps a dot as the decimal separator, because a comma from some
            // locales would make the CSS value invalid.
            cssBuilder.AppendFormat(CultureInfo.InvariantCulture, " font-size:{0}pt;\n", scrText.DefaultFontSize * zoom);
            if (isRTL)
                cssBuilder.AppendLine("direction: rtl;");
            cssBuilder.AppendLine("}");


            int styleNum = 0;
            // NthTag is asked for indexes 0, 1, 2 and so on, and the loop ends at the first index
            // that returns null.
            for (UsfmTag tag = scrText.NthTag(styleNum); tag != null; tag = scrText.NthTag(++styleNum))
            {
                // ignore this case: these are the end tags
                if (tag.StyleType == ScrStyleType.scEndStyle)
                    continue;

                // ignore this case
                if (tag.StyleType == ScrStyleType.scNoteContent)
                    continue;

                // When XMLTag is empty the marker names the class, so each tag gets exactly one
                // selector.
                cssBuilder.AppendFormat(".usfm_{0} {{ \n", tag.XMLTag.Length > 0 ? tag.XMLTag : tag.Marker);

                if (tag.Bold)
                    cssBuilder.AppendLine(" font-weight:bold;");

                if (tag.ColorValue != Color.Black) /* default paratext color */
                    cssBuilder.AppendFormat(" color:{0};\n", ColorTranslator.ToHtml(tag.ColorValue));

                // FormatScaledInt turns the stored thousandths of an inch into zoomed inches.
                if (tag.FirstLineIndent != 0) /* need to convert paratext unit (1000ths of an inch) to inches */
                    cssBuilder.AppendFormat(" text-indent:{0}in;\n", FormatScaledInt(tag.FirstLineIndent, zoom));

                if (tag.Fontname.Length > 0)
                    cssBuilder.AppendFormat(" font-family:\"{0}\";\n", tag.Fontname);

                // A size of 12 maps to 100%, and the zoom factor then multiplies that percentage.
                if (tag.FontSize > 0) /* paratext fonts are in units of 12pt, convert to a percent */
                    cssBuilder.AppendFormat(CultureInfo.InvariantCulture, " font-size:{0}%;\n", tag.FontSize * 100 / 12 * zoom);

                if (tag.SmallCaps)
                    cssBuilder.AppendLine(" font-variant: small-caps;");

                if (tag.Italic)
                    cssBuilder.AppendLine(" font-style:italic;");

                // Justification types other than these four add no text-align, so the element
                // keeps its inherited alignment.
                switch (tag.JustificationType)
                {
                    // For right-to-left text the sides are swapped, so scLeft becomes
                    // text-align:right and stays on the reading-start side.
                    case ScrJustificationType.scLeft:
                        if (!isRTL)
                            cssBuilder.AppendLine(" text-align:left;");
                        else
                            cssBuilder.AppendLine(" text-align:right;");
                        break;
                    case ScrJustificationType.scRight:
                        if (!isRTL)
                            cssBuilder.AppendLine(" text-align:right;");
                        else
                            cssBuilder.AppendLine(" text-align:left;");
                        break;
                    case ScrJustificationType.scCenter:
                        cssBuilder.AppendLine(" text-align:center;");
                        break;
                    case ScrJustificationType.scBoth:
                        cssBuilder.AppendLine(" text-align:justify;");
                        break;
                }



                // Left and right margins are mirrored in the same way as justification, so the
                // indent stays on the reading-start side in right-to-left text.
                if (tag.LeftMargin > 0)
                {
                    if (!isRTL)
                        cssBuilder.AppendFormat(" margin-left:{0}in;\n", FormatScaledInt(tag.LeftMargin, zoom));
                    else
                        cssBuilder.AppendFormat(" margin-right:{0}in;\n", FormatScaledInt(tag.LeftMargin, zoom));
                }

                switch (tag.LineSpacing)
                {
                    case 0: //Leave this case as normal space
                        break;
                    case 1:
                        cssBuilder.AppendLine(" line-height:1.5;");
                        break;
                    case 2:
                        cssBuilder.AppendLine(" line-height:2;");
                        break;
                    default: //Case is 3 or greater, leave as normal space also
                        break;
                }

                if (tag.RightMargin > 0)
                {
                    if (!isRTL)
                        cssBuilder.AppendFormat(" margin-right:{0}in;\n", FormatScaledInt(tag.RightMargin, zoom));
                    else
                        cssBuilder.AppendFormat(" margin-left:{0}in;\n", FormatScaledInt(tag.RightMargin, zoom));
                }

                if (tag.SpaceAfter > 0)
                    cssBuilder.AppendFormat(CultureInfo.InvariantCulture, " margin-bottom:{0}pt;\n", tag.SpaceAfter * zoom);

                if (tag.SpaceBefore > 0)
                    cssBuilder.AppendFormat(CultureInfo.InvariantCulture, " margin-top:{0}pt;\n", tag.SpaceBefore * zoom);

                if (tag.Subscript)
                {
                    // These are written after the earlier font-size and line-height, and in CSS a
                    // later declaration in the same rule wins, so 0.66em and zero line height
                    // override them.
                    cssBuilder.AppendLine(" line-height: 0;");
                    cssBuilder.AppendLine(" vertical-align: text-bottom;");
                    cssBuilder.AppendLine(" font-size: 0.66em;");
                }

                if (tag.Superscript)
                {
                    cssBuilder.AppendLine(" line-height: 0;");
                    cssBuilder.AppendLine(" vertical-align: text-top;");
                    cssBuilder.AppendLine(" font-size: 0.66em;");
                }

                if (tag.Underline)
                    cssBuilder.AppendLine(" text-decoration:underline;");

                if (tag.SmallCaps)
                    cssBuilder.AppendLine(" font-variant:smallcaps;");

                cssBuilder.AppendLine("}");
                cssBuilder.AppendLine("");
            }

            return cssBuilder.ToString();
        }

        /// <summary>
        /// Divides by 1000.0 so the division is done in floating point, then rounds to three
        /// decimals. Example: value 1500 at zoom 1.25 gives 1.5 × 1.25 = "1.875".
        /// </summary>
        private string FormatScaledInt(int value, double zoom)
        {
            return ((value / 1000.0) * zoom).ToString("0.000", CultureInfo.InvariantCulture);
        }
    }
}
