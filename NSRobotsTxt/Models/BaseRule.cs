namespace NSRobotsTxt.Models
{
    /// <summary>
    /// Правило Allow или Disallow из robots.txt
    /// </summary>
    internal abstract class BaseRule
    {
        protected BaseRule(string rule, Line line)
        {
            Rule = rule;
            Line = line;
        }

        public string Rule { get; private set; }

        /// <summary>
        /// Строка файла, из которой взято правило
        /// </summary>
        public Line Line { get; private set; }

        public abstract bool IsMatch(string path);
    }
}
