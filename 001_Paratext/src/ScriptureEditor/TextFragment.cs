/*
 * TextFragment is a piece of text with its offset in a larger text and an arbitrary tag.
 * FindClosestSubstring searches a list of such pieces for the match nearest a given overall
 * offset. It reports the fragment and the index inside it.
 */
namespace Paratext.ScriptureEditor
{
	using System;
	using System.Collections.Generic;

	public class TextFragment
	{
		string text;
		int offset;
		object tag;

		public TextFragment(string text, int offset, object tag)
		{
			this.text = text;
			this.offset = offset;
			this.tag = tag;
		}

		public string Text 
		{
			get{return text;}
			set{text = value;}
		}

		public int Offset 
		{
			get{return offset;}
			set{offset = value;}
		}

		public object Tag 
		{
			get{return tag;}
			set{tag = value;}
		}

		public static bool FindClosestSubstring(
			List<TextFragment> fragments,
			string substring,
			int substringOffset,
			out TextFragment matchFragment,
			out int matchIndex)
		{
			int bestDistance = 0;
			
			matchFragment = null;
			matchIndex = 0;

			foreach(TextFragment fragment in fragments)
			{
				int index;
				int distance;

				// An empty substring matches any position, so the target offset is clamped into
				// each fragment. For a fragment at offset 10 with length 5, a target of 17 gives
				// index 5 and distance 2, while a target of 12 gives index 2 and distance 0.
				if (substring == "")
				{
					if (substringOffset < fragment.Offset)
					{
						index = 0;
						distance = fragment.Offset - substringOffset;
					}
					else if (substringOffset >= (fragment.Offset + fragment.Text.Length))
					{
						index = fragment.Text.Length;
						distance = (substringOffset - (fragment.Offset + fragment.Text.Length));
					}
					else
					{
						distance = 0;
						index = substringOffset - fragment.Offset;
					}

					if (matchFragment == null || distance < bestDistance)
					{
						matchFragment = fragment;
						matchIndex = index;
						bestDistance = distance;
					}
				}
				else
				{
					// Every occurrence is measured, including overlapping ones. Only a strictly
					// smaller distance replaces the best match, so the first of several equally
					// close matches is kept.
					for (int i = 0;
						(i < fragment.Text.Length) && (index = fragment.Text.IndexOf(substring, i)) != -1;
						i = index + 1)
					{

						distance = Math.Abs((index + fragment.Offset) - substringOffset);
						if (matchFragment == null || distance < bestDistance)
						{
							matchFragment = fragment;
							matchIndex = index;
							bestDistance = distance;
						}
					}
				}
			}
			return matchFragment != null;
		}

		public override string ToString()
		{
			return "/" + Offset.ToString() + "/" + Text + "/";
		}
	}
}
