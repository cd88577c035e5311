using System;

namespace Checker.Site.HtmlAnalysis.Models
{
    /// <summary>
    /// Статистика по ссылкам
    /// </summary>
    public class LinkStat : IComparable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public LinkStat()
        {

        }
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="internal_count">Количество внутренних ссылок</param>
        /// <param name="external_count">Количество внешних ссылок</param>
        public LinkStat(int internal_count, int external_count)
        {
            this.Internal = internal_count;
            this.External = external_count;
        }
        /// <summary>
        /// Количество внутренних ссылок
        /// </summary>
        public int? Internal { get; set; }
        /// <summary>
        /// Количество внешних ссылок
        /// </summary>
        public int? External { get; set; }

        /// <summary>
        /// Режим сортировки
        /// </summary>
        private static int _mode = 3;

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A zero in either count shows "n/f" even when the other is non-zero, so 5 and 0 print
            // "n/f", not "5/0".
            if (this.Internal == 0 || this.External == 0)
            {
                return "n/f";
            }
            else
            {
                // With counts 12 and 3 this gives "12/3".
                return Internal + "/" + External;
            }
        }
        /// <summary>
        /// Метод для переключения режима сортировки
        /// </summary>
        public static void SwitchSortMode()
        {
            // The mode cycles 3, 0, 1, 2, 3; it is static, so one switch changes the ordering for
            // every LinkStat in the process.
            _mode++;
            if (_mode > 3)
            {
                _mode = 0;
            }
        }

        /// <summary>
        /// Метод для сортировки
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null or non-LinkStat argument sorts after this one.
            var other = obj as LinkStat;
            if (other == null)
            {
                return -1;
            }

            //режим внешних и внутренних ссылок
            switch (_mode)
            {
                // Modes 0 and 1 both order by Internal, so two presses of the switch keep the same
                // ordering.
                case 0:
                case 1:
                    {
                        // Comparisons on int? are false when either side is null, so a null count
                        // ties with any value.
                        if (this.Internal > other.Internal)
                        {
                            return 1;
                        }
                        else if (this.Internal < other.Internal)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }

                    }
                // Modes 2 and 3 both order by External; 3 is the starting mode, so sorting is by
                // external links until the mode is switched.
                case 2:
                case 3:
                    {
                        if (this.External > other.External)
                        {
                            return 1;
                        }
                        else if (this.External < other.External)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                default:
                    return 0;
            }
        }

    }
}
