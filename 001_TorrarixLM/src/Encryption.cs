using System;
using System.Security.Cryptography;
using System.Text;

namespace Torrarix.LM
{
    /// <summary>
    /// Encrypts the values the library keeps in the registry and in its feature files. The key is
    /// derived from the product id and version, so one product cannot read another's values. The
    /// output is hexadecimal, which is safe both as a registry key name and as file text.
    /// </summary>
    internal static class Encryption
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Torrarix.LM.Encryption");

        public static string EncryptIt(string value, int productId, int productVersion)
        {
            using (Aes aes = CreateAes(productId, productVersion))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                StringBuilder sb = new StringBuilder(cipher.Length * 2);
                foreach (byte b in cipher)
                {
                    sb.Append(b.ToString("X2"));
                }

                return sb.ToString();
            }
        }

        public static string DecryptIt(string value, int productId, int productVersion)
        {
            if (string.IsNullOrEmpty(value) || value.Length % 2 != 0)
            {
                throw new FormatException("The value is not an encrypted value.");
            }

            byte[] cipher = new byte[value.Length / 2];
            for (int index = 0; index < cipher.Length; index++)
            {
                cipher[index] = Convert.ToByte(value.Substring(index * 2, 2), 16);
            }

            using (Aes aes = CreateAes(productId, productVersion))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(int productId, int productVersion)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(string.Format("{0}.{1}", productId, productVersion), Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }

            return aes;
        }
    }
}
