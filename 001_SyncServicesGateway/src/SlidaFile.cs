/*
 * Appends variable-length binary records to the file named by FileName: 'M' records built from a
 * patient and an image element, 'N' records from a patient, and 'U' records from a SlidaUpdateDto.
 * Each Insert method first gathers its text fields and computes the total record length. It then
 * opens FileName for append with no sharing and writes a little-endian Int16 length, the letter,
 * each field preceded by a zero byte, and a trailer ending in 0x0D 0x0A, then closes the file. The
 * encoding chosen in the constructor is used both to count bytes and to write characters. FileName
 * must be set before any Insert call; HasValidType repeats the image checks of InsertMToken
 * without writing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Text;
using System.Globalization;

using Common.NET;

namespace SyncServicesGateway
{
    public class SLIDAFile
    {
        /// <summary>
        /// Path of the output file; FileStream throws if it is null, and FileMode.Append creates
        /// the file if it is missing.
        /// </summary>
        private String filename;

        public String FileName
        {
            get
            {
                return this.filename;
            }
            set
            {
                this.filename = value;
            }
        }
        private string sourcePath;
        private Reporter reporter;
        /// <summary>
        /// Set once in the constructor and shared by the byte counts and every BinaryWriter, so the
        /// counts and the written bytes use the same encoding.
        /// </summary>
        private Encoding enc;


        public SLIDAFile()
        {
            this.reporter = Common.NET.Reporter.getInstance();
            int codepage = System.Text.Encoding.Default.CodePage;
            reporter.Diagnose("Codepage: " + codepage.ToString());

            // For these three code pages the system default encoding is kept; any other machine
            // uses the current culture's OEM code page.
            if (codepage == 949 || codepage == 932 || codepage == 950)
            {
                this.enc = System.Text.Encoding.GetEncoding(codepage);
            }
            else
            {
                this.enc = System.Text.Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            }
        }

        /// <summary>
        /// Returns false without opening the file when Type is missing or equals XV, and true after
        /// a record is written. IntID, Lastname, Firstname, DateOfBirth and CreationTime must
        /// exist, or a NullReferenceException escapes. The filename argument is the text stored in
        /// the record, not the output path.
        /// </summary>
        public bool InsertMToken(XElement patient, XElement image, String filename)
        {
            String IntID = image.Attribute("IntID").Value;

            String name = patient.Attribute("Lastname").Value;
            String firstname = patient.Attribute("Firstname").Value;

            String dt = patient.Attribute("DateOfBirth").Value;
            // Expects yyyyMMdd at the start and reorders it to dd.MM.yyyy; a value shorter than 8
            // characters throws ArgumentOutOfRangeException.
            String birthday = dt.Substring(6, 2) + "." + dt.Substring(4, 2) + "." + dt.Substring(0, 4);

            String ID = String.Empty;
            if (patient.Attribute("CardIndexNo") != null)
            {
                ID = patient.Attribute("CardIndexNo").Value;
            }

            String region = "  ";
            if (image.Attribute("Regio") != null)
            {
                region = image.Attribute("Regio").Value;
                // Region is therefore always exactly two characters, filled with spaces when
                // absent or of another length.
                if (region.Length != 2) region = "  ";
            }

            String sort = "  ";
            if (image.Attribute("Type") != null)
            {
                sort = image.Attribute("Type").Value;
            }
            else
            {
                this.reporter.Diagnose("Typeless images are not supported.");
                return false;
            }

            String creation_time = image.Attribute("CreationTime").Value;
            // CreationTime needs at least 14 characters in yyyyMMddHHmmss form, giving dd.MM.yyyy
            // and HH:mm:ss. This runs before the XV check, so a short value throws even for an XV
            // image.
            String creation_day = creation_time.Substring(6, 2) + "." + creation_time.Substring(4, 2) + "." + creation_time.Substring(0, 4);
            String creation_sec = creation_time.Substring(8, 2) + ":" + creation_time.Substring(10, 2) + ":" + creation_time.Substring(12, 2);

            if (sort.CompareTo("XV") == 0)
            {
                this.reporter.Diagnose("Volumes not supported in database reader: Patient " + name + " ," + firstname + ", " + birthday + " , Creation date: " + creation_day + " " + creation_sec);

                return false;
            }

            String ownerid = String.Empty;
            if (patient.Attribute("PermanentDentist") != null)
            {
                ownerid = patient.Attribute("PermanentDentist").Value;
            }

            FileStream stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream, this.enc);

            // reclen counts every byte of the record, including its own two-byte prefix. The base
            // 4 is the prefix, the letter and the final zero. Each field adds one separator zero
            // plus its length, and region and sort share one separator. The first extra 2 covers
            // the two zeros after filename, and the last 2 covers CR LF. Names and filename are
            // measured with GetByteCount, the other fields by character count.
            int reclen = 4;
            reclen += 1 + enc.GetByteCount(name);
            reclen += 1 + enc.GetByteCount(firstname);
            reclen += 1 + birthday.Length;
            reclen += 1 + ID.Length;
            reclen += 1 + region.Length + sort.Length;
            reclen += 1 + creation_day.Length;
            reclen += 1 + creation_sec.Length;
            reclen += 1 + ownerid.Length;
            reclen += 1 + enc.GetByteCount(filename);
            reclen += 2;
            reclen += 1 + IntID.Length;
            reclen += 2;

            // BinaryWriter writes the Int16 little-endian; an int above 32767 wraps to a negative
            // value in the default unchecked context.
            writer.Write((Int16)reclen);
            writer.Write('M');

            writer.Write((Byte)0);
            // Write(char[]) encodes the characters through enc with no length prefix, unlike
            // Write(string), so the separator zeros alone delimit the fields.
            writer.Write(name.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(firstname.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(birthday.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(ID.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(region.ToCharArray());
            writer.Write(sort.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(creation_day.ToCharArray());

            writer.Write((Byte)0);
            writer.Write(creation_sec.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(ownerid.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(filename.ToCharArray());
            writer.Write((Byte)0);
            writer.Write((Byte)0);
            writer.Write((Byte)0);
            writer.Write(IntID.ToCharArray());
            writer.Write((Byte)0);
            writer.Write((Byte)13); // \r
            writer.Write((Byte)10); // \n
            writer.Flush();
            writer.Close();
            stream.Close();

            return true;
        }

        /// <summary>
        /// Uses the same framing as InsertMToken, with the fields name, first name, birth date,
        /// card id, sex ('?' when absent) and owner; there is no Type check and no return value.
        /// Example: a 3-byte name, a 2-byte first name, a 10-character date, an empty id, '?' and
        /// an empty owner give 4+4+3+11+1+2+1+2 = 28 bytes.
        /// </summary>
        public void InsertNToken(XElement patient)
        {
            String name = patient.Attribute("Lastname").Value;
            String firstname = patient.Attribute("Firstname").Value;

            String dt = patient.Attribute("DateOfBirth").Value;
            String birthday = dt.Substring(6, 2) + "." + dt.Substring(4, 2) + "." + dt.Substring(0, 4);

            String ID = String.Empty;
            if (patient.Attribute("CardIndexNo") != null)
            {
                ID = patient.Attribute("CardIndexNo").Value;
            }

            String sex = "?";
            if (patient.Attribute("Sex") != null)
            {
                sex = patient.Attribute("Sex").Value;
            }

            String ownerid = String.Empty;
            if (patient.Attribute("PermanentDentist") != null)
            {
                ownerid = patient.Attribute("PermanentDentist").Value;
            }

            FileStream stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream, this.enc);

            int reclen = 4;
            reclen += 1 + enc.GetByteCount(name);
            reclen += 1 + enc.GetByteCount(firstname);
            reclen += 1 + birthday.Length;
            reclen += 1 + ID.Length;
            reclen += 1 + sex.Length;
            reclen += 1 + ownerid.Length;
            reclen += 2;

            writer.Write((Int16)reclen);
            writer.Write('N');

            writer.Write((Byte)0);
            writer.Write(name.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(firstname.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(birthday.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(ID.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(sex.ToCharArray());
            writer.Write((Byte)0);
            writer.Write(ownerid.ToCharArray());
            writer.Write((Byte)0);
            writer.Write((Byte)13); // \r
            writer.Write((Byte)10); // \n
            writer.Flush();
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes the old values, then the new ones, exactly as given, without the yyyyMMdd
        /// reordering that the XML-based methods apply, so the DTO must already hold the final date
        /// text.
        /// </summary>
        public void InsertUToken(Data.SlidaUpdateDto updateDto)
        {
                String name = updateDto.Name;
                String firstname = updateDto.FirstName;
                String birthday = updateDto.DateOfBirth;

                String ID = String.Empty;
                if (updateDto.ExternalCardId != null)
                {
                    ID = updateDto.ExternalCardId;
                }

                String updatedName = updateDto.NewName;
                String updatedFirstname = updateDto.NewFirstName;
                String updatedBirthday = updateDto.NewDateOfBirth;

                // Only ExternalCardId is defaulted to empty; every other string on the DTO must be
                // non-null or the length calculation throws, before the file is opened.
                String updatedID = updateDto.NewExternalCardId;

                String updatedSex = updateDto.NewSex;
                String updatedPermanentDentist = updateDto.NewPermanentDentist;
                
                int reclen = 4;
                reclen += 1 + enc.GetByteCount(name);
                reclen += 1 + enc.GetByteCount(firstname);
                reclen += 1 + birthday.Length;
                reclen += 1 + ID.Length;
                reclen += 1 + enc.GetByteCount(updatedName);
                reclen += 1 + enc.GetByteCount(updatedFirstname);
                reclen += 1 + updatedBirthday.Length;
                reclen += 1 + updatedID.Length;
                reclen += 1 + updatedSex.Length;
                reclen += 1 + updatedPermanentDentist.Length;
                reclen += 2;
                // The trailer after the last field is three zeros plus CR LF, five bytes in all:
                // one zero is counted in the base 4, and these two 2s cover the other two zeros
                // and CR LF.
                reclen += 2;

                FileStream stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.None);
                BinaryWriter writer = new BinaryWriter(stream, this.enc);
                writer.Write((Int16)reclen);
                writer.Write('U');

                writer.Write((Byte)0);
                writer.Write(name.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(firstname.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(birthday.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(ID.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedName.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedFirstname.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedBirthday.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedID.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedSex.ToCharArray());
                writer.Write((Byte)0);
                writer.Write(updatedPermanentDentist.ToCharArray());
                writer.Write((Byte)0);
                writer.Write((Byte)0);
                writer.Write((Byte)0);
                writer.Write((Byte)13); // \r
                writer.Write((Byte)10); // \n
                writer.Flush();
                writer.Close();
                stream.Close();
        }

        /// <summary>
        /// Applies the same Type rules as InsertMToken: a missing Type or exactly XV gives false;
        /// any other value, including an empty string, gives true.
        /// </summary>
        public bool HasValidType(XElement image)
        {
                String sort = String.Empty;
                if (image.Attribute("Type") != null)
                {
                    sort = image.Attribute("Type").Value;
                }
                else
                {
                    return false;
                }

                if (sort.CompareTo("XV") == 0)
                {
                    return false;
                }
            return true;
        }
    }
}
