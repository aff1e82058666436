/*
 * Marks a span within a text token by offset and length, so that a check can report the substring
 * together with a message and, optionally, a different string to inventory it under.
 */
using Paratext;

namespace GALBEDEX.ScriptureChecks
{
	#region Public class TextTokenSubstring
	/// <summary>
	/// Keeps track of an offset and length within a ITextToken.
	/// </summary>
	public class TextTokenSubstring
	{
		public ITextToken Token;
		public int Offset;
		public int Length;
		/// <summary>
		/// Null means InventoryText falls back to Text; an empty string is returned as it is.
		/// </summary>
		private string inventoryString = null;
		private string message = "";

		/// <summary>Creates a substring of the given token.</summary>
		public TextTokenSubstring(ITextToken token, int offset, int length)
		{
			Token = token;
			Offset = offset;
			Length = length;
		}

		/// <summary>
		/// Returns a value that indicates how to inventory this substring. 
		/// This might be null or empty depending on how we want to inventory things.
		/// If this is set, the substring content is not identical to what's actually in the text.
		/// For example, this could be set to a string representing the Unicode code point to inventory with
		/// the substring being a special symbol that we want to have shown when someone clicks on the inventory item.
		/// </summary>
		public string InventoryText
		{
			get { return inventoryString ?? Text; }
			set { inventoryString = value; }
		}

		/// <summary>Get the substring of our TextToken described by this object.</summary>
		public string Text
		{
			// Offset and Length must lie within Token.Text, or Substring throws
			// ArgumentOutOfRangeException.
			get { return Token.Text.Substring(Offset, Length); }
		}

		/// <summary>The string the check wants to show when this item is selected (e.g. an explanation of why it was flagged)</summary>
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		/// <summary>For debugging</summary>
		public override string ToString()
		{
			string left = Token.Text.Substring(0, Offset);
			string middle = this.Text;
			string right = Token.Text.Substring(Offset + Length);
			// The span is bracketed by two backslashes on each side; for example, token "abcdef"
			// with Offset 2, Length 2 and message "x" gives ab\\cd\\ef x.
			return left + "\\\\" + middle + "\\\\" + right + " " + Message;
		}

	}
	#endregion

}
