/*
 * Edits an INI file named sifiledb.ini in the directory of the executable path read from app
 * settings. Init reads the inbound station file name, which FromStation exposes.
 * AddCommunicationPartner claims an OffManName slot in [OfficeManagement] and writes the matching
 * ToStation section and a section of flags for the partner. RemoveCommunicationPartner finds the
 * slot by partner name and clears those same places. Each method opens the file afresh and catches
 * every exception, reporting it through the shared Reporter instead of rethrowing, so callers
 * learn of failures only from the log.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;

using Common.NET;

namespace SyncServicesGateway
{
    public class SidexisXG
    {
        private String sidexisPath;
        private String sidexisIniPath;
        private Common.NET.Reporter reporter;

        /// <summary>
        /// Empty string until Init reads a non-empty FromStation0 value; FromStation returns it
        /// unchanged, so reading it before Init yields empty.
        /// </summary>
        private String receiver;

        public string FromStation 
        { 
            get
            {
                return receiver;
            }
        }

        public SidexisXG()
        {
            this.reporter = Common.NET.Reporter.getInstance();
            this.sidexisPath = System.Configuration.ConfigurationManager.AppSettings.Get("Sidexis");
            // If the setting is missing, GetDirectoryName(null) returns null, and the later
            // Path.Combine calls throw ArgumentNullException, which each method's catch then
            // reports.
            this.sidexisIniPath = Path.GetDirectoryName(this.sidexisPath);
            this.receiver = "";
        }

        public void Init()
        {
            try
            {
                Common.NET.IniFile sifiledb_ini = new Common.NET.IniFile(Path.Combine(this.sidexisIniPath, "sifiledb.ini"));
                this.receiver = sifiledb_ini.IniReadValue("FromStation0", "File");
                // An empty value is logged as an error but still stored, and the diagnose line
                // below runs either way.
                if (this.receiver.Length == 0)
                {
                    this.reporter.Error("Invalid Sidexis configuration. Missing FrromStation0.");
                }
                this.reporter.Diagnose("SIDEXIS: " + this.sidexisIniPath + " FromStation0: " + this.receiver);
            }
            catch(Exception ex)
            {
                this.reporter.Exception("Cannot init SIDEXIS XG control proxy.", ex);
            }
        }

        public void AddCommunicationPartner(string strName, string strMailslot) 
        {
            try
            {
                this.reporter.Diagnose("Adding Sidexis partner: " + strName + " Slot: " + strMailslot);

                Common.NET.IniFile sifiledb_ini = new Common.NET.IniFile(Path.Combine(this.sidexisIniPath, "sifiledb.ini"));
                List<String> keys = sifiledb_ini.IniGetKeys("OfficeManagement");
                // A missing section only produces a warning; the writes below create the keys.
                if (0 == keys.Count)
                {
                    this.reporter.Warning("No OfficeManagement configuration found! Will be added now...");
                }

                String strKey;
                Int32 nextNum = 0;

                /// List all OffMan entries
                List<String> alist;
                // Matches by substring, so any key containing OffManName counts, numbered or not.
                alist = keys.FindAll(
                       delegate(String s)
                       { if (s.Contains("OffManName")) { return true; } return false; }
                );
                /// Find the first, not used OffManXX entry.
                foreach (String key in alist)
                {
                    // nextNum counts the keys visited; if no empty slot is found, it ends equal to
                    // the number of matching keys.
                    nextNum++;

                    if (sifiledb_ini.IniReadValue("OfficeManagement", key).Length == 0)
                    {
                        /// Found... so use this number of an already exitsig entry.
                        String number = key.Replace("OffManName", "");
                        // For an empty plain OffManName key, nextNum drops to 0 when it is the
                        // first key visited, so the code below picks OffManName and 1; otherwise
                        // nextNum steps back one. An empty numbered key such as OffManName3 sets
                        // nextNum to 2, so the increment below yields 3 again.
                        if (number.Length == 0)
                        {
                            if (nextNum == 1)
                            {
                                nextNum = 0;
                            }
                            else
                            {
                                nextNum--;
                            }
                        }
                        else
                        {
                            nextNum = Convert.ToInt32(number) - 1;
                        }
                        break;
                    }
                }
                /* Found no OffManName entry */
                if (nextNum == 0)
                {
                    strKey = "OffManName";
                    nextNum = 1;
                }
                else
                {
                    nextNum++;
                    strKey = "OffManName" + nextNum.ToString();
                }
                this.reporter.Diagnose(String.Format("New partner: ToStation{0}, {1}={2}", nextNum, strKey, strName));

                /// Write needed ini values
                sifiledb_ini.IniWriteValue("OfficeManagement", strKey, strName);
                // Plain OffManName always pairs with ToStation1, and OffManNameN with ToStationN;
                // RemoveCommunicationPartner relies on this mapping to find the station section.
                sifiledb_ini.IniWriteValue("OfficeManagement", "OffManConnected", "1");
                sifiledb_ini.IniWriteValue("ToStation" + nextNum.ToString(), "File", strMailslot);
                sifiledb_ini.IniWriteValue(strName, "MakesMoney", "1");
                sifiledb_ini.IniWriteValue(strName, "HasPatient", "1");
                sifiledb_ini.IniWriteValue(strName, "Analyst", "1");
                sifiledb_ini.IniWriteValue(strName, "SuffixXI", "jpg");
                sifiledb_ini.IniWriteValue(strName, "SuffixXP", "jpg");
                sifiledb_ini.IniWriteValue(strName, "SuffixXC", "jpg");
                sifiledb_ini.IniWriteValue(strName, "SuffixXS", "jpg");
                sifiledb_ini.IniWriteValue(strName, "SuffixV", "jpg");
                sifiledb_ini.IniWriteValue(strName, "AutoMailNew", "1");
                sifiledb_ini.IniWriteValue(strName, "AutoMailState", "1");
                sifiledb_ini.IniWriteValue(strName, "UseAlsoManualID", "0");
                sifiledb_ini.IniWriteValue(strName, "PatientInFilename", "0");
                sifiledb_ini.IniWriteValue(strName, "ReceiveVolume", "0");
                sifiledb_ini.IniWriteValue(strName, "DICOMDIR", "0");
                sifiledb_ini.IniWriteValue(strName, "ExternalManufacturer", "0");
                sifiledb_ini.IniWriteValue("Location", "Net", "1");

            }
            catch(Exception ex)
            {
                this.reporter.Exception("Cannot add communication partner.", ex);
            }
        }

        public void RemoveCommunicationPartner(string strName) 
        {
            String strKey;

            try
            {
                this.reporter.Diagnose("Removing Sidexis partner: " + strName);

                Common.NET.IniFile sifiledb_ini = new Common.NET.IniFile(Path.Combine(this.sidexisIniPath, "sifiledb.ini"));

                List<String> entries = sifiledb_ini.iniGetKeysAndValues("OfficeManagement");

                if (0 == entries.Count)
                {
                    this.reporter.Warning("No OfficeManagement configuration found!");
                    return;
                }

                strKey = "";
                /// Find the our OffManXX entry
                entries.ForEach(delegate(String entry)
                {
                    // An entry matches when it ends with '=' plus the name. ForEach visits every
                    // entry, so when several match, the key of the last one is used.
                    if (entry.EndsWith("=" + strName))
                    {
                        strKey = entry.Split('=')[0];
                    }
                });
                /// Found no OffManName entry with strName
                if (strKey.Length == 0) return;

                String strNumber = strKey.Replace("OffManName", "");
                // Plain OffManName maps to station 1, mirroring AddCommunicationPartner. A numeric
                // suffix is reparsed, so OffManName02 gives ToStation2; a non-numeric suffix
                // throws FormatException, which the catch below reports.
                if (strNumber.CompareTo("") == 0)
                {
                    strNumber = "1";
                }
                else
                {
                    strNumber = Convert.ToInt32(strNumber).ToString();
                }
                /// Remove entries
                /// 1) Remove entry in Offmanagemnet section
                sifiledb_ini.IniWriteValue("Officemanagement", strKey, "");
                /// 2) Remove ToStation Entry
                sifiledb_ini.IniWriteValue("ToStation" + strNumber, null, null);
                /// 3) Remove all grants
                sifiledb_ini.IniWriteValue(strName, null, null);
            }
            catch (Exception ex)
            {
                this.reporter.Exception("Cannot remove communication partner.", ex);
            }
        }
    }
}
