using System.Text.RegularExpressions;
using ABBYY.FlexiCapture;

namespace Abbyy.Connectors.Dms.Infrastructure
{
    /// <summary>
    /// Fills each {full field name} placeholder in a text with the text of that field of the
    /// document.
    /// </summary>
    internal class Replacer
    {
        private static readonly Regex Placeholder = new Regex(@"\{([^{}]+)\}");

        private readonly IDocument document;

        public Replacer(IDocument document)
        {
            this.document = document;
        }

        public string Replace(string text)
        {
            return text == null ? null : Placeholder.Replace(text, match => document.Field(match.Groups[1].Value).Text);
        }
    }
}
