/*
 * Starts the connector: it applies an optional UI language from the app settings, refuses to run a
 * second instance, then shows MainForm either directly or, when command-line arguments are given,
 * after switching on server or minimized mode from them. A duplicate start exits with
 * ExitCodes.DoubleInstance, and an argument start exits with the value ParseCommandArgs returns.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using PMSConnector.Server;
using System.Configuration;
using System.Globalization;
using Ude;
using PMSProxy;

namespace PMSConnector
{
    static class Program
    {
        #region Properties

        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and so owned, for as long as the
        /// process runs.
        /// </summary>
        private static Mutex instance;

        public static MainForm mainForm;

        #endregion


        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int language = GetLanguage();

            // Zero means no usable Language setting, so the thread keeps its default UI culture.
            if (language != 0)
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);


            // Test if process is already running
            if (IsAlreadyRunning())
            {
                // Already running, so exit.
                if (args.Length == 0)
                    MessageBox.Show(Properties.Resources.IDS_ERR_ONLYONEINSTANCE, Properties.Resources.IDS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // The warning only appears for a start without arguments, so command-line callers
                // get just the exit code.
                Environment.Exit((int)ExitCodes.DoubleInstance);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            mainForm = new MainForm();

            if (args.Length == 0) // No parameters user interface should be drawn
            {
                Application.Run(mainForm);
            }
            else // Parameters found, so no user interface
            {
                Environment.Exit(Program.ParseCommandArgs(mainForm, args));
            }
        }

        static int ParseCommandArgs(MainForm mainForm, string[] args)
        {
            int nRet = 0;
            Arguments CommandLine = new Arguments(args);

            // test for /server and switch to Server-Mode if set
            if (CommandLine["server"] != null)
            {
                // Both flags are set before Application.Run below starts the form.
                mainForm.IsServerMode = true;
            }

            // test for /min and switch to minimized mode if set
            if (CommandLine["min"] != null)
            {
                mainForm.RunMinimized = true;
            }

            Application.Run(mainForm);

            // Always 0 here; Main passes it to Environment.Exit once the form has closed.
            return nRet;
        }

        static bool IsAlreadyRunning()
        {
            instance = new Mutex(false, "SSGPMSConnectorApp");
            // True when the mutex could not be taken within 1 ms, meaning another process holds
            // it, or when the second check reports the same name as locked.
            return !instance.WaitOne(1, true) || Common.NET.Util.IsInstanceLocked("SSGPMSConnectorApp");
        }

        static int GetLanguage()
        {
            int language;
            try
            {
                // A missing key gives null, which Convert.ToInt32 turns into 0; a non-numeric
                // value throws and the catch maps it to 0.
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
