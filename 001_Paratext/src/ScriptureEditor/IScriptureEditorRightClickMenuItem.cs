/*
 * An item a host adds to the scripture editor's context menu; it is set up for the editor each
 * time the menu opens.
 */
using System;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
	public interface IScriptureEditorRightClickMenuItem
	{
		void Setup(ScriptureEditorControl scriptureEditor);

		string Text { get; }

		Keys Shortcut { get; }

		bool Enabled { get; }

		void Execute(object sender, EventArgs e);
	}
}
