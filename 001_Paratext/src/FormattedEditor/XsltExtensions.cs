/*
 * Functions the views' XSLTs call through the namespace urn:extensions, and the escaping of USFM
 * kept in XHTML comments: a comment may not hold "--", so '&' and '-' are written as "&amp;" and
 * "&#45;" there.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NetLoc;

namespace Paratext.FormattedEditor
{
	public class XsltExtensions
	{
		private static readonly Regex locCall = new Regex(@"ext:Localize\(\s*'([^']*)'\s*,\s*'([^']*)'\s*\)");

		public static string EscapeComment(string text)
		{
			return text.Replace("&", "&amp;").Replace("-", "&#45;");
		}

		public static string UnescapeComment(string text)
		{
			return text.Replace("&#45;", "-").Replace("&amp;", "&");
		}

		/// <summary>The texts the XSLTs localize, as their calls of ext:Localize('key', 'text') name them.</summary>
		public static List<LocKey> FindXsltLocKeys(string[] xsltTexts)
		{
			List<LocKey> keys = new List<LocKey>();
			foreach (string xslt in xsltTexts)
				foreach (Match m in locCall.Matches(xslt))
					keys.Add(new LocKey(m.Groups[1].Value, m.Groups[2].Value));
			return keys;
		}

		/// <summary>The localized text of a key, for the XSLTs.</summary>
		public string Localize(string key, string text)
		{
			return Localizer.Str(text);
		}
	}
}
