using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Common.NET;
using NGDBMANLib;

namespace SyncServicesGateway
{
    /// <summary>
    /// Reads the imaging database through NGDBMANLib and appends its patients (N records) and,
    /// with SaveImageData, their images (M records, image file copied beside the mailslot) to
    /// the mailslot given to Init.
    /// </summary>
    public class SidexisDatabaseReader : SidexisDatabaseReaderBase
    {
        private readonly string databaseFile;
        private NGDBManClass database;

        public SidexisDatabaseReader(string databaseFile)
        {
            this.databaseFile = databaseFile;
            this.reporter = Reporter.getInstance();
        }

        public override bool HasDatabaseSupport()
        {
            return !string.IsNullOrEmpty(databaseFile) && File.Exists(databaseFile);
        }

        public override bool Init(string targetMailsSlot, bool getDetails, TextBox status)
        {
            TargetMailslot = targetMailsSlot;
            // Copied image files go into the mailslot's own folder.
            TargetFolder = Path.GetDirectoryName(targetMailsSlot);
            database = new NGDBManClass();
            // Without a database file, Open is never called. Version is set only after a
            // successful open.
            if (!HasDatabaseSupport() || !database.Open(databaseFile))
                return false;
            Version = database.Version;
            return true;
        }

        public override void Exit()
        {
            // Calling Exit before Init does nothing.
            database?.Close();
        }

        public override XElement GetPatients(int start, int count, int sort, ref int maxNumItems)
        {
            return XElement.Parse(database.GetPatients(start, count, ref maxNumItems));
        }

        public override XElement GetImages(string patientID, int start, int count, int sort, ref int numItems)
        {
            return XElement.Parse(database.GetImages(patientID, start, count, ref numItems));
        }

        public override long GetImageCount(XElement patientlist, TextBox status)
        {
            long count = 0;
            foreach (XElement patient in patientlist.Elements("Patient"))
            {
                int numItems = 0;
                // Only numItems is used; the parsed image list is discarded.
                GetImages(patient.Attribute("IntID").Value, 0, 0, 0, ref numItems);
                count += numItems;
            }
            return count;
        }

        public override bool DoesSerialMatchLicenseSerials(string licenseSerialNumbers)
        {
            // Serials must match exactly. "A;B" matches B, but "A; B" does not, because nothing is
            // trimmed.
            return licenseSerialNumbers.Split(';').Contains(database.SerialNumber);
        }

        public override bool CopyToSlidaFolder(ProgressBar progressBar, TextBox status, string csvFileName = null)
        {
            try
            {
                int maxNumItems = 0;
                XElement patients = GetPatients(0, int.MaxValue, 0, ref maxNumItems);
                MaxPatientItems = maxNumItems;
                SLIDAFile slidaFile = new SLIDAFile { FileName = TargetMailslot };
                List<XElement> written = new List<XElement>();
                foreach (XElement patient in patients.Elements("Patient"))
                {
                    int numItems = 0;
                    List<XElement> images = GetImages(patient.Attribute("IntID").Value, 0, int.MaxValue, 0, ref numItems)
                        .Elements("Image").Where(IsInsideDates).ToList();
                    // A patient with no image inside the dates gets no N record and is not counted
                    // as read.
                    if (images.Count == 0)
                        continue;
                    slidaFile.InsertNToken(patient);
                    written.Add(patient);
                    // N records are written even when image data is not saved.
                    if (!SaveImageData)
                        continue;
                    foreach (XElement image in images.Where(slidaFile.HasValidType))
                    {
                        // The file is in place before its record, so a receiver never sees a record
                        // whose file is missing.
                        string sourceFile = image.Attribute("File").Value;
                        // The target is named by the image's IntID with the source extension:
                        // IntID 42 with "x.dcm" gives "42.dcm". An existing file is overwritten.
                        string fileName = image.Attribute("IntID").Value + Path.GetExtension(sourceFile);
                        File.Copy(sourceFile, Path.Combine(TargetFolder, fileName), true);
                        slidaFile.InsertMToken(patient, image, fileName);
                    }
                }
                reporter.Information("Database reader: " + written.Count + " of " + maxNumItems + " patients read.");
                if (csvFileName != null)
                    ExportCsv(written, csvFileName);
                return true;
            }
            catch (Exception exc)
            {
                reporter.Exception("Database reader failed.", exc);
                return false;
            }
        }

        /// <summary>
        /// The bounds are in SidexisDateTimeFormat or a leading part of it (e.g. yyyyMMdd); an
        /// empty bound does not limit.
        /// </summary>
        private bool IsInsideDates(XElement image)
        {
            string created = (string)image.Attribute("CreationTime") ?? "";
            // Ordinal comparison orders fixed-width digit timestamps by time. Bounds are
            // exclusive. "20200101093000" is newer than the bound "20200101", because a longer
            // string with the same prefix sorts later. A missing CreationTime gives "", which no
            // newer-than bound admits.
            return (string.IsNullOrEmpty(DateOfItems2IncludeNewerThan) || string.CompareOrdinal(created, DateOfItems2IncludeNewerThan) > 0)
                && (string.IsNullOrEmpty(DateOfItems2IncludeOlderThan) || string.CompareOrdinal(created, DateOfItems2IncludeOlderThan) < 0);
        }
    }
}
