// Stand-in for NGDBMANLib, the imaging application's COM type library, which can't be had and
// which Mono could not activate. It reads a small database kept as one plain XML file:
//   <Database Version="..." SerialNumber="...">
//     <Patient IntID="1" Lastname=".." Firstname=".." DateOfBirth="yyyyMMdd" [CardIndexNo Sex PermanentDentist]>
//       <Image IntID="11" Type="XP" [Regio] CreationTime="yyyyMMddHHmmss" File="relative\path.jpg" />
//     </Patient>
//   </Database>
// and answers in XML text, as the reader expects. Only the members the reader calls are here.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NGDBMANLib
{
    public class NGDBManClass
    {
        private XElement database;
        private string folder;

        public string Version { get { return (string)database.Attribute("Version") ?? ""; } }

        public string SerialNumber { get { return (string)database.Attribute("SerialNumber") ?? ""; } }

        /// <summary>Opens the database file; false when it is missing or unreadable.</summary>
        public bool Open(string databaseFile)
        {
            try
            {
                database = XElement.Load(databaseFile);
                folder = Path.GetDirectoryName(Path.GetFullPath(databaseFile));
                return true;
            }
            catch (Exception)
            {
                database = null;
                return false;
            }
        }

        public void Close()
        {
            database = null;
        }

        /// <summary>Patients start..start+count-1 as &lt;Patients&gt;, without their images; total gets the number of all patients.</summary>
        public string GetPatients(int start, int count, ref int total)
        {
            var all = database.Elements("Patient").ToList();
            total = all.Count;
            return new XElement("Patients", all.Skip(start).Take(count).Select(p => new XElement("Patient", p.Attributes()))).ToString();
        }

        /// <summary>Images of one patient as &lt;Images&gt;, each File made a full path; total gets their number.</summary>
        public string GetImages(string patientID, int start, int count, ref int total)
        {
            var all = database.Elements("Patient").Where(p => (string)p.Attribute("IntID") == patientID).Elements("Image").ToList();
            total = all.Count;
            var images = all.Skip(start).Take(count).Select(i => new XElement(i));
            var result = new XElement("Images", images);
            foreach (var image in result.Elements().Where(i => i.Attribute("File") != null))
                image.SetAttributeValue("File", Path.Combine(folder, image.Attribute("File").Value));
            return result.ToString();
        }
    }
}
