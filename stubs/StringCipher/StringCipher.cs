/*
 * STAND-IN for the licence-data cipher of the point of sale (StringCipher). The real one works with
 * the maker's key, which is not part of this source. This stand-in decodes no licence: Decrypt
 * always returns null (the callers then treat the licence as missing or expired) and Encrypt returns
 * an empty request, which the licence server cannot accept. The licence check stays in force.
 */
namespace Pos_dk.Helper
{
    public static class StringCipher
    {
        /// <summary>Returns an empty request: without the maker's key nothing can be encrypted.</summary>
        public static string Encrypt(string plainText)
        {
            return string.Empty;
        }

        /// <summary>Returns null: without the maker's key no licence text can be read.</summary>
        public static string Decrypt(string cipherText)
        {
            return null;
        }
    }
}
