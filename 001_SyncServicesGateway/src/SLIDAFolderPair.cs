/*
 * Forwards the tokens of a source mailslot file to a target mailslot one at a time, and copies the
 * image files or folders that M tokens name from the source folder to the target folder.
 * Contribute may first let a database reader fill the source folder, then checks both mailslot
 * files, saves a backup and loops. In the loop, GetNextToken loads the head token into
 * tokenLength, tokenType and tokenData, and Filter may reject it. ContributeImageBitmap or
 * ContributeStandardToken then passes the token on, and DeleteFirstToken rewrites the source file
 * without it. Those three fields are shared state, so GetNextToken must run before the other steps
 * for each token.
 */
using Common.NET;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.Globalization;

namespace SyncServicesGateway
{
    /// <summary>
    /// Here m_strSourceMailslotName and m_strTargetMailslotName are files, and their directories
    /// serve as the source and target folders for image data.
    /// </summary>
    public class SLIDAFolderPair : Gateway
    {
        #region members
        /// <summary>
        /// Data of the head token as last read by GetNextToken, without the 2-byte length field and
        /// the type byte.
        /// </summary>
        private byte[] tokenData;
        /// <summary>
        /// Type letter of the head token. It selects the field layout in Filter and routes 'M'
        /// tokens through ContributeImageBitmap.
        /// </summary>
        private char tokenType;
        /// <summary>
        /// Length field as read from the file. It counts its own 2 bytes, the type byte and the
        /// data, so the data holds tokenLength - 3 bytes.
        /// </summary>
        private UInt16 tokenLength;
        /// <summary>
        /// Directories of the target and source mailslot files, set in Contribute before any token
        /// is handled. Image names from tokens are resolved against them.
        /// </summary>
        protected string m_strTargetFolderName;
        protected string m_strSourceFolderName;

        /// <summary>
        /// Progress counters. The total is the source folder size at the start of a run, and
        /// transmitted adds the bytes that CopyFile reports for copied images.
        /// </summary>
        private long m_lTotalLength;
        private long m_lTransmittedLength;
        /// <summary>
        /// Wait state of IsFolderIdle. FW_Changed updates the last change time and the quiet window
        /// from the watcher's thread.
        /// </summary>
        private DateTime m_ttTimeLastChanged;
        private bool m_bGotChanged;
        private long m_lMaxIdleTimeout;
        private Common.NET.Reporter m_reporter;
        /// <summary>
        /// Maps lastName + firstName + birthday + cardNo, concatenated with no separator, to the
        /// dentist of the first N token seen with that key. M tokens without a dentist look it up
        /// here.
        /// </summary>
        private SortedList<string, string> m_cachedDentists;
        /// <summary>
        /// Used by ContributeStandardToken both to decode token data and to write rebuilt M tokens,
        /// so the computed byte counts match the bytes written.
        /// </summary>
        private Encoding m_encoding;
        #endregion

        #region creator/destructor
        public SLIDAFolderPair()
        {
            this.m_Type = TYPE.SLIDA;
            this.m_reporter = Common.NET.Reporter.getInstance();
            this.m_cachedDentists = new SortedList<string, string>();
            // The ANSI code page is kept when it is one of the three listed. Any other code page
            // falls back to the OEM code page of the current culture.
            int iCodepage = System.Text.Encoding.Default.CodePage;
            if (iCodepage == 949 || iCodepage == 932 || iCodepage == 950)
                this.m_encoding = System.Text.Encoding.GetEncoding(iCodepage);
            else
                this.m_encoding = System.Text.Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);

        }
        #endregion

