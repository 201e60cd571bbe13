/*
 * Holds a gateway's settings and the file helpers its derived types use. Names, mailslot names,
 * filter values and database-reader options are plain properties. The bandwidth is stored as a
 * byte rate and turned back into its label when read. CopyFile streams a file through a shared 1
 * MiB buffer into a ThrottledStream that wraps the destination. UpdateProgress turns byte counts
 * into a percentage for a ProgressForm, which must first be given through SetProgressForm.
 * Contribute is the virtual entry point and is empty in this class.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

using Common.NET;

namespace SyncServicesGateway
{
    public class Gateway
    {
        public enum TYPE { STANDARD, SLIDA, BROADCAST };

        public delegate void ProgressUpdateDelegate(int nValue, String strTitle, String strDescription);

        protected string m_strSourceMailslotName;
        protected string m_strTargetMailslotName;
        /// <summary>
        /// Starts at 200 ms; the RetransmitTimeout setter accepts any value without a range check.
        /// </summary>
        protected int m_nRetransmitTimeout = 200;	// [ms]
        /// <summary>
        /// Byte-rate limit passed to ThrottledStream by callers of CopyFile. It is set only through
        /// the BytesPerSecond label, where "max. speed" stores 0, and it stays 0 until a known
        /// label is assigned.
        /// </summary>
        protected long m_lMaxBytesPerSecond;
        protected string m_strName;
        protected TYPE m_Type;

        /// <summary>
        /// Null until SetProgressForm is called. The four-argument UpdateProgress checks for this;
        /// the three-argument one does not.
        /// </summary>
        protected ProgressForm m_frmProgress;

        /// <summary>
        /// Copy buffer reused by every CopyFile call on this instance, so copies on one Gateway
        /// must not run at the same time.
        /// </summary>
        protected byte[] m_Buffer;
        
        private Reporter reporter;

        public TYPE Type { get { return m_Type; } }
        public int RetransmitTimeout
        {
            get { return m_nRetransmitTimeout;  }
            set { m_nRetransmitTimeout = value; }
        }
        public String Name
        {
            get { return m_strName;  }
            set { m_strName = value; }
        }
        /// <summary>
        /// SourceFolder and TargetFolder read and write the mailslot-name fields; there are no
        /// separate folder fields behind them.
        /// </summary>
        public string SourceFolder
        {
            get { return m_strSourceMailslotName;  }
            set { m_strSourceMailslotName = value; }
        }
        public string TargetFolder
        {
            get { return m_strTargetMailslotName;  }
            set { m_strTargetMailslotName = value; }
        }
        /// <summary>
        /// Exposes the rate limit as one of the fixed labels handled by SetBytesPerSecond and
        /// GetBytesPerSecond, not as a number.
        /// </summary>
        public string BytesPerSecond
        {
            get { return GetBytesPerSecond(); }
            set { SetBytesPerSecond(value);   }
        }

        // query parameter
        private string imageFilter; 
        private bool filterDoApply;
        private string filterDentist;
        private int filterCondition1;
        private string filterCardNoGreaterThan;
        private string filterCardNoMatch;
        private string filterCardNoLessThan;
        private bool filterIgnoreAToken;
        private bool filterIgnoreIToken;
        private bool filterIgnoreUToken;
        private bool filterCacheDentist;
        private string gatewayPrefix;
        private bool ignore2DImageData;
        private List<string> broadcastMemberShips;
        private bool includeDatabaseReaderData;
        private bool includeDatabase2DImageData;
        private String dateOfDBItems2IncludeNewerThan;
        private String dateOfDBItems2IncludeOlderThan;
        /// <summary>
        /// Starts as an empty string, unlike the other string settings here, which start as null.
        /// </summary>
        private string databaseReaderLastReadTime = "";
        private bool databaseReadNewerThanLastReadTime;
        private bool databaseReadOlderThanLastReadTime;
        private bool databaseReaderNewerThan;
        private bool databaseReaderOlderThan;

        public String ImageFilter { get { return imageFilter;  } set { imageFilter = value; } }
 
        // filter parameter
        public bool FilterDoApply { get { return filterDoApply;  } set { filterDoApply = value; } }
        public String FilterDentist { get { return filterDentist;  } set { filterDentist = value; } }
        public int FilterCondition1 { get { return filterCondition1;  } set { filterCondition1 = value; } }
        public String FilterCardNoGreaterThan { get { return filterCardNoGreaterThan;  } set { filterCardNoGreaterThan = value; } }
        public String FilterCardNoMatch { get { return filterCardNoMatch;  } set { filterCardNoMatch = value; } }
        public String FilterCardNoLessThan { get { return filterCardNoLessThan;  } set { filterCardNoLessThan = value; } }
        public bool FilterIgnoreAToken { get { return filterIgnoreAToken;  } set { filterIgnoreAToken = value; } }
        public bool FilterIgnoreIToken { get { return filterIgnoreIToken;  } set { filterIgnoreIToken = value; } }
        public bool FilterIgnoreUToken { get { return filterIgnoreUToken;  } set { filterIgnoreUToken = value; } }
        public bool FilterCacheDentist { get { return filterCacheDentist;  } set { filterCacheDentist = value; } }
        public String GatewayPrexix { get { return gatewayPrefix;  } set { gatewayPrefix = value; } }
        public bool Ignore2DImageData { get { return ignore2DImageData;  } set { ignore2DImageData = value; } }
        /// <summary>
        /// The setter replaces the list the constructor creates. It must not be given null, since
        /// AddBroadcastMembership and RemoveBroadcastMembership use the list without a null check.
        /// </summary>
        public List<String> BroadcastMemberShips { get { return broadcastMemberShips;  } set { broadcastMemberShips = value; } }

        // database reader parameter
        public bool IncludeDatabaseReaderData { get { return includeDatabaseReaderData;  } set { includeDatabaseReaderData = value; } }
        public bool IncludeDatabase2DImageData { get { return includeDatabase2DImageData;  } set { includeDatabase2DImageData = value; } }
        public String DateOfDBItems2IncludeNewerThan { get { return dateOfDBItems2IncludeNewerThan;  } set { dateOfDBItems2IncludeNewerThan = value; } }
        public String DateOfDBItems2IncludeOlderThan { get { return dateOfDBItems2IncludeOlderThan;  } set { dateOfDBItems2IncludeOlderThan = value; } }
        public String DatabaseReaderLastReadTime { get { return databaseReaderLastReadTime;  } set { databaseReaderLastReadTime = value; } }
        public bool DatabaseReadNewerThanLastReadTime { get { return databaseReadNewerThanLastReadTime;  } set { databaseReadNewerThanLastReadTime = value; } }
        public bool DatabaseReadOlderThanLastReadTime { get { return databaseReadOlderThanLastReadTime;  } set { databaseReadOlderThanLastReadTime = value; } }
        public bool DatabaseReaderNewerThan { get { return databaseReaderNewerThan;  } set { databaseReaderNewerThan = value; } }
        public bool DatabaseReaderOlderThan { get { return databaseReaderOlderThan;  } set { databaseReaderOlderThan = value; } }

        /// <summary>
        /// Allocates the 1 MiB copy buffer, takes the Reporter from Reporter.getInstance and starts
        /// with an empty membership list.
        /// </summary>
        public Gateway()
        {
            m_Buffer = new byte[0x100000];	// 1 [MiB]
            this.reporter = Reporter.getInstance();

            BroadcastMemberShips = new List<string>();
        }

        /// <summary>
        /// Virtual and empty in this class, so a gateway type that does not override it does no
        /// work when called.
        /// </summary>
        public virtual void Contribute(bool showLog, GatewayEngine gatewayEngine=null, object databaseReader=null)
        {
        }

        /// <summary>
        /// Removing a group that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveBroadcastMembership(String broadcastGroup)
        {
            if (this.BroadcastMemberShips.Contains(broadcastGroup))
            {
                this.BroadcastMemberShips.Remove(broadcastGroup);
            }
        }

        /// <summary>
        /// Allows at most one membership. With any group already present it returns false and adds
        /// nothing, even when that group is the same one; on an empty list it adds the group and
        /// returns true.
        /// </summary>
        public bool AddBroadcastMembership(String broadcastGroup)
        {
            if (this.BroadcastMemberShips.Count > 0)
            {
                return false;
            }
            if (!this.BroadcastMemberShips.Contains(broadcastGroup))
            {
                this.BroadcastMemberShips.Add(broadcastGroup);
            }
            return true;
        }

        /// <summary>
        /// Maps a label to a byte rate, and a label not listed leaves the current limit unchanged.
        /// Each number here must equal a case in GetBytesPerSecond, or the label reads back as
        /// "max. speed".
        /// </summary>
        protected void SetBytesPerSecond(String strValue)
        {
            switch (strValue)
            {
                case "32 kBit/s":
                    m_lMaxBytesPerSecond = 3277;
                    break;
                case "128 kBit/s":
                    m_lMaxBytesPerSecond = 13107;
                    break;
                case "256 kBit/s":
                    m_lMaxBytesPerSecond = 26214;
                    break;
                case "512 kBit/s":
                    m_lMaxBytesPerSecond = 52429;
                    break;
                case "1 MBit/s":
                    m_lMaxBytesPerSecond = 104858;
                    break;
                case "2 MBit/s":
                    m_lMaxBytesPerSecond = 209715;
                    break;
                case "5 MBit/s":
                    m_lMaxBytesPerSecond = 524288;
                    break;
                case "10 MBit/s":
                    m_lMaxBytesPerSecond = 1048576;
                    break;
                case "100 MBit/s":
                    m_lMaxBytesPerSecond = 10485760;
                    break;
                case "max. speed":
                    m_lMaxBytesPerSecond = 0;
                    break;
            }
        }

        /// <summary>
        /// Reverses SetBytesPerSecond. The starting value is the fallback, so any rate not in the
        /// table, set some other way, shows as "max. speed".
        /// </summary>
        protected String GetBytesPerSecond()
        {
            String strValue = "max. speed";

            switch (m_lMaxBytesPerSecond)
            {
                case 3277:
                    strValue = "32 kBit/s";
                    break;
                case 13107:
                    strValue = "128 kBit/s";
                    break;
                case 26214:
                    strValue = "256 kBit/s";
                    break;
                case 52429:
                    strValue = "512 kBit/s";
                    break;
                case 104858:
                    strValue = "1 MBit/s";
                    break;
                case 209715:
                    strValue = "2 MBit/s";
                    break;
                case 524288:
                    strValue = "5 MBit/s";
                    break;
                case 1048576:
                    strValue = "10 MBit/s";
                    break;
                case 10485760:
                    strValue = "100 MBit/s";
                    break;
                case 0:
                    strValue = "max. speed";
                    break;
            }

            return strValue;
        }

        /// <summary>
        /// Must be called with a form before the three-argument UpdateProgress is used. Passing
        /// null makes the four-argument overload return without doing anything.
        /// </summary>
        public void SetProgressForm(ProgressForm frmProgress)
        {
            m_frmProgress = frmProgress;
        }

        /// <summary>
        /// Returns the number of bytes written. Any exception is reported and thrown again, so the
        /// callers keep the source of a failed copy; a partly written destination file stays
        /// behind. FileMode.Create truncates an existing destination.
        /// </summary>
        protected Int64 CopyFile(string strSourceFile, string strDestinationFile, Int64 lMaxBytesPerSecond)
        {
            // Declared outside the try so the finally block can close whichever streams were
            // opened before a failure.
            Stream              streamSource = null;
            Stream              streamDestination = null;
            ThrottledStream     streamThrottled = null;
            Int64               nOverallBytesCopied=0;
            try
            {
                streamSource        = new FileStream(strSourceFile,      FileMode.Open,   FileAccess.Read, FileShare.Read);
                streamDestination   = new FileStream(strDestinationFile, FileMode.Create);
                streamThrottled     = new ThrottledStream(streamDestination, lMaxBytesPerSecond);

                // Reads up to 1 MiB at a time, and a return of 0 ends the loop. An empty source
                // therefore yields 0 bytes copied and an empty destination file.
                int i = streamSource.Read(m_Buffer, 0, m_Buffer.Length);
                while (i > 0)
                {
                    // Only the i bytes actually read are written, since the last chunk is usually
                    // shorter than the buffer.
                    streamThrottled.Write(m_Buffer, 0, i);
                    streamThrottled.Flush();
                    nOverallBytesCopied+=i;
                    i = streamSource.Read(m_Buffer, 0, m_Buffer.Length);
                }
            }
            catch (Exception exc)
            {
                reporter.Exception("File copy exception.", exc);
                throw;
            }
            finally
            {
                // Closed in reverse order of opening; the null checks cover a failure part way
                // through opening the streams.
                if (streamThrottled != null)
                {
                        streamThrottled.Close();
                }
                if (streamDestination != null)
                {
                        streamDestination.Close();
                }
                if (streamSource != null)
                {
                        streamSource.Close();
                }
            }
            return nOverallBytesCopied;
        }
        protected void UpdateProgress(Int64 lBytesToTransfer, Int64 lBytesTransferred, string strTitle, string strDescription)
        {
            // Returns without an update when no form is set or when the total is 0; the zero check
            // also keeps the division below from failing.
            if (m_frmProgress==null)
            {
                return;
            }
            if (lBytesToTransfer == 0)
            {
                return;
            }
            // Multiplying before dividing keeps integer precision. For example, 250 of 1000 bytes
            // gives 25000 / 1000 = 25; the product is computed in Int64.
            int nProgressValue = (int)((lBytesTransferred * 100) / lBytesToTransfer);
            m_frmProgress.UpdateProgress(nProgressValue, strTitle, strDescription);
        }

        /// <summary>
        /// Returns 0 for a directory that does not exist. With includeSubdirectories, each
        /// subdirectory is added by a recursive call that always includes its own subdirectories.
        /// For example, 10 bytes of files plus a subdirectory holding 5 bytes gives 15, or 10 when
        /// the flag is false.
        /// </summary>
        static protected long CalculateDirectorySize(DirectoryInfo directory, bool includeSubdirectories)
        {
            long size = 0;

            if (!directory.Exists)
                return 0;

            // Add file sizes.
            FileInfo[] fis = directory.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }

            // Add subdirectory sizes.
            if (includeSubdirectories)
            {
                DirectoryInfo[] dis = directory.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    size += CalculateDirectorySize(di, true);
                }
            }
            return size;
        }
        /// <summary>
        /// Passes a ready value straight to the form without the null check of the other overload,
        /// so SetProgressForm must have been called with a form.
        /// </summary>
        private void UpdateProgress(int nValue, string strTitle, string strDescription)
        {
            m_frmProgress.UpdateProgress(nValue, strTitle, strDescription);
        }
    }
}
