/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the default look of new text, as the designer sets it.
 */
using System.Drawing;

namespace onlyconnect
{
    public class ComposeSettings
    {
        public Color BackColor { get; set; }
        public Font DefaultFont { get; set; }
        public bool Enabled { get; set; }
        public Color ForeColor { get; set; }
    }
}
