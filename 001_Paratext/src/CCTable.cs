/*
 * Runs a CC change table (a project's mapin.cct or mapout.cct) over raw bytes. The table is read
 * as bytes, one rule a line: a left side, ">", and a right side, each made of quoted strings
 * ("..." or '...', taken byte for byte) and byte codes (d65 decimal, x41 hex) written one after
 * another; an empty right side deletes what the left side matched. The word c starts a comment
 * that runs to the end of the line, and blank lines are skipped. Run walks the input from left to
 * right: at each position the rule with the longest matching left side wins (the earlier rule on a
 * tie), its right side is written out, and the walk goes on after the matched bytes; a byte that
 * no rule matches is copied. Only this plain form is read: groups, stores, switches and any other
 * command make the constructor throw FormatException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Paratext
{
	/// <summary>
	/// A CC change table of literal-to-literal rules, applied to bytes.
	/// </summary>
	public class CCTable
	{
		/// <summary>
		/// Rules (left side, right side) by the first byte of their left side, longest left side
		/// first and in file order among equal lengths.
		/// </summary>
		private List<KeyValuePair<byte[], byte[]>>[] rulesByFirstByte = new List<KeyValuePair<byte[], byte[]>>[256];

		/// <summary>Reads the table; throws FormatException on a line it cannot read.</summary>
		public CCTable(string cctPath)
		{
			byte[] table = File.ReadAllBytes(cctPath);
			int lineStart = 0;
			int lineNumber = 0;
			while (lineStart < table.Length)
			{
				int lineEnd = Array.IndexOf(table, (byte)'\n', lineStart);
				if (lineEnd < 0)
					lineEnd = table.Length;
				lineNumber++;
				ReadRule(table, lineStart, lineEnd, cctPath, lineNumber);
				lineStart = lineEnd + 1;
			}
		}

		/// <summary>Returns the input with the table's changes made.</summary>
		public byte[] Run(byte[] input)
		{
			MemoryStream output = new MemoryStream(input.Length);
			int pos = 0;
			while (pos < input.Length)
			{
				byte[] replacement = null;
				int matchLength = 0;
				List<KeyValuePair<byte[], byte[]>> rules = rulesByFirstByte[input[pos]];
				if (rules != null)
				{
					foreach (KeyValuePair<byte[], byte[]> rule in rules)
					{
						if (Matches(rule.Key, input, pos))
						{
							replacement = rule.Value;
							matchLength = rule.Key.Length;
							break;
						}
					}
				}
				if (replacement == null)
				{
					output.WriteByte(input[pos]);
					pos++;
				}
				else
				{
					output.Write(replacement, 0, replacement.Length);
					pos += matchLength;
				}
			}
			return output.ToArray();
		}

		private static bool Matches(byte[] match, byte[] input, int pos)
		{
			if (pos + match.Length > input.Length)
				return false;
			for (int i = 0; i < match.Length; i++)
				if (input[pos + i] != match[i])
					return false;
			return true;
		}

		/// <summary>
		/// Reads the line table[start..end) and adds its rule, if it has one.
		/// </summary>
		private void ReadRule(byte[] table, int start, int end, string cctPath, int lineNumber)
		{
			List<byte> left = new List<byte>();
			List<byte> right = new List<byte>();
			List<byte> side = left;
			bool anyElement = false;
			int arrows = 0;
			int pos = start;
			while (pos < end)
			{
				byte b = table[pos];
				if (b == ' ' || b == '\t' || b == '\r')
				{
					pos++;
				}
				else if (b == '"' || b == '\'')
				{
					int close = Array.IndexOf(table, b, pos + 1, end - pos - 1);
					if (close < 0)
						throw BadLine(cctPath, lineNumber, "a quoted string is not closed");
					for (int i = pos + 1; i < close; i++)
						side.Add(table[i]);
					anyElement = true;
					pos = close + 1;
				}
				else if (b == '>')
				{
					arrows++;
					side = right;
					pos++;
				}
				else
				{
					int wordStart = pos;
					while (pos < end && table[pos] != ' ' && table[pos] != '\t' && table[pos] != '\r'
						&& table[pos] != '"' && table[pos] != '\'' && table[pos] != '>')
						pos++;
					string word = Encoding.ASCII.GetString(table, wordStart, pos - wordStart);
					if (word == "c")
						break;
					byte code;
					if (word[0] == 'd' && byte.TryParse(word.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code))
						side.Add(code);
					else if (word[0] == 'x' && byte.TryParse(word.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						side.Add(code);
					else
						throw BadLine(cctPath, lineNumber, "\"" + word + "\" is not supported");
					anyElement = true;
				}
			}
			if (arrows == 0 && !anyElement)
				return;
			if (arrows != 1 || left.Count == 0)
				throw BadLine(cctPath, lineNumber, "a rule is one left side, \">\", and one right side");
			AddRule(left.ToArray(), right.ToArray());
		}

		private void AddRule(byte[] match, byte[] replacement)
		{
			List<KeyValuePair<byte[], byte[]>> rules = rulesByFirstByte[match[0]];
			if (rules == null)
			{
				rules = new List<KeyValuePair<byte[], byte[]>>();
				rulesByFirstByte[match[0]] = rules;
			}
			int i = 0;
			while (i < rules.Count && rules[i].Key.Length >= match.Length)
				i++;
			rules.Insert(i, new KeyValuePair<byte[], byte[]>(match, replacement));
		}

		private static FormatException BadLine(string cctPath, int lineNumber, string problem)
		{
			return new FormatException(string.Format("{0}, line {1}: {2}", cctPath, lineNumber, problem));
		}
	}
}
