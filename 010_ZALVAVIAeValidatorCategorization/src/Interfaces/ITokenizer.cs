/*
 * Contract for splitting text into a sequence of string tokens.
 */
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.Categorization.Interfaces
{
    public interface ITokenizer
    {
        IEnumerable<string> Tokenize(string text);
    }
}
