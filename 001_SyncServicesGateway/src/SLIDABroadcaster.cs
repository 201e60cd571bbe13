using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Linq;
using Common.NET;

namespace SyncServicesGateway
{
    public class SLIDABroadcaster : Gateway
    {
        #region MemberVariables

        private byte[] _Data;
        private char   _ChType;
        private ushort _Length;
        protected string m_strTargetFolderName;
        protected string m_strSourceFolderName;
        private long   _TotalSLIDABytes;
        private long   _TransferredBytes;
        private DateTime _tsLastAccess;
        private bool _Busy;
        private long _MaxTimeout;
        private Common.NET.Reporter _Trace;
        private SortedList<string, string> _CacheSortedList;
        private List<string> _MailItems;
        private System.Text.Encoding _TokenEncoding;
        private List<string> _FolderItems;
        #endregion

        #region Constructor

        public SLIDABroadcaster()
        {
            // Create a reporter for trace information
            m_Type = TYPE.BROADCAST;
            _Trace = Reporter.getInstance();
            _CacheSortedList = new SortedList<string, string>();
            _MailItems=new List<string>();
            _FolderItems = new List<string>();

            // On Korean, Japanese and Chinese ANSI code pages the ANSI encoding is used; on all
            // others the OEM code page is used. This encoding decodes and writes the tokens sent
            // to the targets.
            var codePage = System.Text.Encoding.Default.CodePage;
            if ((codePage == 949) || // korean
                (codePage == 932) ||  // japanese
                (codePage == 950))    // chinese
            {
                _TokenEncoding = System.Text.Encoding.GetEncoding(codePage);
            }
            else
            {
                _TokenEncoding = System.Text.Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            }
        }
        #endregion

        /***************************************************************************
         *  Contribute()
         *
         * Purpose: This function initiates reading the source mailslot, and outputs
         *          data to the Nucleus gateway mailslot.
         *
         * Return values: void
         *
         * Side effects:   None.
         */
        public override void Contribute(bool showLog, GatewayEngine gatewayEngine = null, object databaseReader=null)
        {
            _TransferredBytes = 0;
            _TotalSLIDABytes = 0;
            
            try
            {
                if (showLog) 
                    _Trace.Diagnose("Start broadcast data contribution...");
            
                if (m_frmProgress != null)
                    m_frmProgress.ActivateProgress();

                //
                // first fill cd with patient data (if some database is configured)
                //

                if (this.IncludeDatabaseReaderData && databaseReader!=null)
                {
                    UpdateProgress(2, 1, Name + "Reading", "Reading Sidexis database content first...");
                
                    DoDatabaseReaderImport(showLog, gatewayEngine, databaseReader);
                }

   
                // Check for empty file
                FileInfo finfo = new FileInfo(m_strSourceMailslotName);
                // A missing or empty mailslot ends the run before any backup or target lookup.
                if ((!finfo.Exists) || (finfo.Length == 0))
                {
                    if (showLog) 
                        _Trace.Information( "No data pending for broadcast transfer.");
                    if (m_frmProgress!=null)
                        m_frmProgress.DeactivateProgress();
                    return;
                }

                // Check if the mailslot file is locked
                if (!IsFileAvailable(m_strSourceMailslotName, 5))
                {
                    _Trace.Diagnose("Sourcemailslot is locked. Try again later.");
                    if (m_frmProgress != null)
                        m_frmProgress.DeactivateProgress();
                    return;
                }
                if (this.FilterDoApply)
                {
                    _CacheSortedList.Clear();

                    _Trace.Diagnose("FilterIgnoreAToken: " + this.FilterIgnoreAToken);
                    _Trace.Diagnose("FilterIgnoreIToken: " + this.FilterIgnoreIToken);
                    _Trace.Diagnose("FilterIgnoreUToken: " + this.FilterIgnoreUToken);
                    _Trace.Diagnose("CacheDentist: " + this.FilterCacheDentist);
                    _Trace.Diagnose("FilterDentist: " + this.FilterDentist);
                    _Trace.Diagnose("FilterCondition1: " + this.FilterCondition1);
                    _Trace.Diagnose("FilterCardNoGreaterThan: " + this.FilterCardNoGreaterThan);
                    _Trace.Diagnose("FilterCardNoMatch: " + this.FilterCardNoMatch);
                    _Trace.Diagnose("FilterCardNoLessThan: " + this.FilterCardNoLessThan);
                    _Trace.Diagnose("Prefix: : " + this.GatewayPrexix);
                    _Trace.Diagnose("Ignore2DImageData: " + this.Ignore2DImageData);
                }

                // Find all gateways of type Nucleus with the desired source.
                List<Gateway> gatewaylist = gatewayEngine.GetBroadcastMemberGateways(this.Name);

                if (gatewaylist.Count == 0)
                {
                    _Trace.Information("Stopping gateway: " + this.Name + " (" + this.Type.ToString() + " no contained broadcast members.");
                    if (m_frmProgress != null)
                        m_frmProgress.DeactivateProgress();
                    return;
                }
                _Trace.Information("Starting broadcast gateway: " + this.Name);
                
                // Get all the SLIDA data from the file, assuming that the file is in the 
                // same folder with all necessary SLIDA data.
                this.m_strSourceFolderName = Path.GetDirectoryName(m_strSourceMailslotName);
                DirectoryInfo directoryMailSlot = new DirectoryInfo(m_strSourceFolderName);
                _TotalSLIDABytes = CalculateDirectorySize(directoryMailSlot, true);

                // all files to include in this transfer
                _TotalSLIDABytes *= gatewaylist.Count;

                UpdateProgress(_TotalSLIDABytes, _TransferredBytes, this.Name + "...", "");

                // First make a complete backup of the source Mailslot folder.
                BackupTransaction();

                // create transaction based on the current source mailslot
                //
                while (GetNextToken())
                {
                    //
                    // check against configured filter-conditions
                    //
                    if (this.FilterDoApply)
                    {
                        string strFileName = string.Empty;
                        if (!CheckFilterCondition(ref strFileName))
                        {
                            this._Trace.Diagnose("Rule engine: filter does not match. Data will not be transferred");

                            // A filtered-out 'M' token also has its referenced file or folder
                            // deleted from the source folder, so the data does not stay behind.
                            if (this._ChType.CompareTo('M') == 0)
                                DeleteSlidaItem(strFileName);

                            RemoveFromSlidaQueue();
                            continue;
                        }
                    }

                    // Call our callback function for all recognised data. A token that did not
                    // reach every member stays at the head and ends the run.
                    if (this._ChType.CompareTo('M') == 0)
                    {
                        // If data was transferred, delete all temporary token files, and 
                        // remove it from the source mailslot. 
                        if (OnBroadcastMailToken(gatewaylist))
                        {
                            TrashCollection();
                            RemoveFromSlidaQueue();
                        }
                        else
                            break;
                    }
                    else if (OnBroadcastRegularToken(gatewaylist))
                        RemoveFromSlidaQueue();
                    else
                        break;
                }
                gatewaylist=null;
            }
            catch (Exception exc)
            {
                _Trace.Exception(exc);
            }

            this._CacheSortedList.Clear();

            _Trace.Information("Finished broadcast gateway: " + this.Name);
            
            if (m_frmProgress != null)
                m_frmProgress.DeactivateProgress();
        }

