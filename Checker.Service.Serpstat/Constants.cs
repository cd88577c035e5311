/*
 * Maps display labels, each naming a country and its Google domain, to short engine codes made of
 * "g_" and a two-letter country code, such as "g_us" for "USA Google.com".
 */
using System.Collections.Generic;

namespace Checker.Service.Serpstat
{
    public static class Constants
    {
        public static Dictionary<string, string> SemRushCountries = new Dictionary<string, string>
        {
            {"USA Google.com", "g_us"},
            {"United Kingdom Google.co.uk", "g_uk"},
            {"Canada Google.ca", "g_ca"},
            {"Australia Google.com.au", "g_au"},
            {"Russia Google.ru", "g_ru"},
            {"Bulgaria Google.bg", "g_bg"},
            {"Kazakhstan Google.kz", "g_kz"},
            {"Ukraine Google.com.ua", "g_ua"},
            {"Lithuania Google.lt", "g_lt"},
            {"South Africa Google.co.za", "g_za"}
        };
    }
}
