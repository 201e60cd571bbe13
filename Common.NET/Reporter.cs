using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Common.NET
{
    /// <summary>
    /// Process-wide log. Every message goes to a log file beside the running program and to each
    /// RichTextBox registered with AddForm, marshalled to that box's UI thread.
    /// </summary>
    public class Reporter
    {
        private static Reporter m_instance;
        private static readonly object m_lock = new object();

        private readonly List<RichTextBox> m_boxes = new List<RichTextBox>();
        private StreamWriter m_writer;

        private Reporter()
        {
            // Without an entry assembly, the log is "Common.NET.log". A program Foo.exe logs to
            // Foo.log.
            string exe = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "Common.NET";
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(exe) + ".log");
            try
            {
                // The file is opened for append and shared, so the log can be read, even by
                // another process, while it is open. AutoFlush puts each line on disk as it is
                // written.
                m_writer = new StreamWriter(new FileStream(log, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            }
            catch (Exception)
            {
                // If the file cannot be opened, there is no log file, but messages still reach the
                // boxes.
                m_writer = null;
            }
        }

        public static Reporter getInstance()
        {
            lock (m_lock)
            {
                // Created once per AppDomain, on first use, under the lock.
                return m_instance ?? (m_instance = new Reporter());
            }
        }

        public void AddForm(RichTextBox box)
        {
            lock (m_lock)
            {
                m_boxes.Add(box);
            }
        }

        public void Diagnose(string message) { Write("DIAG", message); }

        public void Information(string message) { Write("INFO", message); }

        public void Warning(string message) { Write("WARN", message); }

        public void Error(string message) { Write("ERROR", message); }

        public void Exception(Exception exc) { Write("EXCEPTION", exc.ToString()); }

        public void Exception(string message, Exception exc) { Write("EXCEPTION", message + " " + exc); }

        /// <summary>
        /// Closes the log file and detaches the boxes; later messages are dropped.
        /// </summary>
        public void Stop()
        {
            lock (m_lock)
            {
                m_boxes.Clear();
                m_writer?.Close();
                m_writer = null;
            }
        }

        private void Write(string level, string message)
        {
            // The time is taken before the lock, so lines from several threads can land slightly
            // out of time order.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            RichTextBox[] boxes;
            lock (m_lock)
            {
                try
                {
                    m_writer?.WriteLine(line);
                }
                catch (IOException)
                {
                }
                // The boxes are copied under the lock, so AddForm and Stop can run while messages
                // are delivered outside it.
                boxes = m_boxes.ToArray();
            }
            foreach (RichTextBox box in boxes)
            {
                // BeginInvoke needs a window handle. A handle destroyed after this check surfaces
                // as the InvalidOperationException caught below.
                if (box.IsDisposed || !box.IsHandleCreated)
                    continue;
                try
                {
                    // BeginInvoke does not wait, so a worker thread never blocks on a busy UI
                    // thread. Each box receives its lines in the order they are posted.
                    box.BeginInvoke((MethodInvoker)(() => box.AppendText(line + Environment.NewLine)));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
