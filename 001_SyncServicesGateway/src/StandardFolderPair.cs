/*
 * Moves the content of a source folder tree into a target folder; here m_strSourceMailslotName and
 * m_strTargetMailslotName are folder paths. Contribute returns at once when the source size is 0.
 * Otherwise CopyDirectories copies each file, deletes its source and recurses into subfolders,
 * removing each emptied subfolder while the source root stays. Errors are logged and not rethrown.
 */
using Common.NET;

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SyncServicesGateway
{
    public class StandardFolderPair : Gateway
    {
        #region members
        private Common.NET.Reporter m_reporter;
        /// <summary>
        /// Progress counters. Transmitted adds the source length of each copied file.
        /// </summary>
        private long m_lTotalLength;
        private long m_lTransmittedLength;
        #endregion

        #region creator/destructor
        public StandardFolderPair()
        {
            this.m_Type = TYPE.STANDARD;
            this.m_reporter = Common.NET.Reporter.getInstance();
        }
        #endregion

        #region methods
        /// <summary>
        /// Contribute data to next gateway pattern
        /// </summary>
        public override void Contribute(bool showLog, GatewayEngine gatewayEngine = null, object databaseReader = null)
        {
            this.m_lTransmittedLength = 0;
            this.m_lTotalLength = 0;
            try
            {
                DirectoryInfo diSource = new DirectoryInfo(this.m_strSourceMailslotName);
                DirectoryInfo diTarget = new DirectoryInfo(this.m_strTargetMailslotName);
                this.m_lTotalLength = Gateway.CalculateDirectorySize(diSource, true);
                // An empty source tree returns before the start message and without showing
                // progress.
                if (this.m_lTotalLength == 0)
                {
                    return;
                }
                this.m_reporter.Information("Starting gateway: " + this.Name + " (" + this.Type.ToString() + ") [" + this.BytesPerSecond + "]");
                if (this.m_frmProgress != null)
                {
                    this.m_frmProgress.ActivateProgress();
                }
                // CopyDirectories catches its own errors, so the finish message and
                // DeactivateProgress follow even after a failure.
                this.CopyDirectories(diSource, diTarget);
                this.m_reporter.Information("Finished gateway: " + this.Name);
                if (this.m_frmProgress != null)
                {
                    this.m_frmProgress.DeactivateProgress();
                }
            }
            catch (Exception exc)
            {
                this.m_reporter.Exception(exc);
            }
        }

        /// <summary>
        /// Create backup files of source files
        /// </summary>
        /// <param name="inDiSource">Sourcedirectory</param>
        private void CreateBackup(DirectoryInfo inDiSource)
        {
        }

        /// <summary>
        /// Copy directory structure.
        /// </summary>
        /// <param name="source">Source directory</param>
        /// <param name="target">Target directory</param>
        private void CopyDirectories(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                this.m_reporter.Information("Total foldersize: " + this.m_lTotalLength.ToString() + " bytes.");
                foreach (FileInfo fileInfo in source.GetFiles())
                {
                    string strTargetFilename = Path.Combine(target.FullName, fileInfo.Name);
                    try
                    {
                        this.m_reporter.Information("Transmit: " + fileInfo.FullName + " to: " + target.FullName);
                        if (File.Exists(strTargetFilename))
                        {
                            File.Delete(strTargetFilename);
                        }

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
                        CopyFile(fileInfo.FullName, strTargetFilename, this.m_lMaxBytesPerSecond);
                        // Progress adds the length of the source file, not the value CopyFile
                        // returns.
                        this.m_lTransmittedLength += fileInfo.Length;
                        this.m_reporter.Information("Delete: " + fileInfo.FullName);
                        File.Delete(fileInfo.FullName);
                    }
                    catch (Exception exc)
                    {
                        // One retry after m_nRetransmitTimeout. An error in it reaches the outer
                        // catch and skips the rest of this folder.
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

                    // Errors inside the recursion are handled there. The non-recursive
                    // Directory.Delete then throws if anything is left, and the outer catch ends
                    // this folder's loop.
                    CopyDirectories(nextSourceDir, new DirectoryInfo(strTargetDirectoryName));
                    this.m_reporter.Information("Delete folder: " + nextSourceDir.FullName);
                    Directory.Delete(nextSourceDir.FullName);
                }
            }
            catch (Exception exc)
            {
                this.m_reporter.Exception(exc);
            }
        }

        /// <summary>
        /// Check if a file is not completed
        /// </summary>
        /// <param name="strPath">path of potentially locked file</param>
        /// <param name="nMaxTiemout">Max time outs to use in ms</param>
        /// <param name="mode">File access mode</param>
        /// <returns>true when completely available.</returns>
        private bool IsFileOperationPossible(string strPath, int nMaxTiemout, FileMode mode)
        {
            FileStream outputStream = null;
            int nTimeout = 0;
            // Tries to open the file every 100 ms until the sleeps add up to nMaxTiemout ms; a
            // value of 1000 allows up to 10 attempts. Returns true as soon as one open succeeds.
            while (outputStream == null && (nTimeout < nMaxTiemout))
            {
                try
                {
                    outputStream = File.Open(strPath, mode);
                    outputStream.Close();
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                    nTimeout += 100;
                }
                if (outputStream != null)
                {
                    outputStream.Close();
                }
            }
            return false;
        }
        #endregion
    }
}
