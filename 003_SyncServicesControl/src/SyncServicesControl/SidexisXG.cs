/*
 * Controls a Sidexis XG install through its ini files and its mailslot file. Init reads the
 * FromStation0 file path from sifiledb.ini next to the configured Sidexis executable. The mailslot
 * members depend on that path, so Init must succeed first. AddCommunicationPartner and
 * RemoveCommunicationPartner take or free a numbered OfficeManagement slot and its matching
 * ToStation section. IsIdleForSlidaImportJobs watches the mailslot file grow, and LockSlidaImport
 * holds it open with exclusive access.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Common.NET;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SyncServicesControl
{
    /// <summary>
    /// The Sidexis folder, from the directory of the "Sidexis" app setting, is where sifiledb.ini
    /// and sidexis.ini are read and written.
    /// </summary>
    public class SidexisXG : ISidexisApplication
    {
        /// <summary>
        /// Native calls used only by ActivateWindow to bring the desktop window to the foreground
        /// before Sidexis is started.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(int hwnd);
        [DllImport("user32.dll")]
        static extern int GetDesktopWindow();

        private string _SidexisExe;
        private string _SidexisPath;
        private Reporter _Reporter;
        /// <summary>
        /// Path of the mailslot file from FromStation0; it stays empty until Init succeeds.
        /// </summary>
        private string _strSlidaMailslot;
        private FileStream _fsSlidaMailslotLock;   //to prevent from deletion of SlidaMailslot
        private string _strSidexisType;            //XG,GX,XGnG3

        public string FromStation
        {
            get { return _strSlidaMailslot; }
        }

        public string SidexisType
        {
            get { return _strSidexisType; }
            set { _strSidexisType = value; }
        }


        public SidexisXG()
        {
            _Reporter       = Reporter.getInstance();
            _SidexisExe     = ConfigurationManager.AppSettings.Get("Sidexis");
            // If the Sidexis setting is missing, this is null, and Init's Path.Combine then
            // throws; Init logs this and returns false.
            _SidexisPath    = System.IO.Path.GetDirectoryName(_SidexisExe);
            _strSlidaMailslot   = "";
            SidexisType     = "XG";
        }

        /**
          * @brief Init default values
          */
        public bool Init()
        {
            try
            {
                IniFile ini = new IniFile(Path.Combine(_SidexisPath, "sifiledb.ini"));
                // The File key of section FromStation0 gives the mailslot path; an empty value is
                // treated as a broken configuration.
                _strSlidaMailslot = ini.IniReadValue("FromStation0", "File");
                if (_strSlidaMailslot.Length == 0)
                {
                    _Reporter.Error("Invalid Sidexis configuration. Missing FrromStation0.");
                    return false;
                }

                _Reporter.Diagnose("SIDEXIS: " + _SidexisPath + " FromStation0: " + _strSlidaMailslot);
                return true;
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Cannot init SIDEXIS XG control proxy.", ex);
            }
            return false;
        }

        /// <summary>
        /// A failed foreground switch is only logged. The result is true whenever Process.Start
        /// does not throw, whether or not Sidexis was already running.
        /// </summary>
        public bool ActivateWindow()
        {
            int hDesktop;

            try
            {
                hDesktop = GetDesktopWindow();
                if (!SetForegroundWindow(hDesktop))
                    _Reporter.Error(string.Format("Could not activate Sidexis XG ({0})", hDesktop));

                //Start XG 
                Process.Start(_SidexisExe);
                return true;
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Cannot activate SIDEXIS Xg process", ex);
                return false;
            }
        }

        public bool FlushTargetMailslot(int maxWaitTimeout)
        {
            return true;
        }

        /// <summary>
        /// Registers strName as a communication partner. It takes the first empty OffManName slot,
        /// or the next free number, writes strMailslot to the matching ToStation section and writes
        /// fixed settings for the partner and for Sidexis. Any failure is logged and not rethrown,
        /// so writes made before it stay in the files.
        /// </summary>
        public void AddCommunicationPartner(string strName, string strMailslot)
        {
            try
            {
                _Reporter.Diagnose("Adding Sidexis partner: " + strName + " Slot: " + strMailslot);
                IniFile ini = new IniFile(Path.Combine(_SidexisPath, "sifiledb.ini"));

                List<string> officemanagementEntries = ini.IniGetKeys("OfficeManagement");

                string offManNameKey = "";
                if (officemanagementEntries.Count == 0)
                {
                    _Reporter.Warning("No OfficeManagement configuration found! Will be added now...");
                }
                int cnt = 0;    // Start from 0 so that OffManName is used for the first entry found
                // Keys are visited in the order IniGetKeys returns them, and cnt counts them. With
                // no empty slot, cnt ends as the number of OffManName keys, for example OffManName
                // and OffManName2 both filled give cnt 2, then OffManName3 and ToStation3.
                foreach (string keyName in officemanagementEntries.FindAll(item => item.Contains("OffManName")))
                {
                    cnt++;
                    if (ini.IniReadValue("OfficeManagement", keyName).Length == 0)
                    {
                        // Delete it so that it is created with the name of our entry
                        // But if this is the unnumbered entry ("OffManName"), then use this instead of deleting it
                        if (keyName == "OffManName")
                        {
                            // The OffManName key is empty, so that unnumbered slot is
                            // reused.
                            cnt = 0;
                            break;
                        }
                        // An empty numbered slot is reused by stepping back from its number so
                        // that the increment below lands on it. For example, an empty
                        // OffManName3 gives cnt 2, then OffManName3 and ToStation3.
                        cnt = Convert.ToInt32(keyName.Replace("OffManName", "")) - 1;
                        break;
                    }
                }

                // If it is the first entry found (ending with OffManName) then just get the name, else add the number to the key name
                if (cnt == 0)
                {
                    offManNameKey = "OffManName";
                    // in case the name doesn't exist, it will be created in the correct slot
                    cnt = 1;
                }
                else
                {
                    cnt++;      //because to start by counting from 1
                    offManNameKey = "OffManName" + cnt.ToString();
                }

                // The name goes into the chosen slot, and the office management link is marked
                // connected.
                ini.IniWriteValue("OfficeManagement", offManNameKey, strName);
                ini.IniWriteValue("OfficeManagement", "OffManConnected", "1");

                // The ToStation number always equals the slot number, and the unnumbered
                // OffManName pairs with ToStation1.
                ini.IniWriteValue("ToStation" + cnt.ToString(), "File", strMailslot);
                // The partner's own section is named after strName and gets fixed flags and a jpg
                // suffix for each image kind.
                ini.IniWriteValue(strName, "MakesMoney", "1");
                ini.IniWriteValue(strName, "HasPatient", "1");
                ini.IniWriteValue(strName, "Analyst", "1");
                ini.IniWriteValue(strName, "SuffixXI", "jpg");
                ini.IniWriteValue(strName, "SuffixXP", "jpg");
                ini.IniWriteValue(strName, "SuffixXC", "jpg");
                ini.IniWriteValue(strName, "SuffixXS", "jpg");
                ini.IniWriteValue(strName, "SuffixV", "jpg");
                ini.IniWriteValue(strName, "AutoMailNew", "1");
                ini.IniWriteValue(strName, "AutoMailState", "1");
                ini.IniWriteValue(strName, "UseAlsoManualID", "0");
                ini.IniWriteValue(strName, "PatientInFilename", "0");
                ini.IniWriteValue(strName, "ReceiveVolume", "0");
                ini.IniWriteValue(strName, "DICOMDIR", "0");
                ini.IniWriteValue(strName, "ExternalManufacturer", "0");
                // These global sections are written on every call, whether or not the partner was
                // new.
                ini.IniWriteValue("Location", "Net", "1");
                ini.IniWriteValue("Dialogues", "AutoSelectSingleReq", "1");
                ini.IniWriteValue("MultiStations", "GetRequest", "1");
                ini.IniWriteValue("MultiStations", "SetRequest", "1");

                // The remaining two flags go to sidexis.ini in the same Sidexis folder.
                ini = new IniFile(Path.Combine(_SidexisPath, "sidexis.ini"));

                ini.IniWriteValue("Config", "AutoGetTakeReq", "1");
                ini.IniWriteValue("Config", "AutoGetReqXRay", "1");
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Cannot add communication partner.", ex);
            }

        }

        /// <summary>
        /// Undoes AddCommunicationPartner for strName. It finds the OfficeManagement key holding
        /// that name, blanks it and writes null key and value for the paired ToStation section and
        /// for the partner's own section. A missing name or section makes it return without change,
        /// and exceptions are logged.
        /// </summary>
        public void RemoveCommunicationPartner(string strName)
        {
            try
            {
                _Reporter.Diagnose("Removing Sidexis partner: " + strName);
                IniFile ini = new IniFile(Path.Combine(_SidexisPath, "sifiledb.ini"));
          
                List<string> officemanagementEntries = ini.iniGetKeysAndValues("OfficeManagement");

                if (officemanagementEntries.Count == 0)
                {
                    _Reporter.Warning("No OfficeManagement configuration found!");
                    return;
                }

                string keyName = "";
                // Entries come as "key=value", and a match needs the value to equal strName
                // exactly; if several keys match, the last one wins.
                officemanagementEntries.ForEach(entry =>
                {
                    if (entry.EndsWith("=" + strName))
                    {
                        keyName = entry.Split('=')[0];
                    }
                });

                if (keyName.Length == 0)
                    return;

                // The station number is derived the same way AddCommunicationPartner assigns it:
                // the unnumbered key maps to 1, and a numbered key is normalised through int, so
                // OffManName03 gives "3".
                string stationNumber = keyName.Replace("OffManName", "");
                if (stationNumber.CompareTo("") == 0)
                {
                    stationNumber = "1";
                }
                else
                {
                    int i = Convert.ToInt32(stationNumber);
                    stationNumber = i.ToString();
                }

                ini.IniWriteValue("Officemanagement", keyName, "");

                ini.IniWriteValue("ToStation" + stationNumber, null, null);
                ini.IniWriteValue(strName, null, null);
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Cannot remove communication partner.", ex);
            }

        }

        /**
          * @brief check if dataset from PMS is still reported during import
          */
        public bool IsIdleForSlidaImportJobs(ref long nSlidaFileLimit)
        {
            FileInfo slidaFile;

            try
            {
                // With no mailslot path, for example before a successful Init, the result is "not
                // idle".
                if (_strSlidaMailslot.Length == 0)
                    return false;
                if (!File.Exists(_strSlidaMailslot))
                    return true;            //return TRUE, because there is nothing pending

                slidaFile = new FileInfo(_strSlidaMailslot);
                // nSlidaFileLimit is the size seen last time and is passed by ref. Growth past it
                // updates the limit and reports busy, for example limit 0 and a 120-byte file give
                // limit 120 and false. A next call that still sees 120 bytes after the pause
                // returns true.
                if (slidaFile.Length > nSlidaFileLimit)     //PMS is still sending datasets
                {
                    nSlidaFileLimit = slidaFile.Length;
                    return false;
                }

                // The half-second pause lets a sender that is still writing show up as further
                // growth on the second read.
                Thread.Sleep(500);

                // Fetch again to recheck the length.
                slidaFile = new FileInfo(_strSlidaMailslot);
                // Growth found on the second read does not update the limit, so the next call sees
                // the same growth and again reports busy.
                if (slidaFile.Length > nSlidaFileLimit)     //PMS is still sending datasets
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Could not access " + _strSlidaMailslot, ex);
                // Assume idle as we can't do anything else ...
                return true;
            }
        }

        /// <summary>
        /// Same check as the import base class, applied to the mailslot file: it creates the file
        /// if missing and fails on read-only or on a lock still held after maxWaitTimeout.
        /// </summary>
        public bool IsTargetMailslotAccessible(int maxWaitTimeout)
        {
            FileInfo fileInfo = new FileInfo(_strSlidaMailslot);
            if (!fileInfo.Exists)
            {
                System.IO.FileStream file = System.IO.File.Create(_strSlidaMailslot);
                file.Flush();
                file.Close();

                fileInfo = new FileInfo(_strSlidaMailslot);
            }

            if (fileInfo.IsReadOnly)
            {
                _Reporter.Diagnose(_strSlidaMailslot + " is readonly!");
                return false;
            }

            if (Util.FileIsLocked(_strSlidaMailslot, maxWaitTimeout))
            {
                _Reporter.Diagnose(_strSlidaMailslot + " is locked!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Locking and unlocking can each be repeated without effect. While locked, the open handle
        /// with FileShare.None keeps other processes from opening, and so from deleting, the
        /// mailslot. File.Open throws if the file is missing or already open elsewhere, and that
        /// exception reaches the caller.
        /// </summary>
        public bool LockSlidaImport(bool DoLock)
        {
            if (DoLock)
            {
                if (_fsSlidaMailslotLock != null)      //has already been LOCKED
                    return true;

                _fsSlidaMailslotLock = File.Open(_strSlidaMailslot, FileMode.Open, FileAccess.Write, FileShare.None);
                if (_fsSlidaMailslotLock == null)
                    return false;

                return true;
            }
            else
            {
                if (_fsSlidaMailslotLock == null)
                    return true;

                // Clearing the field is what lets a later lock call open the file again.
                _fsSlidaMailslotLock.Close();
                _fsSlidaMailslotLock.Dispose();
                _fsSlidaMailslotLock = null;

                return true;
            }
        }
    }
}
