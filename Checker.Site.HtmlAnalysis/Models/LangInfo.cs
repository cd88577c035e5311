using Checker.Site.HtmlAnalysis.Extensions;
using HtmlAgilityPack;
using System;

namespace Checker.Site.HtmlAnalysis.Models
{
    /// <summary>
    /// Информация о языке
    /// </summary>
    public class LangInfo : IComparable
    {
        #region Properties
        /// <summary>
        /// Код
        /// </summary>
        public string[] LangCode { get; set; }
        /// <summary>
        /// Язык
        /// </summary>
        public string Language { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}", Language);
        }
        /// <summary>
        /// Метод для сортировки
        /// </summary>
        /// <param name="obj">объект для сравнения</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Any value that is not a LangInfo, or one with no codes, sorts before this one.
            var other = obj as LangInfo;
            if (other == null || other.LangCode == null || other.LangCode.Length == 0)
            {
                return 1;
            }
            // A null or empty own code list sorts first.
            if (this.LangCode == null || this.LangCode.Length == 0)
            {
                return -1;
            }
            // Only the first code is compared, with culture-sensitive string ordering; later codes
            // never affect the sort.
            return this.LangCode[0].CompareTo(other.LangCode[0]); 
        }
        #endregion
    }
}
