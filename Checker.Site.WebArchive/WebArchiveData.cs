using Checker.Common.Interfaces;
using Checker.Common.Models;
using System;

namespace Checker.Site.WebArchive
{
    /// <summary>
    /// Класс - собержит данные по запрошенному url
    /// </summary>
    public class WebArchiveData : IResult
    {
        /// <summary>
        /// ID Url
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Ключ сервиса
        /// </summary>
        public string KEY { get; set; }

        /// <summary>
        /// Запрошенные параметры
        /// </summary>
        public string[] PARAMETERS { get; set; }

        /// <summary>
        /// Валидность результата
        /// </summary>
        public bool ISVALID { get; set; }

        /// <summary>
        /// Возраст домена
        /// </summary>
        public Nullable<DateTime> Created { get; set; }

        /// <summary>
        /// Последняя копия страницы
        /// </summary>
        public string CopyPage { get; set; }
    }
}
