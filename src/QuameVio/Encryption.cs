/*
 * Converts text to Base64 holding a fresh 16-byte IV followed by the AES-CBC ciphertext of its
 * UTF-8 bytes, and converts that back to text. Both directions use one key, derived once from a
 * fixed text. Decrypt reads the first block of bytes as the IV and the rest as ciphertext, so it
 * depends on the exact layout that Encrypt writes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuameVio
{
    /// <summary>
    /// The symmetric scheme of the game's stored data files: AES with a random IV before the
    /// ciphertext, as Base64. Decrypt throws on text this scheme did not make.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// SHA-256 gives 32 bytes, so AES runs with a 256-bit key; a different text here would
        /// leave every stored file unreadable.
        /// </summary>
        private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("QuameVio.Lannodex.DataFiles"));

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                // A new IV on each call makes equal texts encrypt differently; it is stored in
                // front because Decrypt needs it.
                aes.GenerateIV();
                // PKCS7 padding rounds up to whole 16-byte blocks: 5 bytes of text give 16 of
                // ciphertext, 32 bytes with the IV.
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                var all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        public static string Decrypt(string encryptedText)
        {
            // Text that is not Base64 throws FormatException here, before any decryption.
            byte[] all = Convert.FromBase64String(encryptedText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                int ivLength = aes.BlockSize / 8;
                // BlockSize is 128 bits, so ivLength is 16; input of 16 bytes or fewer holds no
                // cipher block.
                if (all.Length <= ivLength)
                {
                    throw new CryptographicException("Too short to be encrypted data.");
                }
                byte[] iv = new byte[ivLength];
                Array.Copy(all, iv, ivLength);
                // DecryptCbc checks the padding and throws CryptographicException when it does not
                // match.
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(all, ivLength, all.Length - ivLength), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
