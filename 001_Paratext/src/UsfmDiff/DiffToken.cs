/*
 * Turns two versions of USFM text into one ordered list of tokens, each tagged as unchanged, added
 * or removed, with a fresh id. Both texts are tokenized, and their text tokens are split into
 * words and single characters. The two lists are compared at Medium level and the result spans are
 * cleaned up and expanded into DiffTokens. Finally, runs of text with the same operation are
 * joined back into single tokens.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Paratext.UsfmDiff
{
	public class DiffToken
	{
		public UsfmToken Token;
		public DiffTokenOps Op;
		/// <summary>
		/// A new GUID for every instance, including each joined token, so ids never repeat within a
		/// list; the XML writer emits them as diffid and closediffid.
		/// </summary>
		public string Id;

		public DiffToken(UsfmToken token, DiffTokenOps op)
		{
			this.Token = token;
			this.Op = op;
			this.Id = Guid.NewGuid().ToString();
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", Op, Token);
		}

		/// <summary>
		/// Creates a List of DiffTokens from the two sets of USFM.
		/// The first set is the "from" (or old) USFM and the second set is the destination (or new) USFM.
		/// Default of MEDIUM DiffernceEngine level was used.
		/// </summary>
		/// <param name="usfm1">The usfm1.</param>
		/// <param name="usfm2">The usfm2.</param>
		/// <returns></returns>
		public static List<DiffToken> DiffUsfm(ScrText scrText, string usfm1, string usfm2)
		{
			List<UsfmToken> src = UsfmToken.Tokenize(scrText, usfm1);
			List<UsfmToken> dst = UsfmToken.Tokenize(scrText, usfm2);
			// Splitting lets the engine match whole words and punctuation: "In the" becomes "In",
			// " " and "the".
			src = SplitUsfmTokens(src);
			dst = SplitUsfmTokens(dst);

			// Run the USFM tokens through the differencing engine
			var diffengine = new DifferenceEngine.DiffEngine();
			diffengine.ProcessDiff(
				new DifferenceEngine.DiffList<UsfmToken>(src),
				new DifferenceEngine.DiffList<UsfmToken>(dst),
				DifferenceEngine.DiffEngineLevel.Medium
			);

			var diffResult = diffengine.DiffReport();
			var dims = new List<DifferenceEngine.DiffResultSpan>(diffResult.Count);
			foreach (DifferenceEngine.DiffResultSpan drslt in diffResult)
			{
				dims.Add(drslt);
			}

			// Remove any single SPACE from REPLACE sections
			var copyDims = new List<DifferenceEngine.DiffResultSpan>(dims.Count);
			// A one-token whitespace NoChange span right after a Replace is folded into the
			// previous span. For example, Replace(2), NoChange(" "), Replace(1) becomes
			// Replace(3), Replace(1) here and Replace(4) after the next pass.
			for (int i = 0; i < dims.Count; i++)
			{
				if (i > 0 &&
					dims[i].Status == DifferenceEngine.DiffResultSpanStatus.NoChange &&
					dims[i - 1].Status == DifferenceEngine.DiffResultSpanStatus.Replace &&
					dims[i].Length == 1 &&
					src[dims[i].SourceIndex].Text != null &&
					src[dims[i].SourceIndex].Text.Trim().Length == 0)
				{
					// Just add to the Length of whatever the previous DiffResultSpan is
					copyDims[copyDims.Count - 1].AddLength(1);
				}
				else
				{
					copyDims.Add(dims[i]);
				}
			}
			dims = copyDims;

			// Combine any adjacent "replace" elements
			copyDims = new List<DifferenceEngine.DiffResultSpan>(dims.Count);
			// Adjacent Replace spans are merged by adding the later span's Length to the earlier
			// one, leaving one span that starts at the first span's source and destination
			// indexes.
			for (int i = 0; i < dims.Count; i++)
			{
				if (i > 0 &&
					dims[i].Status == DifferenceEngine.DiffResultSpanStatus.Replace &&
					dims[i - 1].Status == DifferenceEngine.DiffResultSpanStatus.Replace)
				{
					// Just add to the Length of whatever the previous DiffResultSpan is
					copyDims[copyDims.Count - 1].AddLength(dims[i].Length);
				}
				else
				{
					copyDims.Add(dims[i]);
				}
			}
			dims = copyDims;


			// Convert the DiffResultSpans to the text resulting in DiffTokens
			var tokens = new List<DiffToken>();
			for (int i = 0; i < dims.Count; i++)
			{
				DifferenceEngine.DiffResultSpan span = dims[i];

				// A span whose status is not one of the four cases below adds no tokens.
				switch (span.Status)
				{
					case DifferenceEngine.DiffResultSpanStatus.NoChange:
						for (int s = 0; s < span.Length; s++)
						{
							tokens.Add(new DiffToken(src[span.SourceIndex + s], DiffTokenOps.None));
						}
						break;
					case DifferenceEngine.DiffResultSpanStatus.DeleteSource:
						for (int s = 0; s < span.Length; s++)
						{
							tokens.Add(new DiffToken(src[span.SourceIndex + s], DiffTokenOps.Remove));
						}
						break;
					case DifferenceEngine.DiffResultSpanStatus.AddDestination:
						for (int s = 0; s < span.Length; s++)
						{
							tokens.Add(new DiffToken(dst[span.DestIndex + s], DiffTokenOps.Add));
						}
						break;
					case DifferenceEngine.DiffResultSpanStatus.Replace:
						// Paragraph and footnote markers can appear to move between the replaced
						// sections, so write the replaced source tokens first, then any directly
						// following removed section, then the added destination tokens.
						int src1 = span.SourceIndex;
						int dst1 = span.DestIndex;
						// Removed source tokens
						for (int s = 0; s < span.Length; s++)
						{
							tokens.Add(new DiffToken(src[src1 + s], DiffTokenOps.Remove));
						}
						// Following removed section
						if (i < dims.Count - 1 && dims[i + 1].Status == DifferenceEngine.DiffResultSpanStatus.DeleteSource)
						{
							// There's a from_removed section, so add it's Removed tokens first
							for (int s = 0; s < dims[i + 1].Length; s++)
							{
								tokens.Add(new DiffToken(src[dims[i + 1].SourceIndex + s], DiffTokenOps.Remove));
							}
							i++;// and skip over it for the next loop
						}
						// Added destination tokens
						for (int s = 0; s < span.Length; s++)
						{
							tokens.Add(new DiffToken(dst[dst1 + s], DiffTokenOps.Add));
						}

						break;
				}
			}

			return CombineDiffTokens(tokens);
		}

		/// <summary>
		/// Splits up the UsfmTokens so letters and digits are in their own "word" (which
		/// makes DiffEngine report much nicer)
		/// </summary>
		/// <param name="usfmTokens"></param>
		private static List<UsfmToken> SplitUsfmTokens(List<UsfmToken> usfmTokens)
		{
			// Non-text tokens pass through unchanged. In text, letters and digits build up a word,
			// and every other character becomes a token of its own: "God's love." gives "God",
			// "'", "s", " ", "love" and ".". The new tokens have null markers and data.
			var newUsfmTokens = new List<UsfmToken>();

			foreach (var usfmToken in usfmTokens)
			{
				if (usfmToken.Type != UsfmTokenType.Text)
				{
					newUsfmTokens.Add(usfmToken);
					continue;
				}

				// This is a text element, split it up
				var word = new StringBuilder();
				for (int i = 0; i < usfmToken.Text.Length; i++)
				{
					if (char.IsLetterOrDigit(usfmToken.Text[i]))
					{
						word.Append(usfmToken.Text[i]);
					}
					else
					{
						// Add the word as a separate element
						if (word.Length > 0)
						{
							newUsfmTokens.Add(new UsfmToken(UsfmTokenType.Text, null, word.ToString(), null));
							word = new StringBuilder();
						}
						// Add the non-word as a standalone element
						newUsfmTokens.Add(new UsfmToken(UsfmTokenType.Text, null, usfmToken.Text.Substring(i, 1), null));
					}
				}
				if (word.Length > 0)
				{
					// Add the word as a separate element
					newUsfmTokens.Add(new UsfmToken(UsfmTokenType.Text, null, word.ToString(), null));
				}
			}

			return newUsfmTokens;
		}

		/// <summary>
		/// Combines the text elements of the tokenized diff into a single token for each block
		/// of identical (through the difference engine) text.
		/// </summary>
		/// <param name="diffTokens"></param>
		/// <returns></returns>
		private static List<DiffToken> CombineDiffTokens(List<DiffToken> diffTokens)
		{
			// Joins each run of consecutive Text tokens with the same operation into one new
			// DiffToken: None "In", None " ", None "the" becomes None "In the". A non-text token,
			// or a change of operation, ends the run.
			var newTokens = new List<DiffToken>();
			int i = 0;
			while (i < diffTokens.Count)
			{
				if (diffTokens[i].Token.Type == UsfmTokenType.Text)
				{
					// Combine all the adjacent text elements that have the same changed state
					DiffTokenOps tokenOp = diffTokens[i].Op;
					var sb = new System.Text.StringBuilder();
					// This inner loop advances i itself, so the outer loop moves on only in the
					// non-text branch.
					for (; i < diffTokens.Count; i++)
					{
						if (diffTokens[i].Token.Type != UsfmTokenType.Text ||
							diffTokens[i].Op != tokenOp)
						{
							break;
						}
						sb.Append(diffTokens[i].Token.Text);
					}
					newTokens.Add(new DiffToken(new UsfmToken(UsfmTokenType.Text, null, sb.ToString(), null), tokenOp));
				}
				else
				{
					newTokens.Add(diffTokens[i]);
					i++;
				}
			}

			return newTokens;
		}
	}
}
