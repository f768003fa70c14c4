/*
 * String helpers for the UI. One looks up a resource text by key and falls back to the key itself.
 * One hides most characters of a sensitive value. One scores a match that ignores case and
 * accents, and a plain contains check is built on that score.
 */
using System;
using System.Globalization;
using System.Resources;
using LorbeRel.Teams.Resources;

namespace LorbeRel.Teams.General
{
    public static class Extensions
    {
        public static string TryFindTranslation(this string text)
        {
            return Texts.ResourceManager.GetString(text) ?? text;
        }
        
        /// <summary>
        /// Short strings are handled case by case. Longer ones keep the first two characters and
        /// the last one and put asterisks in between, for example "secret" (length 6) becomes
        /// "se***t".
        /// </summary>
        public static string Mask(this string sensitiveString)
        {
            if (sensitiveString == null)
            {
                return null;
            }

            switch (sensitiveString.Length)
            {
                case 0:
                    return string.Empty;

                case 1:
                    return "*";

                case 2:
                    return sensitiveString[0] + "*";

                case 3:
                    return sensitiveString[0] + "*" + sensitiveString[2];

                default:
                    return sensitiveString.Remove(2, sensitiveString.Length - 3).Insert(2, new String('*', sensitiveString.Length - 3));
            }
        }
        
        /// <summary>
        /// Returns 0 when there is no match, 1 when the match starts inside a word, and 2 when it
        /// starts the string or follows whitespace or punctuation. For example, "nord" in "Berlin
        /// Nord" scores 2 and "erl" scores 1.
        /// </summary>
        public static int SearchScore(this string source, string value)
        {
            int index = CultureInfo.CurrentCulture.CompareInfo.IndexOf(source, value, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
            
            if (index < 0)
                return 0;
            else if (index != 0 && char.IsPunctuation(source, index - 1) == false && char.IsWhiteSpace(source, index - 1) == false)
                return 1;
            else
                return 2;
        }

        public static bool ContainsAccentInsensitive(this string source, string value)
        {
            var score = source.SearchScore(value);
            return score > 0;
        }
    }
}
