/*
 * Extension and static helpers for trimming, comparing, validating and converting strings, each
 * working on its input alone with no shared state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace FenbeRa.Strings
{
    public static class StringUtils
    {
        public static string ReplaceNewline(this string str, string replacementChar)
        {
            // Platform newlines become the replacement first; any remaining bare \n is then
            // removed, not replaced, so on Windows a lone \n vanishes.
            return str.Replace(Environment.NewLine, replacementChar).Replace("\n", string.Empty);
        }

        public static string RemoveWhitespace(this string input)
        {
            // Removes every whitespace character, including those between words.
            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        public static string RemoveWhiteSpacesAtBeginEnd(this string input)
        {
            return input.Trim();
        }

        public static bool IsValidEmail(this string email)
        {
            // A null email throws here, before the try.
            var trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
                return false;

            try
            {
                var addr = new MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                return false;
            }
        }

        public static bool CompareLC(string s1, string s2)
        {
            // Ordinal, case-insensitive equality; two nulls count as equal.
            return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static string HtmlToPlainText(string html)
        {
            var tagWhiteSpaceRegex = new Regex(@"(>|$)(\W|\n|\r)+<", RegexOptions.Multiline);
            var stripFormattingRegex = new Regex(@"<[^>]*(>|$)", RegexOptions.Multiline);
            var lineBreakRegex = new Regex(@"<(br|BR)\s{0,1}\/{0,1}>", RegexOptions.Multiline);

            // Order matters: <br> tags become newlines before stripFormattingRegex runs, which
            // would otherwise delete them, and entity decoding runs first, so encoded tags are
            // stripped as well.
            var text = html;
            
            // Decode html specific characters
            text = WebUtility.HtmlDecode(text);
            // Remove tag whitespace/line breaks
            text = tagWhiteSpaceRegex.Replace(text, "><");
            // Replace <br /> with line breaks
            text = lineBreakRegex.Replace(text, Environment.NewLine);
            // Strip formatting
            text = stripFormattingRegex.Replace(text, string.Empty);
            
            return text;
        }

        public static string ValueOrDefault(this string @this, string defaultVal)
        {
            return string.IsNullOrWhiteSpace(@this) ? defaultVal : @this;
        }

        public static bool IsNullOrWhiteSpace(this string @this)
        {
            return string.IsNullOrWhiteSpace(@this);
        }

        public static bool IsNullOrEmpty(this string @this)
        {
            return string.IsNullOrEmpty(@this);
        }
    }
}
