/*
 * Holds a named list of token probabilities and uses the same ISerializable pattern as the count
 * profile, with GetObjectData and the serialization constructor sharing the NAME and TOKENS keys.
 * TokenPercentageRanker reads the Tokens list to score profiles against each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ZALVAVIA.eValidator.Categorization.Interfaces;

namespace ZALVAVIA.eValidator.Categorization.Profiles
{
    [Serializable]
    public class TokenProbabilityProfile : IProfile
    {
        private const string SERIAL_TOKENS = "TOKENS";
        private const string SERIAL_NAME = "NAME";

        public string Name { get; set; }
        public List<TokenProbability> Tokens;
        /// <summary>
        /// Recomputed on every access by summing Probability. For a profile from
        /// TokenProbabilityProfiler the result is 1, up to floating-point rounding, because each
        /// share is divided by the kept total.
        /// </summary>
        public double TotalPercentage => Tokens.Aggregate(0d, (d, tuple) => d + tuple.Probability);

        private TokenProbabilityProfile() { }

        /// <summary>
        /// Used by the formatter when reading, and it must restore both fields that GetObjectData
        /// writes.
        /// </summary>
        public TokenProbabilityProfile(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString(SERIAL_NAME);
            Tokens = (List<TokenProbability>)info.GetValue(SERIAL_TOKENS, typeof(List<TokenProbability>));
        }

        public TokenProbabilityProfile(string name, List<TokenProbability> tokens)
        {
            Tokens = tokens;
            Name = name;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(SERIAL_NAME, Name);
            info.AddValue(SERIAL_TOKENS, Tokens);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            var i = 1;
            foreach (var tokenCount in Tokens)
            {
                // The probability is printed with double's default ToString format for the current
                // culture.
                builder.Append(i++).Append(". ").Append(tokenCount.Token).Append(" : ").AppendLine(tokenCount.Probability.ToString());
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Marked Serializable, like TokenCount, since lists of it are written by
    /// GetObjectData.
    /// </summary>
    [Serializable]
    public class TokenProbability
    {
        public string Token { get; set; }
        public double Probability { get; set; }

        public TokenProbability() { }
        public TokenProbability(string token, double probability)
        {
            Token = token;
            Probability = probability;
        }
    }
}
