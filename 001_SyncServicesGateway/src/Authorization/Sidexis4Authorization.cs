namespace SyncServicesGateway.Authorization
{
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Provides the authorization token to be sent with Sidexis 4 API commands.
    /// </summary>
    /// <remarks>
    /// The three embedded resource files are the key and initialization vector, 
    /// as well as the encrypted auth code.
    /// </remarks>
    public class Sidexis4Authorization
    {
        /// <summary>
        /// Returns the authorization code for the Sidexis API commands.
        /// </summary>
        /// <returns>Authorization code.</returns>
        public static string GetAuthToken()
        {
            // All three resources are read from the assembly that contains this method. Renaming
            // the namespace or folder changes the manifest names and breaks the lookup. A missing
            // resource yields null, and CreateDecryptor or TransformFinalBlock then throws.
            byte[] key = LoadResource(Assembly.GetExecutingAssembly(), "SyncServicesGateway.Authorization.k.dat");
            byte[] initVector = LoadResource(Assembly.GetExecutingAssembly(), "SyncServicesGateway.Authorization.v.dat");
            byte[] encryptedCode = LoadResource(Assembly.GetExecutingAssembly(), "SyncServicesGateway.Authorization.e.dat");

            string tk = string.Empty;

            // Aes.Create uses the platform defaults, CBC mode with PKCS7 padding. The key length
            // must be 16, 24 or 32 bytes, and the vector must be 16 bytes, or CreateDecryptor
            // throws.
            using (Aes aes = Aes.Create())
            {
                // If no AES implementation is available, the method returns an empty string rather
                // than throwing.
                if (aes != null)
                {
                    ICryptoTransform decryptor = aes.CreateDecryptor(key, initVector);
                    // TransformFinalBlock removes the padding. The encrypted data must be a whole
                    // number of 16-byte blocks, or it throws CryptographicException.
                    byte[] cryptedBytes = decryptor.TransformFinalBlock(encryptedCode, 0, encryptedCode.Length);
                    // The decrypted bytes are read as UTF-8.
                    tk = Encoding.UTF8.GetString(cryptedBytes);
                }
            }

            return tk;
        }

        /// <summary>
        /// Returns the whole named resource as bytes. It returns null when no assembly is given or
        /// no resource has that name.
        /// </summary>
        private static byte[] LoadResource(Assembly theExecutingAssembly, string name)
        {
            if (theExecutingAssembly == null)
            {
                return null;
            }

            using (Stream s = theExecutingAssembly.GetManifestResourceStream(name))
            {
                if (s == null)
                {
                    return null;
                }
                // The buffer is sized from the stream's Length, so the stream must support
                // seeking.
                byte[] tmpBytes = new byte[s.Length];
                s.Read(tmpBytes, 0, tmpBytes.Length);
                return tmpBytes;
            }
        }
    }
}
