/*
 * Decides whether the application may run, using either an RSA-signed XML license file or, if that
 * file is absent, an encrypted expiry timestamp read from the registry for a demo. Validate
 * chooses between the two paths. Both paths record their outcome in m_isLicenseValid and
 * m_Message, and the XML path also fills m_sourceParameters and m_LicenseType. ImportLicense runs
 * the same XML check on a chosen file before copying it to the license location. A successful demo
 * check arms a one-shot timer that kills the whole process after the configured number of minutes.
 * StoredFlag reads and writes a boolean registry value under LocalMachine, keyed by the
 * application name.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Xml;
using System.Configuration;
using System.Threading;


public class LicenseManager
{
    //application name for license
    string m_strApplication;

    //full pathname to license file
    string m_strFileName;

    //license file name
    const string IDS_LICENSEFILE = "SSGLicense.lic";

    /// <summary>
    /// Key/value pairs taken from the signed license's nodes; Values, m_pModules, GetReport and the
    /// licence checks all read this one collection.
    /// </summary>
    NameValueCollection m_sourceParameters;

    bool m_isDemo;
    int m_DemoTimeout;
    bool m_DemoMachineLock;
    /// <summary>
    /// Static callback, so it reaches no instance state; the constructor passes this instance as
    /// the timer state, which keeps state non-null when it fires.
    /// </summary>
    System.Threading.TimerCallback m_timerCallback = new TimerCallback(KillOnTimerCallback);
    System.Threading.Timer m_timer;

    public enum LicenseType
    {
        unlimited,
        timelimited,
        demo,
        unknown
    }

    /// <summary>
    /// Stays unknown until a license file has been parsed; SetLicenseType maps the license's type
    /// entry onto these values.
    /// </summary>
    LicenseType m_LicenseType;

    bool m_isLicenseValid;

    string m_Message;

    enum ProductType
    {
        VER_NT_WORKSTATION = 1,
        VER_NT_DOMAIN_CONTROLLER = 2,
        VER_NT_SERVER = 3,
    }
    
    [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetVersionEx")]
    private static extern bool GetVersionEx(ref OsVersionInfo osvi);

    private struct OsVersionInfo
    {
        public uint OsVersionInfoSize;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint BuildNumber;
        public uint PlatformId;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CsdVersion;
        public short ServicePackMajor;
        public short ServicePackMinor;
        public short SuiteMask;
        public byte ProductType;
        public byte Reserved;
    } 

    public bool IsDemo
    {
        get { return m_isDemo; }
        set { m_isDemo = value; }
    }

    public LicenseType Kind
    {
        get { return m_LicenseType; }
    }

    public NameValueCollection Values
    {
        get { return m_sourceParameters; }
    }

    public string Message
    {
        get { return m_Message; }
        set { m_Message = value; }
    }

    // Licensed modules are the licence's keys.
    public uint m_nCountItems
    {
        // Counts distinct keys, not values: a key that appears twice in the license is still
        // counted once.
        get { return (uint)m_sourceParameters.Count; }
    }

    public NameValueCollection m_pModules
    {
        get { return m_sourceParameters; }
    }

    public string GetModuleLicenseNames()
    {
        return string.Join(", ", m_sourceParameters.AllKeys);
    }

    public bool StoredFlag
    {
        // Every read goes to the registry; nothing here caches the result, although
        // LoadDemoMachineLock may set m_DemoMachineLock as a side effect.
        get { return LoadDemoMachineLock(); }
        set { SaveDemoMachineLock(value); }
    }

    public LicenseManager(string strApplication, int nDemoTimeoutMin)
    {
        m_strApplication = strApplication;
        m_Message = "";
        m_LicenseType = LicenseType.unknown;
        m_sourceParameters = new NameValueCollection();
        m_isLicenseValid = false;
        m_DemoTimeout = nDemoTimeoutMin;
        m_DemoMachineLock = false;
        // Created disarmed, with an infinite due time and period, so it never fires unless
        // Validate arms it after a successful demo check.
        m_timer = new System.Threading.Timer(m_timerCallback, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
    }
    public bool Validate()
    {
        // A license file in the configuration directory takes precedence; the registry demo path
        // is used only when no such file exists.
        m_strFileName = DetermineLicenseFile();
        if(System.IO.File.Exists(m_strFileName))
        {
            IsDemo = false;
            m_isLicenseValid = ParseLicenseXMLFile(m_strFileName);
            return m_isLicenseValid;
        }

        // The returned string is the encrypted timestamp itself, not a file path, and it goes
        // straight to ParseDemoFile as ciphertext.
        string demoFileName = FindApplicationInUninstall(m_strApplication);
        if(demoFileName == null)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC;
            return false;
        }

        m_isLicenseValid = ParseDemoFile(demoFileName);
        if(m_isLicenseValid)
        {
            // Minutes are converted to milliseconds as an int: 30 minutes gives 1,800,000 ms. The
            // period is infinite, so the kill fires once, and the int product stays in range only
            // up to 35791 minutes.
            m_timer.Change(m_DemoTimeout*60*1000, System.Threading.Timeout.Infinite);
        }
        return m_isLicenseValid;
    }

    public bool ImportLicense(string strFile)
    {
        if(strFile == null)
        {
            return false;
        }

        m_Message = "";
        // m_isLicenseValid stays false after a successful import until Validate runs again;
        // LicenseForm calls Validate right after importing.
        m_isLicenseValid = false;

        // Parsing the source first means a file that is bad or unsigned never overwrites the
        // current license. The copy replaces any existing license file.
        if (!ParseLicenseXMLFile(strFile))
        {
            return false;
        }

        m_strFileName = DetermineLicenseFile();
        System.IO.File.Copy(strFile, m_strFileName, true);

        return true;
    }

    public string GetReport()
    {
        StringBuilder strBuilder = new StringBuilder();
        if(m_isLicenseValid == false)
        {
            // The three branches are exclusive: invalid, demo, or a full license with one line per
            // key/value pair.
            strBuilder.Append(TextCatalog.ResolvedText01);
        }
        else
        {
            if(m_isDemo)
            {
                strBuilder.Append(TextCatalog.ResolvedText02);
            }
            else
            {
                strBuilder.AppendLine(TextCatalog.ResolvedText03);
                for (int i = 0; i < m_sourceParameters.Count; i++)
                {
                    strBuilder.AppendLine(TextCatalog.ResolvedText04 + m_sourceParameters.GetKey(i) + TextCatalog.ResolvedText05 + m_sourceParameters.Get(i));
                }
            }
        }

        return strBuilder.ToString();
    }

    public bool IsServerOperatingSystem()
    {
        OsVersionInfo osvi;
        osvi = new OsVersionInfo();
        // GetVersionEx reads this size field to learn which structure layout it was given, so it
        // must be set before the call.
        osvi.OsVersionInfoSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(osvi);
        if (!GetVersionEx(ref osvi))
        {
            return false;
        }
        // Only product type 3 counts as a server, so a domain controller (2) and a workstation (1)
        // both return false.
        if (osvi.ProductType == (int)ProductType.VER_NT_SERVER)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
    private void SaveDemoMachineLock(bool locked)
    {
        try
        {
            String strRegKey = TextCatalog.ResolvedText06;
            // Opened with write access. If the per-application subkey is missing, it is created
            // from the LocalMachine root using the same relative path.
            RegistryKey lmSoftwareKey = Registry.LocalMachine.OpenSubKey(TextCatalog.ResolvedText07, true);
            RegistryKey licenseKey = lmSoftwareKey.OpenSubKey(strRegKey + m_strApplication, true);
            if (licenseKey == null)
            {
                licenseKey = Registry.LocalMachine.CreateSubKey(strRegKey + m_strApplication);
            }
            // A bool is stored as its string form, "True" or "False", which Convert.ToBoolean in
            // LoadDemoMachineLock reads back. Any exception, such as missing rights on
            // LocalMachine, is swallowed, so the value is simply not saved.
            licenseKey.SetValue(TextCatalog.ResolvedText08, locked);
        }
        catch (System.Exception)
        {
        }
    }

    private bool LoadDemoMachineLock()
    {
        try
        {
            String strRegKey = TextCatalog.ResolvedText09;
            RegistryKey lmSoftwareKey = Registry.LocalMachine.OpenSubKey(TextCatalog.ResolvedText10, false);
            RegistryKey licenseKey = lmSoftwareKey.OpenSubKey(strRegKey + m_strApplication);
            // A missing key, a missing value, or any exception all yield true; false comes back
            // only when a stored value converts to false.
            if (licenseKey == null)
            {
                m_DemoMachineLock = true;
                return true;
            }
            if(licenseKey.GetValue(TextCatalog.ResolvedText11) == null)
            {
                m_DemoMachineLock = true;
                return true;
            }
            return Convert.ToBoolean(licenseKey.GetValue(TextCatalog.ResolvedText12));
        }
        catch
        {
        }
        return true;
    }

    private bool ParseLicenseXMLFile(string fileName)
    {
        if(!System.IO.File.Exists(fileName))
        {
            return false;
        }

        // Verifies the (demo) license file (XML) with it's RSA signature
        // Returns: bool, true if successful.

        // Get RSA public key
        string strSignPublicKey = string.Empty;

        try
        {
            // The public key XML is read from a resource embedded in this assembly, so it cannot
            // be replaced through the file system.
            System.IO.StreamReader tr = new System.IO.StreamReader(
                System.Reflection.Assembly.GetAssembly(typeof(LicenseManager)).GetManifestResourceStream(TextCatalog.ResolvedText13));
            strSignPublicKey = tr.ReadToEnd();
            tr.Close();
        }
        catch(System.Exception)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_INVALID_LICFILE;
            return false;
        }

        RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
        rsaKey.FromXmlString(strSignPublicKey);

        // Verify license file integrity with RSA public key and signature
        XmlDocument document = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities that the license file
        // may reference.
        document.XmlResolver = null;
        document.Load(fileName);
    
        System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(document);            
        try
        {
            // If no matching element exists, the indexer gives null, LoadXml throws, and the catch
            // reports the file as invalid.
            XmlNode nodeList = document.GetElementsByTagName(TextCatalog.ResolvedText14, TextCatalog.ResolvedText15)[0];
            signedXml.LoadXml((XmlElement)nodeList);
        }
        catch
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_INVALID_LICFILE;
            return false;
        }

        // Sets the default message for the failure paths below that do not set their own, such as
        // the server check.
        m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC;

        // Return if signature is wrong
        if (!signedXml.CheckSignature(rsaKey))
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_INVALID_LICFILE;
            return false;
        }

        // The collection is cleared only when at least one node matches, so a signed file with no
        // matching nodes leaves the previous values in place.
        XmlNodeList nodeList1 = document.DocumentElement.SelectNodes(TextCatalog.ResolvedText16);
        if(nodeList1.Count > 0)
        {
            m_sourceParameters.Clear();
        }
        foreach (XmlNode node in nodeList1)
        {
            // Only nodes with exactly two attributes are used, the first as the key and the second
            // as the value. Adding a key that already exists appends the new value, and Get
            // returns the values comma-joined.
            if(node.Attributes.Count != 2)
            {
                continue;
            }
            string key = node.Attributes[0].Value;
            string value = node.Attributes[1].Value;
            m_sourceParameters.Add(key, value);
        }

        SetLicenseType(m_sourceParameters.Get(TextCatalog.ResolvedText17));

        //check product
        if(m_sourceParameters.Get(TextCatalog.ResolvedText18).CompareTo(m_strApplication) != 0)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_INVALID_LICFILE;
            return false;
        }

        string str = m_sourceParameters.Get(TextCatalog.ResolvedText19);
        if(str != null)
        {
            if(!CheckSoftVersion(str))
            {
                m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_LIC_UPDATE_REQUIRED;
                return false;
            }
        }

        str = m_sourceParameters.Get(TextCatalog.ResolvedText20);
        if (str != null)
        {
            // When this entry is true, running on a server OS makes the license fail, and the
            // message keeps the no-license text set earlier.
            if (Convert.ToBoolean(str))
            {
                if (IsServerOperatingSystem())
                {
                    return false;
                }
            }
        }

        // Demo and unknown types fall through to the final branch and are accepted just like
        // unlimited; only timelimited needs a date.
        if (m_LicenseType == LicenseType.unlimited)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_MSG_VALID_LIC;
            return true;
        }
        else if (m_LicenseType == LicenseType.timelimited)
        {
            String date = m_sourceParameters[TextCatalog.ResolvedText21];

            // A time-limited license without a date entry fails, keeping the default no-license
            // message.
            if (date == null) return false;
            return CheckDateTime(date);
        }
        else
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_MSG_VALID_LIC;
            return true;
        }
    }


    private bool CheckSoftVersion(String softVersion)
    {
        // The version must have exactly two parts: "2" or "2.1.0" fails. With an entry assembly of
        // 2.3, "2.1" fails (1 < 3), while "2.3" and "3.0" pass, since only a lower licensed
        // version is rejected.
        String[] subVersions = softVersion.Split('.');
        if (subVersions.Length != 2)
        {
            return false;
        }

        int sourceMajorVersion = Convert.ToInt32(subVersions[0]);
        int sourceMinorVersion = Convert.ToInt32(subVersions[1]);

        Version softwareVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

        if (sourceMajorVersion < softwareVersion.Major)
            return false;
        if ((sourceMajorVersion == softwareVersion.Major) && (sourceMinorVersion < softwareVersion.Minor))
            return false;

        return true;
    }

    private bool CheckDateTime(String targetDate)
    {
        DateTime now = System.DateTime.Now;
        System.IFormatProvider provider = new System.Globalization.CultureInfo(TextCatalog.ResolvedText22, true);
        // The date is parsed with a fixed culture taken from the catalog, so it does not depend on
        // the user's regional settings; text that cannot be parsed throws FormatException.
        DateTime targetDateTime = DateTime.Parse(targetDate, provider);

        // Expiry is strict: the license still holds at the exact target instant and fails once now
        // is later.
        if (now.CompareTo(targetDateTime) > 0)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC;
            return false;
        }

        m_Message = SyncServicesControl.Properties.Resources.IDS_MSG_VALID_LIC;
        return true;
    }

    private void SetLicenseType(String val)
    {
        if(val == TextCatalog.ResolvedText23)
        {
            m_LicenseType = LicenseType.demo;
        }
        else if(val == TextCatalog.ResolvedText24)
        {
            m_LicenseType = LicenseType.unlimited;
        }
        else if(val == TextCatalog.ResolvedText25)
        {
            m_LicenseType = LicenseType.timelimited;
        }
        else
        {
            m_LicenseType = LicenseType.unknown;
        }
    }

    private bool ParseDemoFile(string strDemoFile)
    {
        // DecryptString returns null on a decryption failure, and Convert.ToDateTime(null) gives
        // DateTime.MinValue, so such input reads as an already expired demo.
        String timeStamp = DecryptString(strDemoFile, TextCatalog.ResolvedText26, false);

        DateTime now = System.DateTime.Now;
        DateTime timeStampTime = System.Convert.ToDateTime(timeStamp);
        if (now.CompareTo(timeStampTime) > 0)
        {
            m_Message = SyncServicesControl.Properties.Resources.IDS_ERR_NO_LIC;
            return false;
        }

        // Only this success path sets m_isDemo, and Validate then arms the kill timer.
        m_isDemo = true;
        m_Message = SyncServicesControl.Properties.Resources.IDS_MSG_DEMO_LIC;
        return true;
    }

    private string FindApplicationInUninstall(String app)
    {
        String strRegKey = TextCatalog.ResolvedText27;
        RegistryKey lmSoftwareKey = Registry.LocalMachine.OpenSubKey(TextCatalog.ResolvedText28, false);
        // Returns null when the application's subkey is absent, which Validate reports as no
        // license at all.
        RegistryKey licenseKey = lmSoftwareKey.OpenSubKey(strRegKey + app);
        if (licenseKey == null)
        {
            return null;
        }

        return (String)licenseKey.GetValue(TextCatalog.ResolvedText29);
    }

    private bool SignApplication(string strApp, string val)
    {
        RegistryKey lmSoftwareKey = Registry.LocalMachine.OpenSubKey(TextCatalog.ResolvedText30, true);
        RegistryKey licenseKey = lmSoftwareKey.CreateSubKey(TextCatalog.ResolvedText31 + strApp);            

        //write value
        licenseKey.SetValue(TextCatalog.ResolvedText32, val);
        return true;
    }

    private String DetermineLicenseFile()
    {
        // configuration file path 
        System.Configuration.Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
    
        // configuration file apppath
        String configDir = System.IO.Path.GetDirectoryName(configFile.AppSettings.File);
        // The license file sits in the directory derived from the executable's configuration,
        // combined with a fixed file name from the catalog.
        return System.IO.Path.Combine(configDir, TextCatalog.ResolvedText33);
    }

    private static String DecryptString(string src, string keyString, bool bEncrypt)
    {
        byte[] salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        PasswordDeriveBytes key = new PasswordDeriveBytes(keyString, salt);

        Rijndael aes = Rijndael.Create();
        // PasswordDeriveBytes continues its output stream from call to call, so the key is the
        // first 32 derived bytes and the IV is the next 16; swapping these calls changes both.
        aes.Key = key.GetBytes(32);
        aes.IV = key.GetBytes(16);

        ICryptoTransform transform;
        if (!bEncrypt)
        {
            transform = aes.CreateDecryptor();
        }
        else
        {
            transform = aes.CreateEncryptor();
        }

        MemoryStream mStream = new MemoryStream();
        CryptoStream cStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write);

        // Encryption takes UTF-16 text and returns Base64, and decryption does the reverse, so the
        // two modes round-trip each other.
        byte[] bSrc;
        if (bEncrypt)
        {
            bSrc = Encoding.Unicode.GetBytes(src);
        }
        else
        {
            bSrc = Convert.FromBase64String(src);
        }

        try
        {
            cStream.Write(bSrc, 0, bSrc.Length);
            // Closing the CryptoStream flushes the final padded block into mStream, so the buffer
            // must be read only after this call. A padding or key error surfaces here and yields
            // null.
            cStream.Close();
            if (bEncrypt)
            {
                return Convert.ToBase64String(mStream.ToArray());
            }
            else
            {
                return Encoding.Unicode.GetString(mStream.ToArray());
            }
        }
        catch
        {
            return null;
        }
    }

    private static void KillOnTimerCallback(Object state)
    {
        if(state == null)
        {
            return;
        }

        // Kill ends the process at once, with no shutdown handlers or form closing events.
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
}
