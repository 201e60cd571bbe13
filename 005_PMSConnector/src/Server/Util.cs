/*
 * Provides static file helpers. Two lock tests try an exclusive open, once or repeatedly until a
 * timeout. A check creates the target file if needed, rejects it when read-only and then waits for
 * it to become writable. There are also small helpers to start a process, cut a string and print a
 * file's detected encoding.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PMSConnector.Server
{
	/// <summary>
	/// Misc functions
	/// </summary>
    public class Util
    {
        public static bool FileIsLocked(string strFullFileName)
        {
            bool blnReturn = false;

            try
            {
                System.IO.FileStream fs;
                // OpenOrCreate means a missing file is created here rather than reported. Only an
                // IOException counts as locked, so other failures such as missing rights propagate
                // to the caller.
                fs = System.IO.File.Open(strFullFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read, System.IO.FileShare.None);
                fs.Close();
            }
            catch (System.IO.IOException ex)
            {
                blnReturn = true;
            }

            return blnReturn;
        }



        /// <summary>
        /// Helper for file exclusive access test
        /// </summary>
        /// <param name="strFullFileName"></param>
        /// <param name="nTimeoutmsec"></param>
        /// <returns></returns>
        public static bool FileIsLocked(string strFullFileName, int nTimeoutmsec)
        {
            bool blnReturn = true;

            if (!System.IO.File.Exists(strFullFileName))
            {
                // A missing file counts as locked, so callers treat it as unusable.
                return true;
            }
            else
            {

                DateTime startTime = DateTime.Now;
                // Retries the exclusive write open every 100 ms until it succeeds or nTimeoutmsec
                // has passed. With a timeout of 0 or less the loop never runs and the file is
                // reported as locked.
                while ((DateTime.Now - startTime).TotalMilliseconds < nTimeoutmsec)
                {
                    try
                    {
                        System.IO.FileStream fs;
                        fs = System.IO.File.Open(strFullFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None);
                        fs.Close();
                        blnReturn = false;
                    }
                    catch (System.IO.IOException ex)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    break;
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// Test for mailslot property.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="maxWaitTimeout"></param>
        /// <returns></returns>
        public static bool IsTargetMailslotAccessible(string filename, int maxWaitTimeout)
        {
            // Is File existing? Create if not
            FileInfo fInfo = new FileInfo(filename);
            if (!fInfo.Exists)
            {
                // Creates an empty file so that the lock test below, which treats a missing file
                // as locked, can succeed.
                System.IO.FileStream fs = System.IO.File.Create(filename);
                fs.Flush();
                fs.Close();
                fInfo = new FileInfo(filename);
            }

            // Read-Only set?
            if (fInfo.IsReadOnly)
            {
                // A read-only file cannot be opened for writing, so it is rejected without
                // waiting.
                return false;
            }

            // File still copied?
            if (FileIsLocked(filename, maxWaitTimeout))
            {
                return false;
            }

            // All is okay
            return true;
            
        } // eof IsTargetMailslotAccessible

        /// <summary>
        /// Task switch wrapper
        /// </summary>
        /// <param name="processFileName">Process to be switched</param>
        public static void TaskSwitch(string processFileName)
        {
            try
            {
                // Starts the given file name as a process; a failure is shown to the user in a
                // message box and is not rethrown.
                System.Diagnostics.Process.Start(processFileName);
            }
            catch (Exception except)
            {
                System.Windows.Forms.MessageBox.Show("Kann Anwendung nicht aktivieren.\n" + processFileName + "\n" + except.Message, "SlidaConverter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public static string LimitStringLength(string source, int maxLength)
        {
            // Cuts to the first maxLength characters: ("abcdef", 3) gives "abc" and ("ab", 3)
            // gives "ab". A negative maxLength throws ArgumentOutOfRangeException.
            return source.Substring(0, Math.Min(source.Length, maxLength));
        }

        /// <summary>
        /// Writes the file content and its detected encoding to the console
        /// https://stackoverflow.com/questions/6193413/c-sharp-how-to-detect-the-encoding-of-a-text-file
        /// </summary>
        /// <param name="filePath"></param>
        public static void GetEncoding(string filePath)
        {
            // The reader detects the encoding from a byte order mark, and CurrentEncoding reflects
            // that only once reading has started, so the content is read and printed before the
            // encoding is written.
            using (var fstream = new System.IO.StreamReader(filePath, true))
            {
                while (fstream.Peek() >= 0)
                {
                    Console.Write((char)fstream.Read());
                }
                // Test the file encoding.
                Console.WriteLine("The encoding used was {0}.", fstream.CurrentEncoding);
            }
        }

    } // eof Util
}
