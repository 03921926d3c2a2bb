/*
 * Builds a count profile from text: tokens are grouped by value, ordered by descending frequency,
 * optionally cut to the most frequent, and stored as token and count pairs.
 */
using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Profiles;
using System.Linq;

namespace ZALVAVIA.eValidator.Categorization.Profiler
{
    public class TokenCountProfiler : IProfiler<TokenCountProfile>
    {
        private readonly int _maxCount;

        /// <summary>
        /// A maxCount of zero or less keeps every token.
        /// </summary>
        public TokenCountProfiler(int maxCount = 0)
        {
            _maxCount = maxCount;
        }

        public TokenCountProfile CreateProfile(string name, ITokenizer tokenizer, string text)
        {
            // OrderBy is stable and Reverse flips it, so tied tokens come out in reverse order of
            // first appearance: "a b" gives b, then a.
            var tokenGroups = tokenizer.Tokenize(text).GroupBy(token => token).OrderBy(tokenCount => tokenCount.Count()).Reverse();

            //keep only the most frequent tokens
            if (_maxCount > 0)
                tokenGroups = tokenGroups.Take(_maxCount);
            
            //map
            var tokensCount = tokenGroups.Select(tokenCount => new TokenCount(tokenCount.Key, tokenCount.Count())).ToList();

            return new TokenCountProfile(name, tokensCount);
        }
    }
}
