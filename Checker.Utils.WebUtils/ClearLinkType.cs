/*
 * Each flag is a separate power of two, so cleaning options combine with bitwise OR.
 */
using System;

namespace Checker.Utils.WebUtils
{
    [Flags]
    public enum ClearLinkType
    {
        WOhttp = 1,
        WOfragments = 2,
        WOwww = 4,
        ToLower = 8,
        WOLastSlash = 16,
        LastSlash = 32,
        WOpath = 64,
        /// <summary>
        /// Presets are unions of the single flags, e.g. Domain = 1|2|4|8 = 15 and HTTP_WWW = 15|16
        /// = 31.
        /// </summary>
        Domain = WOhttp | WOfragments | WOwww | ToLower,
        HTTP_WWW = Domain | WOLastSlash,
        clear_protocol_www = WOhttp | WOwww,
        NoFull = WOhttp | WOwww | WOLastSlash,
        Host = WOhttp | WOpath | ToLower
    }
}
