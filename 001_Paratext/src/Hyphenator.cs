/*
 * Inserts soft hyphens into words of marked-up scripture text using a per-project word list.
 * AddWordsFromFile reads hyphenatedWords.txt from the project directory. AddWords parses its
 * setting lines and word lines into a dictionary that maps each plain word to its output form,
 * plus a table of which paragraph markers allow hyphenation. Hyphenate then splits book or verse
 * text around markers and replaces listed words only in text that follows markers flagged true. If
 * no words were loaded, Hyphenate returns the text unchanged.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Paratext
{
	public class Hyphenator
	{
		string wordPattern;
		/// <summary>
		/// Filled from a WordPattern line. When it is non-empty, it replaces wordPattern at each
		/// Hyphenate call, overriding the WordPattern property.
		/// </summary>
		string wordPatternSupplied="";
		string markerPattern;
		
		//this may be the same as soft hyphen in Paratext as it is now
		// but create a differential AddWord processing, 
		// so changing the soft hyphen processing is easier.
		string softHyphen;
		string softHyphenOut;
		string hardHyphen;
		
		/// <summary>
		/// Keys include the leading backslash, because that is how markerPattern captures markers.
		/// </summary>
		Dictionary<string,bool> hyphenatedMarkers = new Dictionary<string,bool>();
		string defaultParagraphMarkers = //From versification sheet
			"b c ca cd cl cls cp d h h1 h2 h3 ib id ide iex im imi imq imt imt1 imt2 imt3 imt4 imte " 
			+ "io1 io2 io3 io4 iot ip ipi ipq ipr iq iq1 iq2 iq3 is is1 is2 li li1 li2 li3 li4 lit "
			+ "m mi mr ms ms1 ms2 mt mt1 mt2 mt3 mt4 mte mte1 mte2 nb p pb pc ph ph1 ph2 ph3 phi "
			+ "pi pi1 pi2 pi3 pm pmc pmo pmr pr ps psi q q1 q2 q3 qa qc qm qm qm1 qm2 qm3 qr r rem "
			+ "restore s s1 s2 s3 s4 sp tr";
		/// <summary>
		/// Loaded before the file is read. A HyphenatedMarkers line in the file clears this list
		/// and replaces it.
		/// </summary>
		string defaultHyphenatedMarkers =
			"cd iex im imi imq ip ipi ipq ipr m mi nb p p1 p2 p3 ph ph1 ph2 ph3 "
			+ "pi pi1 pi2 pi3 pm pmc pmo pmr";
		List<string> hyphMarkers = new List<string>();
		Dictionary<string, string> hyphDict = new Dictionary<string, string>();
		
		public Hyphenator()
		{
			wordPattern = @"(?i)(\w+)"; //selects any word - Unicode aware
			// The capture group makes Regex.Split keep each marker in its result, at odd indexes.
			markerPattern = @"(\\[^\s*]+)"; //selects any marker and must be provided by the requestor.
			softHyphen = "\u00AD"; //what Paratext replaced soft hyphen with 
			softHyphenOut = "\u00AD"; //what Paratext replaced soft hyphen with 
			hardHyphen = "-"; //must be a hyphen over minus sign
		}
		
		public Hyphenator(string wordPattern, string markerPattern, string softHyphen, string softHyphenOut, string hardHyphen)
		{
			this.wordPattern = wordPattern;
			this.markerPattern = markerPattern;
			this.softHyphen = softHyphen;
			this.softHyphenOut = softHyphenOut;
			this.hardHyphen = hardHyphen;	
		}
		
		public bool AddWordsFromFile(ScrText scrText)
		{
			return AddWordsFromFile(scrText, softHyphenOut, ParatextUtils.GetParagraphMarkers(scrText));
		}
		
		/// <summary>
		/// Shows a warning and returns false if the file cannot be opened. The softHyphenOut
		/// parameter, not the field, becomes the initial output form passed to AddWords.
		/// </summary>
		public bool AddWordsFromFile(ScrText scrText, string softHyphenOut, List<string> paragraphMarkers)
		{
			string hyphenatedWordsFile = "";
			try
			{
				 //Find the hyphenated words file. It is assumed to be in the directory containing the scripture files.
				
				using (StreamReader r = File.OpenText(Path.Combine(scrText.Directory, "hyphenatedWords.txt")))
					hyphenatedWordsFile= r.ReadToEnd();
			}
			catch (Exception e)
			{
				MessageBox.Show(NetLoc.Localizer.Str("Problem opening hyphenated words file: ") + "\n" + e.Message,
					NetLoc.Localizer.Str("Hyphenation Disabled"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			AddWords(hyphenatedWordsFile, softHyphenOut, paragraphMarkers);
			return true;
		}
			
		/// <summary>
		/// Add the words from the contents of a hyphenated words file.
		/// Soft hyphens should be encoded within words as the region where a line break can occur.
		/// 
		/// </summary>
		
		private void AddWords(string hyphenatedWordsFile, string softHyphenOut, List<string> paragraphMarkers)
		{
			hyphenatedWordsFile = hyphenatedWordsFile.TrimStart("\uFEFF".ToCharArray()); //check if file has BOM
			hyphMarkers.AddRange(defaultHyphenatedMarkers.Split(" \r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			SetHyphenatedMarkers(hyphMarkers, paragraphMarkers);
			// CR and LF are both separators, and empty entries are dropped, so blank lines never
			// reach the loop.
			string[] hyphenatedWords = hyphenatedWordsFile.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			Match m = null;
			string key ="";
			string value ="";
			
			foreach (string s in hyphenatedWords)
			{
				// Each setting line takes a quoted value with no whitespace and affects only the
				// word lines after it. For example, a SoftHyphen line must come before the words
				// written with that hyphen.
				m = Regex.Match(s, "(?i)\\s*SoftHyphen\\s*=\\s*\"(\\S+)\"");
				if (m.Success)
				{
					softHyphen =  m.Groups[1].Value;
					continue;
				}
				
				m = Regex.Match(s, "(?i)\\s*SoftHyphenOut\\s*=\\s*\\u0022(\\S+)\\u0022");
				if (m.Success)
				{
					softHyphenOut =  m.Groups[1].Value;
					continue;
				}

				m = Regex.Match(s, "(?i)\\s*HardHyphen\\s*=\\s*\\u0022(\\S+)\\u0022");
				if (m.Success)
				{
					hardHyphen =  m.Groups[1].Value;
					continue;
				}
				
				// Replaces the allowed marker list with the quoted value, each backslash read as a
				// separator, and recomputes every paragraph marker's flag.
				m = Regex.Match(s, "(?i)\\s*HyphenatedMarkers\\s*=\\s*\\u0022(\\S+)\\u0022");
				if (m.Success)
				{
					hyphMarkers.Clear();
					string hm = m.Groups[1].ToString();
					hm = hm.Replace("\\", " ");
					hyphMarkers.AddRange(hm.Split(" \r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
					SetHyphenatedMarkers(hyphMarkers, paragraphMarkers);
					continue;
				}
				
				//get the specified wordPattern if supplied --- this action must be followed by one that uses wordPattern
				m = Regex.Match(s, "(?i)\\s*WordPattern\\s*=\\s*\\u0022(\\S+)\\u0022");
				MatchEvaluator meval = new MatchEvaluator(UndoEscape);
				if (m.Success)
				{
					wordPatternSupplied =  m.Groups[1].Value;
					string test = "A";
					Convert.ToChar(test);
					//hackHack for 4-digit hex - should find more general solution
					wordPatternSupplied = Regex.Replace(wordPatternSupplied, @"\\u....", meval);
					continue;
				}
				
				if (s == "") //skip blank lines
				{
					continue;
				}
				
				char firstChar = s[0];
				//skip any comment lines (start with #)
				if (firstChar.ToString() == "#")
				{
					continue;
				}
				//split lines at the hyphen
				string sTrim = s.Trim(); //trim whitespace from ends of string.
				if (s[0].ToString() == "*")   //use asterisk at the beginning as a way to "erase" the entry.
				{
					sTrim = s.Substring(1);
				}
				// With softHyphen "=", the line "ex=am=ple" gives key "example" and value "ex",
				// softHyphenOut, "am", softHyphenOut, "ple". A later line with the same key
				// overwrites the earlier one.
				key = sTrim.Replace(softHyphen, "");
				value = sTrim.Replace(softHyphen, softHyphenOut);
				
				hyphDict[key] = value; //catching was masking interference from alternate interpretations (e.g. cleaved quotes)
			}
		}
		
		private string UndoEscape(Match m)
		{
			string val = "";
			try
			{
				int ix = int.Parse(m.Value.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
				val = Convert.ToChar(ix).ToString();
			}
			catch
			{
				MessageBox.Show(NetLoc.Localizer.Str("Invalid hex value used in the expression for WordPattern."),
					NetLoc.Localizer.Str("Hyphenation Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				val = "ZZZZ";
			}
			return val;
		}
		
			
		private void SetHyphenatedMarkers(List<string> hyphMarkers, List<string> paragraphMarkers)
		{
			// When the list is empty, the defaults are added to the caller's own list.
			if (paragraphMarkers.Count == 0) //If there are no paragraph markers setting for the book, use our defaults.
			{
				paragraphMarkers.AddRange(defaultParagraphMarkers.Split(" \r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			}
			
			// Each paragraph marker is flagged true if it is in hyphMarkers, else false. Markers
			// in hyphMarkers that are not paragraph markers get no entry.
			foreach (string s in paragraphMarkers)
			{
				if (hyphMarkers.Contains(s)) //build up the allowable hyphenated markers string
				{
					hyphenatedMarkers["\\"+s] = true;
				}
				else  //this being here allows the hyphenated words file to override the setting in generic versification.
				{
					hyphenatedMarkers["\\" + s] = false;
				}
			}
		}
		
		public string Hyphenate(ScrText scrText, VerseRef vref, bool mappedText)
		{
			string s;
			if (mappedText) //read the print draft copy of the book
			{
				// Reads a draft copy: "D:\proj\GEN.SFM" becomes
				// "D:\proj\PrintDraft\GEN-draft.SFM", and "/proj/GEN.SFM" "/proj/PrintDraft/GEN-draft.SFM".
				// Only paths starting with a drive letter from C to Z, or with "/", are rewritten.
				s = File.ReadAllText(Regex.Replace(scrText.FileName(vref.BookNum), @"^([C-Z]:\\.*?|/.*?)([^\\/]+)(\.\w+)$", "$1PrintDraft" + Path.DirectorySeparatorChar + "$2-draft$3"));
			}
			else //verse reference format
			{
				s = scrText.GetText(vref, false, true);
			}
			
			//hyphDict might be empty if AddWords isn't called.  
			if (hyphDict.Count == 0) //No words to hyphenate
			{
				return s;
			}
			
			if (wordPatternSupplied != "")
			{
				wordPattern = wordPatternSupplied;
			}
				
			// A marker missing from the table leaves this flag as it was, so character markers
			// keep the setting of the paragraph they sit in. Text before the first marker is never
			// hyphenated.
			bool allowHyphenation = false; //if the marker is not allowed to hyphenate, look at the the text
			
			string[] sSplit = Regex.Split(s, markerPattern); //puts markers into the array
			string marker = "";

			// Even indexes hold text and odd ones hold markers. For example, "\p Hi \nd Lord"
			// splits into "", "\p", " Hi ", "\nd", " Lord".
			for (int i = 0; i < sSplit.Length; i+=2)
			{
				//we want to see if the preceding item was a marker, and if it is one of ones we're looking for. If is not set the flag to hyphenate.
				if (i>0)
				{
					marker = sSplit[i-1];
					if (hyphenatedMarkers.ContainsKey(marker))
					{
						if (hyphenatedMarkers[marker])
						{
							allowHyphenation = true;
						}
						else
						{
							allowHyphenation = false;
						}
					}
				}
				
				if (allowHyphenation && Regex.Match(sSplit[i],wordPattern).Success)
				{
					sSplit[i] = HyphenateNonMarkerText(sSplit[i], wordPattern);
				}
			}
			return String.Join("", sSplit);
		}

		/// <summary>
		/// The capture group in wordPattern puts words at odd indexes. Each word is looked up
		/// exactly with the dictionary's default comparer, and words that are not found are left
		/// unchanged.
		/// </summary>
		private string HyphenateNonMarkerText(string text, string wordPattern)
		{
			string[] sSplit = Regex.Split(text, wordPattern);
			for (int i= 1; i < sSplit.Length; i+=2)
			{
				if (hyphDict.ContainsKey(sSplit[i]))
				{	
					sSplit[i] = hyphDict[sSplit[i]];
				}
			}
			return String.Join("", sSplit);
		}
		
		public string WordPattern
		{
			get
			{
				return wordPattern;
			}
			set
			{
				wordPattern = value;
			}
		}
		
		public string MarkerPattern
		{
			get
			{
				return markerPattern;
			}
			set
			{
				markerPattern = value;
			}
		}
		
		public string SoftHyphen
		{
			get
			{
				return softHyphen;
			}
			set
			{
				softHyphen = value;
			}
		}
		
		public string SoftHyphenOut
		{
			get
			{
				return softHyphenOut;
			}
			set
			{
				softHyphenOut = value;
			}
		}
		
		public string HardHyphen
		{
			get
			{
				return hardHyphen;
			}
			set
			{
				hardHyphen = value;
			}
		}
	}
}
