/*
 * Splits text into words made of letters and binding characters, ending a word at whitespace or an
 * extra breaking character and keeping it only if it is within the maximum length. Other
 * characters are skipped without ending the word, so "ab1cd" gives "abcd". The flag is true
 * exactly while a word is being built, so breaks between words give no empty tokens.
 */
using ZALVAVIA.eValidator.Categorization.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALVAVIA.eValidator.Categorization.Tokenizers
{
	/// <inheritdoc />
	/// <summary>
	/// Tokenizer which returns words with maximum length.
	/// </summary>
	public class WordTokenizer : ITokenizer
	{
		private readonly char[] _bindingCharsToKeep;

		private readonly char[] _additionalBreakingChars;

		private readonly int _maxWordLength;

		public WordTokenizer(int maxWordLength, char[] bindingCharsToKeep, char[] additionalBreakingChars)
    {
			// A maximum of 0 or less means no length limit.
			_maxWordLength = maxWordLength > 0 ? maxWordLength : int.MaxValue;
			_bindingCharsToKeep = bindingCharsToKeep;
			_additionalBreakingChars = additionalBreakingChars;
		}

		public IEnumerable<string> Tokenize(string text)
		{
			bool firstWhitespace = false;
			StringBuilder currentWord = new StringBuilder();

			foreach (char character in text)
			{
				if (char.IsLetter(character) || _bindingCharsToKeep.Contains(character))
				{
					firstWhitespace = true;
					currentWord.Append(character);
				}
				else if (firstWhitespace)
				{
					if (char.IsWhiteSpace(character) || _additionalBreakingChars.Contains(character))
					{
						firstWhitespace = false;
						// The length includes binding characters before the trim; with a maximum
						// of 4, "the quick" yields only "the".
						if (currentWord.Length <= _maxWordLength)
						{
							yield return currentWord.ToString().Trim(_bindingCharsToKeep);
						}
						currentWord.Clear();
					}
				}
			}

			if (currentWord.Length > 0 && currentWord.Length <= _maxWordLength)
			{
				yield return currentWord.ToString().Trim(_bindingCharsToKeep);
			}
		}
	}
}
