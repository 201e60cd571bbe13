using System;
using System.Security.Cryptography;
using System.IO;

internal class StringCipher
{
    private static SymmetricAlgorithm GetCryptoAlgorithm(string password)
    {
        byte[] salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
        SymmetricAlgorithm algo = Rijndael.Create();
        Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
        algo.Padding = PaddingMode.ISO10126;
        // Key must be taken before IV: both come from one derived byte stream, so swapping these
        // calls would derive different values and earlier ciphertexts would not decrypt.
        algo.Key = pdb.GetBytes(32);
        algo.IV = pdb.GetBytes(16);
        return algo;
    }

    public static string Encrypt(string clearText, string password)
    {
        // Get the password that will generate our algo, then setup our Algorithm and the buffer for our encrypted data
        SymmetricAlgorithm algo = GetCryptoAlgorithm(password);
        // UTF-16 is used here and in Decrypt; the two must use the same encoding.
        byte[] clearData = System.Text.Encoding.Unicode.GetBytes(clearText);
        MemoryStream ms = new MemoryStream();

        // Create our crypto stream
        CryptoStream cs = new CryptoStream(ms, algo.CreateEncryptor(), CryptoStreamMode.Write);

        // Do all that cryptographic magic!!!
        cs.Write(clearData, 0, clearData.Length);
        // Closing writes the final padded block; reading ms before this would drop it.
        cs.Close();

        // Return the results
        return Convert.ToBase64String(ms.ToArray());
    }

    public static string Decrypt(string cipherText, string password)
    {
        // Get the password that will generate the Algorithm, the setup the Algo and the buffer to hold the decrypted data
        SymmetricAlgorithm algo = GetCryptoAlgorithm(password);
        byte[] cipherData = Convert.FromBase64String(cipherText);
        MemoryStream ms = new MemoryStream();

        // Create our CryptoStream
        CryptoStream cs = new CryptoStream(ms, algo.CreateDecryptor(), CryptoStreamMode.Write);

        // Do the math!
        cs.Write(cipherData, 0, cipherData.Length);
        cs.Close();

        // return the results...
        return System.Text.Encoding.Unicode.GetString(ms.ToArray());
    }
}
