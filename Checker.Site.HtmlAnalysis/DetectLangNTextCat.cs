/*
 * Detects the language of a text with the NTextCat legacy classifier and turns the result into a
 * short language name string. DetectLanguage unescapes the text, classifies it against the model
 * file under the language models path, sorts the (code, score) pairs by score, and passes the
 * codes to the string[] overload of GetLanguage. That overload maps the codes through a dictionary
 * filled once by the static constructor from the LanguageCode resource. Errors are swallowed, so
 * callers get an empty or partly filled LangInfo instead of an exception.
 */
using Checker.Site.HtmlAnalysis.Models;
using IvanAkcheurov.NTextCat.Lib.Legacy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Checker.Site.HtmlAnalysis
{
    /// <summary>
    /// NTextCat
    /// </summary>
    internal static class DetectLangNTextCat
    {
        /// <summary>
        /// Keyed by the text after the colon on each resource line, with the text before it as the
        /// value.
        /// </summary>
        static Dictionary<string, string> _dic_lang_code;

        static DetectLangNTextCat()
        {
            _dic_lang_code = new Dictionary<string, string>();
            FillLanguageWithCode();
        }

        internal static LangInfo DetectLanguage(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new LangInfo();

            LangInfo result = new LangInfo();

            try
            {
                // Decodes percent escapes first, so "%20" is classified as a space.
                text = Uri.UnescapeDataString(text);

                Tuple<string, double>[] arr_lang = GetLanguage(text);

                if (arr_lang == null || arr_lang.Length == 0)
                    return new LangInfo();

                // Sorting by descending score puts the best match at index 0.
                string[] lang_code = arr_lang.OrderByDescending(x => x.Item2).Select(x => x.Item1).ToArray();

                result.LangCode = lang_code;
                result.Language = GetLanguage(lang_code);
            }
            catch { }

            return result;
        }

        private static void FillLanguageWithCode()
        {
            try
            {
                // Splits on CR and LF separately, and RemoveEmptyEntries drops the blank pieces
                // that CRLF endings would leave.
                string[] lang = Properties.Resources.LanguageCode.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in lang)
                {
                    string[] it = item.Split(':');

                    // Lines without exactly one colon are skipped; a repeated code makes Add
                    // throw, and the catch then stops loading the remaining lines.
                    if (it.Length == 2)
                        _dic_lang_code.Add(it[1].Trim(), it[0].Trim());
                }
            }
            catch { }
        }

        private static Tuple<string, double>[] GetLanguage(string text)
        {
            try
            {
                var answer = LanguageIdentifier.ClassifyText(text, Path.Combine(Constants.PathLangModels, Constants.PathTXT), 400, null);

                if (answer == null)
                    return null;

                return answer.ToArray();
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Joins the names of the first two codes with a slash: ["en","ru","de"] with both first
        /// codes mapped gives "Name1/Name2". If the second code has no name, the result ends with
        /// the slash.
        /// </summary>
        private static string GetLanguage(string[] lang_code)
        {
            if (lang_code == null || lang_code.Length == 0)
                return "";

            string result = string.Empty;

            for (int i = 0; i < lang_code.Length; i++)
            {
                if (i == 2) // только два языка на странице достаточно
                    break;

                if (!string.IsNullOrEmpty(lang_code[i]) && _dic_lang_code.ContainsKey(lang_code[i]))
                {
                    string lang = _dic_lang_code[lang_code[i]];

                    if (!string.IsNullOrEmpty(lang))
                    {
                        result += lang;

                        if (i == 0 && lang_code.Length > 1)
                            result += "/";
                    }
                }
            }

            return result;
        }
    }
}
