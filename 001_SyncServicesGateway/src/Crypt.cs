/*
 * Encrypts and decrypts strings with a password. Each call derives a Rijndael key and IV from the
 * password and streams the bytes through a CryptoStream into memory. Encryption turns UTF-16 text
 * into Base64, and decryption reverses this, so both sides need the same password.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace SyncServicesGateway
{
    class Crypt
    {
        private static SymmetricAlgorithm getAlgorithm(string password)
        {
            SymmetricAlgorithm algorithm = Rijndael.Create();
            Rfc2898DeriveBytes rdb = new Rfc2898DeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            algorithm.Padding = PaddingMode.ISO10126;
            // The key takes the first 32 derived bytes and the IV the next 16, so swapping these
            // calls changes both values.
            algorithm.Key = rdb.GetBytes(32);
            algorithm.IV = rdb.GetBytes(16);
            return algorithm;
        }

        public static string EncryptString(string clearText, string password)
        {
            SymmetricAlgorithm algorithm = getAlgorithm(password);
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            // Close flushes the final padded block; ToArray before it would miss that block.
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

        public static string DecryptString(string cipherText, string password)
        {
            SymmetricAlgorithm algorithm = getAlgorithm(password);
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherBytes, 0, cipherBytes.Length);
            // With a wrong password, the padding check can throw here.
            cs.Close();
            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }
    }
}
