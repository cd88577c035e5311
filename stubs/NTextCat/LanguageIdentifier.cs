// Stand-in for the NTextCat library's legacy classifier, which no registry here serves.
// N-gram text categorisation: the text's most frequent n-grams are ranked and compared with each
// language model (<code>.lm: an n-gram and its count a line, most frequent first) by the
// out-of-place distance.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IvanAkcheurov.NTextCat.Lib.Legacy
{
    public static class LanguageIdentifier
    {
        private const int MaxNgramLength = 5;
        /// <summary>
        /// Languages whose distance is within this factor of the best one are returned as likely.
        /// </summary>
        private const double CandidateFactor = 1.05;

        /// <summary>
        /// Ranked models, read once per file and ranking length.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, int>> _models = new ConcurrentDictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Returns the likely languages with a score that is highest for the best one.
        /// </summary>
        public static IEnumerable<Tuple<string, double>> ClassifyText(string text, string modelsFolder, int maxNgrams, IEnumerable<string> onlyLanguages)
        {
            var profile = RankNgrams(CountNgrams(text), maxNgrams);
            if (profile.Count == 0)
                return Enumerable.Empty<Tuple<string, double>>();

            var distances = new List<Tuple<string, double>>();
            foreach (var file in Directory.GetFiles(modelsFolder, "*.lm"))
            {
                string language = Path.GetFileNameWithoutExtension(file);
                if (onlyLanguages != null && !onlyLanguages.Contains(language))
                    continue;

                var model = _models.GetOrAdd(file + "|" + maxNgrams, _ => RankNgrams(ReadModel(file), maxNgrams));
                double distance = profile.Sum(p =>
                {
                    int rank;
                    return model.TryGetValue(p.Key, out rank) ? Math.Abs(rank - p.Value) : maxNgrams;
                });
                distances.Add(Tuple.Create(language, distance));
            }

            if (distances.Count == 0)
                return distances;

            double best = distances.Min(d => d.Item2);
            return distances.Where(d => d.Item2 <= best * CandidateFactor)
                .Select(d => Tuple.Create(d.Item1, -d.Item2))
                .ToList();
        }

        private static Dictionary<string, int> CountNgrams(string text)
        {
            var counts = new Dictionary<string, int>();
            var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            foreach (var word in words)
            {
                string token = "_" + word + "_";
                for (int length = 1; length <= MaxNgramLength; length++)
                    for (int i = 0; i + length <= token.Length; i++)
                    {
                        string ngram = token.Substring(i, length);
                        int count;
                        counts.TryGetValue(ngram, out count);
                        counts[ngram] = count + 1;
                    }
            }
            return counts;
        }

        private static Dictionary<string, int> ReadModel(string file)
        {
            var counts = new Dictionary<string, int>();
            foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
            {
                var parts = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int count;
                if (parts.Length == 2 && int.TryParse(parts[1], out count) && !counts.ContainsKey(parts[0]))
                    counts[parts[0]] = count;
            }
            return counts;
        }

        /// <summary>
        /// Ranks the maxNgrams most frequent n-grams, 0 for the most frequent.
        /// </summary>
        private static Dictionary<string, int> RankNgrams(Dictionary<string, int> counts, int maxNgrams)
        {
            return counts.OrderByDescending(c => c.Value).ThenBy(c => c.Key, StringComparer.Ordinal)
                .Take(maxNgrams)
                .Select((c, rank) => new { c.Key, rank })
                .ToDictionary(c => c.Key, c => c.rank);
        }
    }
}
