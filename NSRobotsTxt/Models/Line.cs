/*
 * Parses one robots.txt line: everything from the first '#' on is dropped, the text before the
 * first ':' becomes the trimmed lower-case field, and the rest becomes the trimmed value. A line
 * without a colon gets an empty field and value.
 */
namespace NSRobotsTxt.Models
{
    /// <summary>
    /// Строка robots.txt вида "поле: значение", без комментария
    /// </summary>
    internal sealed class Line
    {
        public Line(string raw)
        {
            int comment = raw.IndexOf('#');
            string text = comment >= 0 ? raw.Substring(0, comment) : raw;
            // Only the first colon splits the line, so a value such as a full URL keeps its own
            // colons.
            int colon = text.IndexOf(':');

            Field = colon >= 0 ? text.Substring(0, colon).Trim().ToLowerInvariant() : string.Empty;
            Value = colon >= 0 ? text.Substring(colon + 1).Trim() : string.Empty;
        }

        public string Field { get; private set; }
        public string Value { get; private set; }
    }
}
