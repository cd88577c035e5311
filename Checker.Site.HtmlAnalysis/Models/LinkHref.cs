using Checker.Site.HtmlAnalysis.Extensions;
using HtmlAgilityPack;
using System;

namespace Checker.Site.HtmlAnalysis.Models
{
    /// <summary>
    /// Ссылка
    /// </summary>
    public class LinkHref
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LinkHref()
        {
            // Both strings start empty so Equals and GetHashCode can call ToLower on them without
            // a null check.
            Anchor = "";
            Href = "";
        }
        /// <summary>
        /// Анкор ссылки
        /// </summary>
        public string Anchor { get; set; }
        /// <summary>
        /// Ссылка
        /// </summary>
        public string Href { get; set; }
        /// <summary>
        /// Признак внутренней ссылки
        /// </summary>
        public bool In { get; set; }
        /// <summary>
        /// Отношение ссылки rel = nofollow
        /// </summary>
        public bool RelNofollow { get; set; }
        /// <summary>
        /// Ссылка без индексации
        /// </summary>
        public bool InNoindex { get; set; }
        /// <summary>
        /// Ссылка на изображение
        /// </summary>
        public bool IsImage { get; set; }

        /// <summary>
        /// Получение строкового представления ссылки
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Anchor;
        }

        /// <summary>
        /// Проверка на равенство
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var lnk = obj as LinkHref;
            if (lnk == null)
            {
                return false;
            }
            // Two links are equal when href and anchor match after lowercasing and trimming; In,
            // RelNofollow, InNoindex and IsImage are ignored.
            return Href.ToLower().Trim() == lnk.Href.ToLower().Trim() && Anchor.ToLower().Trim() == lnk.Anchor.ToLower().Trim();
        }
        /// <summary>
        /// GetHashCodes
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Only Href takes part in the hash, lowercased and trimmed as Equals compares it, so
            // links that differ only in anchor share a hash, which Equals then tells apart.
            return this.Href.ToLower().Trim().GetHashCode();
        }
    }
}
