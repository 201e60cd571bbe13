using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using SyncServicesGateway;

namespace Tests.SyncServicesGateway
{
    /// <summary>Folders, mailslots and gateways for the tests, made with the program's own SLIDAFile.</summary>
    internal static class Slida
    {
        public static string NewFolder(params string[] parts)
        {
            // Each call gets its own GUID-named root under the temp folder, so tests never share
            // folders, and the parts are nested below that root.
            string dir = Path.Combine(Path.GetTempPath(), "ssg_" + Guid.NewGuid().ToString("N"), Path.Combine(parts));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static XElement Patient(string card, string dentist = "") => new XElement("Patient",
            new XAttribute("Lastname", "Doe"), new XAttribute("Firstname", "Jane"), new XAttribute("DateOfBirth", "19800315"),
            new XAttribute("CardIndexNo", card), new XAttribute("PermanentDentist", dentist));

        public static void N(string mailslot, string card, string dentist = "") =>
            new SLIDAFile { FileName = mailslot }.InsertNToken(Patient(card, dentist));

        public static void M(string mailslot, string card, string file, string dentist = "") =>
            new SLIDAFile { FileName = mailslot }.InsertMToken(Patient(card, dentist),
                new XElement("Image", new XAttribute("IntID", "7"), new XAttribute("Type", "XP"), new XAttribute("CreationTime", "20240131154500")), file);

        /// <summary>Each record as its type letter followed by its fields, indexed as the gateways index them.</summary>
        public static List<string[]> Records(string mailslot)
        {
            List<string[]> records = new List<string[]>();
            byte[] b = File.Exists(mailslot) ? File.ReadAllBytes(mailslot) : new byte[0];
            // A record starts with a two-byte length, read in the machine's byte order, that
            // counts the whole record. Example: type N plus fields "a\0b" gives 2 + 1 + 3 = 6, and
            // the next record starts 6 bytes later.
            for (int i = 0; i < b.Length; i += BitConverter.ToUInt16(b, i))
                records.Add(((char)b[i + 2] + Encoding.GetEncoding(28591).GetString(b, i + 3, BitConverter.ToUInt16(b, i) - 3)).Split('\0'));
            return records;
        }

        /// <summary>A gateway as the program holds it: ImageFilter comes from the licence.</summary>
        public static T Gateway<T>(string name, string source, string target) where T : Gateway, new() =>
            new T { Name = name, SourceFolder = source, TargetFolder = target, ImageFilter = "ALL",
                    FilterDentist = "", FilterCardNoMatch = "", FilterCardNoGreaterThan = "", FilterCardNoLessThan = "" };

        /// <summary>Runs the action while a timer closes the first modal dialog it sees, after handing it to onDialog.</summary>
        public static void WithDialog(Action<Form> onDialog, Action action)
        {
            // A WinForms timer ticks on the UI thread's message loop, so it still fires while a
            // modal dialog inside the action runs its own loop.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                Form shown = null;
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                        if (f.Modal && shown == null)
                        {
                            shown = f;
                            onDialog(f);
                            // A result already set by onDialog is kept; otherwise the dialog
                            // closes as OK.
                            f.DialogResult = f.DialogResult == DialogResult.None ? DialogResult.OK : f.DialogResult;
                            f.Close();
                            break;
                        }
                };
                timer.Start();
                action();
                // Fails the test if no modal dialog appeared during the action.
                Xunit.Assert.NotNull(shown);
            }
        }
    }
}
