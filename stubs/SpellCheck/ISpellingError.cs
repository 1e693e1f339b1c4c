/*
 * Stand-in for the Norrivio.SpellCheck spelling error, which is not served here: one unknown word,
 * its place in the checked text and the suggested replacements.
 */
using System.Collections.Generic;

namespace Norrivio.SpellCheck
{
    public interface ISpellingError
    {
        int Start { get; }

        int Length { get; }

        string Word { get; }

        IEnumerable<string> Suggestions { get; }

        string Key { get; }
    }
}
