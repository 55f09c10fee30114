// Stand-in for ColorizerLibrary, a code colouring library that no registry serves: members the
// Results window calls. DOMConfigurator.Configure() gives a colourizer that knows sql and cpp;
// TextColorizerControl turns <code lang="..."> blocks into HTML with the code encoded and its
// keywords, comments and strings coloured, then marks phrases in that HTML.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ColorizerLibrary
{
    public class CodeColorizer
    {
        /// <summary>One regex per language, with groups named comment, string and keyword.</summary>
        private readonly Dictionary<string, Regex> languages = new Dictionary<string, Regex>(StringComparer.OrdinalIgnoreCase);

        public void AddLanguage(string sName, string sComment, string sString, string sKeywords, bool bIgnoreCase)
        {
            languages[sName] = new Regex("(?<comment>" + sComment + ")|(?<string>" + sString + @")|(?<keyword>\b(?:" + sKeywords.Replace(' ', '|') + @")\b)",
                bIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>The code as HTML: encoded, with each comment, string and keyword in a coloured span.</summary>
        public string Colorize(string sCode, string sLanguage)
        {
            Regex lang;
            if (!languages.TryGetValue(sLanguage, out lang))
                return WebUtility.HtmlEncode(sCode);
            StringBuilder sb = new StringBuilder();
            int iAt = 0;
            foreach (Match m in lang.Matches(sCode))
            {
                sb.Append(WebUtility.HtmlEncode(sCode.Substring(iAt, m.Index - iAt)));
                string sColor = m.Groups["comment"].Success ? "green" : m.Groups["string"].Success ? "maroon" : "blue";
                sb.Append("<span style=\"color:" + sColor + "\">" + WebUtility.HtmlEncode(m.Value) + "</span>");
                iAt = m.Index + m.Length;
            }
            return sb.Append(WebUtility.HtmlEncode(sCode.Substring(iAt))).ToString();
        }
    }
}

namespace ColorizerLibrary.Config
{
    public class DOMConfigurator
    {
        public static ColorizerLibrary.CodeColorizer Configure()
        {
            ColorizerLibrary.CodeColorizer colorizer = new ColorizerLibrary.CodeColorizer();
            colorizer.AddLanguage("sql", @"--[^\n]*|/\*[\s\S]*?\*/", @"'(?:[^']|'')*'",
                "add all alter and as asc begin between by case cast char check close column commit constraint create cursor " +
                "datetime declare default delete desc distinct drop else end exec execute exists fetch for foreign from " +
                "function go grant group having identity if in index inner insert int into is join key left like " +
                "not null numeric of on open or order outer package primary proc procedure references return returns " +
                "rollback select set table then top transaction trigger union unique update values varchar view where while with", true);
            colorizer.AddLanguage("cpp", @"//[^\n]*|/\*[\s\S]*?\*/", @"""(?:[^""\\\n]|\\.)*""|'(?:[^'\\\n]|\\.)*'",
                "auto bool break case catch char class const continue default delete do double else enum extern false float " +
                "for friend goto if inline int long namespace new operator private protected public return short signed " +
                "sizeof static struct switch template this throw true try typedef typename union unsigned using virtual " +
                "void volatile while", false);
            return colorizer;
        }
    }
}

namespace ColorizerLibrary.Control
{
    public class TextColorizerControl
    {
        public ColorizerLibrary.CodeColorizer SyntaxEngine;
        /// <summary>The HTML of the latest ProcessAndHighlightText, with Highlight's marks.</summary>
        public string text = "";

        /// <summary>Each &lt;code lang="..."&gt;...&lt;/code&gt; block becomes a &lt;pre&gt; of coloured code.</summary>
        public void ProcessAndHighlightText(string sText)
        {
            text = Regex.Replace(sText, @"<code lang=""(\w+)"">([\s\S]*?)</code>",
                m => "<pre>" + SyntaxEngine.Colorize(m.Groups[2].Value, m.Groups[1].Value) + "</pre>");
        }

        /// <summary>
        /// Marks each case-insensitive occurrence of the phrase in the text outside tags with a
        /// background colour; an occurrence that crosses tags is marked piece by piece.
        /// </summary>
        public void Highlight(string sPhrase, string sColor)
        {
            if (string.IsNullOrEmpty(sPhrase))
                return;
            // The visible text, each character with its span [start, end) in text.
            StringBuilder sbVisible = new StringBuilder();
            List<int> starts = new List<int>(), ends = new List<int>();
            foreach (Match m in Regex.Matches(text, @"<[^>]*>|&#?\w+;|[^<&]+|[<&]"))
            {
                if (m.Value[0] == '<' && m.Length > 1)
                    continue;
                bool bEntity = m.Value[0] == '&' && m.Length > 1;
                string sChars = bEntity ? WebUtility.HtmlDecode(m.Value) : m.Value;
                for (int j = 0; j < sChars.Length; j++)
                {
                    sbVisible.Append(sChars[j]);
                    starts.Add(bEntity ? m.Index : m.Index + j);
                    ends.Add(bEntity ? m.Index + m.Length : m.Index + j + 1);
                }
            }
            string sVisible = sbVisible.ToString();
            List<int[]> pieces = new List<int[]>();
            for (int i = sVisible.IndexOf(sPhrase, StringComparison.OrdinalIgnoreCase); i >= 0; i = sVisible.IndexOf(sPhrase, i + sPhrase.Length, StringComparison.OrdinalIgnoreCase))
            {
                for (int k = i; k < i + sPhrase.Length; k++)
                {
                    if (k > i && starts[k] == ends[k - 1])
                        pieces[pieces.Count - 1][1] = ends[k];
                    else
                        pieces.Add(new int[] { starts[k], ends[k] });
                }
            }
            for (int p = pieces.Count - 1; p >= 0; p--)
            {
                text = text.Insert(pieces[p][1], "</span>");
                text = text.Insert(pieces[p][0], "<span style=\"background-color:" + sColor + "\">");
            }
        }
    }
}
