using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Checker.Utils.WebUtils
{
    public class UrlInfo
    {
        const string _start_puny = "XN--";

        IdnMapping _mapping = new IdnMapping();

        string _url = string.Empty;
        string _url_puny = string.Empty;
        string _domain = string.Empty;
        string _domain_puny = string.Empty;
        bool _is_correct_url;

        public string URL { get { return _url; } }
        public string URLPuny { get { return _url_puny; } }

        /// <summary>
        /// URL without http, last slash and WWW
        /// </summary>
        public string Domain { get { return _domain; } }
        public string DomainPuny { get { return _domain_puny; } }

        public bool IsCorrectURL { get { return _is_correct_url; } }

        public UrlInfo() : this(null) { }

        public UrlInfo(string url)
        {
            SetURL(url);
        }

        void SetURL(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                _url_puny = GetPunycodeForDomain(value);
            }
            else
              return;

            _url = value;

            // Validity is judged on the punycode form. An address that fails gets no scheme added,
            // but the domain fields below are still filled.
            if (Regex.IsMatch(_url_puny, Constants.UrlValidReg))
            {
                _is_correct_url = true;
                _url_puny = _url_puny.Trim();
                if (!Regex.IsMatch(_url_puny, Constants.HttpReg))
                {
                    _url_puny = Constants.Http + _url_puny;
                }
                _url_puny = _url_puny.Trim();

                // Checked separately on the original text, because it and the punycode form can
                // differ.
                if (!Regex.IsMatch(this._url, Constants.HttpReg))
                {
                    _url = Constants.Http + _url;
                }
            }

           

            // Both domains come from the final strings, whether or not the address passed
            // validation.
            _domain = ClearLink.Clear(_url);
            _domain_puny = ClearLink.Clear(_url_puny);
        }

        string GetPunycodeForDomain(string url)
        {
            string result = url;

            StringBuilder domain = new StringBuilder();

            try
            {
                // Only an address whose cleared link already begins with "XN--" is returned as it
                // is (the cleared link is lowercase, so an "xn--" host goes through the mapping,
                // which keeps it); a cleared link shorter than four characters throws and the
                // input is returned unchanged.
                if (ClearLink.Clear(url).IndexOf(_start_puny, 0, 4) != -1)
                {
                    return result;
                }

                domain.Length = 0;
                string string_url = ClearLink.Clear(url);
                // Each '/'-separated segment goes through IdnMapping.GetAscii on its own and is
                // rejoined with '/', with none after the last. If GetAscii throws on a segment,
                // for example an empty one left by a trailing slash, the input is returned
                // unchanged.
                string[] part_url = string_url.Split('/');
                
                for (int i = 0; i < part_url.Length; i++)
                {
                    domain.Append(_mapping.GetAscii(part_url[i]));
                    if (part_url.Length-1 > i)
                    {
                        domain.Append('/');
                    }
                    
                }

                // The converted text replaces the input only when it differs ignoring case. A
                // plain ASCII address therefore keeps its original text, scheme included.
                if (string.Compare(string_url.ToUpper(), domain.ToString().ToUpper()) != 0)
                {
                    result = domain.ToString();
                }

            }
            catch { }

            // Any exception from Clear or GetAscii ends up here, and the input is returned
            // unchanged.
            return result;
        }


    }
}
