/*
 * Builds text by appending named template chunks with {name} placeholders filled from a variable
 * table. The constructor splits the template once; callers set variables, call Output for each
 * chunk in the order wanted, and read the accumulated text with ToString. Clear allows reuse with
 * the same template and variables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Paratext
{
    // Utility for building up HTML based on a template;
    // The template is divided into chunks labeled =x= (with spaces before and after allowed) where x is an identifier
    // Also in the template are variables such as {name} which will be replaced by a specified value
    // Variables values are lookup up in a dictionary
    public class HTMLBuilder
    {
        private string[] templateParts;
        private string template;
        private Dictionary<string, string> variables = new Dictionary<string, string>();
        private StringBuilder result = new StringBuilder();

        // ctor must include the whole template
        public HTMLBuilder(string template)
        {
            this.template = template;
            // The capturing group keeps each marker, so odd indexes hold markers and the next even
            // index holds that chunk's text; e.g. "=h=<p>{t}</p>=f=end" splits into "", "=h=",
            // "<p>{t}</p>", "=f=", "end". Text before the first marker is never output, \w allows
            // only single-character ids, and whitespace right after a marker is dropped.
            templateParts = Regex.Split(template, @"(=\w=\s*)");
        }

        // Output a chunk by id, substituting vars in the chunk
        public void Output(string id)
        {
            int i = 1;
            for (; i < templateParts.Length; i+=2)
                if (templateParts[i].Substring(1, 1) == id)
                    break;
            if (i >= templateParts.Length)
            {
                // A missing chunk appends a visible marker instead of throwing.
                result.Append("MISSING CHUNK =" + id + "=!!!!\n");
                return;
            }
            // Odd indexes are again placeholders; with t set to "x", "<p>{t}</p>" becomes
            // "<p>x</p>".
            string[] chunkParts = Regex.Split(templateParts[i + 1], @"(\{\w+\})");
            // look up vars
            for (i = 1; i < chunkParts.Length; i+=2)
            {
                string var = chunkParts[i].Substring(1, chunkParts[i].Length - 2);     // skip braces
                string newVal = null;
                variables.TryGetValue(var, out newVal);
                // Names never set and names set to null both produce a visible marker.
                if (newVal == null)
                    newVal = "MISSSING " + var + "!!!!";
                chunkParts[i] = newVal;
            }
            result.Append(string.Join("", chunkParts));
        }

        // Return the generated string
        public override string ToString()
        {
            return result.ToString();
        }

        // Set a variable for lookup
        public void SetVar(string variableName, string variableValue)
        {
            // Stored as given, without escaping, replacing any earlier value.
            variables[variableName] = variableValue;
        }

        // Set a variable to a value that can contain HTML ie. SetVarAsHTML("my_variable", "<b>Bold</b> text <i>&</i> more")
        // will become value "&lt;b&gt;Bold&lt;/b&gt; text &lt;i&gt;&amp;&lt;/i&gt; more".
        public void SetVarAsHTML(string variableName, string value)
        {
            if (value == null)
            {
                variables[variableName] = "";
            }
            else variables[variableName] = EscapeSpecialCharacters(value);
        }

        public static string EscapeSpecialCharacters(string value)
        {
            // & is replaced first so the ampersands in the entities added next are not escaped
            // again.
            value = value.Replace("&", "&amp;");
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            return value;
        }

        // Add variables from another dictionary with the same convention
        public void SetDictionary(Dictionary<string, string> varDictionary)
        {
            foreach (string key in varDictionary.Keys)
                variables[key] = varDictionary[key];
        }

        // Clear all accumulated content
        public void Clear()
        {
            // Only the output is reset; the template and variables are kept.
            result = new StringBuilder();
        }

        // Append literal text
        public void Append(string text)
        {
            result.Append(text);
        }
    }
}