        #region methods
        /// <summary>
        /// Contribute data to next gateway pattern
        /// </summary>
        public override void Contribute(bool showLog, GatewayEngine gatewayEngine = null, object databaseReader = null)
        {
            // Reset on each run, so progress reflects this run only.
            this.m_lTransmittedLength = 0;
            this.m_lTotalLength = 0;
            try
            {
                if (showLog)
                    this.m_reporter.Diagnose(SyncServicesGateway.Properties.Resources.IDS_DIAG_STARTGW);
                if (this.m_frmProgress != null)
                {
                    this.m_frmProgress.ActivateProgress();
                }

                //___ begin insert database image data into mailslot folder ___
                if (IncludeDatabaseReaderData && databaseReader != null)
                {
                    // Shows a fixed half-full bar while the database reader works. The real totals
                    // are set once the source folder size is known.
                    UpdateProgress(2, 1, this.Name + " - reading database...", string.Empty);
                    doContributeDatabaseReader(showLog, gatewayEngine, databaseReader);
                }
                //___ end insert database image data into mailslot folder ___

                FileInfo inFI4Size = new FileInfo(this.m_strSourceMailslotName);
                // A missing or empty source mailslot has no tokens. The run ends here, inside the
                // try, so neither the start nor the finish message is logged.
                if (!inFI4Size.Exists || inFI4Size.Length == 0)
                {
                    if (showLog)
                        this.m_reporter.Information(SyncServicesGateway.Properties.Resources.IDS_DIAG_WARNING_MAILSLOT_EMPTY);
                    if (this.m_frmProgress != null)
                    {
                        this.m_frmProgress.DeactivateProgress();
                    }
                    return;
                }
                // Runs before the input check and creates an empty target mailslot when it is
                // missing, so SetAttributes below has a file to act on. It fails when the target
                // is read-only or stays locked for 15 s.
                if (!this.CheckIfOutputMailslotAccessIsPossible(this.m_strTargetMailslotName, 15000)) //waits 15 sec or exits
                {
                    if (this.m_frmProgress != null)
                    {
                        this.m_frmProgress.DeactivateProgress();
                    }
                    return;
                }
                // Waits only 5 ms, so a source mailslot held by another gateway ends this run
                // instead of blocking it.
                if (!this.CheckIfInputMailslotAccessIsPossible(this.m_strSourceMailslotName, 5))
                {
                    this.m_reporter.Diagnose(SyncServicesGateway.Properties.Resources.IDS_ERR_INPUT_MAILSLOT_LOCKED);
                    if (this.m_frmProgress != null)
                    {
                        this.m_frmProgress.DeactivateProgress();
                    }
                    return;
                }
                // Resets the attributes of the target mailslot before tokens are appended to it.
                File.SetAttributes(this.m_strTargetMailslotName, FileAttributes.Normal);
                if (FilterDoApply)
                {
                    // The dentist cache that Filter fills from N tokens is valid only for one pass
                    // over the mailslot.
                    this.m_cachedDentists.Clear();
                    //only for diag
                    this.m_reporter.Diagnose("rule engine: ignore b-token: " + FilterIgnoreAToken.ToString());
                    this.m_reporter.Diagnose("rule engine: ignore -token: " + FilterIgnoreIToken.ToString());
                    this.m_reporter.Diagnose("rule engine: ignore u-token: " + FilterIgnoreUToken.ToString());
                    this.m_reporter.Diagnose("rule engine: cache dentist  : " + FilterCacheDentist.ToString());
                    this.m_reporter.Diagnose("rule engine: filter doctor  : " + FilterDentist);
                    this.m_reporter.Diagnose("rule engine: inequality     : " + FilterCondition1.ToString());
                    this.m_reporter.Diagnose("rule engine: CardNo greater : " + FilterCardNoGreaterThan);
                    this.m_reporter.Diagnose("rule engine: CardNo equals  : " + FilterCardNoMatch);
                    this.m_reporter.Diagnose("rule engine: CardNo lesser  : " + FilterCardNoLessThan);
                    this.m_reporter.Diagnose("rule engine: Prefix in IDs  : " + GatewayPrexix);
                    this.m_reporter.Diagnose("rule engine: Ignore 2DImages: " + Ignore2DImageData.ToString());
                    //only for diag end
                }
                this.m_reporter.Information("Starting gateway: " + this.Name + " (" + this.Type.ToString() + ") [" + this.BytesPerSecond + "]");
                

                //save path names
                this.m_strTargetFolderName = Path.GetDirectoryName(this.m_strTargetMailslotName);
                // M tokens name their image relative to these folders. Filter, deleteImageFile and
                // ContributeImageBitmap all rely on them being set first.
                this.m_strSourceFolderName = Path.GetDirectoryName(this.m_strSourceMailslotName);

                DirectoryInfo diSource = new DirectoryInfo(this.m_strSourceFolderName);
                // The progress total is the size of the whole source folder, which holds the image
                // files as well as the mailslot.
                m_lTotalLength = Gateway.CalculateDirectorySize(diSource, true);
                UpdateProgress(this.m_lTotalLength, this.m_lTransmittedLength,
                                    this.Name + "...", "");
                //save backup of input mailslot
                createBackupMailslot();
                // Every path through the loop has to delete the head token or leave the loop. A
                // token that fails to send stays at the head and ends the run, so the next run
                // retries it.
                while (GetNextToken())
                {
                    if (FilterDoApply)
                    {
                        string strFileName = string.Empty;
                        // Filter fills strFileName only for M tokens.
                        if (!Filter(ref strFileName))
                        {
                            this.m_reporter.Diagnose("rule engine: filter does not match. Data will not be transferred");
                            // A rejected M token also takes its image file or folder with it, so
                            // nothing it names stays in the source folder.
                            if (tokenType.CompareTo('M') == 0)
                            {
                                deleteImageFile(strFileName);
                            }
                            // Rejected tokens are removed from the source mailslot and never reach
                            // the target.
                            DeleteFirstToken();
                            continue;
                        }
                    }
                    // A send failure ends the run. The token stays at the head for the next run.
                    if (!this.CheckIfOutputMailslotAccessIsPossible(this.m_strTargetMailslotName, 15000)) //waits 15 sec or exits
                    {
                        this.m_reporter.Information("Could not access target mailslot. Retransmission will be triggered by the next run....");
                        break;
                    }
                    else
                    {
                        // An M token moves its file first. A false result leaves the token at the
                        // head and stops the loop, while true removes it, including in the cases
                        // where ContributeImageBitmap drops it without copying.
                        if (tokenType.CompareTo('M') == 0)
                        {
                            if (ContributeImageBitmap())
                                DeleteFirstToken();
                            else
                                break;
                        }
                        else
                        {
                            if (this.ContributeStandardToken())
                                DeleteFirstToken();
                            else
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the loop, and the current head token stays in the source
                // mailslot for the next run.
                if (this.m_frmProgress != null)
                {
                    this.m_frmProgress.DeactivateProgress();
                }
                this.m_reporter.Exception(exc);
            }
            // Cleared after every run that got past the early returns, including a run ended by an
            // exception, so no dentist carries over to the next run.
            this.m_cachedDentists.Clear();
            this.m_reporter.Information("Finished gateway: " + this.Name);
            if (this.m_frmProgress != null)
            {
                this.m_frmProgress.DeactivateProgress();
            }
        }
        /// <summary>
        /// Lets a database reader copy items into the source folder before the mailslot is
        /// processed. After a successful Init, the reader gets the date bounds from the gateway
        /// options and copies. Exit runs afterwards whether or not the copy succeeded.
        /// </summary>
        private void doContributeDatabaseReader(bool showLog, GatewayEngine gatewayEngine = null, object databaseReader = null)
        {
            //cast database reader base
            SidexisDatabaseReaderBase dbReader = databaseReader as SidexisDatabaseReaderBase;
            if (false == dbReader.Init(this.SourceFolder, false, null))
            {
                m_reporter.Warning(SyncServicesGateway.Properties.Resources.IDS_ERR_NGDBMAN);
                return;
            }
            dbReader.SaveImageData = IncludeDatabase2DImageData;
            // Later options override earlier ones. When both the fixed-date option and the
            // last-read-time option are on for the same bound, the last read time wins.
            if (DatabaseReaderNewerThan)
            {
                dbReader.DateOfItems2IncludeNewerThan = DateOfDBItems2IncludeNewerThan;
            }
            if (DatabaseReadNewerThanLastReadTime)
            {
                dbReader.DateOfItems2IncludeNewerThan = DatabaseReaderLastReadTime;
            }
            if (DatabaseReaderOlderThan)
            {
                dbReader.DateOfItems2IncludeOlderThan = DateOfDBItems2IncludeOlderThan;
            }
            if (DatabaseReadOlderThanLastReadTime)
            {
                dbReader.DateOfItems2IncludeOlderThan = DatabaseReaderLastReadTime;
            }
            // Only a successful copy advances DatabaseReaderLastReadTime and saves the engine. The
            // stamp uses yyyyMMddHHmmss, the form later handed back to the reader as a date bound.
            if (dbReader.CopyToSlidaFolder(null, null, null))
            {
                DatabaseReaderLastReadTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                gatewayEngine.Save();
            }
            dbReader.Exit();
        }


        /// <summary>
        /// Check if mailslot accessible for output
        /// </summary>
        /// <param name="strMailslotName">mailslot name</param>
        /// <param name="nMaxWait_ms">milliseconds to wait for mailslot accessibility</param>
        /// <returns>true when accessable</returns>
        /// <remarks>This method does not test, if the process is busy.</remarks>
        private bool CheckIfOutputMailslotAccessIsPossible(string strMailslotName, int nMaxWait_ms)
        {
            // When the mailslot is missing, an empty file is created, so this check can succeed on
            // a first run. A read-only file is refused at once; otherwise Util.FileIsLocked
            // decides within nMaxWait_ms.
            FileInfo fiMailslot = new FileInfo(strMailslotName);
            if (fiMailslot.Exists == false)
            {
                FileStream outputStream = File.Create(strMailslotName);
                outputStream.Flush();
                outputStream.Close();
                fiMailslot = new FileInfo(strMailslotName);
            }
            if (fiMailslot.IsReadOnly == true)
            {
                this.m_reporter.Diagnose(strMailslotName + " is readonly.");
                return false;
            }
            if (Util.FileIsLocked(strMailslotName, nMaxWait_ms))
            {
                this.m_reporter.Diagnose(strMailslotName + " is locked.");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Check if input mailslot is locked by other gateway
        /// </summary>
        /// <param name="strMailslotName">mailslot name</param>
        /// <param name="nMaxWait_ms">milliseconds to wait for mailslot accessibility</param>
        /// <returns>true when accessable</returns>
        /// <remarks>This method does not test, if the process is busy.</remarks>
        private bool CheckIfInputMailslotAccessIsPossible(string strMailslotName, int nMaxWait_ms)
        {
            // Only the lock test. Unlike the output check, it creates nothing and ignores the
            // read-only flag.
            if (Util.FileIsLocked(strMailslotName, nMaxWait_ms))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// check if token passes the filter
        /// </summary>
        /// <param name="strFileName">file name of an image token</param>
        /// <returns>true when the token is to be transferred</returns>
        /// <remarks>rule engine can change the target file</remarks>
        private bool Filter(ref string strFileName)
        {
            string strCardNo = string.Empty;
            string strDentist = string.Empty;
            string strLastName = string.Empty;
            string strFirstName = string.Empty;
            string strBirthday = string.Empty;
            // Decodes with the OEM code page of the current culture, not m_encoding. In the layout
            // that ContributeStandardToken writes, the data starts with a 0 byte, so arrNumbers[0]
            // is empty and the first field sits at index 1.
            Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            string strTokenRawData = encoding.GetString(this.tokenData);
            string[] arrNumbers = strTokenRawData.Split(new char[] { '\0' });

            //check for empty CardNo
            switch (tokenType)
            {
                case 'A':
                    strCardNo = arrNumbers[4];
                    break;
                case 'I':
                    strCardNo = arrNumbers[4];
                    strDentist = arrNumbers[9];
                    break;
                case 'M':
                    strLastName = arrNumbers[1];
                    strFirstName = arrNumbers[2];
                    strBirthday = arrNumbers[3];
                    strCardNo = arrNumbers[4];
                    strDentist = arrNumbers[8];
                    strFileName = arrNumbers[9];
                    // An M token without its own dentist takes the one cached from an earlier N
                    // token with the same key.
                    if (strDentist.Length == 0 && FilterCacheDentist)
                    {
                        string strKey = strLastName + strFirstName + strBirthday + strCardNo;
                        if (m_cachedDentists.ContainsKey(strKey))
                        {
                            strDentist = m_cachedDentists[strKey];
                        }
                    }
                    break;
                case 'N':
                    strLastName = arrNumbers[1];
                    strFirstName = arrNumbers[2];
                    strBirthday = arrNumbers[3];
                    strCardNo = arrNumbers[4];
                    strDentist = arrNumbers[6];
                    // The first N token for a key wins. Later N tokens with the same key do not
                    // overwrite the cached dentist.
                    if (strDentist.Length > 0 && FilterCacheDentist)
                    {
                        string strKey = strLastName + strFirstName + strBirthday + strCardNo;
                        if (!m_cachedDentists.ContainsKey(strKey))
                        {
                            m_cachedDentists.Add(strKey, strDentist);
                        }
                    }
                    break;
                case 'S':
                    strCardNo = arrNumbers[4];
                    break;
                case 'T':
                    strCardNo = arrNumbers[5];
                    strDentist = arrNumbers[12];
                    break;
                case 'U':
                    strCardNo = arrNumbers[4];
                    strDentist = arrNumbers[10];
                    break;
                case 'X':
                    strCardNo = arrNumbers[5];
                    break;
                default:
                    break;
            }
            m_reporter.Diagnose("rule engine: contribute token '"
                + tokenType.ToString() + "' card no A: ["
                + strDentist + "], [" + strCardNo + "]");

            //check if A token must be ignored
            if (this.FilterIgnoreAToken && tokenType == 'A')
                return false;

            //check if I token must be ignored
            if (this.FilterIgnoreIToken && tokenType == 'I')
                return false;

            //check if U token must be ignored
            if (this.FilterIgnoreUToken && tokenType == 'U')
                return false;

            //check if image data must be ignored
            if (Ignore2DImageData && tokenType == 'M')
                if (checkImageFile(strFileName))
                    return false;

            //if no filter at all, just pass through
            if (FilterDentist.Length == 0 && FilterCardNoLessThan.Length == 0 && FilterCardNoMatch.Length == 0 && FilterCardNoGreaterThan.Length == 0)
                return true;

            //neither a dentist nor a card number to test
            if (strDentist.Length == 0 && strCardNo.Length == 0)
                return false;

            bool bDentistMatch = false;
            bool bDentistTestDesired = false;
            // bDentistTestDesired records that a dentist criterion exists, whether or not it
            // matched.
            if (FilterDentist.Length > 0)
            {
                if (Util.MatchWildcardString(FilterDentist, strDentist) == true)
                    bDentistMatch = true;
                bDentistTestDesired = true;
            }
            //no card number: the dentist test decides
            if (strCardNo.Length == 0)
                return bDentistMatch;

            bool bCardNoMatch = false;
            bool bCardNoTestDesired = false;
            // Compares strings, not numbers, so a filter "007" does not match card "7".
            if (FilterCardNoMatch.Length > 0)
            {
                if (FilterCardNoMatch.CompareTo(strCardNo) == 0)
                    bCardNoMatch = true;
                bCardNoTestDesired = true;
            }

            Int64 nCardNo = 0;
            Int64 nCardFilter = 0;
            // A card number or bound that is not an integer throws here. The catch keeps the
            // exact-match result and skips the remaining numeric tests.
            try
            {
                nCardNo = Convert.ToInt64(strCardNo);
                // Only the first configured card test sets bCardNoMatch; later tests only mark
                // that a test was wanted. Example: with greater 100 and less 200, card 250 passes
                // the greater test, and the less test leaves the result true.
                if (FilterCardNoGreaterThan.Length > 0)
                {
                    nCardFilter = Convert.ToInt64(FilterCardNoGreaterThan);
                    if (nCardNo > nCardFilter)
                        bCardNoMatch = (bCardNoTestDesired ? bCardNoMatch : true);
                    bCardNoTestDesired = true;
                }
                if (FilterCardNoLessThan.Length > 0)
                {
                    nCardFilter = Convert.ToInt64(FilterCardNoLessThan);
                    if (nCardNo < nCardFilter)
                        bCardNoMatch = (bCardNoTestDesired ? bCardNoMatch : true);
                    bCardNoTestDesired = true;
                }
            }
            catch (System.Exception)
            {

            }
            // With both kinds of criteria, FilterCondition1 0 needs both matches, 1 needs either
            // one, and any other value rejects. With only one kind, its own result decides.
            if (bDentistTestDesired)
            {
                if (bCardNoTestDesired == false)
                    return bDentistMatch;
                else
                {
                    if (FilterCondition1 == 0)
                        return bDentistMatch && bCardNoMatch;
                    else
                        return FilterCondition1 == 1 && (bDentistMatch || bCardNoMatch);
                }
            }
            return bCardNoMatch;
        }

        /// <summary>
        /// delete input files for I, N and M tokens if not used
        /// </summary>
        /// <param name="strFilename">filename</param>
        private void deleteImageFile(string strFilename)
        {
            // Resolves the token's name against the source folder and refuses anything outside it.
            // An empty name resolves to the folder itself and is refused as well.
            string strPath = Path.Combine(this.m_strSourceFolderName, strFilename);
            try
            {
                if (!IsPathInsideFolder(this.m_strSourceFolderName, strPath))
                {
                    this.m_reporter.Warning("Path is outside of source folder: " + strFilename);
                    return;
                }
                // A missing file gets one quick look for a folder of that name (1 ms timeout). If
                // neither exists, there is nothing to delete.
                if (File.Exists(strPath) == false)
                {
                    if (!FolderExists(strPath, 1))
                    {
                        return;
                    }
                }
                // A folder is removed together with all its content.
                if ((File.GetAttributes(strPath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    //sidexis 5 multi download
                    if (Directory.Exists(strPath))
                    {
                        Directory.Delete(strPath, true);
                    }
                }
                else
                {
                    //sidexis4 or 5 single download
                    File.Delete(strPath);
                }
            }
            catch (System.Exception exc)
            {
                // Errors are only logged; the caller removes the token either way.
                this.m_reporter.Exception(exc);
                return;
            }
        }
        /// <summary>
        /// check input files for I, N and M tokens if exists
        /// </summary>
        /// <param name="strFilename">filename</param>
        private bool checkImageFile(string strFilename)
        {
            // Returns true only for an existing single file inside the source folder. Folders,
            // missing entries, paths outside the folder and errors all give false.
            string strPath = Path.Combine(this.m_strSourceFolderName, strFilename);
            try
            {
                if (!IsPathInsideFolder(this.m_strSourceFolderName, strPath))
                {
                    this.m_reporter.Warning("Path is outside of source folder: " + strFilename);
                    return false;
                }
                if (File.Exists(strPath) == false)
                {
                    if (!FolderExists(strPath, 1))
                    {
                        return false;
                    }
                }
                if ((File.GetAttributes(strPath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    //sidexis 5 multi download folder
                    return false;
                }
                //sidexis4 or 5 single file
                return true;
            }
            catch (System.Exception exc)
            {
                this.m_reporter.Exception(exc);
                return false;
            }
        }

        /// <summary>
        /// create backup of input mailslot
        /// </summary>
        private void createBackupMailslot()
        {
            // Backups go to a Backup subfolder of the source folder. The folder is created outside
            // the try, so a failure there propagates to Contribute and ends the run before any
            // token is read.
            string strBackupFolderName = Path.Combine(this.m_strSourceFolderName, "Backup");
            if (!Directory.Exists(strBackupFolderName))
            {
                Directory.CreateDirectory(strBackupFolderName);
            }
            try
            {
                // The name carries a timestamp to the second, so a second run within the same
                // second replaces the earlier backup.
                string strFilename = DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Path.GetFileName(this.m_strSourceMailslotName);
                string strBackupMailslot = Path.Combine(strBackupFolderName, strFilename);
                if (File.Exists(strBackupMailslot))
                {
                    File.Delete(strBackupMailslot);
                }
                // Copy failures are only logged, and the run continues without a backup.
                File.Copy(this.m_strSourceMailslotName, strBackupMailslot);
            }
            catch (System.Exception exc)
            {
                this.m_reporter.Exception(exc);
                return;
            }
        }

        /// <summary>
        /// Get next token from mailslot
        /// </summary>
        /// <returns>true when successful</returns>
        public bool GetNextToken()
        {
            // Reads only the head token and leaves the file unchanged; DeleteFirstToken removes
            // the token. The file is opened and closed on each call, so the loop reads each
            // rewritten file afresh.
            bool bTokenFound = false;
            if (File.Exists(this.m_strSourceMailslotName))
            {
                BinaryReader binReader = new BinaryReader(File.OpenRead(this.m_strSourceMailslotName), System.Text.Encoding.Default);
                try
                {
                    //find next token if any available
                    if (binReader.PeekChar() != -1)
                    {
                        // Layout is a UInt16 length, one type char, then length - 3 data bytes.
                        // Example: a length of 20 gives 17 data bytes.
                        this.tokenLength = binReader.ReadUInt16();
                        this.tokenType = binReader.ReadChar();
                        this.tokenData = binReader.ReadBytes(this.tokenLength - 3);
                        bTokenFound = true;
                    }
                }
                catch (EndOfStreamException exc)
                {
                    // A file that ends inside the length or type field is reported and returns
                    // false, which ends the loop in Contribute.
                    this.m_reporter.Error(SyncServicesGateway.Properties.Resources.IMS_ERR_GETNEXTTOKEN + ": " + exc.Message);
                }
                finally
                {
                    binReader.Close();
                }
            }
            return bTokenFound;
        }

        /// <summary>
        /// Delete first token in mailslot
        /// </summary>
        public void DeleteFirstToken()
        {
            // Moves the mailslot to a .temp name, writes everything after the head token to a new
            // file under the original name, then deletes the temp file.
            UInt16 tokenLength = 0;
            if (File.Exists(this.m_strSourceMailslotName))
            {
                string tempFileName = Path.ChangeExtension(m_strSourceMailslotName, ".temp");
                // Removes a .temp file left from before, so that the move does not fail on an
                // existing file.
                File.Delete(tempFileName);
                File.Move(this.m_strSourceMailslotName, tempFileName);
                FileInfo fi1 = new FileInfo(tempFileName);

                BinaryReader binReader = new BinaryReader(File.OpenRead(tempFileName), System.Text.Encoding.Default);
                FileStream fs = null;
                try
                {
                    //find first token if any available
                    if (binReader.PeekChar() != -1)
                    {
                        // Skips the head token by its own length field, independent of what
                        // GetNextToken stored.
                        tokenLength = binReader.ReadUInt16();
                        binReader.ReadBytes(tokenLength - 2);
                        // The mailslot name is free after the move, so Create starts an empty
                        // file.
                        fs = new FileStream(m_strSourceMailslotName, FileMode.Create);
                        BinaryWriter newFile = new BinaryWriter(fs);
                        //write data to newly created file
                        long bytesToRead = fi1.Length - tokenLength;
                        newFile.Write(binReader.ReadBytes((int)bytesToRead));
                        newFile.Close();
                        fs.Close();
                        binReader.Close();
                        File.Delete(tempFileName);
                    }
                }
                // eof is reached
                // you're done
                catch (EndOfStreamException exc)
                {
                    this.m_reporter.Exception(exc);
                }
                finally
                {
                    // The reader is closed before the restore below, which needs the temp file
                    // free. An empty mailslot also ends up restored there, because nothing was
                    // written.
                    binReader.Close();
                    if (fs != null)
                        fs.Close();
                    // A rewrite that did not complete puts the tokens back under the mailslot name.
                    if (File.Exists(tempFileName))
                    {
                        File.Delete(this.m_strSourceMailslotName);
                        File.Move(tempFileName, this.m_strSourceMailslotName);
                    }
                }
            }
        }

        /// <summary>
        /// Contribute a standard token
        /// </summary>
        /// <returns>true upon success</returns>
        private bool ContributeStandardToken()
        {
            // Splits the fields before the replacements below, which only shape the logged text.
            string strTokenRawData = this.m_encoding.GetString(this.tokenData);
            string[] arrNumbers = strTokenRawData.Split(new char[] { '\0' });
            // Char 255 becomes a space and char 25 is removed, for the log line only.
            strTokenRawData = strTokenRawData.Replace((char)255, ' ');
            strTokenRawData = strTokenRawData.Replace(((char)25).ToString(), string.Empty);
            this.m_reporter.Information("rule engine: contribute token '"
                + tokenType.ToString() + "' = " + strTokenRawData);

            //************ send to next gateway
            if (CheckIfOutputMailslotAccessIsPossible(this.m_strTargetMailslotName, 15000)) //waits 15 sec or exits
            {
                FileStream outFS = new FileStream(this.m_strTargetMailslotName, FileMode.Append);
                BinaryWriter binWriter = new BinaryWriter(outFS, this.m_encoding);
                // A token is copied byte for byte unless a prefix is set and it is an M token;
                // only then is it rebuilt from its fields.
                if (!string.IsNullOrEmpty(GatewayPrexix))
                {
                    if (tokenType == 'M')
                    {
                        string strLastName = arrNumbers[1];
                        string strFirstName = arrNumbers[2];
                        string strBirthday = arrNumbers[3];
                        string strCardNo = arrNumbers[4];
                        string strRegionAndType = arrNumbers[5];
                        string strCreationDate = arrNumbers[6];
                        string strCreationTime = arrNumbers[7];
                        string strDentist = arrNumbers[8];
                        string strFileName = arrNumbers[9];
                        // Fields 10 and 11 are written back empty, and nothing after field 12 is
                        // written.
                        string strImageId = arrNumbers[12];

                        // The prefix enters the file name only when the filter is also on, which
                        // matches the target name ContributeImageBitmap gave the copied file.
                        if (this.FilterDoApply && !string.IsNullOrEmpty(GatewayPrexix))
                        {
                            strFileName = GatewayPrexix + "_" + strFileName;
                        }

                        // The length counts the 2-byte length field, the type byte and the
                        // trailing 0 that is written before the CR LF. Each field adds its
                        // separator plus its characters, two more bytes cover the empty pair
                        // before the image id, and CR LF adds 2. The fields count in bytes of
                        // m_encoding, as they are written.
                        int iTokenLength = 4;
                        // Example: all fields empty give 4 + 9 + 2 + 1 + 2 = 18, the same 18 bytes
                        // that the writes below produce. A last name of two single-byte characters
                        // makes it 20.
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strLastName);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strFirstName);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strBirthday);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strCardNo);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strRegionAndType);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strCreationDate);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strCreationTime);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strDentist);
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strFileName);
                        iTokenLength += 2;
                        iTokenLength += 1 + this.m_encoding.GetByteCount(strImageId);
                        iTokenLength += 2; //cr lf

                        // Same two-byte little-endian field that GetNextToken reads back.
                        binWriter.Write((System.Int16)iTokenLength);
                        // The type char goes through m_encoding, which takes one byte for a letter
                        // such as 'M'.
                        binWriter.Write(tokenType);
                        binWriter.Write((byte)0);
                        // Char arrays are encoded with m_encoding, matching the GetByteCount
                        // values above.
                        binWriter.Write(strLastName.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strFirstName.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strBirthday.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strCardNo.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strRegionAndType.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strCreationDate.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strCreationTime.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strDentist.ToCharArray());
                        binWriter.Write((byte)0);
                        binWriter.Write(strFileName.ToCharArray());
                        binWriter.Write((byte)0);

                        binWriter.Write((byte)0);
                        binWriter.Write((byte)0);
                        binWriter.Write(strImageId.ToCharArray());
                        binWriter.Write((byte)0);

                        binWriter.Write((byte)13);
                        binWriter.Write((byte)10);
                        binWriter.Flush();
                    }
                    else
                    {
                        // An unchanged token is written back exactly as read, so its length field
                        // stays valid.
                        binWriter.Write(this.tokenLength);
                        binWriter.Write(this.tokenType);
                        binWriter.Write(this.tokenData);
                    }
                }
                else
                {
                    binWriter.Write(this.tokenLength);
                    binWriter.Write(this.tokenType);
                    binWriter.Write(this.tokenData);
                }
                binWriter.Close();
                outFS.Close();
                // True means the token was appended, and the caller then removes it from the
                // source.
                return true;
            }
            // Returning false leaves the token at the head of the source mailslot.
            this.m_reporter.Error("Could not append target mailslot " + this.m_strTargetMailslotName);
            return false;
        }

        /// <summary>
        /// Contribute an image bitmap
        /// </summary>
        /// <returns>true upon success</returns>
        private bool ContributeImageBitmap()
        {
            string strStatus;
            // Decodes with the OEM code page. Field 9 is the image file or folder name relative to
            // the source folder, and field 5 is the value checked by ApplyImageFilter.
            Encoding encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            string strTokenRawData = encoding.GetString(this.tokenData);
            string[] arrNumbers = strTokenRawData.Split(new char[] { '\0' });
            string strFileName = arrNumbers[9];
            string strCompressId = arrNumbers[5];
            //add prefix if requested
            string strTargetFileName = strFileName;
            // The prefix applies only when the filter is on, and the rebuilt M token carries the
            // same prefixed name.
            if (FilterDoApply && !string.IsNullOrEmpty(GatewayPrexix))
            {
                strTargetFileName = GatewayPrexix + "_" + strTargetFileName;
            }


            string strTargetBitmap = Path.Combine(this.m_strTargetFolderName, strTargetFileName);
            string strSourceBitmap = Path.Combine(this.m_strSourceFolderName, strFileName);

            try
            {
                // Returning true for a path outside either folder drops the token without copying
                // anything.
                if (!IsPathInsideFolder(this.m_strSourceFolderName, strSourceBitmap)
                    || !IsPathInsideFolder(this.m_strTargetFolderName, strTargetBitmap))
                {
                    m_reporter.Warning("Path is outside of gateway folders: " + strFileName);
                    return true;
                }
                //4.8.0.15: check if file exists, then it a folder could exist with same name
                if (File.Exists(strSourceBitmap) == false)
                {
                    if (!FolderExists(strSourceBitmap, 2000))
                    {
                        m_reporter.Warning("File or folder not found: " + strFileName);
                        return true;
                    }
                }
                // In the folder branch, the folder's content moves to Sidexis\MultiImages\<target
                // name> under the target folder and a task.dat is written there. The M token
                // itself is not appended to the target mailslot.
                if ((File.GetAttributes(strSourceBitmap)
                        & FileAttributes.Directory) == FileAttributes.Directory)
                {

                    // A folder that fails the image filter stays in the source folder while its
                    // token is dropped.
                    if (!ApplyImageFilter(strCompressId))
                    {
                        this.m_reporter.Warning("Does not match image data filter: " + strFileName);
                        return true;
                    }

                    //bitmap token has no image path and is not ready for SLIDA command, so lets build one here
                    //If the folder for the multidownload data does not exist, create it.
                    string strSlidaTargetPath = Path.Combine(this.m_strTargetFolderName, "Sidexis", "MultiImages");
                    if (!Directory.Exists(strSlidaTargetPath))
                    {
                        Directory.CreateDirectory(strSlidaTargetPath);
                    }
                    string strSlidaFolder = Path.Combine(strSlidaTargetPath, strTargetFileName);
                    if (!IsPathInsideFolder(strSlidaTargetPath, strSlidaFolder))
                    {
                        m_reporter.Warning("Path is outside of gateway folders: " + strFileName);
                        return true;
                    }
                    // Creates the target folder. The old task.dat in it is removed next, before
                    // copying, so a task file appears only after the new content is complete.
                    if (!Directory.Exists(strSlidaFolder))
                    {
                        Directory.CreateDirectory(strSlidaFolder);
                    }

                    //check if target folder has "task.dat" and delete it.
                    RemoveSlidaTaskFile(strSlidaFolder);

                    string oldSlidaFolderPath = strSourceBitmap;

                    // Blocks until the source folder has been quiet for the idle window of
                    // IsFolderIdle before its content is moved.
                    if (!IsFolderIdle(oldSlidaFolderPath, 4000))
                    {
                        m_reporter.Warning("Folder is busy (has changing content): " + oldSlidaFolderPath);
                        return false;
                    }

                    m_reporter.Diagnose("Move all files and subfolders of folder " + strSourceBitmap + " to ");
                    // A failed copy returns false, so the token stays. Files already moved are
                    // gone from the source.
                    if (!CopyDirectories(new DirectoryInfo(oldSlidaFolderPath), new DirectoryInfo(strSlidaFolder)))
                    {
                        m_reporter.Diagnose("CopyDirectories was not successful.");
                        return false;
                    }

                    // The task line joins fields 1, 2, 6 and 7 and the target name with commas.
                    // task.dat stores the target name, '#' and this line, encrypted by
                    // Crypt.EncryptString with the key string below.
                    StringBuilder strSlidaTaskDat = new StringBuilder(arrNumbers[1]);
                    strSlidaTaskDat.Append(",");
                    strSlidaTaskDat.Append(arrNumbers[2]);
                    strSlidaTaskDat.Append(",");
                    strSlidaTaskDat.Append(arrNumbers[6]);
                    strSlidaTaskDat.Append(",");
                    strSlidaTaskDat.Append(arrNumbers[7]);
                    strSlidaTaskDat.Append(",");
                    strSlidaTaskDat.Append(strTargetFileName);

                    string strSlidaUID = strTargetFileName + "#" + strSlidaTaskDat.ToString();

                    string strGatewayGUID = "GW";

                    WriteSlidaTaskFile(strSlidaFolder, Crypt.EncryptString(strSlidaUID, strGatewayGUID));

                    this.m_reporter.Information("Write task.dat file with the following line: " + strSlidaTaskDat.ToString());
                    this.m_reporter.Information("Delete Folder: " + strFileName);
                    // Removes the emptied source folder; CopyDirectories has already deleted its
                    // files and subfolders.
                    if (Directory.Exists(oldSlidaFolderPath))
                    {
                        Directory.Delete(oldSlidaFolderPath, true);
                    }
                    return true;
                }

                // In the single-file branch, a file that fails the image filter is deleted and its
                // token dropped.
                if(!ApplyImageFilter(strCompressId))
                {
                    this.m_reporter.Warning("IVZ version mismatch. Skip file: " + strFileName);
                    File.Delete(strSourceBitmap);
                    return true;
                }

                //Copy the file to Sidexis slave
                strStatus = this.m_lTransmittedLength.ToString() + " bytes of "
                            + this.m_lTotalLength.ToString() + " transferred.\r\n"
                            + "Transmitting " + strFileName + "....";

                UpdateProgress(this.m_lTotalLength, this.m_lTransmittedLength, this.Name + "...", strStatus);
                this.m_reporter.Information("Transmit " + strFileName + " to " + strTargetBitmap);
                // Adds CopyFile's return value, so progress counts the bytes it reports.
                // m_lMaxBytesPerSecond is passed along.
                this.m_lTransmittedLength += CopyFile(strSourceBitmap, strTargetBitmap, this.m_lMaxBytesPerSecond);
                //delete bitmap
                File.Delete(strSourceBitmap);

                // The M token follows the file into the target mailslot, and its result decides
                // whether the token is removed.
                return ContributeStandardToken();
            }
            catch (System.Exception exc)
            {
                // After m_nRetransmitTimeout, the copy is tried once more if the file is still
                // there. A folder fails File.Exists, so in that case only the token is forwarded.
                // An exception in this retry leaves the method.
                this.m_reporter.Exception(exc);
                Thread.Sleep(this.m_nRetransmitTimeout);
                if (File.Exists(strSourceBitmap))
                {
                    this.m_reporter.Information("Retransmit: " + strFileName + " to: " + strTargetBitmap);
                    CopyFile(strSourceBitmap, strTargetBitmap, this.m_lMaxBytesPerSecond);
                    //delete bitmap
                    this.m_reporter.Information("Delete: " + strSourceBitmap);
                    File.Delete(strSourceBitmap);
                }
                return ContributeStandardToken();
            }
        }

        /// <summary>
        /// check if folder exists and waits if necessary
        /// </summary>
        /// <param name="strPath">path</param>
        /// <param name="lMaxTimeout">max lTimeout in milliseconds</param>
        /// <returns>true when folder exists</returns>
        public bool FolderExists(string strPath, long lMaxTimeout)
        {
            // Checks every 20 ms and pumps UI messages between checks. A 1 ms timeout comes to
            // about one check, and false comes once the timeout has passed.
            DateTime ttStartTime = DateTime.Now;
            while ((DateTime.Now - ttStartTime).TotalMilliseconds < lMaxTimeout)
            {
                if (Directory.Exists(strPath))
                {
                    return true;
                }
                Thread.Sleep(20);
                Application.DoEvents();
            }
            return false;
        }

        /// <summary>
        /// check if image folder has changing content
        /// </summary>
        /// <param name="strPath">path</param>
        /// <param name="lMaxTimeout">max lTimeout in milliseconds</param>
        /// <returns>true when idle</returns>
        public bool IsFolderIdle(string strPath, long lMaxTimeout)
        {
            // The quiet window starts at lMaxTimeout. Each watcher event restarts it through
            // FW_Changed and shrinks it to 1000 ms. Example: with lMaxTimeout 4000 and one event
            // at 3500 ms, the wait ends near 4500 ms.
            this.m_lMaxIdleTimeout = lMaxTimeout;
            FileSystemWatcher fsw = new FileSystemWatcher(strPath);
            fsw.NotifyFilter = NotifyFilters.LastWrite;
            fsw.IncludeSubdirectories = true;
            fsw.Changed += new FileSystemEventHandler(FW_Changed);
            fsw.Created += new FileSystemEventHandler(FW_Changed);
            fsw.EnableRaisingEvents = true;

            this.m_ttTimeLastChanged = DateTime.Now;
            m_bGotChanged = false;

            while ((DateTime.Now - m_ttTimeLastChanged).TotalMilliseconds < this.m_lMaxIdleTimeout)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            fsw.EnableRaisingEvents = false;
            fsw.Changed -= new FileSystemEventHandler(FW_Changed);
            fsw.Created -= new FileSystemEventHandler(FW_Changed);
            return true;
        }

        /// <summary>
        /// Set global variable
        /// </summary>
        /// <param name="source">not used</param>
        /// <param name="e">not used</param>
        private void FW_Changed(object source, FileSystemEventArgs e)
        {
            // Runs on the watcher's thread. Writing these fields restarts and shortens the wait
            // loop in IsFolderIdle.
            this.m_ttTimeLastChanged = DateTime.Now;
            this.m_lMaxIdleTimeout = 1000;
        }



        /// <summary>
        /// check if image details match filter
        /// </summary>
        /// <param name="strImageFilter">image details</param>
        /// <returns>true when matches</returns>
        private bool ApplyImageFilter(string strImageFilter)
        {
            // ImageFilter "ALL", in any letter case, passes every image.
            if (ImageFilter.ToUpper().CompareTo("ALL") == 0) //any image is ok
                return true;

            // "XV3D9", in any letter case, rejects values that contain "3DXV9." and passes the
            // rest.
            if (ImageFilter.ToUpper().CompareTo("XV3D9") == 0) //only XV3D9 images
            {
                if (strImageFilter.Contains("3DXV9.")) //image details: .DIVA_VERSION<0x0d0a>0x0d0a>wcSoftwareversion 6.1.0.6.7.5.1.3.</TAG>.TAG>b2627-3DXV9.XV3D9.3.1..ZBL
                {
                    this.m_reporter.Warning("Exclude 3D image (filter only allows orignial images): " + ImageFilter);
                    return false;
                }
                return true;
            }

            // Otherwise the upper-cased filter must occur in the value. The value is not
            // upper-cased, so the test is case-sensitive on that side.
            if (strImageFilter.Contains(ImageFilter.ToUpper()))
                return true;

            this.m_reporter.Warning("Include 3D image " + strImageFilter + " did not match filter " + ImageFilter);
            return false;
        }

        /// <summary>
        /// Copy directory structure.
        /// </summary>
        /// <param name="source">Source directory</param>
        /// <param name="target">Target directory</param>
        private bool CopyDirectories(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // Moves a tree: each file is copied and its source deleted, then each subfolder is
                // handled the same way. The size is logged only for folders that contain files.
                FileInfo[] fileInfos = source.GetFiles();
                if (fileInfos.Any())
                {
                    long nFolderSize = Gateway.CalculateDirectorySize(source, true);
                    this.m_reporter.Diagnose("Number of files in the current folder:" + fileInfos.Count() + ", Total foldersize:  " + nFolderSize + " bytes. [" + source.FullName);
                }

                foreach (FileInfo fileInfo in fileInfos)
                {
                    string strTargetFilename = Path.Combine(target.FullName, fileInfo.Name);
                    try
                    {
                        // An existing target file is replaced.
                        if (File.Exists(strTargetFilename))
                        {
                            File.Delete(strTargetFilename);
                        }

                        // Clearing read-only on the source lets the File.Delete below succeed.
                        if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            this.m_reporter.Information("Reset readonly attribute.");
                            fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
                        }

                        string strStatus = m_lTransmittedLength.ToString() + " bytes of "
                                        + this.m_lTotalLength.ToString() + " transferred.\r\n"
                                        + "Transmitting " + fileInfo.Name + "...";
                        UpdateProgress(this.m_lTotalLength, this.m_lTransmittedLength,
                                            this.Name + "...", strStatus);
                        long lFiledataSize = CopyFile(fileInfo.FullName, strTargetFilename, this.m_lMaxBytesPerSecond);
                        this.m_lTransmittedLength += lFiledataSize;
                        // A zero-byte result is only logged, and the source file is still deleted.
                        if (lFiledataSize == 0)
                            this.m_reporter.Diagnose("Error copying file (0 bytes copied): " + fileInfo.FullName);

                        File.Delete(fileInfo.FullName);
                    }
                    catch (System.Exception exc)
                    {
                        // One retry after m_nRetransmitTimeout. An exception in it reaches the
                        // outer catch and makes the whole call return false.
                        this.m_reporter.Exception(exc);
                        Thread.Sleep(this.m_nRetransmitTimeout);
                        this.m_reporter.Information("Retransmit: " + fileInfo.FullName + " to: " + target.FullName);
                        CopyFile(fileInfo.FullName, strTargetFilename, this.m_lMaxBytesPerSecond);
                        this.m_reporter.Information("Delete: " + fileInfo.FullName);
                        File.Delete(fileInfo.FullName);

                    }
                }

                foreach (DirectoryInfo nextSourceDir in source.GetDirectories())
                {
                    string strTargetDirectoryName = Path.Combine(target.FullName, nextSourceDir.Name);
                    if (!Directory.Exists(strTargetDirectoryName))
                    {
                        Directory.CreateDirectory(strTargetDirectoryName);
                    }

                    this.m_reporter.Diagnose("Copy " + nextSourceDir.FullName + " to " + strTargetDirectoryName);
                    // A subfolder is removed only after its own copy succeeded; a failed one fails
                    // the parent. Directory.Delete without recursion throws when files are still
                    // in it, and that ends the copy of the whole parent folder.
                    if(CopyDirectories(nextSourceDir, new DirectoryInfo(strTargetDirectoryName)))
                    {
                        this.m_reporter.Information("Delete folder: " + nextSourceDir.FullName);
                        if (Directory.Exists(nextSourceDir.FullName))
                        {
                            Directory.Delete(nextSourceDir.FullName);
                        }
                    }
                    else
                    {
                        this.m_reporter.Diagnose("CopyDirectories was not successful in source folder:" + nextSourceDir.FullName);
                        return false;
                    }
                }
            }
            catch (System.Exception exc)
            {
                this.m_reporter.Exception("Could not copy directories ", exc );
                return false;
            }
            // True only when all files and subfolders were moved.
            return true;
        }

        private void WriteSlidaTaskFile(string slidaFolderName, string slidaUniqueID)
        {
            // Writes nothing when the folder is missing. An existing task.dat is overwritten, and
            // StreamWriter writes UTF-8 here.
            if (!Directory.Exists(slidaFolderName))
                return;

            string taskFilePath = Path.Combine(slidaFolderName, "task.dat");
            using (StreamWriter outfile = new StreamWriter(taskFilePath))
            {
                outfile.Write(slidaUniqueID);
            }
        }

        private static bool IsPathInsideFolder(string strBaseFolder, string strPath)
        {
            // Both paths are normalized by GetFullPath, which resolves "..", so a name like "..\x"
            // is caught. The added separator stops a sibling "in2" from passing for base "in", and
            // a path equal to the base fails. Case is ignored, and an empty base means the current
            // directory.
            string strBase = Path.GetFullPath(string.IsNullOrEmpty(strBaseFolder) ? "." : strBaseFolder);
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strBase += Path.DirectorySeparatorChar;
            string strFull = Path.GetFullPath(strPath);
            return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        private void RemoveSlidaTaskFile(string slidaFolderName)
        {
            // Does nothing when the folder or its task.dat is missing.
            if (!Directory.Exists(slidaFolderName))
                return;

            string taskFilePath = Path.Combine(slidaFolderName, "task.dat");
            if (File.Exists(taskFilePath))
            {
                File.Delete(taskFilePath);
            }
        }

        #endregion
    }
}
