using System;

namespace Checker.Utils.WebUtils
{
    /// <summary>
    /// Values are powers of two so they can be combined; Domain combines four of them, giving 15.
    /// </summary>
    [Flags]
    public enum ClearLinkType
    {
        WOhttp = 1,
        WOfragments = 2,
        WOwww = 4,
        ToLower = 8,
        WOLastSlash = 16,
        LastSlash = 32,
        Domain = WOhttp | WOfragments | WOwww | ToLower
    }
}
