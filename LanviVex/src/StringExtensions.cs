/*
 * Applies a list of string replacements in order on one StringBuilder, so the string is copied
 * once at the start and once at the end rather than once per pair.
 */
using System;
using System.Text;

namespace LanviVex
{
    /// <summary>
    /// Extension methods for the string class
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces multiple strings at once
        /// </summary>
        /// <param name="str">The source string</param>
        /// <param name="oldValues">An array of strings that match newValues at the same index</param>
        /// <param name="newValues">An array of strings that match oldValues at the same index</param>
        /// <returns>The resulting string</returns>
        public static string ReplaceMany(this string str, string[] oldValues, string[] newValues)
        {
            StringBuilder builder = new StringBuilder(str);

            return ReplaceMany(builder, oldValues, newValues).ToString();
        }

        /// <summary>
        /// Replaces multiple strings at once
        /// </summary>
        /// <param name="builder">A string builder containing the source string</param>
        /// <param name="oldValues">An array of strings that match newValues at the same index</param>
        /// <param name="newValues">An array of strings that match oldValues at the same index</param>
        /// <returns>The same string builder</returns>
        public static StringBuilder ReplaceMany(this StringBuilder builder, string[] oldValues, string[] newValues)
        {
            // Pairs are applied one after another, so later pairs see the output of earlier ones:
            // "ab" with old {"a","b"} and new {"b","c"} becomes "bb" and then "cc". newValues must
            // be at least as long as oldValues, extra entries are ignored, and a null or empty old
            // value makes Replace throw.
            for (int i = 0; i < oldValues.Length; i++)
            {
                builder.Replace(oldValues[i], newValues[i]);
            }

            return builder;
        }
    }
}
