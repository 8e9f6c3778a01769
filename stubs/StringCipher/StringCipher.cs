/*
 * STAND-IN for the licence-data cipher of the point of sale (StringCipher). The real one works with
 * the maker's key, which is not part of this source. This stand-in refuses as a cipher without its
 * key does: Encrypt and Decrypt throw a CryptographicException, so each caller lands in its own
 * refusal (its catch: no licence request is sent, no licence is read, the login stays closed).
 * The licence check stays in force.
 */
using System.Security.Cryptography;

namespace Pos_dk.Helper
{
    public static class StringCipher
    {
        /// <summary>Throws: without the maker's key nothing can be encrypted.</summary>
        public static string Encrypt(string plainText)
        {
            throw new CryptographicException("The licence cipher key is not part of this source.");
        }

        /// <summary>Throws: without the maker's key no licence text can be read.</summary>
        public static string Decrypt(string cipherText)
        {
            throw new CryptographicException("The licence cipher key is not part of this source.");
        }
    }
}
