/*
 * Hides text by XOR with a repeating character key, writing each result as hex digits, and
 * reverses this for single strings and for whole files. It also makes salted SHA-256 hex hashes
 * for later comparison. Encryption and decryption share mEncryptKey and the same position rule:
 * the character at index i meets key character i modulo the key length. Both sides must therefore
 * process characters in the same order, starting from index 0. DecryptFileToString decrypts each
 * line separately, restarting the key at every line, and IsClearTextXML lets a caller choose
 * between reading plain XML and decrypting.
 */
using System;
using System.Text;
using System.IO;

namespace WelvaZo.Core
{
    /// <summary>
    /// Utilities class for handling encrypting and decrypting strings.
    /// </summary>
    public static class EncryptionUtils
    {
        /// <summary>
        /// The charater key to use for encryption.
        /// </summary>
        static char[] mEncryptKey = { 'K', 'E', 'Y', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };

        /// <summary>
        /// Check if a card is clear text XML.
        /// We still have support for encrypted files so we need to check.
        /// </summary>
        /// <param name="aFileName">Full path to file to check.</param>
        /// <returns>True if file is a clear text XML file.</returns>
        public static bool IsClearTextXML(string aFileName)
        {
            bool lRetVal = false;
            try
            {
                // Only the first line is checked. An empty file, or one that cannot be opened,
                // ends in the catch and gives false.
                using (StreamReader lReader = new StreamReader(aFileName))
                {
                    string lFirstLine = lReader.ReadLine();
                    if (lFirstLine.Contains("<?xml"))
                    {
                        lRetVal = true;
                    }
                }
            } catch(Exception ex)
            {
                exc.ReportException(ex);
            }

            return lRetVal;
        }

        /// <summary>
        /// Encrypts the specified string to a hex representation of the encrypted characters.
        /// Encrypted characters are 1:1 with the original set.
        /// </summary>
        /// <param name="aUnencrypted">Unencrypted string.</param>
        /// <returns>Encrypted string.</returns>
        public static string EncryptString(string aUnencrypted)
        {
            string lRetVal = "";
            
            for (int i = 0; i < aUnencrypted.Length; ++i)
            {
                // XOR with the key character at the same position, cycling through the key.
                uint lCodeChar = (uint)aUnencrypted[i] ^ (uint)mEncryptKey[i % mEncryptKey.Length];
                // X2 pads each value to at least two digits. Decryption reads fixed pairs, so a
                // round trip holds only while each XOR result fits in one byte.
                string lCharCode = string.Format("{0:X2}", lCodeChar);
                lRetVal += lCharCode;
            }
            return lRetVal;
        }

        /// <summary>
        /// Decrypt an encrypted string.
        /// </summary>
        /// <param name="aEncrypted">Encrypted string.</param>
        /// <returns>Unencrypted string.</returns>
        public static string DecryptString(string aEncrypted)
        {
            string lRetVal = "";

            // Each pair of hex digits gives one character, and an odd trailing digit is ignored.
            for (int i = 0; i < aEncrypted.Length / 2; ++i)
            {
                string lChar = aEncrypted.Substring(i * 2, 2);
                ushort lKeyChar = mEncryptKey[i % mEncryptKey.Length];
                ushort lHexVal = (ushort)ushort.Parse(lChar, System.Globalization.NumberStyles.HexNumber);
                // XOR with the same key character again restores the original character code.
                lHexVal ^= lKeyChar;
                lRetVal += ((char)lHexVal).ToString();
            }
            return lRetVal;
        }

        /// <summary>
        /// Decrypt an encrypted file into a returned string.
        /// </summary>
        /// <param name="aFileName">Filename to read.</param>
        /// <returns>Unncrypted string.</returns>
        public static string DecryptFileToString(string aFileName)
        {
            StringBuilder lDecryptedFile = new StringBuilder();

            using (StreamReader lReader = new StreamReader(aFileName))
            {
                string lInLine = lReader.ReadLine();
                while (lInLine != null)
                {
                    // The key position restarts at 0 for every line, matching files whose lines
                    // were encrypted one by one. The line breaks are restored as \n.
                    DecryptString(lInLine, lDecryptedFile);
                    lDecryptedFile.Append('\n');
                    lInLine = lReader.ReadLine();
                }
            }

            return lDecryptedFile.ToString();
        }

        /// <summary>
        /// Get a SHA256 hash of an input string and a random string of characters. 
        /// Even the same input will generate a hash each time it is called.
        /// </summary>
        /// <param name="aSource">Source string to hash.</param>
        /// <param name="aSalt">Random string to add to source.</param>
        /// <returns>String of hashed characters.</returns>
        public static string GetHash(string aSource, string aSalt)
        {
            string lRetVal = "";

            using (System.Security.Cryptography.SHA256 lSha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // The salt is appended to the source and the whole is hashed as UTF-8. Each hash
                // byte becomes two lowercase hex digits, 64 characters in all.
                string lUnhashed = aSource + aSalt;

                byte[] lHashBytes = lSha256Hash.ComputeHash(Encoding.UTF8.GetBytes(lUnhashed));

                StringBuilder lHashBuilder = new StringBuilder();

                for (int i = 0; i < lHashBytes.Length; i++)
                {
                    lHashBuilder.Append(lHashBytes[i].ToString("x2"));
                }

                lRetVal = lHashBuilder.ToString();
            }

            return lRetVal;
        }

        /// <summary>
        /// Check if a hashed string is the same as if one calculated the hash with an input source and salt.
        /// </summary>
        /// <param name="aSource">Source string to hash.</param>
        /// <param name="aHash">String of hex digits hash.</param>
        /// <param name="aSalt">Random string of characters.</param>
        /// <returns>True if hash is valid.</returns>
        public static bool ValidateHash(string aSource, string aHash, string aSalt)
        {
            bool lRetVal = false;

            using (System.Security.Cryptography.SHA256 lSha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // Recomputes the hash with the same salt. The comparison ignores case, so a stored
                // hash in uppercase hex also matches.
                string lTestHash = GetHash(aSource, aSalt);

                if (StringComparer.OrdinalIgnoreCase.Compare(lTestHash, aHash) == 0)
                {
                    lRetVal = true;
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Decrypt an encrypted string into an output string builder
        /// </summary>
        /// <param name="aEncrypted">Encrypted string.</param>
        /// <param name="aStringBuilder">StringBuilder into which decrypted chars should be appended.</param>
        private static void DecryptString(string aEncrypted, StringBuilder aStringBuilder)
        {
            // Same decoding as the public DecryptString, but it appends to a shared builder
            // instead of building a new string for each character.
            for (int i = 0; i < aEncrypted.Length / 2; ++i)
            {
                string lChar = aEncrypted.Substring(i * 2, 2);
                ushort lKeyChar = mEncryptKey[i % mEncryptKey.Length];
                ushort lHexVal = ushort.Parse(lChar, System.Globalization.NumberStyles.HexNumber);
                lHexVal ^= lKeyChar;
                aStringBuilder.Append((char)lHexVal);
            }
        }
    }
}
