/*
 * Matches editor elements whose class is exactly removedtext and uses the node value of their
 * second child node as the tooltip.
 */
using System;
using System.Windows.Forms;
using NetLoc;
using onlyconnect;

namespace Paratext.ScriptureEditor
{
	/// <summary>
	/// Shows a tool-tip under the mouse anytime said mouse is idle and over an object
	/// that is considered to be "removed". Specifically, it looks for SPANs with a
	/// CLASS attribute that is "removedtext".
	/// </summary>
	class RemovedTextToolTipEditHandler : ToolTipEditHandler
	{
		public RemovedTextToolTipEditHandler(UsfmEditorControl editorControl)
			: base(editorControl)
		{
		}

		protected override bool IsMatch(IHTMLElement elem)
		{
			return elem.className == "removedtext";
		}

		protected override string GetTipText(IHTMLElement elem)
		{
			// Should look something like:
			//	 <span CLASS='removedtext'>22:30 <S Type="\+w" TagLen="4">\+w </S>has been removed</span>
			// Pull out the text (assume it's the second child node) so we have something like:
			//	 22:30 has been removed
			IHTMLDOMNode hdn = elem as IHTMLDOMNode;
			// Fewer than three child nodes, or a second child without a node value (element nodes
			// have none), gives an empty tip.
			if (hdn.childNodes.length < 3)
				return "";
			hdn = hdn.childNodes.item(1) as IHTMLDOMNode;
			if (hdn == null || hdn.nodeValue == null)
				return "";
			return hdn.nodeValue.ToString();
		}
	}
}
