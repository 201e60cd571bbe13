using System;
using System.IO;
using System.Globalization;
using System.Text;

namespace PMSConnector.Server
{
    /// <summary>
    /// Class for a Slida Informations File
    /// </summary>
    public class SLIDAFile
    {
        private string m_fileName;
        private Encoding m_target_encoding;

        // All entries are in bytes.
        private const int TIME_LEN = 8;    // Sizeof time
        private const int MACHINE_LEN = 20;    // Maximum length of machine name
        private const int TOKEN_LEN = 1;    // Sizeof token
        private const int NULL_LEN = 1;    // Sizeof NULL
        private const int NAME_LEN = 12;    // Maximum length of name
        private const int FNAME_LEN = 20;    // Maximum length of first name
        private const int PRAC_LEN = 4;   // Maximum length of practice number
        private const int DOB_LEN = 12;    // Sizeof date of birth
        private const int SKASSE_LEN = 31;    // Sizeof health insurance number
        private const int MAX_GCPNO_LEN = 99;    // Maximum length of GCPNO
        private const int SEX_LEN = 5;    // Sizeof gender Patient
        private const int MAX_TARIFF_LEN = 99;    // Maximum length of tariff number

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SLIDAFile()
		{
            // Write File with current target encoding (depends on user setting in control panel)
            int codePage = Encoding.Default.CodePage;
            // For code pages 949, 932 and 950 the ANSI code page itself is used; every other
            // system writes with the OEM code page of the current culture.
            if (codePage == 949 || codePage == 932 || codePage == 950)
            {
                m_target_encoding = Encoding.GetEncoding(codePage);
            }
            else
            {
                m_target_encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            }

		}

