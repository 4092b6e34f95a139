/*
 * Encrypts and decrypts bytes or text with Rijndael, deriving both the key and the IV from a seed
 * string and a salt through PBKDF2. Text goes through UTF-8 without a byte-order mark, and the
 * Base64 variants wrap the binary ones. Decryption gives the original data back only when it is
 * called with the same seed, key size and salt used for encryption.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;

namespace ViewProp
{
    public class Encryption
    {
        /// <summary>
        /// Encodes the text as UTF-8 without a byte-order mark and encrypts the bytes.
        /// </summary>
        public static byte[] EncryptToBinary (string clearText, string keySeed, int keySize, string salt)
        {
            byte[] clearBytes = new UTF8Encoding (false).GetBytes (clearText);
            return EncryptToBinary (clearBytes, keySeed, keySize, salt);
        }

        /// <summary>
        /// A null input returns null. Closing the CryptoStream writes the final padded block before
        /// the buffer is copied out.
        /// </summary>
        public static byte[] EncryptToBinary (byte[] clearText, string keySeed, int keySize, string salt)
        {
            if (clearText != null) {
                using (MemoryStream ms = new MemoryStream ()) {
                    using (ICryptoTransform ic = Cryptor (keySeed, keySize, salt).CreateEncryptor ()) {
                        using (CryptoStream cs = new CryptoStream (ms, ic, CryptoStreamMode.Write)) {
                            cs.Write (clearText, 0, clearText.Length);
                            cs.Close ();
                            return ms.ToArray();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A null result from EncryptToBinary makes Convert.ToBase64String throw
        /// ArgumentNullException.
        /// </summary>
        public static string EncryptToBase64 (string clearText, string keySeed, int keySize, string salt)
        {
            byte[] cipherBytes = EncryptToBinary (clearText, keySeed, keySize, salt);
            return Convert.ToBase64String (cipherBytes);
        }

        public static string EncryptToBase64 (byte[] clearText, string keySeed, int keySize, string salt)
        {
            byte[] cipherBytes = EncryptToBinary (clearText, keySeed, keySize, salt);
            return Convert.ToBase64String (cipherBytes);
        }

        public static string DecryptFromBinaryToString (byte[] data, string keySeed, int keySize, string salt)
        {
            byte[] passBytes = DecryptFromBinaryToArray (data, keySeed, keySize, salt);
            return new UTF8Encoding (false).GetString (passBytes);
        }

        /// <summary>
        /// Null data returns null. FlushFinalBlock strips the padding; a wrong seed, salt or key
        /// size normally fails here with a CryptographicException.
        /// </summary>
        public static byte[] DecryptFromBinaryToArray  (byte[] data, string keySeed, int keySize, string salt)
        {
            if (data != null) {
                using (MemoryStream ms = new MemoryStream ()) {
                    using (ICryptoTransform ic = Cryptor (keySeed, keySize, salt).CreateDecryptor ()) {
                        using (CryptoStream cs = new CryptoStream (ms, ic, CryptoStreamMode.Write)) {
                            cs.Write (data, 0, data.Length);
                            cs.FlushFinalBlock ();
                            return ms.ToArray ();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Invalid Base64 throws FormatException before any decryption is tried.
        /// </summary>
        public static string DecryptFromBase64ToString (string cipherText, string keySeed, int keySize, string salt)
        {
            byte[] cipherBytes = Convert.FromBase64String (cipherText);
            return DecryptFromBinaryToString (cipherBytes, keySeed, keySize, salt);
        }

        public static byte[] DecryptFromBase64ToArray (string cipherText, string keySeed, int keySize, string salt)
        {
            byte[] cipherBytes = Convert.FromBase64String (cipherText);
            return DecryptFromBinaryToArray (cipherBytes, keySeed, keySize, salt);
        }

        /// <summary>
        /// Builds the cipher for one call. Key bytes are drawn from the PBKDF2 stream before the
        /// IV, so the IV depends on the key size. Decrypting with a different key size therefore
        /// yields a different key and a different IV.
        /// </summary>
        static RijndaelManaged Cryptor (string keySeed, int keySize, string saltString)
        {
            const string cBase = "REPLACE_WITH_SALT";

            // A null salt is replaced by the constant, and a salt shorter than 8 characters has
            // the constant appended. This keeps the salt at 8 bytes or more, which
            // Rfc2898DeriveBytes requires.
            if (saltString == null)
                saltString = cBase;
            else if (saltString.Length < 8)
                saltString += cBase;

            byte[] salt = Encoding.UTF8.GetBytes(saltString);
            // 1000 iterations of PBKDF2 over the seed and salt.
            Rfc2898DeriveBytes rd = new Rfc2898DeriveBytes (keySeed, salt, 1000);
            RijndaelManaged rm = new RijndaelManaged ();

            // Only 192 and 256 are used as given. Any other size, such as 64, falls back to a
            // 128-bit key taken from 16 derived bytes.
            switch(keySize) {
                case 192:
                case 256:
                    rm.KeySize = keySize;
                    rm.Key = rd.GetBytes (keySize / 8);
                    break;

                case 128:
                default:
                    rm.KeySize = 128;
                    rm.Key = rd.GetBytes (16);
                    break;
            }

            // A 16-byte IV matches Rijndael's default 128-bit block.
            rm.IV = rd.GetBytes (16);

            return rm;
        }
    }
}
