using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Configuration;
using SyncServicesGateway.Properties;

namespace SyncServicesGateway
{
    static class Program
    {
        public enum ERROR_CODE : int
        {
            S_OK = 0,
            E_PROCESS_ALREADY_RUNNING = 2,
            E_IMVALID_LICENSE = 3,
        };

        /// <summary>
        /// Static, so the mutex stays referenced and held until the process ends.
        /// </summary>
        static Mutex mutex;
        // Held for the whole run, so that its demo timer is not collected.
        static License license;
        public static MainForm mainForm;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int langOption = GetLanguage();
            // 0, which comes from a missing or unreadable setting, keeps the system's UI culture.
            // Any other value is a culture identifier, such as 1033.
            if (0 != langOption)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(langOption);
            }

            if (IsInstanceAlreadyRunning())
            {
                MessageBox.Show(Resources.IDS_ERR_ONLYONEINSTANCE, Resources.IDS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Environment.Exit ends the process with this code; the return is never reached.
                Environment.Exit((int)ERROR_CODE.E_PROCESS_ALREADY_RUNNING);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            license = new License("SSG", 5);
            if (!license.IsValid())
            {
                MessageBox.Show(license.Description, Resources.IDS_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit((int)ERROR_CODE.E_IMVALID_LICENSE);
                return;
            }

            // The gateways' file and the imaging database lie beside the program.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            GatewayEngine engine = GatewayEngine.Load(Path.Combine(folder, GatewayEngine.DefaultFileName));
            string database = ConfigurationManager.AppSettings.Get("SidexisDatabase");
            // An empty or missing setting gives a null path, and the reader then reports no
            // database support.
            SidexisDatabaseReader reader = new SidexisDatabaseReader(string.IsNullOrEmpty(database) ? null : Path.Combine(folder, database));
            // A valid licence that names no image filter restricts no image data.
            mainForm = new MainForm(engine, reader, license.Keys.Get("imagefilter") ?? "ALL");
            Application.Run(mainForm);
        }

        /// <summary>
        /// Checks, if another instance already holds the application mutex.
        /// </summary>
        static bool IsInstanceAlreadyRunning()
        {
            // The mutex is not owned at creation. Waiting 1 ms takes it if no other process holds
            // it.
            mutex = new Mutex(false, "SSGGatewayApp");
            return !mutex.WaitOne(1, true) || Common.NET.Util.IsInstanceLocked("SSGGatewayApp");
        }

        static int GetLanguage()
        {
            int language = 0;
            try
            {
                // A missing key gives null, which Convert turns into 0. Text that is not a number
                // throws and also ends as 0.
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