        /***************************************************************************
         *  DoDatabaseReaderImport()
         *
         * Purpose: Import data form the Sidexis Database content to the cd data folder.
         *
         * Return values: void
         *
         * Side effects:   None.
         */
        private void DoDatabaseReaderImport(bool showLog, GatewayEngine gatewayEngine = null, object databaseReader = null)
        {
            var reader = databaseReader as SidexisDatabaseReaderBase;

            // The Init result is checked but the cast is not, so databaseReader must be a
            // SidexisDatabaseReaderBase.
            if (!reader.Init(this.SourceFolder, false, null))
            {
                _Trace.Warning(SyncServicesGateway.Properties.Resources.IDS_ERR_NGDBMAN);
                return;
            }

            reader.SaveImageData = this.IncludeDatabase2DImageData;

            if (this.DatabaseReaderNewerThan)
            {
                reader.DateOfItems2IncludeNewerThan = this.DateOfDBItems2IncludeNewerThan;
            }

            // The last-read-time options are applied after the fixed dates, so they override them
            // when both are set.
            if (this.DatabaseReadNewerThanLastReadTime)
            {
                reader.DateOfItems2IncludeNewerThan = this.DatabaseReaderLastReadTime;
            }

            if (this.DatabaseReaderOlderThan)
            {
                reader.DateOfItems2IncludeOlderThan = this.DateOfDBItems2IncludeOlderThan;
            }

            if (this.DatabaseReadOlderThanLastReadTime)
            {
                reader.DateOfItems2IncludeOlderThan = this.DatabaseReaderLastReadTime;
            }

            // The stored read time advances only after a successful copy, as yyyyMMddHHmmss in
            // local time. It is then saved through the engine.
            if (reader.CopyToSlidaFolder(null, null, null))
            {
                // only on success do also updat the reading time
                //
                this.DatabaseReaderLastReadTime = DateTime.Now.ToString("yyyyMMddHHmmss");

                // write settings back
                gatewayEngine.Save();
            }

            reader.Exit();
        }

        /***************************************************************************
        *  GetNextToken()
        *
        * Purpose: This function gets the next token from the SourceMailslot File.
        *
        * Return values: bool
        *
        * Side effects:   None.
        */
        public bool GetNextToken()
        {
            BinaryReader br;        // reader

            
            // Only the head record is read, and the file is reopened on every call. The caller's
            // loop advances only because RemoveFromSlidaQueue cuts that head record out of the
            // file, so a token that is never removed is read again on the next call.
            if (File.Exists(m_strSourceMailslotName))
            {
                br = new BinaryReader(File.OpenRead(m_strSourceMailslotName), 
                                               System.Text.Encoding.Default);
            
                try
                {
                    // Read as much data as will make two chars and a short.
                    if (br.PeekChar() != -1)
                    {
                        // Each record is a ushort length, a type char and a body, and the length
                        // counts the whole record, so the body is the length minus 3 bytes. For
                        // example, a length of 20 leaves a 17-byte body. The 3 bytes hold only
                        // while Encoding.Default reads the type char as a single byte.
                        _Length = br.ReadUInt16();
                        _ChType = br.ReadChar();
                        
                        // Read the body.
                        _Data = br.ReadBytes(_Length-3);
                        return true;
                    }
                }
                catch (EndOfStreamException EOFExc)
                {
                    // Ignore EOF exceptions, but report them as Errors in the trace file, 
                    // if it is enabled.
                    _Trace.Error("Exception caught and ignored: " + EOFExc.Message);
                }
                finally
                {
                    br.Close();
                }
            }
            
            return false;
        }

        /***************************************************************************
         *  IsFileAvailable()
         *
         * Purpose: This function checks if the file is accessible or not, untill
         *          the timeout expires.
         *
         * Return values: bool
         *
         * Side effects:   None.
         */
        private bool IsFileAvailable(String strFilePath, int nTimeoutMS)
        {
            if (Util.FileIsLocked(strFilePath, nTimeoutMS))
                return false;
            else
                return true;
        }

