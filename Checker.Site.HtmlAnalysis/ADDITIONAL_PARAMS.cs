using System;

namespace Checker.Site.HtmlAnalysis
{
    /// <summary>
    /// Дополнительные параметры
    /// </summary>
    [Flags]
    public enum ADDITIONAL_PARAMS
    {
        /// <summary>
        /// Favicon
        /// </summary>
        FAVICON = 0x1,
        /// <summary>
        /// Язык
        /// </summary>
        LANGUAGE = 0x2
    }
}
