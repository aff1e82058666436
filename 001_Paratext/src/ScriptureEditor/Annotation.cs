/*
 * A note attached to a stretch of scripture text: shown in a style, optionally with an icon,
 * with a text shown on hovering and an action on a click.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
	public interface Annotation
	{
		string ScrTextName { get; }
		ScriptureSelection ScriptureSelection { get; }
		string Style { get; }
		string Icon { get; }
		string HoverText { get; }

		void Click(int button, bool onIcon, Control control, Point point);
	}
}
