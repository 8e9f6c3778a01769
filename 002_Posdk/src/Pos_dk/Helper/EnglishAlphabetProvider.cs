using System.Collections.Generic;

namespace Pos_dk.Helper
{
    /// <summary>
    /// The letters A to Z of the English alphabet, e.g. for the passage letters of an item's location.
    /// </summary>
    public static class EnglishAlphabetProvider
    {
        public static IEnumerable<char> GetAlphabet()
        {
            for (char c = 'A'; c <= 'Z'; c++)
            {
                yield return c;
            }
        }
    }
}
