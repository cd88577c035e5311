namespace Checker.Site.HtmlAnalysis.Properties
{
    /// <summary>
    /// Ресурсы модуля
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Строки "Язык:код", по одной на каждую модель в LanguageModels/CatTxt
        /// </summary>
        internal const string LanguageCode =
            "English:en\n" +
            "German:de\n" +
            "French:fr\n" +
            "Spanish:es\n" +
            "Russian:ru\n" +
            "Ukrainian:uk\n";
    }
}
