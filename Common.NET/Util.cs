using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Common.NET
{
    public class Util
    {
        private static FileStream m_instanceLock;

        /// <summary>
        /// Mono shares no named mutex between processes. There a lock on a file of this name in
        /// the temp folder, held like the mutex for the process lifetime, marks the running
        /// instance; true when another process holds it.
        /// </summary>
        public static bool IsInstanceLocked(string strName)
        {
            m_instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), strName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                m_instanceLock.Lock(0, 1);
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing file counts as locked. An exclusive open is retried every 100 ms until
        /// nTimeoutmsec has elapsed; only then is the file reported as locked.
        /// </summary>
        public static bool FileIsLocked(string strFullFileName, int nTimeoutmsec)
        {
            if (!File.Exists(strFullFileName))
                return true;

            DateTime startTime = DateTime.Now;
            do
            {
                try
                {
                    using (File.Open(strFullFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return false;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                }
                catch (UnauthorizedAccessException)
                {
                    Thread.Sleep(100);
                }
            }
            while ((DateTime.Now - startTime).TotalMilliseconds < nTimeoutmsec);
            return true;
        }

        /// <summary>
        /// True when every file below the folder can be opened exclusively within the timeout.
        /// </summary>
        public static bool WaitUntilFolderIsUnlocked(string strFolder, int nTimeoutmsec)
        {
            if (!Directory.Exists(strFolder))
                return false;

            DateTime startTime = DateTime.Now;
            foreach (string file in Directory.GetFiles(strFolder, "*", SearchOption.AllDirectories))
            {
                int remaining = nTimeoutmsec - (int)(DateTime.Now - startTime).TotalMilliseconds;
                if (FileIsLocked(file, Math.Max(remaining, 0)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Matches text against a pattern in which '*' stands for any run of characters and '?'
        /// for one character, regardless of case.
        /// </summary>
        public static bool MatchWildcardString(string pattern, string text)
        {
            string regex = "^" + Regex.Escape(pattern ?? "").Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text ?? "", regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
