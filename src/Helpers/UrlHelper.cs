using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Wellenix.Helpers
{
    public static class UrlHelper
    {
        public static string CleanForUrl(string urlPart)
        {
            // Lowercased first, so the table only needs lowercase letters.
            var returnedValue = new StringBuilder(urlPart.ToLower());

            foreach (var replacePair in GetReplacements())
            {
                returnedValue.Replace(replacePair.Key, replacePair.Value);
            }
            urlPart = returnedValue.ToString();

            // Trailing dots are removed. Dots elsewhere are kept.
            if (urlPart.EndsWith("."))
                urlPart = urlPart.TrimEnd('.');
            // Removing symbols can leave runs of hyphens. For example, "Søren & Co." becomes
            // "soeren--co." and ends as "soeren-co".
            return Regex.Replace(urlPart, "\\-{2,}", "-");
        }


        /// <summary>
        /// Letters are transliterated, a space becomes a hyphen and reserved or currency symbols
        /// are dropped. A new table is built on every call.
        /// </summary>
        private static IDictionary<string, string> GetReplacements()
        {
            IDictionary<string, string> replacements = new Dictionary<string, string>();
            replacements.Add("ø", "oe");
            replacements.Add("æ", "ae");
            replacements.Add("å", "a");
            replacements.Add("ö", "o");
            replacements.Add("ä", "a");
            replacements.Add("ü", "u");
            replacements.Add("ß", "ss");
            replacements.Add(" ", "-");
            replacements.Add("\"", "");
            replacements.Add("&", "");
            replacements.Add("?", "");
            replacements.Add("%", "");
            replacements.Add(":", "");
            replacements.Add("<", "");
            replacements.Add(">", "");
            replacements.Add("/", "");
            replacements.Add("+", "");
            replacements.Add("*", "");
            replacements.Add("{", "");
            replacements.Add("}", "");
            replacements.Add("#", "");
            replacements.Add(@"\", "");
            replacements.Add("¢", "");
            replacements.Add("£", "");
            replacements.Add("¥", "");
            replacements.Add("€", "");
            replacements.Add("§", "");
            replacements.Add("©", "");
            replacements.Add("®", "");
            replacements.Add("™", "");
            return replacements;
        }
    }
}