        private bool SLIDAFileExists(string uri)
        {
            string fullPath = Path.Combine(m_strSourceFolderName, uri);

            try
            {
                if (!IsInsideFolder(m_strSourceFolderName, fullPath))
                    return false;

                if (!File.Exists(fullPath) &&
                    !FolderExists(fullPath, 1))
                {
                    return false;
                }

                // The check is true only for an existing file; a folder returns false.
                if ((File.GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory)
                    return false;

                return true;
            }
            catch (Exception exc)
            {
                _Trace.Exception(exc);
                return false;
            }
        }

        private static bool IsInsideFolder(string baseFolder, string fullPath)
        {
            // A separator is appended to the root so that a sibling folder with a shared prefix
            // does not count as inside. For example, C:\slot2\x does not match the root C:\slot\.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string candidate = Path.GetFullPath(fullPath);
            return candidate.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void BackupTransaction()
        {
            string backupFolder = Path.Combine(m_strSourceFolderName, "Backup");

            if (!Directory.Exists(backupFolder))
                Directory.CreateDirectory(backupFolder);

            try
            {
                string backupFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(m_strSourceMailslotName);
                string fullBackupFileName = Path.Combine(backupFolder, backupFileName);

                if (File.Exists(fullBackupFileName))
                    File.Delete(fullBackupFileName);

                File.Copy(m_strSourceMailslotName, fullBackupFileName);
            }
            catch (Exception exc)
            {
                _Trace.Exception(exc);
            }
        }

        /***************************************************************************
         *  PrepareTargetMailSlot()
         *
         * Purpose: This function prepares the the target mailslot to receive broadcast data.
         *
         * Return values: bool
         *
         * Side effects:   None.
         */
        private bool PrepareTargetMailSlot(string destinationMailslotFilePath, int nTimeoutMS)
        {
            // Append the contents of the current token to the Nucleus gateway mailslot.
            FileInfo NucleusMailslot = new FileInfo(destinationMailslotFilePath);
            // An absent target mailslot is created empty so that it can be checked and appended
            // to.
            if (!NucleusMailslot.Exists)
            {
                FileStream ns = File.Create(destinationMailslotFilePath);
                ns.Flush();
                ns.Close();
                NucleusMailslot = new FileInfo(destinationMailslotFilePath);
            }

            if (NucleusMailslot.IsReadOnly)
            {
               _Trace.Diagnose(destinationMailslotFilePath + " is readonly!");
                return false;
            }
            if (!IsFileAvailable(destinationMailslotFilePath, nTimeoutMS))
            {
                _Trace.Diagnose(destinationMailslotFilePath + " is locked!");
                return false;
            }

            return true;
        }

        /***************************************************************************
         *  CheckFilterCondition()
         *
         * Purpose: This function applies filter to a transaction.
         *
         * Return values: bool
         *
         * Side effects:   None.
         */
        private bool CheckFilterCondition(ref string strFileName)
        {
            string _sDentist=string.Empty;
            string _sLastName=string.Empty;
            string _sCardNo=string.Empty;
            string _sFirstName=string.Empty;
            string _sBirthday = string.Empty;

            string strTokenBody = System.Text.Encoding.GetEncoding(
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage).GetString(_Data);

            // Tokens are NUL-separated, and the field positions below differ by token type. A body
            // with fewer fields than the index used throws, and the caller's catch then ends the
            // whole run.
            var tokenItems = strTokenBody.Split('\x0');
                        
            #region get variables from stored token depending on token type
            //
            // dependent on token-type we can decide what filter-condition(s) to ask
            //
            switch (this._ChType)
            {
                case 'A': // N-Token acknowledge
                    _sCardNo = tokenItems[4];
                    break;
                case 'I': // Selezionai image
                    _sCardNo = tokenItems[4];
                    _sDentist = tokenItems[9];
                    break;
                case 'M': // SLIDA Mailslot
                    _sLastName = tokenItems[1];
                    _sFirstName = tokenItems[2];
                    _sBirthday = tokenItems[3];
                    _sCardNo = tokenItems[4];

                    _sDentist = tokenItems[8];
                    strFileName = tokenItems[9];

                    // An 'M' token without a dentist takes the dentist an earlier 'N' token
                    // recorded for the same names, birthday and card number. This works only when
                    // that 'N' token was read earlier in this run, since the cache is cleared at
                    // the start and end of Contribute.
                    if ((_sDentist.Length == 0) && (this.FilterCacheDentist))
                    {
                        string strId = _sLastName + _sFirstName + _sBirthday + _sCardNo;

                        if (this._CacheSortedList.ContainsKey(strId))
                            _sDentist = _CacheSortedList[strId]; 
                    }
                    break;
                case 'N': // N-Token
                    _sLastName = tokenItems[1];
                    _sFirstName = tokenItems[2];
                    _sBirthday = tokenItems[3];
                    _sCardNo = tokenItems[4];
                    _sDentist = tokenItems[6];
                    if ((_sDentist.Length > 0) && (this.FilterCacheDentist))
                    {
                        string strId = _sLastName + _sFirstName + _sBirthday + _sCardNo;

                        // The first dentist seen for a key is kept; later 'N' tokens for the same
                        // key do not replace it.
                        if (!this._CacheSortedList.ContainsKey(strId))
                            this._CacheSortedList.Add(strId, _sDentist);
                    }
                    break;
                case 'S': // S Token, selezioni 
                    _sCardNo = tokenItems[4];
                    break;
                case 'T': // T-Token End of transaction
                    _sCardNo = tokenItems[5];
                    _sDentist = tokenItems[12];
                    break;
                case 'U': // U Token, terminated
                    _sCardNo = tokenItems[4];
                    _sDentist = tokenItems[10];
                    break;
                case 'X': // X-Token End of transaction
                    _sCardNo = tokenItems[5];
                    break;
            }
            #endregion

            _Trace.Diagnose("rule engine: check [" + this._ChType + ", " + _sDentist + ", " + _sCardNo + "]");

            #region ignore a,i,u tokenvalues
            //
            // check if A token should be ignored
            //
            if (this.FilterIgnoreAToken && (this._ChType == 'A'))
                return false;

            //
            // check if I token should be ignored
            //
            if (this.FilterIgnoreIToken && (this._ChType == 'I'))
                return false;

            //
            // check if U token should be ignored
            //
            if (this.FilterIgnoreUToken && (this._ChType == 'U'))
                return false;

            // With Ignore2DImageData set, an 'M' token is dropped when its file name points to an
            // existing file inside the source folder; a folder does not count.
            if (this.Ignore2DImageData && this._ChType == 'M' && SLIDAFileExists(strFileName))
                 return false;
            #endregion

            #region test filter conditions
            //
            // nothing to test? return true and let the token pass ;-)
            //
            if ((this.FilterDentist.Length == 0) && (this.FilterCardNoLessThan.Length == 0) && 
                (this.FilterCardNoMatch.Length == 0) && (this.FilterCardNoGreaterThan.Length == 0))
                return true;

            //
            // everything empty, should never be.
            //
            if ((_sCardNo.Length == 0) && (_sDentist.Length == 0))
                return false;
            
            // --------------------------------------------------
            // Filter on dentistname. 
            // --------------------------------------------------
            bool bDentistMatch = false;

            bool bDentistTestDesired = false;
            if (this.FilterDentist.Length > 0)
            {
                if (Util.MatchWildcardString(this.FilterDentist, _sDentist)) 
                    bDentistMatch = true;
            
                    bDentistTestDesired = true;
            }

            // no cardno for testing? then exit here
            //
            if (_sCardNo.Length == 0) 
            {   
                return bDentistMatch;
            }

            //
            // test filter cardno = 
            //
            bool bCardNoTestMatch = false;
            bool bCardNoTestDesired = false;

            // Only the first configured card-number test decides the match. The equality test
            // wins, then greater-than, then less-than; later tests only mark the card test as
            // configured.
            if (this.FilterCardNoMatch.Length > 0)
            {
                if (this.FilterCardNoMatch.CompareTo(_sCardNo) == 0)
                    bCardNoTestMatch = true;
            
                bCardNoTestDesired = true;
            }

            // test filter cardno >
            //
            long lCardNo = 0;
            long lCardNoFilter = 0;

            try
            {

                // A card number or limit that is not numeric throws here and is swallowed. In that
                // case the greater and less tests are skipped, but a test already marked as
                // configured stays marked.
                lCardNo = Convert.ToInt64(_sCardNo);
                if (this.FilterCardNoGreaterThan.Length > 0)
                {
                    lCardNoFilter = Convert.ToInt64(this.FilterCardNoGreaterThan);
                    if (lCardNo > lCardNoFilter)
                    {
                        if (!bCardNoTestDesired)
                            bCardNoTestMatch = true;
                    }
                
                    bCardNoTestDesired = true;
                }
            
                // test filter cardno <
                //
                if (this.FilterCardNoLessThan.Length > 0)
                {
                    lCardNoFilter = Convert.ToInt64(this.FilterCardNoLessThan);
                    if (lCardNo < lCardNoFilter)
                    {
                        if (!bCardNoTestDesired)
                            bCardNoTestMatch = true;
                    }
                    bCardNoTestDesired = true;
                }
            }
            catch (Exception ) 
            {
            }

            // When only one kind of test is configured, its result alone decides.
            if (!bDentistTestDesired) return bCardNoTestMatch;
            if (!bCardNoTestDesired) return bDentistMatch;

            // FilterCondition1 0 means dentist AND card number, and 1 means OR. Any other value
            // rejects the token.
            if (this.FilterCondition1 == 0)
                return (bDentistMatch && (bCardNoTestMatch));
            if (this.FilterCondition1 == 1)
                return (bDentistMatch || (bCardNoTestMatch));

            #endregion
            return false;
        }

        private void DeleteSlidaItem(string strUri)
        {
            string fullPath = Path.Combine(m_strSourceFolderName, strUri);

            try
            {
                if (!IsInsideFolder(m_strSourceFolderName, fullPath))
                {
                    _Trace.Warning("Mail item outside of the mailslot folder: " + strUri);
                    return;
                }

                // A folder reference is deleted recursively, while a file reference is deleted
                // directly.
                if (!File.Exists(fullPath) &&
                    !FolderExists(fullPath, 1))
                {
                    return;
                }

                // Directory delete
                if ((File.GetAttributes(fullPath) & FileAttributes.Directory) ==
                    FileAttributes.Directory)
                {
                    if (Directory.Exists(fullPath))
                        Directory.Delete(fullPath, true);
                    return;
                }
                File.Delete(fullPath);
            }
            catch (Exception exc)
            {
                _Trace.Exception(exc);
            }
        }

        public bool FolderExists(String strPath, long lMaxTimeout)
        {
            DateTime dtStart = DateTime.Now;

            // Directory.Exists is polled every 20 ms while pumping UI messages. Callers passing 1
            // ms get about one check.
            while ((DateTime.Now - dtStart).TotalMilliseconds < lMaxTimeout)
            {
                if (Directory.Exists(strPath))
                    return true;

                Thread.Sleep(20);
                Application.DoEvents();
            }
            return false;
        }

        /***************************************************************************
         *  RemoveFromSlidaQueue()
         *
         * Purpose: This function removes current transaction from the incoming slida 
         *          Mailslot queue.
         *          
         * Return values: void
         *
         * Side effects:   None.
         */
        private void RemoveFromSlidaQueue()
        {
            ushort msgLength = 0;

            if (File.Exists(m_strSourceMailslotName))
            {
                String strOldFilename = Path.ChangeExtension(m_strSourceMailslotName, "backup");

                // Delete the backup file first, if there is any.
                File.Delete(strOldFilename);

                // Rename the file
                File.Move(m_strSourceMailslotName, strOldFilename);

                FileInfo fiBackup = new FileInfo(strOldFilename);

                BinaryReader brSource = new BinaryReader(File.OpenRead(strOldFilename),
                                               System.Text.Encoding.Default);
                FileStream fs = null;

                try
                {
                    // Read as much data as will make two chars and a short.
                    if (brSource.PeekChar() != -1)
                    {
                        // The length already includes its own 2 bytes, so skipping length minus 2
                        // bytes lands on the start of the next record. Whatever follows is copied
                        // into a fresh mailslot file.
                        msgLength = brSource.ReadUInt16();
                        brSource.ReadBytes(msgLength - 2);

                        fs = new FileStream(m_strSourceMailslotName, FileMode.Create);
                        BinaryWriter bw = new BinaryWriter(fs);

                        // Remaining is the backup size minus the head record. For example, a
                        // 100-byte file whose head length is 20 keeps 80 bytes.
                        long lRemaining = fiBackup.Length - msgLength;

                        // Read the remaining data directly from the source backup file to 
                        // the rewritten source mailslot file.
                        bw.Write(brSource.ReadBytes((int)lRemaining));

                        bw.Close();
                        fs.Close();
                        brSource.Close();

                        File.Delete(strOldFilename);
                    }
                }
                catch (EndOfStreamException EOFExc)
                {
                    _Trace.Exception(EOFExc);
                }
                finally
                {
                    brSource.Close();
                    if (fs != null)
                        fs.Close();
                    // A rewrite that did not complete puts the queue back under the mailslot name.
                    if (File.Exists(strOldFilename))
                    {
                        File.Delete(m_strSourceMailslotName);
                        File.Move(strOldFilename, m_strSourceMailslotName);
                    }
                }
            }
        }

        /*************************************************************************
         *  AppendTokenToMailslot()
         *
         * Purpose: This function appends the current token to a single target
         *          mailslot file, adding the virtual gateway prefix to 'M' tokens
         *          if one is configured.
         * 
         * Notes:   None
         * 
         * Return value: bool
         *
         * Side effects: None. 
         */
        private bool AppendTokenToMailslot(string mailslotFilePath)
        {
            string strTokenBody = _TokenEncoding.GetString(_Data);
            var tokenItems = strTokenBody.Split('\x0');

            strTokenBody = strTokenBody.Replace("\0", " ");
            strTokenBody = strTokenBody.Replace("\r\n", "");

            _Trace.Information("Transmit: [" + this._ChType + "] " + strTokenBody);

            // On a locked or read-only target, the token is not written and false is returned.
            if (!PrepareTargetMailSlot(mailslotFilePath, 15000))
            {
                _Trace.Error("Could not append target mailslot " + mailslotFilePath);
                return false;
            }

            FileStream os = new FileStream(mailslotFilePath, FileMode.Append);
            BinaryWriter bw = new BinaryWriter(os, _TokenEncoding);

            if ((!string.IsNullOrEmpty(this.GatewayPrexix)) && (this._ChType == 'M'))
            {
                // Fields 1 to 9 are written in their original order, the file name
                // (field 9) may receive the virtual gateway prefix.
                var fields = new List<string>();
                // Only fields 1 to 9 and the trailer at 12 are copied; fields 10 and 11 are
                // written below as two empty fields.
                for (int i = 1; i <= 8; i++)
                    fields.Add(tokenItems[i]);

                var fileName = tokenItems[9];
                if (FilterDoApply && (!string.IsNullOrEmpty(this.GatewayPrexix)))
                {
                    fileName = this.GatewayPrexix + "_" + fileName;
                }
                fields.Add(fileName);

                var trailer = tokenItems[12];

                // Calculate actual token length!
                //
                int tokenLength = 4;
                foreach (var field in fields)
                    tokenLength += 1 + _TokenEncoding.GetByteCount(field);
                tokenLength += 2;
                tokenLength += 1 + _TokenEncoding.GetByteCount(trailer);
                tokenLength += 2;

                bw.Write((short)tokenLength);
                bw.Write('M');
                // The body starts with a NUL, which is why field 0 of a split body is empty and
                // real fields start at index 1.
                bw.Write((Byte)0);

                foreach (var field in fields)
                {
                    bw.Write(field.ToCharArray());
                    bw.Write((Byte)0);
                }

                // the two empty fields
                bw.Write((Byte)0);
                bw.Write((Byte)0);

                bw.Write(trailer.ToCharArray());
                bw.Write((Byte)0);
                bw.Write((Byte)0x0d);
                bw.Write((Byte)0x0a);
                bw.Flush();
            }
            else
            {
                bw.Write(_Length);
                bw.Write(_ChType);
                bw.Write(_Data);
            }

            bw.Close();
            os.Close();
            return true;
        }

        /*************************************************************************
         *  OnBroadcastRegularToken()
         *
         * Purpose: This function handles incoming slida tokens of any type but
         *          the 'M' token, and appends them to all target mailslots.
         * 
         * Notes:   None
         * 
         * Return value: bool
         *
         * Side effects: None. 
         */
        private bool OnBroadcastRegularToken(List<Gateway> targetGateways)
        {
            bool bSent = true;
            string strTokenBody = _TokenEncoding.GetString(_Data);
            var tokenItems = strTokenBody.Split('\x0');

            strTokenBody = strTokenBody.Replace("\0", " ");
            strTokenBody = strTokenBody.Replace("\r\n", "");
            
            foreach (Gateway tg in targetGateways)
            {
                _Trace.Information("Transmit: [" + this._ChType + "] " + strTokenBody + " to gateway: " + tg.Name);

                // Append the contents of the current token to the Nucleus gateway mailslot.
                if (PrepareTargetMailSlot(tg.SourceFolder, 15000))
                {
                    FileStream os = new FileStream(tg.SourceFolder, FileMode.Append);
                    BinaryWriter bw = new BinaryWriter(os, _TokenEncoding);

                    #region add virtual gateway prefix for M-token
                    if ((!string.IsNullOrEmpty(this.GatewayPrexix)) && (this._ChType == 'M'))
                    {
                        // Calculate actual token length!
                        //
                        var strLastName = tokenItems[1];
                        var strFirstName = tokenItems[2];
                        var strBirthday = tokenItems[3];
                        var strCardNo = tokenItems[4];
                        var strRegionAndType = tokenItems[5];
                        var strCreationDate = tokenItems[6];
                        var strCreationTime = tokenItems[7];
                        var strDentist = tokenItems[8];
                        var strFileName = tokenItems[9];
                        var strTrailer = tokenItems[12];

                        if (FilterDoApply && (!string.IsNullOrEmpty(this.GatewayPrexix)))
                        {
                            strFileName = this.GatewayPrexix + "_" + strFileName;
                        }

                        // The same length rule as in AppendTokenToMailslot applies: the value must
                        // equal every byte written below, including the 2-byte length itself.
                        int iTElen = 4;                    // Length of CRLF and CRLF and Typechar.
                        iTElen += 1 + _TokenEncoding.GetByteCount(strLastName);    // Length of Name + CharNull
                        iTElen += 1 + _TokenEncoding.GetByteCount(strFirstName);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strBirthday);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strRegionAndType);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strCreationDate);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strCreationTime);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strDentist);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strCardNo);
                        iTElen += 1 + _TokenEncoding.GetByteCount(strFileName);
                        iTElen += 2;
                        iTElen += 1 + _TokenEncoding.GetByteCount(strTrailer);
                        // The final 2 bytes stand for the CR LF written at the end, so the length
                        // covers the whole record.
                        iTElen += 2;  // add 2 bytes as thats what the NtHdrTo_uiLength will subtract!

