/*
 * Console entry point that reads named command-line switches through Arguments, requires pmstype,
 * data and pmsconnectorfile, and for the EVIDENT type turns a comma-separated patient string into
 * one semicolon-separated record written to the connector file. Every error path prints a message
 * and waits for a key before the process ends.
 */
using System;

namespace PMSProxy
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Zu wenige Parameter
                ShowUsage();
                WaitForUserInput();
                return;
            }
            
            // Lookups of an absent switch return null, which the three checks below rely on;
            // StringDictionary stores keys lower-cased, so -PmsType and -pmstype are the same
            // switch.
            Arguments arg = new Arguments(args);
            // The flag lets all three checks run before returning, so every missing switch is
            // reported in one run.
            bool allParamsGiven = true;
            string pmsType = String.Empty;
            string data = String.Empty;
            string pmsConnectorFile = String.Empty;

            if (arg["pmstype"] != null)
            {
                pmsType = arg["pmstype"];
            }
            else
            {
                System.Console.WriteLine("Error: missing parameter -pmstype. Please adjust commandline");
                allParamsGiven = false;
            }
            if (arg["data"] != null)
            {
                data = arg["data"];
            }
            else
            {
                System.Console.WriteLine("Error: missing parameter -data. Please adjust commandline");
                allParamsGiven = false;
            }
            if (arg["pmsconnectorfile"] != null)
            {
                pmsConnectorFile = arg["pmsconnectorfile"];
            }
            else
            {
                System.Console.WriteLine("Error: missing parameter -pmsconnectorfile. Please adjust commandline");
                allParamsGiven = false;
            }

            if (!allParamsGiven)
            {
                System.Console.WriteLine("Please adjust commandline and start again.");
                WaitForUserInput();
                return;
            }

            // Upper-casing makes any spelling such as evident or Evident select this branch.
            if (pmsType.ToUpper() == "EVIDENT")
            {
                System.Console.WriteLine("EVIDENT");
                ProcessEvidentData(data, pmsConnectorFile);
            }
            else
            {
                System.Console.WriteLine("Unsupported pmstype.");
                WaitForUserInput();
                return;
            }
        }

        static void ShowUsage()
        {
            System.Console.WriteLine("SidexisSyncServices PMSProxy");
            System.Console.WriteLine("Usage:");
            System.Console.WriteLine("PMSProxy.exe -pmstype={used pms} -data=\"{data delivered from pms}\" -pmsconnectorfile={path to PMSConnector input file}");
        }

        static void WaitForUserInput()
        {
            System.Console.WriteLine();
            System.Console.WriteLine("Press any key to continue.");
            System.Console.ReadKey();
        }

        /// <summary>
        /// Example: data "PatID=123,Doe|John|19800101|W" splits into "PatID=123" and
        /// "Doe|John|19800101|W", giving patID 123 and the record "Doe;John;19800101;123;;F".
        /// </summary>
        static void ProcessEvidentData(string data, string pmsConnectorFile)
        {
            try
            {
                char[] seperator = {','};
                string[] dataParts = data.Split(seperator);

                string patID = String.Empty;
                string patSex = String.Empty;

                // Only the comma count is checked here; a first part without '=' or fewer than
                // three '|' fields throws an index exception that the catch below reports.
                if (dataParts.Length < 2)
                {
                    System.Console.WriteLine("Invalid Evident patient data received");
                    WaitForUserInput();
                    return;
                }
                // Get the PatID from the first part.
                patID = dataParts[0].Split('=')[1];
                // Get patient data from the second part
                string[] patData = dataParts[1].Split('|');

                string patLastname = patData[0];
                string patFirstname = patData[1];
                string patBirthdate = patData[2];
                // Evident call optionally additonal field for the patient sex. So sent it, if provided
                if (patData.Length > 3)
                {
                    // Without a fourth field patSex stays empty, so the record ends in ";;"
                    // followed by nothing.
                    patSex = MapEvidentPatientSex(patData[3]);
                }

                // Write patient data in a file pmsConnectorFile, which will be read by the PMSConnector.
                string patDataForPMSConnector = patLastname + ";" + patFirstname + ";" + patBirthdate + ";" + patID + ";;" + patSex;
                AppenddataToPMSConnector(patDataForPMSConnector, pmsConnectorFile);
            }
            catch (Exception ex)
            {
                // Any exception from parsing or writing is printed in full instead of ending the
                // process with an unhandled error.
                System.Console.WriteLine(ex);
                WaitForUserInput();
            }
        }

        /// <summary>
        /// Comparison ignores case; only M and W are recognised, W becomes F, and every other
        /// value, including an empty one, becomes "?".
        /// </summary>
        static string MapEvidentPatientSex(string evidentSex)
        {
            if (evidentSex.ToUpper() == "M")
                return "M";
            if (evidentSex.ToUpper() == "W")
                return "F";
            return "?";
        }

        /// <summary>
        /// The file is created empty when absent so the lock check has a file to test.
        /// </summary>
        static void AppenddataToPMSConnector(string content, string pmsConnectorFile)
        {
            if (!System.IO.File.Exists(pmsConnectorFile))
                System.IO.File.Create(pmsConnectorFile).Close();

            // The write happens only if the lock check, given a 5000 ms limit, returns false.
            if (!Common.NET.Util.FileIsLocked(pmsConnectorFile, 5000)) // 5000 ms timeout
            {
                // append is false, so the file is replaced and holds only the newest record.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(pmsConnectorFile, false))
                {
                    sw.WriteLine(content);
                }
            }
            else
            {
                // When the file stays locked nothing is written and the record is lost for this
                // run.
                System.Console.WriteLine("Input file locked, try again...");
                WaitForUserInput();
                return;
            }
        }
    }
}
