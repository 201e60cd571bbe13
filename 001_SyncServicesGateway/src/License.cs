using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Security.Cryptography.Xml;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Timers;
using System.Collections.Specialized;
using System.Configuration;
using Microsoft.Win32;
using SyncServicesGateway.Properties;


namespace SyncServicesGateway
{


	/// <summary>
	///<c>License</c> class to represent a license.
	///You can save licensefiles in an application by creating a license instance.
	/// </summary>
	public class License
	{
		/// <summary>
		/// Field order and sizes must match the native extended version struct, since wProductType
		/// is read by offset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct OSVERSIONINFO
		{
			public uint dwOSVersionInfoSize;
			public uint dwMajorVersion;
			public uint dwMinorVersion;
			public uint dwBuildNumber;
			public uint dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public short wServicePackMajor;
			public short wServicePackMinor;
			public short wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		public enum LicenseType
		{
			unlimited = 0,
			timelimited = 1,
			demo = 2,
			unknown = 3
		}
		
		[DllImport("kernel32")]
		static extern bool GetVersionEx(ref OSVERSIONINFO osvi);

		private enum ProductType
		{
			VER_NT_WORKSTATION		= 0x0000001,
			VER_NT_DOMAIN_CONTROLLER= 0x0000002,
            VER_NT_SERVER           = 0x0000003
		}


		private string _strApplication;
		private string _strLicenseFilePath;

		private const string _strLicenseFileName = "SSGLicense.lic";
		private NameValueCollection _Keys;
		private bool _IsDemoVersion;
		private int _nDemoTimeoutMin;
		private bool _IsLocked;
		private System.Threading.Timer _timer = null;
		private LicenseType _LicenseType;
        private System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(AppCloseDelegate);
		private bool _IsValid;
		private string _strDescription;



		/// <summary>
		/// <value>Property <c>IsDemoVersion</c> represents if the license is a demo version</value>
		/// </summary>
		public bool IsDemoVersion
		{
			get 
			{
				return _IsDemoVersion;
			}
			set
			{
				_IsDemoVersion = value;
			}
		}

		/// <summary>
		/// <value>Property <c>Type</c> returns the type of the license.</value>
		/// </summary>
        public LicenseType Type
		{
			get 
			{
				return _LicenseType;
			}
		}

		/// <summary>
		/// <value>Property <c>Keys</c> returns all keys from the license.</value>
		/// </summary>
        public NameValueCollection Keys
 		{
			get
			{
				return _Keys;
			}
		}
		/// <summary>
		/// <value>Property <c>Description</c> returns the description string.</value>
		/// </summary>
        public String Description
		{
			get
			{
				return _strDescription;
			}
			set
			{
				_strDescription = value;
			}
		}
		/// <summary>
		/// <value>Property <c>IsLocked</c> represents the lock state of the application.
		/// if it is locked all components necessary for functionality should be blocked.
		///  This property is stored in a registry entry.</value>
		/// </summary>
        public Boolean IsLocked
		{
			get
			{
				return GetLock();
			}
			set
			{
				SetLock(value);
			}
		}
		
	
		/// <summary>
		/// <c>License</c> constructor
		/// </summary>
		/// <param name="strApplication">Name of your application. It must be the same name as a param of <keys>product</keys></param>
		/// <param name="nDemoTimeoutMin">Timeout in mins. For demo versions of the license the application is closed afer this timespan in minutes.</param>
        public License(string strApplication, int nDemoTimeoutMin)
		{
			_strApplication = strApplication;
			_strDescription = "";
			_LicenseType = LicenseType.unknown;
			_Keys = new NameValueCollection();
			_IsValid = false;
			_nDemoTimeoutMin = nDemoTimeoutMin;
			_IsLocked = false;
			// Created disarmed; only a valid registry demo license arms it. Passing this as state
			// lets AppCloseDelegate get past its null check.
			_timer = new System.Threading.Timer(timerDelegate,this,System.Threading.Timeout.Infinite,System.Threading.Timeout.Infinite);
		}
		
		/// <summary>
		/// <c>IsValid()</c>
		/// checks for a valid license in current application folder
		/// </summary>
		/// <returns>true if license is valid</returns>
		public bool IsValid()
		{
            // A license file, when present, decides alone; the registry demo license is never read
            // then, even if the file fails.
            _strLicenseFilePath = getLicenseFilePath();
			// check for license file 
			if (File.Exists(_strLicenseFilePath))
			{
                IsDemoVersion = false;
				_IsValid = IsValidLicenseFile(_strLicenseFilePath);				
				return _IsValid;
			}
			// check for registry entry demo license 
			string strRegValue = ReadLicenseFromRegistry(_strApplication);
            if (strRegValue == null)
            {
                _strDescription = Resources.IDS_ERR_NO_LIC;
                return false;
            }
            _IsValid = IsValidDemoLicense(strRegValue);			
			if(_IsValid)
			{
				// Minutes to milliseconds for a one-shot timer, e.g. 30 gives 1,800,000 ms; values
				// above 35791 overflow int.
				_timer.Change(_nDemoTimeoutMin * 60 * 1000 ,System.Threading.Timeout.Infinite);
			}
			return _IsValid;
		}
		/// <summary>
		/// <c>CopyAndCheckLicenseFile</c>
		/// to be used if a licensefile is not valid or not located in application folder
		/// when license file is valid it is copied to application folder where the application can find it
		/// </summary>
		/// <param name="strFile">absolut path to new license file</param>
		/// <returns>true if license is valid</returns>
		public bool CopyAndCheckLicenseFile(string strFile)
		{
			if (strFile == null)
				return false;

			_strDescription = "";
			_IsValid = false;
			if (!IsValidLicenseFile(strFile))
				return false;
            // _IsValid stays false after a copy; IsValid must be called again before Dump reports
            // the new license.
            _strLicenseFilePath = getLicenseFilePath();
			File.Copy(strFile,_strLicenseFilePath,true);
			return true;
		}
		/// <summary>
		/// <c>Dump()</c>
		/// returns all key/value pairs in a string
		/// </summary>
		/// <returns>string with key values</returns>
		public String Dump()
		{
			StringBuilder sb = new StringBuilder();
			// Invalid is checked first, so an invalid demo license reports as invalid.
			if (!_IsValid)
			{
				sb.Append("Invalid license");
			}
			else if (_IsDemoVersion)
			{
				sb.Append("Demolicense");
			}
			else
			{
				sb.AppendLine("License:");
				for (int i = 0; i < _Keys.Count; i++)
				{
					sb.AppendLine("   [" + _Keys.GetKey(i) + "]  " + _Keys.Get(i));
					
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// <c>IsServerOS()</c> 
		/// internally used to check server context for key parameter workstationonly
		/// </summary>
		/// <returns>true if OS is a server product</returns>                                                                                     
		public bool IsServerOS() 
		{

			OperatingSystem osInfo = Environment.OSVersion;

			OSVERSIONINFO info = new OSVERSIONINFO();
			// GetVersionEx reads this size to decide which struct layout to fill; wProductType
			// exists only in the extended one.
			info.dwOSVersionInfoSize = (uint)Marshal.SizeOf(info);

			// A failed call is treated as a workstation.
			if (GetVersionEx(ref info) == false)
				return false;

			// Only VER_NT_SERVER counts; a domain controller returns false.
			if (info.wProductType == (byte)ProductType.VER_NT_SERVER)
			{
				return true;
			} 
			else
			{
				return false;
			}
		}
		/// <summary>
		/// <c>SetLock()</c>
		/// writes the Lock value to HKLM\Software\Microsoft\Windows\<AppName> 
		/// </summary>
		/// <param name="fLockState">bool</param>
		private void	SetLock(bool fLockState) 
		{
			try
			{
				string strSubKey =	@"Microsoft\Windows\";
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software", true);

				// Key is created when missing; every exception is swallowed, so a failed write
				// leaves the lock unchanged without notice.
				regKey = regKey.OpenSubKey(strSubKey + _strApplication,true);
				if (regKey == null)
				{
					regKey = Registry.LocalMachine.CreateSubKey(strSubKey + _strApplication);
				}
				regKey.SetValue("Lock", fLockState);
	
			}
			catch (Exception) 
			{
			}

		}
		/// <summary>
		/// <c>GetLock() </c>
		/// Returns the Lock value for a subkey.
		/// true value is returned on any error case
		/// </summary>
		private bool	GetLock() 
		{
			try
			{
				string strSubKey =	@"Microsoft\Windows\";
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software", false);
	
				regKey = regKey.OpenSubKey(strSubKey + _strApplication);
				if(regKey == null)
				{
					// A missing key or Lock value counts as locked, and so does any exception
					// below.
					_IsLocked = true;
					return _IsLocked;
				}
				if (regKey.GetValue("Lock") == null)
				{
					_IsLocked = true;
					return _IsLocked;
				}
                // SetLock stores the bool as the string "True" or "False", which Convert.ToBoolean
                // reads back.
                return Convert.ToBoolean(regKey.GetValue("Lock"));

			}
			catch 
			{
				//if there is no License key present, return true!
			}
			return true;
		}
		/// <summary>
		/// <c>IsValidLicenseFile()</c> 
		/// </summary>
		/// <param name="strFile">Path to License file</param>
		/// <returns>true if license file is valid</returns>
		private bool IsValidLicenseFile(string strFile)
		{
			if(!File.Exists(strFile))
				return false;
			string strPublicKeyString = System.String.Empty;
			try
			{
				// The resource name is the default namespace plus the embedded file name; renaming
				// either breaks the lookup.
				StreamReader reader1 = new StreamReader(typeof(License).Assembly.GetManifestResourceStream("SyncServicesGateway.NORMEBEXPubKey.xml"));
				strPublicKeyString = reader1.ReadToEnd();
				reader1.Close();
			}
			catch(Exception) 
			{
				_strDescription = Resources.IDS_ERR_INVALID_LICFILE;
				return false;
			}

			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
			rsaKey.FromXmlString(strPublicKeyString);

			XmlDocument xmlDoc = new XmlDocument();
			// No resolver, so Load fetches no external DTDs or entities.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(strFile);
			SignedXml signedXml = new SignedXml(xmlDoc);
		
			// Find signature node and create signed xml object.
			try
			{
				// Only the first xmldsig Signature element is checked; with none, LoadXml gets
				// null and its exception lands in the catch below.
				XmlNode node = xmlDoc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
				signedXml.LoadXml((XmlElement)node);
			}
			catch
			{
				_strDescription = Resources.IDS_ERR_INVALID_LICFILE;
				return false;
			}
			// Later failures that set no text of their own, such as workstationonly, leave this
			// message.
			_strDescription = Resources.IDS_ERR_NO_LIC;
			// Verify the signature and return result.
			if (!signedXml.CheckSignature(rsaKey)) 
			{
				_strDescription = Resources.IDS_ERR_INVALID_LICFILE;
				return false;
			}
			// Only key elements with exactly two attributes count, first as name and second as
			// value, by position. Keys are cleared only if at least one key node exists, and a
			// repeated name makes Get return the values joined by commas.
			XmlNodeList lstAttributes = xmlDoc.DocumentElement.SelectNodes("keys/key");
			if (lstAttributes.Count > 0)
				_Keys.Clear();
			foreach (XmlNode k in lstAttributes)
			{
				if (k.Attributes.Count == 2)
				{
					string strKey = k.Attributes[0].Value;
					string strValue = k.Attributes[1].Value;
					_Keys.Add(strKey,strValue);
				}
			}
			SetType(_Keys.Get("type"));
			// The product key must be present and equal the application name passed to the
			// constructor.
			if (_Keys.Get("product").CompareTo(_strApplication) != 0)
			{
				_strDescription = Resources.IDS_ERR_INVALID_LICFILE;
				return false;
			}
			string strLicversion = _Keys.Get("version");
			// The version key is optional; when present it must be exactly "major.minor".
			if(strLicversion != null && ! _IsValidVersion(strLicversion))
			{
				_strDescription = Resources.IDS_ERR_LIC_UPDATE_REQUIRED;
				return false;
			}
			string strServerContext = _Keys.Get("workstationonly");
			if (strServerContext != null)
			{
				// The value must parse as "true" or "false", otherwise Convert.ToBoolean throws.
				if (Convert.ToBoolean(strServerContext) && IsServerOS())
				{
					return false;
				}
			}

			// check if demo,unlimited or time limited
			if (_LicenseType == LicenseType.unlimited)
			{
				_strDescription = Resources.IDS_MSG_VALID_LIC;
				return true;
			}
			if (_LicenseType == LicenseType.timelimited)
			{
				string strValue = _Keys["expires"];
				if (strValue == null)
					return false;
				return IsValidTimeLimit(strValue);
			}
			_strDescription = Resources.IDS_MSG_VALID_LIC;
			return true;

		}
		/// <summary>
		/// <c>_IsValidVersion()</c> 
		/// </summary>
		/// <param name="strLicversion"></param>
		/// <returns>true if license version fits to application version</returns>
		private bool _IsValidVersion(string strLicversion)
		{
			// The license version must be at least the entry assembly's major.minor. For an app at
			// 2.3, "2.3", "2.5" and "3.0" pass, "2.1" and "1.9" fail, and "2.3.1" fails on the
			// part count.
			string[] strValues = strLicversion.Split('.');
			if(strValues.Length != 2)
				return false;

			int nMajor = Convert.ToInt32(strValues[0]);
			int nMinor = Convert.ToInt32(strValues[1]);

			Version ver = Assembly.GetEntryAssembly().GetName().Version;
			if (nMajor < ver.Major)
				return false;
			if (nMajor == ver.Major && nMinor < ver.Minor)
				return false;
			return true;
		}
		/// <summary>
		/// <c>IsValidTimeLimit()()</c> 
		/// </summary>
		/// <param name="strtExpireDate"></param>
		/// <returns>true if enddate is later as now</returns>
		private bool IsValidTimeLimit(string strExpireDate)
		{
            DateTime now = DateTime.Now;
            // The expires value is read in German day.month.year order. A date without time parses
            // to midnight, so the license ends as that day begins.
            System.IFormatProvider format = new System.Globalization.CultureInfo("de-DE", true);
            DateTime expire = DateTime.Parse(strExpireDate, format);

			if (now.CompareTo(expire) > 0)
			{
				_strDescription = Resources.IDS_ERR_NO_LIC;
				return false;
			}
			_strDescription = Resources.IDS_MSG_VALID_LIC;
			return true;
		}
		/// <summary>
		/// <c>SetType()</c>
		/// </summary>
		/// <param name="strValue"></param>
		private void SetType(string strValue)
		{
			switch(strValue)
			{
				case "demo" :
					_LicenseType = LicenseType.demo;
					break;
				case "unlimited" :
					_LicenseType = LicenseType.unlimited;
					break;
				case "timelimited" :
					_LicenseType = LicenseType.timelimited;
					break;
				default:
					_LicenseType = LicenseType.unknown;
					break;
			}
		}
		/// <summary>
		/// <c>IsValidDemoLicense() </c>
		/// </summary>
		/// <param name="strValue">String retrieved from registry</param>
		/// <returns>true if license is validated</returns>
		private bool IsValidDemoLicense(string strValue)
		{
			string strExpiresDate =	Crypt(strValue,"<DEMO_LICENSE_PASSWORD>", false);
            DateTime now = DateTime.Now;
            // Unlike the file expiry, this uses the current culture. When Crypt returns null,
            // Convert.ToDateTime gives DateTime.MinValue, which counts as expired.
            DateTime expire = Convert.ToDateTime(strExpiresDate);

			if (now.CompareTo(expire) > 0)
			{
				_strDescription = Resources.IDS_ERR_NO_LIC;
				return false;
			}
			_IsDemoVersion = true;
			_strDescription = Resources.IDS_MSG_DEMO_LIC;
			return true;
		}
		/// <summary>
		/// <c>ReadLicenseFromRegistry()</c>
		/// Reads License value from HKLM\Software\Microsoft\Windows\<App Name>
		/// </summary>
		/// <param name="strApplication">Name of value</param>
		/// <returns>field value</returns>
		private string ReadLicenseFromRegistry(string strApplication)
		{
			string strSubKey =	@"Microsoft\Windows\";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software", false);

			regKey = regKey.OpenSubKey(strSubKey + strApplication);
			if(regKey == null)
				return null;
			// Missing value gives null; a value of another registry type makes the cast throw.
			return (string)regKey.GetValue("Value");
		}

		/// <summary>
		/// <c>CreateLicenseRegistry()</c>
		/// </summary>
		/// <param name="strApplication">Name of value</param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		private bool CreateLicenseRegistry(string strApplication, string strValue)
		{
			string strSubKey =	@"NORMEBEX\";
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software", true);
			RegistryKey subkey = regKey.CreateSubKey(strSubKey + strApplication);
			subkey.SetValue("License", strValue);
			return true;
		}

        private string getLicenseFilePath()
        {
            // The directory comes from the file attribute of the appSettings section in the exe
            // configuration.
            var path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.File;
            return Path.Combine(Path.GetDirectoryName(path), _strLicenseFileName);
        }


        /// <summary>
        /// Not interchangeable with the Crypt class, which uses Rfc2898DeriveBytes and ISO10126
        /// padding. A wrong password or bad padding returns null, but malformed base64 throws
        /// before the try.
        /// </summary>
        private static string Crypt(string s_Data, string s_Password, bool b_Encrypt)
        {
            byte[] salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // initialize Rijndael key and IV
            PasswordDeriveBytes password = new PasswordDeriveBytes(s_Password, salt);
            Rijndael rija = Rijndael.Create();
            rija.Key = password.GetBytes(32);
            rija.IV = password.GetBytes(16);
            // create crypto stream
            ICryptoTransform transform = (b_Encrypt) ? rija.CreateEncryptor() : rija.CreateDecryptor();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            // read and write either decrypted data or encrypted data
            byte[] byteData;
            if (b_Encrypt)
            {
                byteData = Encoding.Unicode.GetBytes(s_Data);
            }
            else
            {
                byteData = Convert.FromBase64String(s_Data);
            }
            try
            {
                cryptoStream.Write(byteData, 0, byteData.Length);
                cryptoStream.Close();
                if (b_Encrypt)
                {
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
                else
                {
                    return Encoding.Unicode.GetString(memoryStream.ToArray());
                }
            }
            catch
            {
                return null;
            }
        }

		/// <summary>
		/// <c>AppCloseDelegate()</c>
		/// function will be called by timer to gracefully close the application
		/// </summary>
        private static void AppCloseDelegate(object stateInfo)
        {
            if (stateInfo == null)
                return;
            // Kill ends the process at once; no finally blocks or shutdown code run.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
        
	}
}
