using System;

namespace NSRobotsTxt.Models
{
    internal sealed class PrefixRule : BaseRule
    {
        public PrefixRule(string rule, Line line) : base(rule, line)
        {
        }

        public override bool IsMatch(string path)
        {
            // Empty path is the root "/"; ordinal comparison stays case-sensitive.
            return (path.Length == 0 ? "/" : path).StartsWith(Rule, StringComparison.Ordinal);
        }
    }
}
