/*
 * Finds import data sets on disk, queues them and gives subclasses shared helpers to import and
 * then back up or delete them. SetSIOMINFile sets both the SIOMIN file path and the SSGData folder
 * beside it. ReadExistingdataSets or ReadExistingDICOMDIRSets then fills the folder queue, and the
 * update.dat scan also fills a patient list in step with it. GetNextDataSetName,
 * GetNextDataSetInfos and the subclass ImportNextDataSet read the queue, and RemoveAllDataSets
 * empties it. Process polling and a SIOMIN file access check support the subclasses' external
 * import runs.
 */
using Common.NET;
using System.Diagnostics;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace SyncServicesControl
{
    abstract class SidexisImportBase
    {
        protected string _strSSGDataPath;
        protected Reporter _Reporter = Reporter.getInstance();
        /// <summary>
        /// Queue of data-set folder paths; the update.dat scan adds each entry together with one in
        /// _SSGDataPatients, so the same index refers to the same set in both.
        /// </summary>
        protected StringCollection _SSGDataFolders;
        /// <summary>
        /// Patient info taken from each folder's update.dat; only ReadExistingdataSets adds to it,
        /// so after a DICOMDIR scan it does not match the folder queue.
        /// </summary>
        protected StringCollection _SSGDataPatients;
        /// <summary>
        /// Import time limit in milliseconds, read from the MaxImportTime setting; subclasses may
        /// raise it at run time.
        /// </summary>
        protected long _lTimeout;
        protected string _strSiominFilePath;

        public long Timeout
        {
            get
            {
                return _lTimeout;
            }
        }

        public string SSGDataPath
        {
            get
            {
                return _strSSGDataPath;
            }
            set
            {
                _strSSGDataPath = value;
            }
        }

        public string CustomDicomDir { get; set; }

        public virtual int Count
        {
            get
            {
                return _SSGDataFolders.Count;
            }
        }

        public bool SupportMultipleFoldersImport { get; set; }

        public abstract int ImportNextDataSet(string strName, bool isDICOMDIRImport);

        public abstract bool IsSidexisIdle(bool DoUnregisterPatient);

        protected SidexisImportBase()
        {
            _strSSGDataPath = "";
            _SSGDataFolders = new StringCollection();
            _SSGDataPatients = new StringCollection();
            try
            {
                // A missing setting gives 0 here, because Convert.ToInt32 returns 0 for a null
                // string; only text that is not a number, or one too large, reaches the catch and
                // the default.
                _lTimeout = Convert.ToInt32(ConfigurationManager.AppSettings.Get("MaxImportTime"));
            }
            catch
            {
                _lTimeout = 300000;     //5 min
            }
        }

        public virtual void SetSIOMINFile(string strSIOMINFilePath)
        {
            if (strSIOMINFilePath.Length == 0)          //för att inte ändra pathen
                return;

             _strSiominFilePath = strSIOMINFilePath;
            // The data folder is a sibling of the SIOMIN file, for example D:\In\siomin.dat gives
            // D:\In\SSGData.
            _strSSGDataPath         = Path.Combine(Path.GetDirectoryName(strSIOMINFilePath),"SSGData");
        }

        public virtual bool ReadExistingDICOMDIRSets()
        {
            bool foundActiveSets = false;

            // Without a custom folder, or if it does not exist, the call returns before clearing,
            // so the previous queue is kept.
            if (String.IsNullOrEmpty(CustomDicomDir)) return false;

            if (!Directory.Exists(CustomDicomDir))
                return false;

            var directories = Directory.GetDirectories(CustomDicomDir);

            // Only the folder queue is rebuilt here; the patient list is left as it was.
            _SSGDataFolders.Clear();
            foreach (var directory in directories)
            {
                // Only immediate subfolders that contain a DICOMDIR file and are reported unlocked
                // within the 2000 wait are queued; the result is true when at least one was added.
                if (File.Exists(Path.Combine(directory,"DICOMDIR")))
                {
                    if (Util.WaitUntilFolderIsUnlocked(directory, 2000))
                    {
                        _SSGDataFolders.Add(directory);
                        foundActiveSets = true;
                    }
                }
            }

            return foundActiveSets;
        }

        public virtual bool ReadExistingdataSets()
        {
            bool foundActiveSets = false;
            String[] ssgDataFolders;

            if (_strSSGDataPath.Length == 0)
                return false;

            if (!Directory.Exists(_strSSGDataPath))
                return false;

            ssgDataFolders = Directory.GetDirectories(_strSSGDataPath);
            if (_strSSGDataPath.Length == 0)
                return false;

            // Both queues are cleared together so that their indexes stay paired.
            _SSGDataFolders.Clear();

            _SSGDataPatients.Clear();

            foreach (String dir in ssgDataFolders)
            {
                // Keeps the UI responsive during a long scan of many folders.
                Application.DoEvents();

                // A folder counts as a set only when it has both DICOMDIR and update.dat and its
                // update.dat names this same folder, which guards against a copied or stale
                // update.dat.
                if (File.Exists(Path.Combine(dir,"DICOMDIR")) && File.Exists(Path.Combine(dir,"update.dat")))
                {
                    string strPatientInfo = string.Empty;
                    if (updateFileIsNew(Path.Combine(dir,"update.dat"), Path.GetFileName(dir), ref strPatientInfo))
                    {
                        if (Util.WaitUntilFolderIsUnlocked(dir, 2000))
                        {
                            _SSGDataFolders.Add(dir);
                            _SSGDataPatients.Add(strPatientInfo);
                            foundActiveSets = true;
                        }
                    }
                    else
                        _Reporter.Diagnose("###invalid update.dat");
                }
            }
            return foundActiveSets;
        }

        /// <summary>
        /// Decrypts the first line of update.dat with StringCipher and splits it on '#'. Field 0
        /// must equal the folder name, for example "A#B" read in folder A gives patient info B. Any
        /// exception, such as a missing file, a failed decrypt or a line with no second field,
        /// makes the result false.
        /// </summary>
        private bool updateFileIsNew(string strFileName, string strDataFolderName, ref string strPatientInfo)
        {
            bool bOk = false;
            try
            {
                using (StreamReader sr = new StreamReader(strFileName))
                {
                    string[] astr = StringCipher.Decrypt(sr.ReadLine(), "Chlor").Split('#');
                    if (astr[0].CompareTo(strDataFolderName) == 0)
                    {
                        strPatientInfo = astr[1];
                        bOk = true;
                    }
                }
            }
            catch
            {
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// The front of the queue is the next set; an empty string means nothing is queued.
        /// </summary>
        public virtual string GetNextDataSetName()
        {
            if (_SSGDataFolders.Count == 0)
                return "";
            return _SSGDataFolders[0];
        }

        public virtual string GetNextDataSetInfos()
        {
            if (_SSGDataPatients.Count == 0)
                return "";
            return _SSGDataPatients[0];
        }

        /// <summary>
        /// Moves each listed folder into SSGDataPath\Backup, or deletes it with all its contents.
        /// Directory.Move throws when the backup target already exists, and that exception ends the
        /// loop before the queues are cleared.
        /// </summary>
        public virtual void RemoveAllDataSets(bool doBackup, List<string> folderToDelete)
        {
            string strTargetDir = Path.Combine(SSGDataPath, "Backup");
            
            // The Backup folder is created only when there is at least one folder to handle, even
            // if doBackup is false.
            if (folderToDelete.Count > 0 && !Directory.Exists(strTargetDir))
            {
                Directory.CreateDirectory(strTargetDir);
            }

            foreach (var folder in folderToDelete)
            {
                if (doBackup)
                {
                    string strTargetPath = Path.Combine(strTargetDir, Path.GetFileName(folder));
                    Directory.Move(folder, strTargetPath);
                    _Reporter.Diagnose("Backup to: " + strTargetPath);
                }
                else
                {
                    Directory.Delete(folder, true);
                    _Reporter.Diagnose("Deleted: " + folder);
                }
            }
           
            // Both queues are emptied whatever was in folderToDelete.
            _SSGDataFolders.Clear();
            _SSGDataPatients.Clear();
        }

        public virtual string GetPatientList(int nLastPatients)
        {
            StringBuilder sb      = new StringBuilder();
            string[]      astrPat;

            // Shows at most the last nLastPatients entries, for example 10 patients and n 3 gives
            // indexes 7 to 9. Each entry needs at least four comma-separated fields.
            for (int i = Math.Max(0, _SSGDataPatients.Count - nLastPatients); i < _SSGDataPatients.Count; i++)
            {
                astrPat = _SSGDataPatients[i].Split(',');
                sb.AppendLine(astrPat[0] + " " + astrPat[1] + " " + astrPat[2] + " " + astrPat[3]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Matches by process name without the .exe extension; any one running instance is enough.
        /// </summary>
        protected virtual bool IsProcessRunning(string strProcessName)
        {
            Process process = Process.GetProcessesByName(strProcessName).FirstOrDefault();
            if (process != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Polls every 100 ms until no process with the name remains, giving true, or until
        /// maxTimeout milliseconds pass, giving false.
        /// </summary>
        protected virtual bool WaitForTermination(string strProcessName, long maxTimeout)
        {
            DateTime sTime = DateTime.Now;
            while ((DateTime.Now - sTime).TotalMilliseconds < maxTimeout)
            {
                Process _process = Process.GetProcessesByName(strProcessName).FirstOrDefault();
                if (_process == null)
                    return true;
                else
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
            }
            return false;
        }

        protected virtual bool IsTargetMailslotAccessible(int maxWaitTimeout)
        {
            // Creates an empty SIOMIN file if it is missing, so the read-only and lock checks have
            // a file to test. It is not usable when read-only or when Util.FileIsLocked reports it
            // locked within maxWaitTimeout.
            FileInfo fileInfo = new FileInfo(_strSiominFilePath);
            if (!fileInfo.Exists)
            {
                System.IO.FileStream file = System.IO.File.Create(_strSiominFilePath);
                file.Flush();
                file.Close();

                fileInfo = new FileInfo(_strSiominFilePath);
            }

            if (fileInfo.IsReadOnly)
            {
                _Reporter.Diagnose(_strSiominFilePath + " is readonly!");
                return false;
            }

            if (Util.FileIsLocked(_strSiominFilePath, maxWaitTimeout))
            {
                _Reporter.Diagnose(_strSiominFilePath + " is locked!");
                return false;
            }

            return true;
        }
    }
}
