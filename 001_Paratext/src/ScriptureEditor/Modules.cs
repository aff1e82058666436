/*
 * The modules that extend the program's forms. This program loads none, so a form that announces
 * itself is seen by no module.
 */
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
	public static class Modules
	{
		public static void FormCreated(Form form)
		{
		}
	}
}
