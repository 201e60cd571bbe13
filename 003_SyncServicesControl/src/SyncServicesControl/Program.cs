using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using SyncServicesGateway;
using System.Configuration;
using Common.NET;

namespace SyncServicesControl
{
    static class Program
    {
        static Mutex mutex;
        public static MainForm mainForm;
        
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int langOption = GetLanguage();
            // Zero means the setting is absent or not a number; the system UI culture is kept
            // then.
            if (0 != langOption)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(langOption);
            }

            if (IsInstanceAlreadyRunning())
            {
                // higgle on, only one instance is allowed
                if (0 == args.Length)
                {
                    MessageBox.Show(SyncServicesControl.Properties.Resources.IDS_ERR_ONLYONEINSTANCE,
                        SyncServicesControl.Properties.Resources.IDS_TITLE,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
                Environment.Exit((int)MainForm.ERROR_CODE.E_PROCESS_ALREADY_RUNNING);
                return;
            }

            // Both calls must run before the first window is created, which happens when MainForm
            // is constructed below.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

			mainForm = new MainForm();
			if (0 == args.Length)
			{
				Application.Run(mainForm);
				return;
			}

			// Arguments without "singlerun" give exit code 0 and the form is never shown.
			var nExitCode = CommandLineExecution(mainForm, args);
            Environment.Exit(nExitCode);
        }

        /// <summary>
        /// Checks, if another instance already holds the application mutex.
        /// </summary>
        static bool IsInstanceAlreadyRunning()
        {
			// Create the mutex object using a unique string.
			mutex = new Mutex(false, "SSGControlApp");
            // waits 1ms, if mutex is in use, it lets the other thread to complete
            return !mutex.WaitOne(1, true) || Util.IsInstanceLocked("SSGControlApp");
        }

        /// <summary>
        /// Checks, if there are command line arguments.
        /// Applies them with higher priority as configured constants
        /// </summary>
        /// <param name="main">main form to run</param>
        /// <param name="args">commandline params</param>
        /// <returns>exit code</returns>
        static int CommandLineExecution(MainForm main, string[] args)
        {
            int nRet = 0;

			var arg = new SyncServicesGateway.Arguments(args);

			if (null != arg["singlerun"])
			{
				// exit will be processed from outside
				main.IsSingleRun = true;
				Application.Run(main);
				nRet = main.ExitCode;
			}

			return nRet;
        }

        static int GetLanguage()
        {
            int language = 0;
            try
            {
                // A missing setting arrives as null and converts to 0; any non-numeric value ends
                // in the catch.
                language = Convert.ToInt32(ConfigurationManager.AppSettings.Get("Language"));
            }
            catch
            {
                language = 0;
            }
            return language;
        }
    }
}
