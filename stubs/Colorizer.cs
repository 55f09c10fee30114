// Stand-in for ColorizerLibrary, a code colouring library that no registry serves: members the
// Results window calls.
namespace ColorizerLibrary
{
    public class CodeColorizer
    {
    }
}

namespace ColorizerLibrary.Config
{
    public class DOMConfigurator
    {
        public static ColorizerLibrary.CodeColorizer Configure() { return new ColorizerLibrary.CodeColorizer(); }
    }
}

namespace ColorizerLibrary.Control
{
    public class TextColorizerControl
    {
        public ColorizerLibrary.CodeColorizer SyntaxEngine;
        public string text = "";
        public void ProcessAndHighlightText(string sText) { text = sText; }
        public void Highlight(string sPhrase, string sColor) { }
    }
}
