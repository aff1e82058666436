/*
 * Checks whether a paragraph marker may open at the current point of a stack of open paragraphs,
 * and updates that stack when it may.
 */
using System;
using System.Collections.Generic;
using Paratext.Properties;
using NetLoc;
using System.Windows.Forms;

namespace Paratext
{
	public class TagValidator
	{
		/// <summary>
		/// Add a paragraph tag to the stack of open paragraphs if it may occur there,
		/// closing any paragraphs it ends
		/// </summary>
		/// <param name="stack"></param>
		/// <param name="tag"></param>
		/// <returns>True if the tag was added to the stack</returns>
		public static bool AddParagraphTagToStack(List<ScrTag> stack, ScrTag tag)
		{
			const char splitchar = ' ';

			// An empty stack accepts any tag without checking OccursUnder.
			if(stack.Count == 0)
			{
				// nothing in the stack yet, no testing needed
				stack.Add(tag);
				return true;
			}

			// Find the most recent paragraph this tag can occur within:
			for(int stackpos = stack.Count - 1; stackpos >= 0; stackpos--)
			{
				// OccursUnder is split on single spaces and must contain the parent's marker
				// exactly.
				if(Array.IndexOf(tag.OccursUnder.Split(splitchar), stack[stackpos].Marker) != -1)
				{
					// This tag is valid in this context; let's check the ranks of the
					// new tag vs. the tag we would nest directly under:
					if(stack.Count - 1 == stackpos || tag.Rank == 0 || stack[stackpos + 1].Rank <= tag.Rank)
					{
						// The new paragraph is valid in this context, according to the rank rules,
						// so we will add it.  Also, it should close all of these earlier paragraphs:
						if(stack.Count - 1 > stackpos)
							stack.RemoveRange(stackpos + 1, stack.Count - stackpos - 1);
						stack.Add(tag);
						return true;
					}
				}
			}
			// fell out of the paragraph stack: not OK
			return false;
		}
	}
}
