/*
 * Stand-in for the Norrivio.SpellCheck speller, which is not served here. It hands the work on to
 * WeCantSpell.Hunspell: a Hunspell dictionary whose .dic path (with its .aff beside it) is read
 * from the environment variable ORTHO_DICTIONARY, by default the system's ru_RU dictionary, plus
 * the words given to Add. The dictionary is loaded on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace Norrivio.SpellCheck
{
    public class OrthoSpeller : ISpeller
    {
        public const string DictionaryVariable = "ORTHO_DICTIONARY";

        public const string DefaultDictionary = "/usr/share/hunspell/ru_RU.dic";

        private WordList words;

        private WordList Words
        {
            get
            {
                if (words == null)
                    words = WordList.CreateFromFiles(Environment.GetEnvironmentVariable(DictionaryVariable) ?? DefaultDictionary);
                return words;
            }
        }

        public IList<ISpellingError> Check(string text)
        {
            var errors = new List<ISpellingError>();
            if (string.IsNullOrEmpty(text))
                return errors;

            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && !char.IsWhiteSpace(text[i]) && !char.IsPunctuation(text[i]))
                    continue;
                var word = text.Substring(start, i - start);
                if (word.Any(char.IsLetter) && !Words.Check(word))
                    errors.Add(new SpellingError(start, word, Words.Suggest(word).ToList()));
                start = i + 1;
            }
            return errors;
        }

        public void Add(string word)
        {
            if (!string.IsNullOrEmpty(word))
                Words.Add(word);
        }

        private class SpellingError : ISpellingError
        {
            public SpellingError(int start, string word, IEnumerable<string> suggestions)
            {
                Start = start;
                Word = word;
                Suggestions = suggestions;
            }

            public int Start { get; private set; }

            public int Length { get { return Word.Length; } }

            public string Word { get; private set; }

            public IEnumerable<string> Suggestions { get; private set; }

            public string Key { get { return string.Format("{0}_{1}_{2}", Start, Length, Word); } }
        }
    }
}