                        bw.Write((short)iTElen);

                        // Add the type
                        bw.Write('M');

                        // Add the nul
                        bw.Write((Byte)0);

                        // Add the string + \0
                        bw.Write(strLastName.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strFirstName.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strBirthday.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strCardNo.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strRegionAndType.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strCreationDate.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strCreationTime.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strDentist.ToCharArray());
                        bw.Write((Byte)0);
                        bw.Write(strFileName.ToCharArray());
                        bw.Write((Byte)0);

                        // Add 2 extra \0
                        bw.Write((Byte)0);
                        bw.Write((Byte)0);

                        bw.Write(strTrailer.ToCharArray());
                        bw.Write((Byte)0);
                        // Add 0x0d 0X0A
                        bw.Write((Byte)0x0d);
                        bw.Write((Byte)0x0a);
                        bw.Flush();
                    }
                    else
                    {
                        bw.Write(_Length);
                        bw.Write(_ChType);
                        bw.Write(_Data);
                    }
                    #endregion
                    
                    bw.Close();
                    os.Close();
                }
                else
                {
                    _Trace.Error("Could not append target mailslot " + tg.SourceFolder);
                    bSent = false;
                }

            }
            return bSent;
        }

        /*************************************************************************
         *  OnBroadcastMailToken()
         *
         * Purpose: This function handles an 'M' mail token. It copies all the 
         *          files referred to by the token into the destination gateway 
         *          folder and appends the token to the destination mailslot file
         * 
         * Notes:   None
         * 
         * Return value: bool
         *
         * Side effects: None. 
         */
        private bool OnBroadcastMailToken(List<Gateway> targetGateways)
        {
            // Split SLIDA message into chuncks
            string[] data = System.Text.Encoding.GetEncoding(
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage).GetString(_Data).Split('\x0');

            string strStatus;

            // For 'M' tokens, field 9 names the file or folder relative to the source mailslot
            // folder, and field 5 is what the license check inspects.
            string destTokenID = data[9];
            string strPracnr = data[5];

            string destTokenID_mod = destTokenID;
            bool bSent = true;

            // Add virtual gateway prefix to DestTokenID
            if (FilterDoApply && (!string.IsNullOrEmpty(this.GatewayPrexix)))
            {
                // The prefix changes only the target name. The source is still looked up under the
                // unprefixed name.
                destTokenID_mod = this.GatewayPrexix + "_" + destTokenID_mod;
            }

            foreach (Gateway tg in targetGateways)
            {
                string targetFileNameWithPath = Path.Combine(Path.GetDirectoryName(tg.SourceFolder), destTokenID_mod);
                string sourceFileNameWithPath = Path.Combine(m_strSourceFolderName, destTokenID);

                try
                {
                    // Both paths must stay under their mailslot folders. Otherwise this target is
                    // skipped and nothing is copied or appended.
                    if (!IsInsideFolder(m_strSourceFolderName, sourceFileNameWithPath) ||
                        !IsInsideFolder(Path.GetDirectoryName(tg.SourceFolder), targetFileNameWithPath))
                    {
                        _Trace.Warning("Mail file/folder outside of the mailslot folder: " + destTokenID);
                        continue;
                    }

                    // Check if the file exists.
                    if ((!File.Exists(sourceFileNameWithPath)) && 
                        !FolderExists(sourceFileNameWithPath, 2000))
                    {
                        _Trace.Warning("Missing mail file/folder: " + destTokenID);
                        continue;
                    }
                    
                    // If it is a folder, contribute the whole folder.
                    if ((File.GetAttributes(sourceFileNameWithPath) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // Folder items not allowed by the license are skipped but left in place;
                        // disallowed single files are deleted below.
                        if (!IsSlidaTypeAllowedForImport(strPracnr))
                        {
                            _Trace.Warning("This file/folder type is not licensed for contribution: " + destTokenID);
                            continue;
                        }
 
                        var cdRootPath = Path.GetDirectoryName(tg.SourceFolder);
                        if (!Directory.Exists(cdRootPath))
                            Directory.CreateDirectory(cdRootPath);

                        var cdFolder = Path.Combine(cdRootPath, destTokenID_mod);
                        if (!Directory.Exists(cdFolder))
                            Directory.CreateDirectory(cdFolder);
    
                        // check if folder item is ready for use, or deny
                        //
                        if (!IsFolderIdle(sourceFileNameWithPath, 200))
                        {
                            _Trace.Warning("This folder cannot be accessed: " + sourceFileNameWithPath);
                            continue;
                        }

                        _Trace.Diagnose("Start foldercontribution: " + sourceFileNameWithPath + "...");
                        // If the folder copy fails, no token is appended for this target and the
                        // folder is not added to the purge list.
                        if (!ContributeSlidaDirectory(new DirectoryInfo(sourceFileNameWithPath), new DirectoryInfo(cdFolder)))
                        {
                            _Trace.Diagnose("... Foldercontribution failed.");
                            bSent = false;
                            continue;
                        }
                        _Trace.Information("...finished " + destTokenID);
                        
                        // The list is shared across targets, so it is guarded against duplicates.
                        // It is purged by TrashCollection.
                        if (!this._FolderItems.Contains(sourceFileNameWithPath))
                            this._FolderItems.Add(sourceFileNameWithPath);
                        
                        // PROCESSING FOLDERS BY MAILSLOT
                        
                        // -------------------------------------------
                        // Prepare the M token for the target mailslot
                        // -------------------------------------------
                        
                        // Append the token to the destination mailslot file. The file needs to be
                        // closed in between appendings in order to present progress on the Nucleus
                        // side.
                        
                        if (!AppendTokenToMailslot(tg.SourceFolder))
                            bSent = false;
                        continue;
                    }

                    // distinct file contribution jobs
                    //

                    // Check for the SLIDA image type.
                    if (!IsSlidaTypeAllowedForImport(strPracnr))
                    {
                        _Trace.Warning("This file type is not licensed for contribution: " + destTokenID);
                        // kill the file also.
                        File.Delete(sourceFileNameWithPath);
                        continue;
                    }

                    // Copy the specified file to the target directory.

                    // Perform a copy with the facility to limit the bandwith of the process.
                    strStatus = _TransferredBytes.ToString() + " bytes of " + _TotalSLIDABytes.ToString()
                        + " transferred.\r\nTransmitting " + destTokenID + "...";
                    UpdateProgress(_TotalSLIDABytes, _TransferredBytes, this.Name + "...", strStatus);
                    _Trace.Information("Transmit: " + destTokenID + " to: " + targetFileNameWithPath);

                    // The copy result in bytes feeds the progress counter.
                    _TransferredBytes += CopyFile(sourceFileNameWithPath, targetFileNameWithPath, this.m_lMaxBytesPerSecond);
                    
                    if (!this._MailItems.Contains(sourceFileNameWithPath))
                        this._MailItems.Add(sourceFileNameWithPath);

                    //
                    // add file to purge list on successful transfer
                    //

                    // PROCESSING FILES BY MAILSLOT
                    
                    // -------------------------------------------
                    // Prepare the M token for the target mailslot
                    // -------------------------------------------

                    // Append the token to the destination mailslot file. The file needs to be
                    // closed in between appendings in order to present progress on the Nucleus
                    // side.

                    if (!AppendTokenToMailslot(tg.SourceFolder))
                        bSent = false;
                }
                catch (Exception exc)
                {
                    _Trace.Exception(exc);
                    bSent = false;
                }
            }

            return bSent;
        }

        /*************************************************************************
         *  IsFolderIdle()
         *
         * Purpose: This function checks if the file save action is currently idle, monitors
         *          the file save process until some idle time is satisfied.
         * 
         * Notes:   None
         * 
         * Return value: bool
         *
         * Side effects: None. 
         */
        public bool IsFolderIdle(String strPath, long lMaxTimeout)
        {
            _MaxTimeout = lMaxTimeout;

            FileSystemWatcher fsw = new FileSystemWatcher(strPath);
            fsw.NotifyFilter = NotifyFilters.LastWrite;
            fsw.IncludeSubdirectories = true;
            fsw.Changed += new FileSystemEventHandler(fileWatcher_FolderItemUpdate);
            fsw.Created += new FileSystemEventHandler(fileWatcher_FolderItemUpdate);
            fsw.EnableRaisingEvents = true;

            _tsLastAccess = DateTime.Now;
            _Busy = false;

            // This waits until no write or create event has arrived for the timeout period. After
            // the first event the window becomes 1000 ms, so a busy folder can delay this
            // indefinitely. The result is always true.
            while ((DateTime.Now - _tsLastAccess).TotalMilliseconds < _MaxTimeout)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            fsw.EnableRaisingEvents = false;
            fsw.Changed -= new FileSystemEventHandler(fileWatcher_FolderItemUpdate);
            fsw.Created -= new FileSystemEventHandler(fileWatcher_FolderItemUpdate);

            return true;
        }

        private void fileWatcher_FolderItemUpdate(object sender, FileSystemEventArgs e)
        {
            _tsLastAccess = DateTime.Now;
            // Any change restarts the idle window and widens it to 1000 ms.
            _MaxTimeout = 1000;
        }

        /***************************************************************************
         *  ContributeSlidaDirectory()
         *
         * Purpose: This function copies the contents of the source directory to the 
         *          target directory. 
         *
         * Return values: bool
         *
         * Side effects:   None.
         */
        private bool ContributeSlidaDirectory(DirectoryInfo sdi, DirectoryInfo ddi)
        {
            try
            {
                FileInfo[] slidaFiles = sdi.GetFiles();
                if (slidaFiles.Any())
                {
                    long folderSize = CalculateDirectorySize(sdi, true);
                    _Trace.Diagnose("Copy files #" + slidaFiles.Count() + " bytes:" + folderSize + " from " + sdi.FullName);
                }

                foreach (FileInfo slidaFileInfo in slidaFiles)
                {
                    String destPath = Path.Combine(ddi.FullName, slidaFileInfo.Name);

                    try
                    {
                        // A file already at the destination path is deleted first.
                        if (File.Exists(destPath))
                            File.Delete(destPath);

                        // Reset readonly attribute as it may slow down the process.
                        if ((slidaFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            _Trace.Information("Reset readonly attribute.");
                            slidaFileInfo.Attributes &= ~FileAttributes.ReadOnly;
                        }
                        // Copy the file at the destination path.
                        var transmitResult = this._TransferredBytes.ToString() + " bytes of " + this._TotalSLIDABytes.ToString()
                            + " transferred.\r\nTransmitting " + slidaFileInfo.Name + "...";

                        UpdateProgress(this._TotalSLIDABytes, this._TransferredBytes, this.Name + "...", transmitResult);

                        //
                        // Perform a copy with the facility to limit the bandwith of the process
                        //
                        var nCopiedBytes = CopyFile(
                            slidaFileInfo.FullName,
                            destPath,
                            this.m_lMaxBytesPerSecond
                        );
                        _TransferredBytes += nCopiedBytes;

                        if (nCopiedBytes==0)
                           _Trace.Diagnose("0 byte file detected:"+slidaFileInfo.FullName);
                    }
                    catch (Exception excF)
                    {
                        // wait and try the copy once more
                        _Trace.Exception(excF);
                        // A failed copy is retried once after m_nRetransmitTimeout. A second
                        // failure propagates to the outer catch, and the result becomes false.
                        Thread.Sleep(this.m_nRetransmitTimeout);
                        _Trace.Information("Retransmit file: " + slidaFileInfo.FullName + " to: " + ddi.FullName);
                        CopyFile(slidaFileInfo.FullName, destPath, this.m_lMaxBytesPerSecond);
                    }
                }

                // Repeat recursively for all available folders
                //
                foreach (DirectoryInfo childslidaFolderInfo in sdi.GetDirectories())
                {
                    String destPath = Path.Combine(ddi.FullName, childslidaFolderInfo.Name);

                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);

                    _Trace.Diagnose("Transmit folder: " + childslidaFolderInfo.FullName + " to: " + destPath);
                    // A failure below this level fails the parent.
                    if (!ContributeSlidaDirectory(childslidaFolderInfo, new DirectoryInfo(destPath)))
                        return false;
                }
            }
            catch (Exception excD)
            {
                _Trace.Exception("Could not ContributeSlidaDirectory, reason:", excD);
                return false;
            }

            // All data transferred.
            return true;
        }

        /***************************************************************************
         *  IsSlidaTypeAllowedForImport()
         *
         * Purpose: This function checks if the current license type is compatible
         *          with the current slida data item type. If filetype is not matching
         *          fail, otherwise allow importing.
         *
         * Return values: bool
         *
         * Side effects:   None.
         */
        private bool IsSlidaTypeAllowedForImport(string strPracnr)
        {
            // "ALL" allows every type. "2D" allows any name not containing XV. Any other filter
            // must appear, uppercased, inside strPracnr, and that comparison is case-sensitive.
            if (this.ImageFilter.ToUpper().CompareTo("ALL") == 0)
                return true;

            if (this.ImageFilter.ToUpper().CompareTo("2D") == 0)
            {
                // Inspect if 2d stream allowed(not XV files!)
                if (strPracnr.Contains("XV"))
                {
                    _Trace.Warning("License conflict: XV files are not allowed using the existing license:" + this.ImageFilter);
                    return false;
                }
                return true;
            }

            // for all other slida file filter types:
            // if the item contains the filter type, continue processing
            // drop the item otherwise
            if (strPracnr.Contains(this.ImageFilter.ToUpper()))
                return true;

            _Trace.Warning("License conflict: " + strPracnr + " files are not allowed using the existing license:" + this.ImageFilter);
            return false;
        }

        /***************************************************************************
         *  TrashCollection()
         *
         * Purpose: This function cleans up the SLIDA folder, by removing all temporary 
         *          files copied to the data folder.
         *
         * Return values: void
         *
         * Side effects:   None.
         */
        private void TrashCollection()
        {
            foreach (string strFile in _MailItems)
            {
                if (File.Exists(strFile))
                {
                    _Trace.Diagnose("Trashcollection: " + strFile);
                    File.Delete(strFile);
                }
            }
            
            foreach (string strDir in this._FolderItems)
            {
                if (Directory.Exists(strDir))
                {
                    _Trace.Diagnose("Trashcollection: " + strDir);
                    Directory.Delete(strDir, true);
                }
            }

            // The lists are cleared after each 'M' token, so each purge covers only the items of
            // that token.
            _FolderItems.Clear();
            _MailItems.Clear();
        }
    }
}
