/*
 * Drives the external imaging program for the sync controller. The constructor reads the
 * executable path from app settings. Init then asks a COM options manager for the data path and
 * the mailbox file name, and has to succeed before the mailbox methods run, because the mailbox
 * path starts empty. FlushTargetMailslot starts the program and polls IsIdleForSlidaImportJobs,
 * which reads the binary mailbox for pending package types, then waits for the trace log to stop
 * growing. Communication partners are added to or removed from an XML configuration file kept
 * beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SyncServicesGateway;
using System.Text;
using System.Configuration;
using System.Security.AccessControl;
using System.Security.Principal;
using Common.NET;
using System.Xml.Linq;
using System.Linq;

namespace SyncServicesControl
{
	/// <summary>
	/// Contract the controller uses to work with one imaging program: set it up, bring it forward,
	/// check and drain its mailbox file, and edit its partner list.
	/// </summary>
	public interface ISidexisApplication
	{
		string FromStation
		{
			get;
		}

		string SidexisType
		{
			get;
		}

		bool Init();

		bool ActivateWindow();

		bool IsTargetMailslotAccessible(int maxWaitTimeout);

		bool FlushTargetMailslot(int maxWaitTimeout);

		/// <summary>
		/// The ref argument carries the last seen mailbox size between calls, so a polling caller
		/// can tell whether the file has grown since the previous look.
		/// </summary>
		bool IsIdleForSlidaImportJobs(ref long nSlidaFileLimit);

		void AddCommunicationPartner(string strName, string strMailslot);

		void RemoveCommunicationPartner(string strName);
	}

	public class Sidexis4 : ISidexisApplication
	{
		#region WinAPI
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern int GetDesktopWindow();

		[DllImport("user32.dll", SetLastError = true)]
		public static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

		[DllImport("user32.dll")]
		public static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

		[DllImport("kernel32.dll")]
		public static extern UInt32 GetCurrentThreadId();

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// AttachThreadInput joins the input state of two threads, so that focus changes requested
		/// from one thread are accepted for a window owned by the other.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool AttachThreadInput(UInt32 idAttach, UInt32 idAttachTo, bool fAttach);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool BringWindowToTop(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool BringWindowToTop(HandleRef hWnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);
		#endregion WinAPI

		#region private fields
		string strSI4Program;
		/// <summary>
		/// Folder of the executable; OrderProductionConfiguration.xml is read from and written to
		/// this folder.
		/// </summary>
		string strSI4Folder;
		Reporter rlog;
		/// <summary>
		/// Mailbox file path, empty until Init parses it from the options manager;
		/// IsIdleForSlidaImportJobs reports busy while it is empty.
		/// </summary>
		string fromStation;
		FileStream fsMonitor;

		string strPatientSearchPath;

		/// <summary>
		/// Trace log path set by Init; WaitForLogfileToBeDone polls its size.
		/// </summary>
		string strLogfilePath;
		#endregion private fields

		#region ISidexisApplication Members

		/// <summary>
		/// Sidexis4 mailbox file (FromStation)
		/// </summary>
		public string FromStation
		{
			get
			{
				return fromStation;
			}
			set
			{
				fromStation = value;
			}
		}

		private string sidexisType;

		public string SidexisType
		{
			get
			{
				return sidexisType;
			}
			set
			{
				sidexisType = value;
			}
		}

		/// <summary>
		/// Reads settings only; the mailbox and log paths stay unset until Init runs.
		/// </summary>
		public Sidexis4()
		{
			rlog = Common.NET.Reporter.getInstance();

			strSI4Program = ConfigurationManager.AppSettings.Get("Sidexis");
			strSI4Folder = Path.GetDirectoryName(strSI4Program);

			fromStation = "";

			SidexisType = "SIDEXIS4";
		}

		public bool Init()
		{
			// Creates the options manager by CLSID and calls it late-bound through the dispatch
			// interface; an unregistered class makes Activator throw, and Init does not catch
			// that.
			Interop.NGOptMan.IOptionsManager SI4Optman = (Interop.NGOptMan.IOptionsManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("A18DA11D-3CBC-4614-8D64-955818822CAF")));

			string pdataPath = SI4Optman.GetOption("DBDataPath", string.Empty);
			if (0 == pdataPath.Length)
			{
				MessageBox.Show(Properties.Resources.ERR_WRONG_CONFIGURATION);
				rlog.Error("Could not determine SIDEXIS4 PDATA path!");
				return false;
			}
			// fetch full mailbox filename
			string enc = SI4Optman.GetOption("sifiledb.ini/FromStation0", string.Empty);
			// The option is expected as key=path, so "a=b" splits into two parts and "b" becomes
			// the mailbox; a path that itself holds '=' is cut at that character.
			string[] splitted = enc.Split(new char[] { '=' });
			// An empty option, or one without '=', fails Init with a configuration message.
			if (string.IsNullOrEmpty(enc) || splitted.Length < 2)
			{
				MessageBox.Show(Properties.Resources.IDS_ERR_SLIDACONFIG_MISSING);
				rlog.Error("Could not determine SIDEXIS4 mailbox file");
				return false;
			}
			else
			{
				FromStation = splitted[1];
			}

			// fetch full tracelog filename
			strLogfilePath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				@"Evvovik\Log\Sidexis4\Sidexis4.log");
			
			return true;
		}

		/// <summary>
		/// Restores this application's window, if Sidexis4 is running, and starts the target application (actually Sidexis4).
		/// </summary>
		/// <returns>true, if the process could be started</returns>
		public bool ActivateWindow()
		{
			try
			{
				IntPtr hWnd;
				// When a Sidexis4 process exists, this application's own main form is restored and
				// activated before the program is started.
				if (GetRunningInstance(out hWnd))
				{
					RestoreSidexisFromSSGControl();
				}

				// start Sidexis4 process
				Process pSidexis = new Process();
				pSidexis.StartInfo.FileName = strSI4Program;
				pSidexis.StartInfo.WorkingDirectory = Path.GetDirectoryName(strSI4Program);
				// A new process is started on every call, whether or not one is already running;
				// Start returns false only when no new process resource was started.
				if (false == pSidexis.Start())
				{
					return false;
				}
				return true;
			}
			catch (Exception)
			{
				// Any exception, such as a missing executable, becomes false without being logged.
				return false;
			}
		}

		/// <summary>
		/// Checks, if the configured target mailslot is available
		/// </summary>
		/// <returns>true, if mailslot is there</returns>
		public bool IsTargetMailslotAccessible(int maxWaitTimeout)
		{
			#region create file if not exist
			// A missing mailbox is created empty, so the read-only and lock checks below have a
			// file to inspect.
			FileInfo fi = new FileInfo(fromStation);
			if (!fi.Exists)
			{
				// write protocol header (file is always expected to be created)
				FileStream fsOut = File.Create(fromStation); ;
				fsOut.Flush();
				fsOut.Close();
				// FileInfo caches its state, so a fresh instance is needed to see the newly
				// created file.
				fi = new FileInfo(fromStation);
			}
			if (fi.IsReadOnly)
			{
				rlog.Diagnose(fromStation + " is readonly!");
				return false;
			}

			#endregion create file if not exist

			#region check for file-lock
			// The caller's timeout is handed to the lock check; a file still reported locked
			// counts as not accessible.
			if (Util.FileIsLocked(fromStation, maxWaitTimeout) == true)
			{
				rlog.Diagnose(fromStation + " is locked!");
				return false;
			}
			#endregion check for file-lock
			return true;
		}

		/// <summary>
		/// Demands Sidexis4 window to be focused and watches the idle job queue flags for some time
		/// until next monitoring cycle start.
		/// </summary>
		public bool FlushTargetMailslot(int maxWaitTimeout)
		{
			// The program is started first so it can pick up the mailbox; the loop then polls for
			// idleness for up to maxWaitTimeout milliseconds.
			ActivateWindow();
			// wait for 2 sec., if import file.dat is recognized
			DateTime start = DateTime.Now;
			// A zero baseline makes the first check treat any non-empty mailbox as grown.
			long currentMailboxSize = 0;
			for (; (DateTime.Now - start).TotalMilliseconds < maxWaitTimeout; )
			{
				bool bIsIdle = IsIdleForSlidaImportJobs(ref currentMailboxSize);
				if (bIsIdle == true)
					break;
				Thread.Sleep(2000);
				Application.DoEvents();
				currentMailboxSize = 0; // as we wait, idle state may have changed. Fetch latest one.
				// ActivateWindow runs again in every round, so another start is attempted about
				// every 2 seconds while the mailbox is not idle.
				ActivateWindow();
			}
			// wait some secs. after idle-state complies
			Thread.Sleep(2000);

			// Wait for the log file to quit growing
			WaitForLogfileToBeDone();

			// Returns true even when the loop ran out of time before idleness was reached.
			return true;
		}

		/// <summary>
		/// Checks, if the mailbox holds no pending import jobs
		/// </summary>
		public bool IsIdleForSlidaImportJobs(ref long nSlidaFileLimit)
		{
			try
			{
				// An empty mailbox path (Init not run or failed) reports busy, so callers keep
				// waiting.
				if (0 == fromStation.Length)
				{
					return false;
				}
				if (!File.Exists(fromStation))
				{
					return true; // NONE (created later-on)
				}
				FileInfo fi = new FileInfo(fromStation);
				// Example: with a limit of 0 and a 120-byte file that holds relevant packages, the
				// limit becomes 120 and false is returned, and the next call compares against 120.
				if (fi.Length > nSlidaFileLimit && IsPmsOccupied() == false)
				{
					// Keep track, and wait for next check before action will be taken
					nSlidaFileLimit = fi.Length;
					return false;
				}

				// Half a second gives the program time to consume or extend the file before the
				// second size check.
				Thread.Sleep(500);

				fi = new FileInfo(fromStation);
				if (fi.Length > nSlidaFileLimit)
				{
					return IsPmsOccupied();
				}
				return true;
			}
			catch (Exception e)
			{
				rlog.Exception("Could not access " + fromStation, e);
			}
			// Access errors are logged and reported as idle, so polling callers stop waiting
			// instead of looping.
			return true;
		}

		private bool IsPmsOccupied()
		{
			char[] relevantPackageTypes = { 'M', 'N', 'I', 'U' };
			if (HasRelevantPackages(fromStation, relevantPackageTypes) == false)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the mailbox has a specific (or more) package type(s) in it.
		/// </summary>
		private bool HasRelevantPackages(string mailbox, char[] relevant)
		{
			// Each record starts with a 16-bit length that, as read here, includes the two length
			// bytes and the type character; a length of 10 with type 'N' skips 7 payload bytes.
			ushort package_length;
			char package_type;
			bool found = false;
			if (File.Exists(mailbox))
			{
				BinaryReader reader = new BinaryReader(File.OpenRead(mailbox), Encoding.Default);
				try
				{
					bool eof = false;
					// The loop ends only when it finds a relevant type or when a read runs past
					// the end; ReadBytes returns short at the end, so the next ReadUInt16 raises
					// EndOfStreamException.
					while (!eof)
					{
						package_length = reader.ReadUInt16();
						package_type = reader.ReadChar();
						reader.ReadBytes(package_length - 3);

						if (relevant.Contains(package_type))
						{
							found = true;
							break;
						}
					}
				}
				catch (EndOfStreamException)
				{
					// file end
				}
				finally
				{
					// Closing the reader also closes the file stream it wraps, which releases the
					// mailbox for the program.
					reader.Close();
					reader = null;
				}
			}

			return found;
		}

		/// <summary>
		/// Sets a single communication partner.
		/// Extends OrderProduction settings XML document 
		/// by adding a single partner to its export sites or replacing the existing one.
		/// </summary>
		public void AddCommunicationPartner(String strName, String strMailslot)
		{
			// Access the OPCFG file, edit or create, then save
			string opcFilepath = Path.Combine(strSI4Folder, "OrderProductionConfiguration.xml");

			XElement xdoc;
			XElement el;

			// Without a config file, a new root with an empty item list is built in memory; its
			// folder must exist for Save to succeed.
			if (!File.Exists(opcFilepath))
			{
				rlog.Diagnose("Creating OrderProductionConfiguration");
				xdoc = new XElement("OrderProductionConfiguration");
				el = new XElement("OrderProductionConfigurationItems");
				xdoc.Add(el);
			}
			else
			{
				xdoc = XElement.Load(opcFilepath);
				el = xdoc.Element("OrderProductionConfigurationItems");
			}

			// Every partner entry gets the same fixed flags; only PartnerName and MailboxFilename
			// vary.
			XElement eNew = new XElement("OrderProductionConfigurationItem");
			eNew.Add(new XElement("MailboxValidationError"));
			eNew.Add(new XElement("PartnerNameValidationError"));
			eNew.Add(new XElement("IsNew", "false"));
			eNew.Add(new XElement("PartnerName", strName));
			eNew.Add(new XElement("MailboxFilename", strMailslot));
			eNew.Add(new XElement("IsAccounting", "true"));
			eNew.Add(new XElement("ReportInternalIdIfExternalIsMissing", "false"));
			eNew.Add(new XElement("IsPatientDatabase", "true"));
			eNew.Add(new XElement("IsImageExchange", "true"));
			eNew.Add(new XElement("AutomaticallyReceivesCopy", "true"));
			eNew.Add(new XElement("IntegratePatientNameInImageFileName", "false"));
			eNew.Add(new XElement("CanBeAccessedByProgramChange", "false"));

			// The name match is case-sensitive; the query is lazy, so Any and First each evaluate
			// it.
			var partners = el.Elements("OrderProductionConfigurationItem").Where(
				el_ => (string)el_.Element("PartnerName") == strName
			);

			if (partners.Any())
			{
				// Only the first entry with that name is replaced, and any later duplicates stay.
				partners.First().ReplaceWith(eNew);
			}
			else
			{
				el.Add(eNew);
			}

			// Save overwrites the whole file, whether the partner was replaced or appended.
			xdoc.Save(opcFilepath);
		}

		/// <summary>
		/// Removes a single communication partner
		/// from the export sites of the OrderProduction settings XML document.
		/// </summary>
		public void RemoveCommunicationPartner(String strName)
		{
			// Access the OPCFG file, edit, then save
			string opcFilepath = Path.Combine(strSI4Folder, "OrderProductionConfiguration.xml");

			// No file means nothing to remove, and no file is created.
			if (!File.Exists(opcFilepath))
			{
				return;
			}

			XElement xdoc = XElement.Load(opcFilepath);
			var partners = xdoc.Element("OrderProductionConfigurationItems").Elements("OrderProductionConfigurationItem").Where(
				el => (string)el.Element("PartnerName") == strName
			);

			// Only the first entry with that name is removed, and the file is rewritten only when
			// one was found.
			if (partners.Any())
			{
				partners.First().Remove();
				xdoc.Save(opcFilepath);
			}
		}
		#endregion ISidexisApplication Members

		#region helpers

		/// <summary>
		/// Focuses the main window of the first process named Sidexis4 and types the key string
		/// into it with SendKeys; does nothing when no such process runs.
		/// </summary>
		private void SetForegroundWindow(string keys)
		{
			Process p = Process.GetProcessesByName("Sidexis4").FirstOrDefault();
			if (p != null)
			{
				SetForegroundWindow(p.MainWindowHandle);
				System.Windows.Forms.SendKeys.SendWait(keys);
			}
		}

		/// <summary>
		/// Polls every 100 ms and returns true once no Sidexis4 process exists, or false after ms
		/// milliseconds; DoEvents keeps this application's UI responsive.
		/// </summary>
		private bool WaitForProcessToEnd(long ms)
		{
			DateTime start = DateTime.Now;
			for (; (DateTime.Now - start).TotalMilliseconds < ms; )
			{
				Process p = Process.GetProcessesByName("Sidexis4").FirstOrDefault();
				if (p == null)
				{
					return true;
				}
				Thread.Sleep(100);
				Application.DoEvents();
			}
			return false;
		}

		/// <summary>
		/// With no log file, waits a fixed 10 s. Otherwise it compares the size every 5 s and
		/// returns after the first unchanged interval, so sizes 100, 180, 180 stop after 15 s.
		/// There is no upper bound while the log keeps growing.
		/// </summary>
		private void WaitForLogfileToBeDone()
		{
			if (!File.Exists(strLogfilePath))
			{
				Thread.Sleep(10000);
				return;
			}

			FileInfo oldInfo = new FileInfo(strLogfilePath);
			bool wait = false;
			while (!wait)
			{
				Thread.Sleep(5000);
				FileInfo newInfo = new FileInfo(strLogfilePath);
				if (newInfo.Length != oldInfo.Length)
				{
					oldInfo = newInfo;
					continue;
				}
				wait = true;
			}
		}

		/// <summary>
		/// Wraps a path that contains a space in double quotes for use on a command line, so C:\My
		/// Data becomes "C:\My Data".
		/// </summary>
		private string handlePath(string path)
		{
			if (!path.Contains(" "))
			{
				return path;
			}

			return "\"" + path + "\"";
		}

		/// <summary>
		/// Only the first matching process is used, and its MainWindowHandle is zero when it has no
		/// main window.
		/// </summary>
		private bool GetRunningInstance(out IntPtr hWnd)
		{
			Process[] processes = Process.GetProcessesByName("Sidexis4");
			Process p = processes.FirstOrDefault();
			if (p != null)
			{
				hWnd = p.MainWindowHandle;
				return true;
			}
			hWnd = IntPtr.Zero;
			return false;
		}

		/// <summary>
		/// Despite the variable names, both values are thread ids. When the foreground window
		/// belongs to another thread, the two input queues are attached so BringWindowToTop and
		/// ShowWindow with 5 (SW_SHOW) take effect, then detached again.
		/// </summary>
		private static void ForceForegorund(IntPtr handle)
		{
			IntPtr foreground = GetForegroundWindow();
			uint thisPID = GetWindowThreadProcessId(foreground, IntPtr.Zero);
			uint thatPID = GetCurrentThreadId();

			if (thisPID != thatPID)
			{
				AttachThreadInput(thisPID, thatPID, true);

				BringWindowToTop(handle);
				ShowWindow(handle, 5);

				AttachThreadInput(thisPID, thatPID, false);
			}
			else
			{
				BringWindowToTop(handle);
				ShowWindow(handle, 5);
			}
		}

		/// <summary>
		/// Restores the controller's own main form from minimized and activates it;
		/// Program.mainForm must already be set.
		/// </summary>
		private void RestoreSidexisFromSSGControl()
		{
			MainForm f = Program.mainForm;
			if (f.WindowState == FormWindowState.Minimized)
			{
				f.WindowState = FormWindowState.Normal;
			}
			f.Activate();
		}

		/// <summary>
		/// Minimizes the controller's own main form unless it is already minimized.
		/// </summary>
		private void MinimizeSidexisFromSSGControl()
		{
			MainForm f = Program.mainForm;
			if (f.WindowState != FormWindowState.Minimized)
			{
				f.WindowState = FormWindowState.Minimized;
			}
		}
		#endregion helpers
	}
}
