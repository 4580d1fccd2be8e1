/*
 * Replaces secrets in log and exception text with "***". Known secret strings are replaced first,
 * then long data: blobs are shortened, and regex passes mask JSON and form token fields,
 * Bearer/Basic credentials, JWT-shaped values and dash-separated digit tokens. Truncate shortens
 * text and notes how many characters were removed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Klucze i tokeny nie mogą iść do dziennika. Maska "***" - każdy znany sekret z opcji,
    /// nagłówki Bearer/Basic, pola JSON i formularza z tokenem, JWT i tokeny w kształcie Baselinkera.
    /// Długie bloby data: są zastępowane znacznikiem.
    /// </summary>
    public static class SecretMasker
    {
        public const string Mask = "***";

        private static readonly Regex BaselinkerToken = new Regex(
            @"\b[0-9]{5,9}-[0-9]{5,9}-[0-9A-Za-z]{16,}\b", RegexOptions.Compiled);
        private static readonly Regex Jwt = new Regex(
            @"\beyJ[A-Za-z0-9_\-]{8,}\.[A-Za-z0-9_\-]{8,}\.[A-Za-z0-9_\-]*", RegexOptions.Compiled);
        private static readonly Regex AuthHeader = new Regex(
            @"\b(Bearer|Basic)\s+[A-Za-z0-9\-\._~\+/]+=*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Keeps the key and both quotes through groups 1 and 3, masking only the value between
        /// them.
        /// </summary>
        private static readonly Regex JsonSecret = new Regex(
            "(\"(?:access_?token|refresh_?token|client_?secret|password|passwd|secret|token|authorization)\"\\s*:\\s*\")([^\"]*)(\")",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches only at the start of the text or after &amp; or ?, and masks the value up to the
        /// next &amp; or whitespace.
        /// </summary>
        private static readonly Regex FormSecret = new Regex(
            @"((?:^|[&?])(?:access_?token|refresh_?token|client_?secret|password|token)=)([^&\s]*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex DataBlob = new Regex(
            @"data:[A-Za-z0-9+/=]{200,}", RegexOptions.Compiled);

        public static string Apply(string text, IEnumerable<string> knownSecrets = null)
        {
            // Null and empty input are returned as they are.
            if (string.IsNullOrEmpty(text)) return text;
            if (knownSecrets != null)
            {
                foreach (string s in knownSecrets)
                    if (!string.IsNullOrEmpty(s) && s.Length >= 6)
                        text = text.Replace(s, Mask);
            }
            text = DataBlob.Replace(text, "data:<plik>");
            text = JsonSecret.Replace(text, "$1" + Mask + "$3");
            text = FormSecret.Replace(text, "$1" + Mask);
            // The scheme word is kept so the log still shows which kind of credential was sent.
            text = AuthHeader.Replace(text, "$1 " + Mask);
            text = Jwt.Replace(text, Mask);
            text = BaselinkerToken.Replace(text, Mask);
            return text;
        }

        public static string Truncate(string text, int max)
        {
            if (text == null || text.Length <= max) return text;
            // Example: 4010 characters with max 4000 gives the first 4000 characters followed by
            // "...(+10 znakow)".
            return text.Substring(0, max) + "...(+" + (text.Length - max) + " znakow)";
        }
    }
}
