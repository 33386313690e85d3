using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MIMICShared;

namespace SelraVik.Utils
{
    /// <summary>
    /// The encoding of the favourites and history files (*.bin in the data folder): AES with a
    /// fresh key and IV that are written ahead of the ciphertext, each as a 4-byte length and the
    /// bytes, like the credential files of MIMICShared.UserCredentials. The text is UTF-8.
    /// </summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// Returns the file bytes for text, or null (logged) when encryption fails.
        /// </summary>
        public static byte[] Encrypt(string text)
        {
            try
            {
                using (var aes = new AesCryptoServiceProvider())
                using (var output = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(output, Encoding.UTF8, true))
                    {
                        writer.Write(aes.Key.Length);
                        writer.Write(aes.Key);
                        writer.Write(aes.IV.Length);
                        writer.Write(aes.IV);
                    }
                    using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                    using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                        crypto.Write(bytes, 0, bytes.Length);
                        crypto.FlushFinalBlock();
                        return output.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Encrypt failed: {0}", ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Reverses Encrypt. Throws on bytes that are not in that format.
        /// </summary>
        public static string Decrypt(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var reader = new BinaryReader(input, Encoding.UTF8, true))
            using (var aes = new AesCryptoServiceProvider())
            {
                var key = reader.ReadBytes(reader.ReadInt32());
                var iv = reader.ReadBytes(reader.ReadInt32());
                using (var decryptor = aes.CreateDecryptor(key, iv))
                using (var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                using (var text = new StreamReader(crypto, Encoding.UTF8))
                {
                    return text.ReadToEnd();
                }
            }
        }
    }
}
