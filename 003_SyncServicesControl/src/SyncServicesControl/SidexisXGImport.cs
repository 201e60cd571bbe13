/*
 * Imports queued data sets one at a time by running DDRMImporter.exe with -I and the set's
 * DICOMDIR path, and checks whether Sidexis is idle by running it with -C. ImportNextDataSet looks
 * up the named folder in the base queue and first checks that the SIOMIN file can be accessed. On
 * exit code 0 it drops the set from the queues and deletes its folder; on a timeout it raises the
 * time limit by a minute and waits one minute. One Process object is reused for every run, so runs
 * happen one after another.
 */
using Common.NET;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SyncServicesControl
{
    //single data set import
    class SidexisXGImport : SidexisImportBase
    {
        /// <summary>
        /// Reused for both -I and -C runs; each run sets FileName and Arguments again before Start.
        /// </summary>
        Process _process;

        public SidexisXGImport()
        {
            _process = new Process();

            this.SupportMultipleFoldersImport = false;
        }

        /// <summary>
        /// Returns the number of sets still queued after a success or a delay. It returns 0 when
        /// the queue is empty or strName is not queued, and -1 when the import fails, leaving the
        /// set queued.
        /// </summary>
        public override int ImportNextDataSet(string strName, bool isDICOMDIRImport)
        {
            if (_SSGDataFolders.Count == 0)
                return 0;

            int iRet = 0;

            // Looks up the exact path string, so strName must be a value taken from the queue,
            // such as one from GetNextDataSetName.
            int index = _SSGDataFolders.IndexOf(strName);

            if (index == -1)
            {
                return 0;
               
            }

            string _strNextDataSet = _SSGDataFolders[index];

            string strCurrentPatient = string.Empty;

            // Patient info is read only for sets from the update.dat scan, since a DICOMDIR scan
            // does not fill the patient list.
            if (!isDICOMDIRImport)
                strCurrentPatient = _SSGDataPatients[index];

            // When the SIOMIN file is read-only or still locked after 1000 ms, the call waits a
            // second and returns the unchanged count, so the caller sees work pending and tries
            // again.
            if (!IsTargetMailslotAccessible(1000))
            {
                Thread.Sleep(1000);
                _Reporter.Diagnose(string.Format("Delay Sidexis XG activation due to Sidexis XG mailslot locking state. Remaining folders: {0}",_SSGDataFolders.Count));
                Application.DoEvents();
                return _SSGDataFolders.Count;
            }

            // DICOMDIR imports get the extra -NOCLOSE argument, so the command line is, for
            // example, -I "D:\In\Set1\DICOMDIR" -NOCLOSE.
            iRet = Import(_strNextDataSet, isDICOMDIRImport == true ? "-NOCLOSE": string.Empty);
            if (iRet == 0)      //success
            {
                // Both lists lose the entry at the set's index. A failed delete still leaves the
                // set out of the queue.
                _SSGDataFolders.Remove(_strNextDataSet);
                if (!isDICOMDIRImport)
                    _SSGDataPatients.RemoveAt(index);

                try
                {
                    Directory.Delete(_strNextDataSet, true);
                }
                catch(Exception ex)
                {
                    _Reporter.Warning("Could not delete folder"+ex.Message);
                }
            }
            else
            {
                _Reporter.Warning(Properties.Resources.WRN_IMPORT_FAILED);
                // Only the timeout code -3 adds time and a wait; the codes -1, -2 and nonzero
                // importer exit codes return at once.
                if (iRet == -3)             //timeout import runs to long
                {
                    // The added time lasts for this instance, for example 300000 becomes 360000
                    // after one timeout.
                    _lTimeout += 60000; //check for a little bit longer
                    _Reporter.Diagnose("Adjust timeout to:" + _lTimeout.ToString());

                    DateTime sTime = DateTime.Now;
                    _Reporter.Diagnose("wait...");
                    // Blocks for one minute but keeps pumping UI messages, giving the running
                    // importer time to finish.
                    while (DateTime.Now - sTime < new TimeSpan(0, 0, 0, 0, 1 * 60 * 1000))      //give it 1 min more
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    _Reporter.Diagnose("...end");
                }
                return -1;
            }

            return _SSGDataFolders.Count;
        }

        /// <summary>
        /// Returns the importer's exit code, -1 for an empty folder or an exception, -2 when an
        /// importer is still running after a 2-second recheck, or -3 when the run exceeds
        /// _lTimeout.
        /// </summary>
        private int Import(string strFolder, string strExtraParam)
        {
            int iRet = -1;

            try
            {
                if (strFolder.Length == 0)
                {
                    return iRet;
                }

                //be sure that DDRMImporter is no longer running 
                if (IsProcessRunning("DDRMImporter"))
                {
                    Thread.Sleep(2000);
                    if(IsProcessRunning("DDRMImporter"))
                    {
                        _Reporter.Warning("(Still) ongoing import detected.");
                        return -2;
                    }
                }

                //now start import process
                string sDICOMDIR = "\"" + System.IO.Path.Combine(strFolder , "DICOMDIR") + "\"";
                _process.StartInfo.FileName     = "DDRMImporter.exe";
                _process.StartInfo.Arguments    = "-I " + sDICOMDIR;
                if (!string.IsNullOrEmpty(strExtraParam))
                {
                    _process.StartInfo.Arguments += " ";
                    _process.StartInfo.Arguments += strExtraParam;
                }
                SetProcessStartupConfig(_process);
                _process.Start();
                // The timeout is cast from long to int for WaitForExit.
                if (_process.WaitForExit((int)_lTimeout))
                {
                    iRet = _process.ExitCode;
                }
                else
                {
                    _Reporter.Diagnose("Import process timed out! " + _lTimeout.ToString());
                    iRet = -3;      //process timeout!
                }
                _Reporter.Diagnose("Import process returns: " + iRet.ToString());
                return iRet;
            }
            catch (Exception ex)
            {
                _Reporter.Exception("Data import process.", ex);
                Thread.Sleep(2000);     //Give DDRMImporter time to close its process.
            }
            return iRet;
        }

        private void SetProcessStartupConfig(Process proc)
        {
            // The importer is a console program: it runs hidden, without a shell.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        }

        /// <summary>
        /// Sidexis counts as idle only when the -C run, with UNREGISTER added when asked, exits
        /// within 10 seconds with code 0. A run that does not exit leaves iRet at -1, so the result
        /// is false even though the log reports idle.
        /// </summary>
        public override bool IsSidexisIdle(bool DoUnregisterPatient)
        {
            int iRet = -1;

            try
            {
                if (!IsTargetMailslotAccessible(1000))
                {
                    _Reporter.Diagnose("Delay Sidexis XG sensing due to Sidexis XG mailslot locking state.");
                    Application.DoEvents();
                    return false;
                }

                //give it max 10 s to check if SIDEXIS is idle or not
                int iMaxTime    = 1 * 10 * 1000;
                
                string extraParam = "";
                if(DoUnregisterPatient)
                {
                    extraParam = "UNREGISTER";
                }

                _process.StartInfo.FileName = "DDRMImporter.exe";
                _process.StartInfo.Arguments = "-C " + extraParam;
                SetProcessStartupConfig(_process);
                _process.Start();
                if (_process.WaitForExit(iMaxTime))
                {
                    iRet = _process.ExitCode;
                    Thread.Sleep(500);      //Give DDRMImporter time to close its process.
                    _Reporter.Diagnose(string.Format("DDRMImporter did exit: {0}",iRet));
                }
                else
                {
                    _Reporter.Diagnose("SIDEXIS idle, DDRMImporter did not exit.");
                }
                // Any nonzero code, including the -1 left by a timeout, means "not idle".
                if (iRet != 0)
                {
                    _Reporter.Diagnose("SIDEXIS idle state returned: " + iRet.ToString());
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _Reporter.Exception("IsSidexisIdle.", ex);
                Thread.Sleep(1000);     //Give DDRMImporter time to close its process.
            }
            return false;
        }
    }
}
