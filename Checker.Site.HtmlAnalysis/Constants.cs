namespace Checker.Site.HtmlAnalysis
{
    /// <summary>
    /// Константы
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Путь до языковых моделей
        /// </summary>
        public const string PathLangModels = "LanguageModels";

        /// <summary>
        /// Путь к кат-файлам
        /// </summary>
        public const string PathTXT = "CatTxt";
        /// <summary>
        /// Путь к LM-файлам
        /// </summary>
        public const string PathLM = "LM";
        /// <summary>
        /// путь к файлу с сохранениями настроек
        /// </summary>
        public static string SettingPath;
    }
}
