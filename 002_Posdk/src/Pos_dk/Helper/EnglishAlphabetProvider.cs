using System.Collections.Generic;

namespace Pos_dk.Helper
{
    /// <summary>
    /// The letters A to Z, used as the passage names of item locations.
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
