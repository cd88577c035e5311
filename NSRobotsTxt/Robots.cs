/*
 * Parses robots.txt text into groups, each holding user-agent names and Allow/Disallow rules, and
 * answers whether a path is allowed. Each rule is stored as a PrefixRule together with true for
 * Allow or false for Disallow. Empty or null content leaves no groups, so every path is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NSRobotsTxt.Models;

namespace NSRobotsTxt
{
    /// <summary>
    /// Разобранный robots.txt: группы user-agent с правилами Allow и Disallow
    /// </summary>
    public class Robots
    {
        private sealed class Group
        {
            public readonly List<string> Agents = new List<string>();
            public readonly List<KeyValuePair<BaseRule, bool>> Rules = new List<KeyValuePair<BaseRule, bool>>();
        }

        private readonly List<Group> _groups = new List<Group>();

        public string Raw { get; private set; }

        public Robots(string content)
        {
            Raw = content;
            if (string.IsNullOrEmpty(content))
                return;

            Group group = null;
            // Splitting on all three line endings handles files written with Windows, Unix or old
            // Mac line breaks.
            foreach (var raw in content.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                var line = new Line(raw);
                if (line.Field == "user-agent")
                {
                    // Подряд идущие строки User-agent образуют одну группу
                    if (group == null || group.Rules.Count > 0)
                    {
                        group = new Group();
                        _groups.Add(group);
                    }
                    group.Agents.Add(line.Value);
                }
                // Пустой Disallow ничего не запрещает, поэтому правилом не становится
                else if (group != null && (line.Field == "allow" || line.Field == "disallow") && line.Value.Length > 0)
                {
                    // Rules before the first User-agent line are dropped, because no group exists
                    // yet.
                    group.Rules.Add(new KeyValuePair<BaseRule, bool>(new PrefixRule(line.Value, line), line.Field == "allow"));
                }
            }
        }

        /// <summary>
        /// Группа агента, иначе "*"; побеждает самое длинное совпавшее правило, при равенстве Allow
        /// </summary>
        public bool IsPathAllowed(string userAgent, string path)
        {
            // A named agent matches when it occurs anywhere in userAgent, ignoring case. The first
            // such group wins even if a later one is more specific; for example, "Googlebot"
            // matches "Mozilla/5.0 (compatible; Googlebot/2.1)".
            var group = _groups.FirstOrDefault(g => g.Agents.Any(a => a != "*" && !string.IsNullOrEmpty(userAgent)
                            && userAgent.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0))
                        ?? _groups.FirstOrDefault(g => g.Agents.Contains("*"));
            if (group == null)
                return true;

            // The longest matching rule comes first, and true sorts before false, so Allow wins a
            // tie. Given Disallow /a and Allow /a/b, the path /a/b/c is allowed.
            var best = group.Rules.Where(r => r.Key.IsMatch(path))
                .OrderByDescending(r => r.Key.Rule.Length).ThenByDescending(r => r.Value)
                .FirstOrDefault();

            // When no rule matches, FirstOrDefault returns a pair with a null Key, and the path is
            // allowed.
            return best.Key == null || best.Value;
        }
    }
}
