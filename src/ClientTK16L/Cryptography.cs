using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ClientTK16L
{
    /// <summary>
    /// Шифрование паролей, хранимых в файлах конфигурации и настроек программы.
    /// Симметричный шифр AES; ключ и вектор инициализации выводятся из строки-ключа вызывающего,
    /// результат - строка Base64.
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// The salt is fixed. Changing it, like changing the key string, leaves previously stored
        /// values undecryptable.
        /// </summary>
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("ClientTK16L.Cryptography");

        /// <summary>
        /// Зашифровать строку
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(key))
            using (ICryptoTransform transform = algorithm.CreateEncryptor())
            {
                return Convert.ToBase64String(Transform(transform, data));
            }
        }

        /// <summary>
        /// Расшифровать строку, полученную Encrypt с тем же ключом
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(key))
            using (ICryptoTransform transform = algorithm.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(Transform(transform, data));
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(string key)
        {
            SymmetricAlgorithm algorithm = Aes.Create();
            // Uses 1000 iterations. The first 32 bytes become the AES-256 key and the next 16
            // bytes the IV, and this order matters. Because the IV depends only on the key string,
            // equal texts encrypt to equal output.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, _salt, 1000))
            {
                algorithm.Key = derive.GetBytes(32);
                algorithm.IV = derive.GetBytes(16);
            }
            return algorithm;
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ToArray so that the final padded block
                // is written.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
