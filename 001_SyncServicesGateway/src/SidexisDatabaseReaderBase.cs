/*
 * Sets out an abstract reader that lists patients and images as XML elements, counts images and
 * copies data into a SLIDA folder, leaving those steps to derived types. Derived readers fill the
 * version, patient limit and size estimate through protected setters, while callers set paths,
 * limits and date filters. The shared helpers do three jobs: move or delete files on worker
 * threads, write patient lists as CSV, and pack bytes and 16-bit words into 32-bit integers and
 * split them again.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using SyncServicesGateway.Data;

using Common.NET;
using CsvHelper;

using NGDBMANLib;


namespace SyncServicesGateway
{
    public abstract class SidexisDatabaseReaderBase
    {
        public enum FilterCondition { GREATER_THAN, LESS_THAN }

        protected Reporter reporter;

        private int     limitPatientReadCount;

        private string  version;
        
        private int     maxPatientItems;

        private Int64   maxImageCount;

        private string  tempFolder;

        private string  targetFolder;

        private string  targetMailslot;

        private bool    saveImageData;

        private string  dateOfItems2IncludeNewerThan;

        private string  dateOfItems2IncludeOlderThan;

        private Int64 sizeEstimation;

        /// <summary>
        /// Selects one of the two FilterCondition values; it starts as GREATER_THAN, the enum's
        /// default.
        /// </summary>
        private FilterCondition dateOfLastObjectFilterCondition;


        public const Byte NGDBMAN_COND_EQUAL = 0;
        public const Byte NGDBMAN_COND_NOT = 7;
        public const Byte NGDBMAN_COND_EQUAL_OR_GREATER = 2;
        public const Byte NGDBMAN_COND_GREATER = 3;
        public const Byte NGDBMAN_COND_EQUAL_OR_LESS = 4;
        public const Byte NGDBMAN_COND_LESS = 5;
        public const Byte NGDBMAN_COND_LIKE = 16;
        public const Byte NGDBMAN_COND_NOTHING = 1;
        public const Byte NGDBMAN_COND_ALL = 6;

        /// <summary>
        /// Fourteen digits of year, month, day, hour, minute and second, with no separators.
        /// </summary>
        protected string SidexisDateTimeFormat = "yyyyMMddHHmmss";

        public int LimitPatientReadCount { get { return limitPatientReadCount;  } set { limitPatientReadCount = value; } }

        /// <summary>
        /// Version, MaxPatientItems and SizeEstimation have protected setters, so only derived
        /// readers assign them.
        /// </summary>
        public string Version { get { return version;  } protected set { version = value; } }

        public int MaxPatientItems { get { return maxPatientItems;  } protected set { maxPatientItems = value; } }

        public Int64 MaxImageCount { get { return maxImageCount;  } set { maxImageCount = value; } }

        public string TempFolder { get { return tempFolder;  } set { tempFolder = value; } }

        public string TargetFolder { get { return targetFolder;  } set { targetFolder = value; } }

        public string TargetMailslot { get { return targetMailslot;  } set { targetMailslot = value; } }

        public bool SaveImageData { get { return saveImageData;  } set { saveImageData = value; } }

        public string DateOfItems2IncludeNewerThan { get { return dateOfItems2IncludeNewerThan;  } set { dateOfItems2IncludeNewerThan = value; } }

        public string DateOfItems2IncludeOlderThan { get { return dateOfItems2IncludeOlderThan;  } set { dateOfItems2IncludeOlderThan = value; } }

        public Int64 SizeEstimation { get { return sizeEstimation;  } protected set { sizeEstimation = value; } }

        public FilterCondition DateOfLastObjectFilterCondition { get { return dateOfLastObjectFilterCondition;  } set { dateOfLastObjectFilterCondition = value; } }

        /// <summary>
        /// Does not assign reporter, so a derived reader must set it before ExportCsv runs, because
        /// ExportCsv calls reporter.Diagnose first.
        /// </summary>
        protected SidexisDatabaseReaderBase()
        {
        }

        public abstract bool Init(string targetMailsSlot, bool getDetails, TextBox status);

        public abstract void Exit();

        public abstract bool HasDatabaseSupport();


        #region Startup SLIDA reading code

        public abstract bool CopyToSlidaFolder(ProgressBar progressBar, TextBox status, string csvFileName=null);

        /// <summary>
        /// Takes object so it fits a thread or thread-pool callback, then casts it to TaskInfo. An
        /// empty TargetFile deletes the source. Otherwise an existing target is deleted first,
        /// because File.Move fails when the destination already exists.
        /// </summary>
        protected void FileMoverThreadProc(object statInfo)
        {
            TaskInfo task = (TaskInfo)statInfo;
            if (task.TargetFile.Length == 0)
            {
                File.Delete(task.SourceFile);
            }
            else
            {
                if (File.Exists(task.TargetFile))
                {
                    File.Delete(task.TargetFile);
                }
                File.Move(task.SourceFile, task.TargetFile);
            }
        }

        #endregion


        #region Utility methods

        /// <summary>
        /// Opens the file in append or overwrite mode as doAppend says and writes UTF-8. When
        /// appending to a file that already has rows, pass doWriteHeader as false, or a second
        /// header row lands in the middle of the data.
        /// </summary>
        protected void ExportCsv(IEnumerable<XElement> patientList, string csvExportPath, bool doAppend = false, bool doWriteHeader = true)
        {
            this.reporter.Diagnose("Export patient list to " + csvExportPath);
            using (var streamWriter = new StreamWriter(csvExportPath, doAppend, System.Text.Encoding.UTF8))
            using (var csvWriter = new CsvWriter(streamWriter, System.Globalization.CultureInfo.CurrentCulture, false))
            {
                if (doWriteHeader)
                {
                    // The header comes from SlidaUpdateDto's members, so it lines up with the
                    // records written below.
                    csvWriter.WriteHeader<SlidaUpdateDto>();
                    csvWriter.NextRecord();
                }
                foreach (var patient in patientList)
                {
                    csvWriter.WriteRecord(CreateSlidaUpdateElement(patient));
                    csvWriter.NextRecord();
                }
            }
        }

        /// <summary>
        /// Lastname and Firstname must be present, since their Value is read without a check;
        /// DateOfBirth and CardIndexNo are optional. Each New field starts as a copy of its
        /// matching original.
        /// </summary>
        private SlidaUpdateDto CreateSlidaUpdateElement(XElement patient)
        {
            var dbItem = new SlidaUpdateDto();
            dbItem.Name = patient.Attribute("Lastname").Value;
            dbItem.NewName = dbItem.Name;
            dbItem.FirstName = patient.Attribute("Firstname").Value;
            dbItem.NewFirstName = dbItem.FirstName;
            if (patient.Attribute("DateOfBirth") != null)
            {
                var birthday = patient.Attribute("DateOfBirth").Value;
                // Either of the two listed values leaves both birth-date fields unset. Any other
                // yyyyMMdd string is reordered through substring offsets 6, 4 and 0 into
                // dd.MM.yyyy, and a string shorter than eight characters makes Substring throw.
                if (birthday != "00010101" && birthday != "18800101")
                {
                    dbItem.DateOfBirth = birthday.Substring(6, 2) + "." + birthday.Substring(4, 2) + "." + birthday.Substring(0, 4);
                    dbItem.NewDateOfBirth = dbItem.DateOfBirth;
                }
            }
            if (patient.Attribute("CardIndexNo") != null)
            {
                dbItem.ExternalCardId = patient.Attribute("CardIndexNo").Value;
                dbItem.NewExternalCardId = dbItem.ExternalCardId;
            }

            return dbItem;
        }

        #endregion


        /// <summary>
        /// Packs four bytes into one int with a as the lowest byte. For example, 0x01, 0x02, 0x03
        /// and 0x04 give the words 0x0201 and 0x0403, and then 0x04030201.
        /// </summary>
        protected static int Makefiltercondition(byte a, byte b, byte c, byte d)
        {
            return MakeInt(MakeUShort(a, b), MakeUShort(c, d));
        }

        protected static ushort MakeUShort(byte low, byte high)
        {
            return (ushort)(low | (high << 8));
        }

        /// <summary>
        /// A high word of 0x8000 or more sets the sign bit, so the result is negative.
        /// </summary>
        protected static int MakeInt(ushort low, ushort high)
        {
            return low | (high << 16);
        }

        /// <summary>
        /// The cast to ushort stops a negative low part from spreading sign bits into the high
        /// half. For example, -1 and 1 give 0x0001FFFF.
        /// </summary>
        protected static int MakeLong(short lowPart, short highPart)
        {
            return (ushort)lowPart | (highPart << 16);
        }

        /// <summary>
        /// Shifts with sign, then narrows. For example, 0x0001FFFF gives 1 here and -1 from LoWord,
        /// which reverses MakeLong.
        /// </summary>
        protected static short HiWord(int dword)
        {
            return (short)(dword >> 16);
        }

        protected static short LoWord(int dword)
        {
            return (short)dword;
        }

        public abstract XElement GetPatients(int start, int count, int sort, ref int maxNumItems);

        public abstract long GetImageCount(XElement patientlist, TextBox status);

        public abstract XElement GetImages(string patientID, int start, int count, int sort, ref int numItems);

        /// <summary>
        /// Checks whether a serial matches the licensen serials.
        /// </summary>
        /// <param name="licenseSerialNumbers">A semicolon-separated list of serials.</param>
        public abstract bool DoesSerialMatchLicenseSerials(string licenseSerialNumbers);
    }
}
