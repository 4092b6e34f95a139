/*
 * Adds helpers on strings, dates, GUIDs and the binary reader and writer. Dates are formatted as
 * yyyy-MM-dd. Strings are hashed over their UTF-16 bytes. The reader and writer helpers pair up:
 * each Write method emits the format its matching Read method expects.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.IO;

namespace ViewProp
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Byte length of a Guid, 16, read as a block by ReadGuid.
        /// </summary>
        private static readonly int guidLength = Guid.Empty.ToByteArray ().Length;

        /// <summary>
        /// Treats the number as DateTime ticks.
        /// </summary>
        public static string ToDateString (this long ticks)
        {
            DateTime dateTime = new DateTime (ticks);
            return ToDateString (dateTime);
        }

        public static string ToDateString (this DateTime dt)
        {
            return dt.ToString ("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lower-cases first so that words in all capitals also get title case, as in "NEW YORK" to
        /// "New York". The current thread's culture decides the casing rules.
        /// </summary>
        public static string ToTitleCase (this string input) {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            TextInfo textInfo = cultureInfo.TextInfo;

            string lower = textInfo.ToLower (input);
            return textInfo.ToTitleCase (lower);
        }

        /// <summary>
        /// UTF-16 little-endian without a byte-order mark, two bytes per character for most text;
        /// "AB" gives 4 bytes. Every hash helper below hashes these bytes, not UTF-8.
        /// </summary>
        public static byte[] GetBytes (this string input) {
            UnicodeEncoding uni = new UnicodeEncoding();
            byte[] bytes = uni.GetBytes(input);
            return bytes;
        }

        // Simple string hash function (case sensitive)
        public static int HashCode (this string input) {
            // Each byte does hash = hash * 33 XOR byte. An empty string gives 5381. "A", whose
            // bytes are 0x41 and 0x00, gives 177636 and then 5861988, which masks to 29284.
            ulong hash = 5381;
            byte [] bytes = GetBytes (input);

            for (int i = 0; i < bytes.Length; i++) {
                hash = ((hash << 5) + hash) ^ bytes[i];
            }

            // Keeping the low 15 bits puts every result in the range 0 to 32767.
            return (int)(hash & 0x7FFF);
        }

        // Various string hash functions
        public static byte[] HashSHA256 (this string input) {
            // Returns the 32-byte SHA-256 digest. HashSHA1 gives 20 bytes and HashMD5 16.
            byte[] bytes = GetBytes (input);
            byte[] hash = null;

            using (SHA256 sha256 = new SHA256CryptoServiceProvider()) {
                hash = sha256.ComputeHash(bytes);
            }

            return hash;
        }

        public static byte[] HashSHA1(this string input) {
            byte[] bytes = GetBytes (input);
            byte[] hash = null;
            
            // The native SHA256 implementation is broken on Windows XP
            // http://support.microsoft.com/kb/948768
            using(SHA1 sha = new SHA1CryptoServiceProvider()) {
                hash = sha.ComputeHash (bytes);
            }

            return hash;
        }

        public static byte[] HashMD5(this string input) {
            byte[] bytes = GetBytes (input);
            byte[] hash = null;

            using(MD5 md5 = new MD5CryptoServiceProvider()) {
                hash = md5.ComputeHash(bytes);
            }

            return hash;
        }

        public static string HashSHA1(this Guid input) {
            byte[] byteHash = null;
            
            // The native SHA256 implementation is broken on Windows XP
            // http://support.microsoft.com/kb/948768
            using(SHA1 sha = new SHA1CryptoServiceProvider()) {
                byteHash = sha.ComputeHash (input.ToByteArray());
            }

            // A 20-byte SHA-1 digest becomes a 28-character Base64 string.
            string strHash = Convert.ToBase64String(byteHash);
            return strHash;
        }

        /// <summary>
        /// Reads the format written by WriteString: a bool presence flag, then the length-prefixed
        /// string only when the flag is true. Named apart from BinaryReader.ReadString, which a
        /// call as reader.ReadString() would always reach instead.
        /// </summary>
        public static string ReadNullableString(this BinaryReader reader) {
            bool hasValue = reader.ReadBoolean();
            if (hasValue)
                return reader.ReadString();
            else
                return null;
        }

        public static string[] ReadStringArray(this BinaryReader reader) {
            byte count = reader.ReadByte();
            // A count of zero reads back as null, so an empty array written by WriteStringArray
            // returns as null.
            if (count > 0) {
                string [] rows = new string[count];
                for (int i = 0; i < count; i++)
                    rows [i] = reader.ReadString ();
                return rows;
            }
            else
                return null;
        }

        public static Guid? ReadGuid(this BinaryReader reader) {
            byte[] bytes = reader.ReadBytes(guidLength);
            Guid? value = new Guid(bytes);

            // The all-zero GUID is read back as null, which pairs with WriteGuid writing that
            // value for null. A real Guid.Empty also comes back as null.
            return value.Equals(Guid.Empty) ? null : value;
        }

        public static void WriteString(this BinaryWriter writer, string value) {
            bool hasValue = value != null;
            writer.Write(hasValue);
            if (hasValue)
                writer.Write(value);
        }

        public static void WriteStringArray (this BinaryWriter writer, string [] value) {
            // The count is stored in one byte, so only arrays of up to 255 entries round-trip with
            // ReadStringArray.
            byte count = (value != null) ? (byte)value.Length : (byte)0;
            writer.Write (count);

            for (int i = 0; i < count; i++)
                writer.Write (value [i]);
        }

        public static void WriteGuid(this BinaryWriter writer, Guid? value) {
            // Always writes 16 bytes, so ReadGuid can read a fixed-length block.
            byte[] bytes = value.HasValue ? value.Value.ToByteArray() : Guid.Empty.ToByteArray();
            writer.Write(bytes);
        }
    }
}
