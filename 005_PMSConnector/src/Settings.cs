/*
 * Holds the connector's settings in memory as plain get/set properties, with no checks or
 * defaults; MainForm fills it from the config and writes it back on every change.
 */
namespace PMSConnector
{
    /// <summary>
    /// Values are kept as given, including null. Only getSettings supplies a default, and only for
    /// BirthdateFormat.
    /// </summary>
    class Settings
    {
        private string strInputFile;

        public string InputFile
        {
            get { return strInputFile; }
            set { strInputFile = value; }
        }

        private string strSiominFile;

        public string SiominFile
        {
            get { return strSiominFile; }
            set { strSiominFile = value; }
        }


        private string strSidexisApplicationPath;

        public string SidexisApplicationPath
        {
            get { return strSidexisApplicationPath; }
            set { strSidexisApplicationPath = value; }
        }
         
        private bool mb_IsServerModeEnabled;

        /// <summary>
        /// Read at load to choose between server and edit mode.
        /// </summary>
        public bool ServerMode
        {
            get { return mb_IsServerModeEnabled; }
            set { mb_IsServerModeEnabled = value; }
        }

        private bool mb_IsXTokenEnabled;

        /// <summary>
        /// Stored in the config as CreateXrayImageOrder; when set, the X token is inserted too.
        /// </summary>
        public bool InsertXToken
        {
            get { return mb_IsXTokenEnabled; }
            set { mb_IsXTokenEnabled = value; }
        }

        private bool mb_IsBlankCardIdEnabled;

        /// <summary>
        /// Stored as InsertSpacesBeforeCardId and passed to InputFile.Parse.
        /// </summary>
        public bool InsertSpaceBeforeCardId
        {
            get { return mb_IsBlankCardIdEnabled; }
            set { mb_IsBlankCardIdEnabled = value; }
        }

        private string _strBirthdateFormat;

        public string BirthdateFormat
        {
            get { return _strBirthdateFormat; }
            set { _strBirthdateFormat = value; }
        }

    }
}
