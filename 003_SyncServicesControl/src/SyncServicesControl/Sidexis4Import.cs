/*
 * Imports the collected data folders in batches by launching the program with the folder paths as
 * arguments plus /s. It waits for the program to exit, then removes the imported data sets through
 * the base class. Long folder lists are split into several command lines that run one after
 * another. Any failure or a two-hour timeout stops the run and leaves every data set in place.
 * IsSidexisIdle closes a running instance with a simulated Alt+F4.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SyncServicesGateway;
using System.Text;
using System.Configuration;
using Common.NET;
using System.Linq;

namespace SyncServicesControl
{
	class Sidexis4Import : SidexisImportBase
	{
		#region WinAPI
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);
		#endregion WinAPI

		#region private fields
		/// <summary>
		/// One Process object is reused, and Start is called on it again for each batch command.
		/// </summary>
		Process m_SI4Process = new Process();
		string strSI4Program;
		/// <summary>
		/// Backup3DData decides whether RemoveAllDataSets backs data up; a missing setting converts
		/// to false, and text other than true or false throws in the constructor.
		/// </summary>
		bool backupDicomData;
		#endregion private fields

		public Sidexis4Import()
		{
			SupportMultipleFoldersImport = true;
			strSI4Program = ConfigurationManager.AppSettings.Get("Sidexis");
			backupDicomData = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("Backup3DData"));
		}

		public override int ImportNextDataSet(string strName, bool isDICOMDIRImport)
		{
			#region T_ONE: Import all patients from specified SIDEXIS4 directories
			int nRet = 0; // K_OK is expected to be zero
			// With no folders queued nothing is started and 0 is returned.
			if (0 == _SSGDataFolders.Count)
			{
				return nRet; // none
			}
			//
			StringBuilder strCommand = new StringBuilder();
			List<string> arrCommands = new List<string>();

			#region create command line SI4 expects
			List<string> collectAllFoldersOnce = new List<string>();
			foreach (string strDataFolder in _SSGDataFolders)
			{
				// collect parameters
				collectAllFoldersOnce.Add(strDataFolder);
				strCommand.Append(handlePath(strDataFolder) + " ");
				_Reporter.Diagnose("Prepare: " + strDataFolder);

				// A line past 32400 characters is closed with /s and a new one starts, within the
				// Windows limit of 32767. With 100-character paths plus a space, the 321st folder
				// reaches 32421, so 400 such folders give two commands.
				if (strCommand.Length > 32400)
				{
					// add /s switch and store command, then reset
					strCommand.Append(" /s");
					arrCommands.Add(strCommand.ToString());
					strCommand.Length = 0;
				}
			}
			#endregion create command line SI4 expects

			//
			strCommand.Append(" /s"); // /s is needed to automatically close SI4 if importing data is finished, otherwise next import is not possible
			// The last command is added even when the final split left the builder empty, in which
			// case it is just " /s".
			arrCommands.Add(strCommand.ToString());
			//
			Thread.Sleep(500);
			// Commands run strictly in turn, because ExecuteCommand refuses to start while a
			// Sidexis4 process is still running.
			foreach (string command in arrCommands)
			{
				try
				{
					nRet = ExecuteCommand(command);
					if (0 > nRet)
					{
						// Negative codes from ExecuteCommand (-1, -2 or -3) are passed up
						// unchanged, and no data set is removed.
						return nRet;
					}
					_Reporter.Information(Properties.Resources.STATUS_WAIT_IMPORT_FINISHED);

					// timeout = 7200000 ms = 2h
					//
					if (false == WaitTillImportProcessIsFinished(7200000))
					{
						_Reporter.Information(Properties.Resources.WRN_IMPORT_FAILED + " (Timeout)");
						return -1;
					}
				}
				catch (Exception e)
				{
					// the data sets stay for the next run: none of them is removed as if imported
					_Reporter.Exception("Could not import (next) data set. ", e);
					return -1;
				}
			}
			//
			_Reporter.Information(Properties.Resources.STATUS_IMPORT_FINISHED);

			// SIDEXIS4 says its done (modern variant, its a synchron batch job)
			RemoveAllDataSets(backupDicomData, collectAllFoldersOnce);

			#endregion T_ONE: Import all patients from specified SIDEXIS4 directories

			return 0;
		}

		/// <summary>
		/// Activates Sidexis4 and simulates keyboard input Alt+F4 (related to Close menu topic)
		/// </summary>
		public override bool IsSidexisIdle(bool DoUnregisterPatient)
		{
			// When no patient has to be unregistered, the program counts as idle without any
			// check.
			if (DoUnregisterPatient == false)
			{
				return true;
			}

			if (IsProcessRunning("Sidexis4"))
			{
				// %({F4}) is SendKeys syntax for Alt+F4.
				ImportSendKeyInput("%({F4})");
				// The process gets 20000 ms to exit; if it is still running, the program is
				// reported as not idle.
				if (false == WaitForTermination("Sidexis4", 20000))
				{
					return false;
				}
			}
			return true;
		}
		#region helpers
		private void ImportSendKeyInput(string msg)
		{
			Process p = Process.GetProcessesByName("Sidexis4").FirstOrDefault();
			if (p != null)
			{
				SetForegroundWindow(p.MainWindowHandle);
				System.Windows.Forms.SendKeys.SendWait(msg);
			}
		}

		/// <summary>
		/// Return codes: 0 started, -1 empty command or exception, -2 an instance already running,
		/// -3 Start returned false.
		/// </summary>
		private int ExecuteCommand(string command)
		{
			int nRet = -1;
			try
			{
				if (0 == command.Length)
				{
					return nRet;
				}
				if (IsProcessRunning("Sidexis4"))
				{
					_Reporter.Warning("(Still) ongoing Sidexis4 import detected.");
					return -2;
				}

				// start Sidexis4 process
				m_SI4Process.StartInfo.FileName = strSI4Program;
				m_SI4Process.StartInfo.Arguments = command;

				if (false == m_SI4Process.Start())
				{
					_Reporter.Error("Could not start Sidexis4 import Process");
					return -3;
				}

				nRet = 0; // K_OK
			}
			catch (Exception e)
			{
				_Reporter.Exception("Sidexis4 data import process.", e);
				Thread.Sleep(2000); //sleep to see the message
			}
			return nRet;
		}

		/// <summary>
		/// Polls every 20 ms until no Sidexis4 process remains, and DoEvents keeps the UI
		/// responsive during waits of up to two hours.
		/// </summary>
		private bool WaitTillImportProcessIsFinished(long nMsTimeout)
		{
			DateTime start = DateTime.Now;
			for (; (DateTime.Now - start).TotalMilliseconds < nMsTimeout; )
			{
				if (!IsProcessRunning("Sidexis4"))
				{
					return true;
				}
				Thread.Sleep(20);
				Application.DoEvents();
			}
			return false;
		}

		/// <summary>
		/// Quotes any path that contains a space, so it stays one argument on the command line.
		/// </summary>
		private string handlePath(string path)
		{
			if (!path.Contains(" "))
			{
				return path;
			}

			return "\"" + path + "\"";
		}
		#endregion helpers
	}
}
