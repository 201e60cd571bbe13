using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;

namespace LicenseUtil
{
    class Program
    {
      
        #region -- Main program ------------------------------------------------

        /// <summary>
        /// Main program
        /// </summary>
        /// <param name="args">command and its parameters</param>
        /// <returns>0 = OK
        ///          1 = License found
        ///         -1 = No or invalid arguments
        /// </returns>
        static int Main(string[] args)
        {

            if (args.Length == 0)
                return -1;

            // Command names are case-sensitive and the argument count must match exactly.
            if ((args.Length == 3) && args[0].Equals("testlicense"))
                return (WriteTestLicense(args[1], args[2]));

            if ((args.Length == 2) && args[0].Equals("checklicense"))
                return (IsLicenseAvailable(args[1]));

            return -1;
        }

        #endregion

        #region -- IsLicenseAvailable ------------------------------------------

        /// <summary>
        /// Check if license is available
        /// </summary>
        /// <param name="strRegKey">name of the license registry key</param>
        /// <returns>OK = 1
        ///          No = 0</returns>
        private static int IsLicenseAvailable(string strRegKey)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software", false);
            key = key.OpenSubKey("Microsoft\\Windows\\" + strRegKey);
            if (key == null)
                return 0;

            // Only the presence of "Value" counts. The stored date is not decrypted or compared
            // with today.
            if (key.GetValue("Value") == null)
                return 0;

            return 1;
        }

        #endregion

        #region -- WriteTestLicense --------------------------------------------

        /// <summary>
        /// Write test license into registry
        /// </summary>
        /// <param name="strRegKey">name of the license registry key</param>
        /// <param name="strDays">number of trial days</param>
        /// <returns>0</returns>
        private static int WriteTestLicense(string strRegKey, string strDays)
        {
            RegistryKey key;
            // CreateSubKey also opens an existing key, so running this again overwrites "Value".
            key = Registry.LocalMachine.OpenSubKey("Software", true).CreateSubKey("Microsoft\\Windows\\" + strRegKey);

            DateTime dtDate;
            dtDate = DateTime.Now;

            DateTime dtTrialDate;
            // Convert.ToInt32 throws on non-numeric text. For example, "30" run on 1 March gives
            // 31 March, and a negative number gives a past date.
            dtTrialDate = dtDate.AddDays( Convert.ToInt32( strDays )  );
            // Only the expiry date is kept, with no time, and it is formatted in the current
            // culture.
            string strRegDate = dtTrialDate.ToLongDateString();
            strRegDate = Crypt(strRegDate, "YOUR-SECRET-PASSWORD", true);
            key.SetValue("Value", strRegDate);

            return 0;
        }

        #endregion

        #region -- Crypt -------------------------------------------------------

        /// <summary>
        /// Crypt a string with a secret key
        ///
        /// To verify our license we save an encrypted date into our registry key,
        /// so a user can't just change the date.
        /// </summary>
        /// <param name="s_Data">string to encrypt / decrypt</param>
        /// <param name="s_Password">secret key</param>
        /// <param name="b_Encrypt">if is set, we want to encrypt, else we want to decrypt</param>
        /// <returns>encrypted or decrypted text</returns>
        private static string Crypt(string s_Data, string s_Password, bool b_Encrypt)
        {
            byte[] arr_Salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            PasswordDeriveBytes pdb_KeyGen = new PasswordDeriveBytes(s_Password, arr_Salt);

            //use Rijndael algorithm to encrypt / decrypt our string
            Rijndael rnd_Alg = Rijndael.Create();

            // Key and IV are read in this order from one derived byte stream, so decrypting needs
            // the same password, salt and order: the first 32 bytes become the key and the next 16
            // the IV.
            rnd_Alg.Key = pdb_KeyGen.GetBytes(32);
            rnd_Alg.IV = pdb_KeyGen.GetBytes(16);

            ICryptoTransform ict_Transform;
            if (b_Encrypt == true)    //do we want to encrypt..
                ict_Transform = rnd_Alg.CreateEncryptor();
            else                //..or do we decrypt
                ict_Transform = rnd_Alg.CreateDecryptor();

            MemoryStream msm_Data = new MemoryStream();

            CryptoStream cst_Output = new CryptoStream(msm_Data, ict_Transform, CryptoStreamMode.Write);

            byte[] arr_Data;
            //convert our string into a byte array.. (and use Unicode encoding type, so special
            //characters and umlauts work as well)
            if (b_Encrypt == true)
                arr_Data = Encoding.Unicode.GetBytes(s_Data);
            else
                arr_Data = Convert.FromBase64String(s_Data);


            try
            {
                //Write our data and close output stream for Cryptography stream
                cst_Output.Write(arr_Data, 0, arr_Data.Length);
                // Close writes the final padded block into msm_Data, so the array must be read
                // only after this call.
                cst_Output.Close();

                //convert encrypted data into a Base64-encoded string, or decrypted data into Unicode text
                if (b_Encrypt == true)
                    return Convert.ToBase64String(msm_Data.ToArray());
                else
                    return Encoding.Unicode.GetString(msm_Data.ToArray());
            }
            catch
            {
                // Any failure inside the try, such as a wrong password or bad padding while
                // decrypting, returns null. Invalid Base64 input throws earlier, outside the try.
                return null;
            }
        }

        #endregion
    }
}
