/*
 * Holds a named list of token counts and implements ISerializable: GetObjectData writes the name
 * and the list under fixed keys, and the serialization constructor reads them back by the same
 * keys. ToString prints one numbered line per token, in list order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ZALVAVIA.eValidator.Categorization.Interfaces;

namespace ZALVAVIA.eValidator.Categorization.Profiles
{
    [Serializable]
    public class TokenCountProfile : IProfile
    {
        /// <summary>
        /// These keys must match between GetObjectData and the serialization constructor, or data
        /// written earlier can no longer be read back.
        /// </summary>
        private const string SERIAL_TOKENS = "TOKENS";
        private const string SERIAL_NAME = "NAME";

        public string Name { get; set; }
        public List<TokenCount> Tokens;

        private TokenCountProfile() { }

        public TokenCountProfile(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString(SERIAL_NAME);
            Tokens = (List<TokenCount>)info.GetValue(SERIAL_TOKENS, typeof(List<TokenCount>));
        }

        public TokenCountProfile(string name, List<TokenCount> tokens)
        {
            Tokens = tokens;
            Name = name;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(SERIAL_NAME, Name);
            info.AddValue(SERIAL_TOKENS, Tokens);
        }

        /// <summary>
        /// Numbering starts at 1 and follows list order, which is descending count when the profile
        /// comes from TokenCountProfiler.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var i = 1;
            foreach (var tokenCount in Tokens)
            {
                builder.Append(i++).Append(". ").Append(tokenCount.Token).Append(" : ").AppendLine(tokenCount.Count.ToString());
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Serializable because GetObjectData writes a list of these.
    /// </summary>
    [Serializable]
    public class TokenCount
    {
        public string Token { get; set; }
        public int Count { get; set; }

        public TokenCount() { }

        public TokenCount(string token, int count)
        {
            Token = token;
            Count = count;
        }
    }
}
