/*
 * Turns text into character n-grams of several lengths, marking word boundaries with '_'. Tokenize
 * keeps one circular buffer per length and feeds each letter, plus one '_' per whitespace run, to
 * all buffers through GetNewTokens. It emits a buffer whenever it is full, and at the end flushes
 * the trailing n-grams by padding with '_'.
 */
using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALVAVIA.eValidator.Categorization.Tokenizers
{
	/// <inheritdoc />
	/// <summary>
	/// Creates tokens of different nGram lengths for each character.
	/// Word boundaries will be replaced with underscores.
	/// </summary>
	public class NGramUnderscoreFillTokenizer : ITokenizer
	{
		private readonly IList<int> _nGramLengths;

		public NGramUnderscoreFillTokenizer(IEnumerable<int> nGramLengths)
		{
			_nGramLengths = nGramLengths.OrderBy(i => i).ToList();
		}

		public IEnumerable<string> Tokenize(string text)
		{
			List<CircularBuffer<char>> buffers = new List<CircularBuffer<char>>(_nGramLengths.Count);
			// Starting each buffer with '_' marks the word start: lengths {2,3} and text "ab" give
			// _a, ab, _ab, and then b_, ab_, b__ when flushed.
			buffers.AddRange(_nGramLengths.Select(nGramLength => new CircularBuffer<char>(nGramLength) { '_' }));

			bool firstWhitespace = false;

			foreach (char character in text)
			{
				// Digits, punctuation and other non-letters are dropped, so "a.b" yields the same
				// tokens as "ab".
				if (char.IsLetter(character))
				{
					firstWhitespace = true;
					foreach (var token in GetNewTokens(buffers, character))
					{
						yield return token;
					}
				}
				else if (firstWhitespace && char.IsWhiteSpace(character))
				{
					firstWhitespace = false;
					foreach (var token in GetNewTokens(buffers, '_'))
					{
						yield return token;
					}
				}
			}

			foreach (CircularBuffer<char> buffer in buffers)
			{
				buffer.Add('_');
				while (buffer.IsFull() && buffer.Get(0) != '_')
				{
					yield return buffer.ToString();
					buffer.Add('_');
				}
			}
		}

		private IEnumerable<string> GetNewTokens(List<CircularBuffer<char>> buffers, char character)
		{
			foreach (CircularBuffer<char> buffer in buffers)
			{
				buffer.Add(character);
				if (buffer.IsFull())
				{
					StringBuilder sb = new StringBuilder();
					foreach (char c in buffer)
					{
						sb.Append(c);
					}
					yield return sb.ToString();
				}
			}
		}
	}
}
