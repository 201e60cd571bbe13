/*
 * Reads one patient from a semicolon-separated text file into a PatientData. It normalizes the
 * birth date to dd.MM.yyyy, fills fields a row lacks with defaults, and by default deletes the
 * file afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace PMSConnector.Server
{
    class InputFile
    {
        public InputFile() {}
		
		/// <summary>
        /// Parse patient data from csv input file
		/// </summary>
		/// <param name="inputFile"></param>
		/// <returns></returns>
        public static PatientData Parse(string inputFile, Encoding fileEncoding, bool insertSpaceBeforeCardId = false, bool deleteAfterRead = true, string birthdayDatePattern = "dd.MM.yyyy")
        {
            if (String.IsNullOrEmpty(inputFile)) return null;
            if (!File.Exists(inputFile)) return null;

            // Create PatientData Object
            PatientData localPatientData = new PatientData();
            // Set before the loop so that an empty file still yields a non-null card index; the
            // other fields then stay null.
            localPatientData.ExtCardIndex = string.Empty;


            // Read values from patientenaustaeusch.csv
            foreach (string row in File.ReadAllLines(inputFile, fileEncoding))
            {
                var patientInformation = row.Split(';');

                // A row with fewer than three fields aborts the whole parse, and the file is left
                // in place because the delete below is never reached.
                if (patientInformation.Length < 3) return null;

                // Nachname
                localPatientData.Name = patientInformation[0];
                // Vorname
                localPatientData.FirstName = patientInformation[1];
                // Geburtsdatum
                localPatientData.DateOfBirth = GetValidDate(patientInformation[2], birthdayDatePattern);

                // Fields map by position: 0 name, 1 first name, 2 birth date, 3 card id, 4
                // dentist, 5 sex. Every row overwrites them, so in a file with several rows the
                // last row wins.
                if (patientInformation.Length >= 6)
                {
                    localPatientData.Sex = patientInformation[5];
                }
                else
                {
                    localPatientData.Sex = "?";
                }

                if (patientInformation.Length >= 5)
                {
                    localPatientData.PermanentDentist = patientInformation[4];
                }
                else
                {
                    localPatientData.PermanentDentist = "";
                }

                if (patientInformation.Length >= 4)
                {
                    // The {0,5} format right-aligns the id to five characters: "123" becomes "
                    // 123", while ids of five or more characters stay unchanged.
                    if (insertSpaceBeforeCardId)
                        localPatientData.ExtCardIndex = String.Format("{0,5}", patientInformation[3]);
                    else
                        localPatientData.ExtCardIndex = patientInformation[3];
                }
                else
                {
                    localPatientData.ExtCardIndex = "";
                }





            }

			// Delete file to standardize behaviour between csv-file and .xml / .txt

            if (deleteAfterRead)
                File.Delete(inputFile);

            return localPatientData;
        }

        public static string GetValidDate(string input, string birthdayDatePattern)
        {
            // Parsed with the invariant culture, so with pattern "yyyyMMdd" the input "19800115"
            // becomes "15.01.1980"; anything not matching the pattern exactly returns an empty
            // string.
            if (DateTime.TryParseExact(input, birthdayDatePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var birthday))
                return birthday.ToString("dd.MM.yyyy");

            return string.Empty;
        }
	}
}
