/*
 * Encrypts and decrypts the stored camera and speaker credentials with AES. The key is derived
 * once from fixed inputs, so every process using this class produces and reads the same values.
 * Each encryption uses a fresh random IV, so one plain text gives different cipher texts each
 * time. DecryptPassword reads the IV back from the first block.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AICameraCommon.Utils
{
    /// <summary>
    /// Keeps camera accounts out of plain text in the role configuration: AES with a random IV
    /// written in front of the cipher text, Base64 encoded.
    /// </summary>
    public static class StrongPW
    {
        /// <summary>
        /// PBKDF2 with 1000 iterations yields 32 bytes, giving AES-256; changing any input makes
        /// values already stored undecryptable.
        /// </summary>
        private static readonly byte[] s_key = new Rfc2898DeriveBytes("AICameraCommon.StrongPW", Encoding.UTF8.GetBytes("AICameraPlugin"), 1000).GetBytes(32);

        public static string EncryptPassword(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(s_key, aes.IV))
            using (var ms = new MemoryStream())
            {
                // The IV goes first, unencrypted; DecryptPassword reads back exactly BlockSize/8 =
                // 16 bytes.
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    cs.Write(bytes, 0, bytes.Length);
                }
                // Example: "abc" pads to one 16-byte block, so 16 IV bytes plus 16 cipher bytes
                // give 32 bytes, which is 44 Base64 characters. Null is encrypted as an empty
                // string, producing one padding block.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string DecryptPassword(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                var iv = new byte[aes.BlockSize / 8];
                // Input shorter than one block makes Array.Copy throw; a wrong key or damaged data
                // makes the final transform throw CryptographicException.
                Array.Copy(data, iv, iv.Length);
                using (var decryptor = aes.CreateDecryptor(s_key, iv))
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        public static string DecryptPasswordForClient(string cipherText)
        {
            return DecryptPassword(cipherText);
        }
    }
}
