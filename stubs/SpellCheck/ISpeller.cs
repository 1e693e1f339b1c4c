/*
 * Stand-in for the Norrivio.SpellCheck speller interface, which is not served here.
 */
using System.Collections.Generic;

namespace Norrivio.SpellCheck
{
    public interface ISpeller
    {
        IList<ISpellingError> Check(string text);

        void Add(string word);
    }
}