        /// <summary>
        /// Write patient data with A-Token-Record in  a Slida File 
        /// </summary>
        /// <returns></returns>
        public bool InsertAToken(PatientData data)
        {
            // Get MachineName
            string machineName = Environment.MachineName;

            // Current Date
            string dateString = System.DateTime.Now.ToString("dd.MM.yyyy");

            // Current Time
            string timeString = System.DateTime.Now.ToString("HH:mm:ss");

            string sessionNumber = "0";

            // FileShare.None keeps other processes from opening the exchange file while the record
            // is appended.
            FileStream slidaStream = new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.None);
            // Strings and the token char are encoded with m_target_encoding, so the byte counts in
            // len must use the same encoding.
            BinaryWriter slidaWriter = new BinaryWriter(slidaStream,m_target_encoding);
            try
            {

                //calc length of byte length of each value plus length of 0-Byte
                int len = 4;
                len = len + 1 + m_target_encoding.GetByteCount(data.Name);
                len = len + 1 + m_target_encoding.GetByteCount(data.FirstName);
                // Date and card index are counted by char count, which equals their byte count only
                // while they contain single-byte characters.
                len = len + 1 + data.DateOfBirth.Length;
                len = len + 1 + data.ExtCardIndex.Length;
                len = len + 1 + m_target_encoding.GetByteCount(machineName);
                len = len + 1 + dateString.Length;
                len = len + 1 + timeString.Length;
                // These two bytes are the two zero token-data bytes written after the time.
                len = len + 2;
                len = len + 1 + sessionNumber.Length;
                // These two bytes are the CR LF that ends the record, so the length covers the whole
                // record as written.
                len = len + 2;
           

                // The length is written as a 16-bit value, so the record size must stay below 32768
                // bytes.
                slidaWriter.Write((short)len);  // 2-Byte length of token
                slidaWriter.Write('A');			// which token?
                slidaWriter.Write((byte)0);    // Give token type 


                // Writing a char array emits only the encoded bytes, with no length prefix, so each
                // field relies on its trailing zero as the separator.
                slidaWriter.Write(data.Name.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL

                slidaWriter.Write(data.FirstName.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.DateOfBirth.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.ExtCardIndex.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(machineName.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(dateString.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(timeString.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write((byte)0);    // Token-Daten
                slidaWriter.Write((byte)0);    // Token-Daten

                slidaWriter.Write(sessionNumber.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write((byte)13);
                slidaWriter.Write((byte)10);

                slidaWriter.Flush();
            }
            finally
            {
                slidaWriter.Close();
                slidaStream.Close();
            }

            return true;

        }

        /// <summary>
        /// Add N-Token-Record to Slida File
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool InsertNToken(PatientData data)
        {

            FileStream slidaStream = new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.None);
            BinaryWriter slidaWriter = new BinaryWriter(slidaStream,m_target_encoding);
            try
            {

                // Token-Data
                // Name
                // FirstName
                // DateOfBirth
                // ExtCardIndex
                // Sex
                // PermanentDentist

                // Calculate length of byte length of each value plus length of 0-Byte
                int len = 4;
                len = len + 1 + m_target_encoding.GetByteCount(data.Name);
                len = len + 1 + m_target_encoding.GetByteCount(data.FirstName);
                len = len + 1 + data.DateOfBirth.Length;
                len = len + 1 + data.ExtCardIndex.Length;
                len = len + 1 + data.Sex.Length;
                len = len + 1 + m_target_encoding.GetByteCount(data.PermanentDentist);
                // These are the two closing zero bytes. The next two bytes are the CR LF.
                len = len + 2;
                len = len + 2;

                slidaWriter.Write((short)len);  // 2-Byte length of token
                slidaWriter.Write('N');			// which token?
                slidaWriter.Write((byte)0);    // Give token type 

                slidaWriter.Write(data.Name.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL

                slidaWriter.Write(data.FirstName.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.DateOfBirth.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.ExtCardIndex.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.Sex.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.PermanentDentist.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write((byte)0);    
                slidaWriter.Write((byte)0);    // End of Token


                slidaWriter.Write((byte)13);
                slidaWriter.Write((byte)10);

                slidaWriter.Flush();
            }
            finally
            {
                slidaWriter.Close();
                slidaStream.Close();
            }

            return true;


        }

        /// <summary>
        /// Add X-Token-Record to Slida File 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool InsertXToken(PatientData data)
        {

            // Write Patientinformation to File
            FileStream slidaStream = new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.None);
            BinaryWriter slidaWriter = new BinaryWriter(slidaStream,m_target_encoding);
            try
            {

                // Token-Data
                // ExternalPatNum
                // Name
                // FirstName
                // DateOfBirth
                // ExtCardIndex
                // Sex
                // Unused
                // MachineName
                // Date
                // Time
            
                // Calc length of byte length of each value plus length of 0-Byte
                int len = 4;
                // The tick count serves as the external patient number, so it changes on every call.
                // It can be negative once the machine has run long enough.
                int extPatNum = Environment.TickCount;
                string extPatNumString = extPatNum.ToString();
                string dateString = System.DateTime.Now.ToString("dd.MM.yyyy");
                string timeString = System.DateTime.Now.ToString("HH:mm:ss");
                string machineName = Environment.MachineName;
                len = len + 1 + m_target_encoding.GetByteCount(extPatNumString);
                len = len + 1 + m_target_encoding.GetByteCount(data.Name);
                len = len + 1 + m_target_encoding.GetByteCount(data.FirstName);
                len = len + 1 + data.DateOfBirth.Length;
                len = len + 1 + data.ExtCardIndex.Length;
                len = len + 1 + data.Sex.Length;
                // These three single bytes are the empty insurance fields written after Sex.
                len = len + 1;
                len = len + 1;
                len = len + 1;
                len = len + 1 + m_target_encoding.GetByteCount(machineName);
                len = len + 1 + dateString.Length;
                len = len + 1 + timeString.Length;
                // This covers the tariff byte and the end-of-token byte. The next 2 bytes are the CR
                // LF.
                len = len + 2;
                len = len + 2;

                slidaWriter.Write((short)len);  // 2-Byte length of token
                slidaWriter.Write('X');			// which token?
                slidaWriter.Write((byte)0);    // Give token type 

                slidaWriter.Write(extPatNumString.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL

                slidaWriter.Write(data.Name.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL

                slidaWriter.Write(data.FirstName.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.DateOfBirth.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.ExtCardIndex.ToCharArray()); // Externe Nummer
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(data.Sex.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write((byte)0);    // HealthInsuranceState
                slidaWriter.Write((byte)0);    // HealthInsuraceSKasse
                slidaWriter.Write((byte)0);    // HealthInsuraceGCPNO
                slidaWriter.Write(machineName.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(dateString.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write(timeString.ToCharArray());
                slidaWriter.Write((byte)0);    // Add a terminating NULL 

                slidaWriter.Write((byte)0);    // HealthInuraceTariff
                slidaWriter.Write((byte)0);    // End of token

                slidaWriter.Write((byte)13);
                slidaWriter.Write((byte)10);

                slidaWriter.Flush();
            }
            finally
            {
                slidaWriter.Close();
                slidaStream.Close();
            }

            return true;


        }

        /// <summary>
        /// Remove first element from fileStream
        /// </summary>
        public void DeleteFirstToken()
        {
            // The stored length counts the whole record, including its own 2 bytes.
            ushort len = 0;

            // Test if files exists
            if (File.Exists(m_fileName))
            {

                // File name for backup file
                string backupFile = Path.ChangeExtension(m_fileName, "backup");

                // Test if backup file exists
                if (File.Exists(backupFile))
                {
                    // The backup name is reused on every call, so an older backup is removed
                    // before the move.
                    File.Delete(backupFile);
                }


                // Transfere file m_fileName to backupFile
                File.Move(m_fileName, backupFile);

                // Get length of backup file
                FileInfo fileBackup = new FileInfo(backupFile);

                // Open file
                FileStream backupStream = File.OpenRead(backupFile);
                // The backup is read back while the original name is free for the rewritten file.
                BinaryReader backupReader = new BinaryReader(backupStream);
                FileStream newStream = null;

                try
                {

                    // Test if backup file is empty
                    if (backupReader.PeekChar() != -1)
                    {
                        // Get length of first token
                        len = backupReader.ReadUInt16();
                        // The 2 bytes of the length field are already consumed, so skipping len-2
                        // bytes lands on the start of the second record.
                        backupReader.ReadBytes(len-2);

                        // Create new file for m_fileName
                        newStream = new FileStream(m_fileName, System.IO.FileMode.Create);
                        BinaryWriter newWriter = new BinaryWriter(newStream);


                        // Example: a 100-byte file whose first record has length 38 copies the
                        // remaining 62 bytes.
                        long remainingBytes = fileBackup.Length - len;
                        newWriter.Write(backupReader.ReadBytes((int)remainingBytes));


                        newWriter.Close();
                        newStream.Close();

                        backupReader.Close();
                        backupReader = null;

                    }

                    backupStream.Close();
                    backupStream.Dispose();
                    backupStream = null;
                    // The backup is deleted only after the rewritten file is closed. If an
                    // exception occurs, the backup stays on disk.
                    File.Delete(backupFile);

                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Closed here as well, so that a failed read or write leaves neither file open.
                    if (newStream != null)
                        newStream.Close();
                    if (backupStream != null)
                        backupStream.Close();
                }


            }

        }

        /// <summary>
        /// Waits until a file no longer grows
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsFileLockedWaitForNoGrow(string fileName)
        {


            // A missing file returns false without waiting.
            if (!(File.Exists(fileName)))
            {
                return false;
            }
            try
            {


                FileInfo data = new FileInfo(fileName);
                // wait while it is still growing
                long length;
                // The size is sampled every 2 seconds until two samples match, so this blocks for
                // at least 2 seconds.
                do
                {
                    length = data.Length;
                    System.Threading.Thread.Sleep(2000); // sleep 2 seconds
                    // check size again
                    data.Refresh();
                }
                while (length < data.Length);

            }
            catch (Exception)
            {
                // Any I/O error while polling is reported as false, the same as a missing file.
                return false;
            }

            return true;

        } // End of IsFileLockedWaitForNoGrow

        /// <summary>
        /// Test if a file is accessible exclusively for writing
        /// </summary>
        /// <param name="strPath">File to test</param>
        /// <returns>Accessible?</returns>
        public bool IsFileAccessible(string strPath)
        {
            // A missing file is not accessible
            if (!(File.Exists(strPath)))
            {
                return false;
            }

            FileStream stream = null;


            // The open is retried every 100 ms with no upper limit, so the call blocks until the
            // file can be opened, unless it is gone meanwhile or may not be opened at all.
            while (stream == null)
            {
                try
                {
                    stream = File.Open(strPath, System.IO.FileMode.Open);
                }
                catch (Exception e)
                {
                    if (e is UnauthorizedAccessException || !File.Exists(strPath))
                        return false;

                    // sleep 100ms
                    System.Threading.Thread.Sleep(100);
                }
            }
            stream.Close();
            stream.Dispose();

            // File is writeable
            return true;
        } // End of IsFileAccessible


        /// <summary>
        /// Delete a directory and its contents
        /// </summary>
        /// <param name="strFolderPath"></param>
        public void DeleteFolderContent(string strFolderPath)
        {
            DirectoryInfo di = new DirectoryInfo(strFolderPath);

            if (!di.Exists)
            {
                throw new Exception("Datacontainer not found");

            }

            // If directory exists delete files 
            // delete all files in directory
            foreach (FileInfo file in di.GetFiles())
            {
                // Files that cannot be deleted are skipped. Subdirectory deletion below is not
                // caught and can throw.
                try
                {
                    file.Delete();
                }
                catch
                {
                    continue;
                }
            }

            // delete all subdirectories
            foreach (DirectoryInfo directory in di.GetDirectories())
            {
                directory.Delete(true);
            }
        }

    }
}
