/*
 * Plain data holders for patient and media listings. PatientInfoWithCount pairs a list of
 * PatientInfo with a separate total, and each PatientInfo may name its attending doctor as a
 * UserInfo. MediaInfo describes one media item with its DescriptorInfo and a list of FindingInfo.
 * None of the classes computes or checks anything: every property stores what it is given, so
 * unset reference properties stay null and unset value properties keep their type defaults.
 */
using System.Collections.Generic;

namespace SyncServicesGateway.Sidexis4
{
    public class PatientInfoWithCount
    {
        /// <summary>
        /// Stored independently of Patients, so it need not match Patients.Count; nothing here
        /// keeps the two in step.
        /// </summary>
        private long overallCount;
        /// <summary>
        /// Null until assigned; readers must check before iterating.
        /// </summary>
        private List<PatientInfo> patients;

        public long OverallCount
        {
            get { return this.overallCount; }
            set { this.overallCount = value; }
        }

        /// <summary>
        /// The list is shared by reference, so changes made through the getter are visible to every
        /// holder of this instance.
        /// </summary>
        public List<PatientInfo> Patients
        {
            get { return this.patients; }
            set { this.patients = value; }
        }        
    }

    public class PatientInfo
    {
        /// <summary>
        /// Left unset, this is Guid.Empty, so an unpopulated PatientInfo cannot be told apart from
        /// one whose id really is empty.
        /// </summary>
        private System.Guid id;
        private string cardId;
        private bool isReadOnly;
        private string firstName;
        private string lastName;
        private Sex sex;
        /// <summary>
        /// The three DateTime fields default to DateTime.MinValue when never set, and a caller
        /// cannot tell that default from a real value.
        /// </summary>
        private System.DateTime birthDate;
        private System.DateTime entryDate;
        private string insuranceNumber;
        private System.DateTime lastMediaDate;
        private string birthplace;
        /// <summary>
        /// Holds only the doctor's first and last name; null until set.
        /// </summary>
        private UserInfo attendingDoctor;
        /// <summary>
        /// Kept as an unparsed string; nothing here validates or resolves it.
        /// </summary>
        private string mediaListUrl;

        public System.Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string CardId
        {
            get { return this.cardId; }
            set { this.cardId = value; }
        }

        /// <summary>
        /// A plain flag with no effect inside this class; setting it does not make the other
        /// setters refuse changes.
        /// </summary>
        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set { this.isReadOnly = value; }
        }

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        public Sex Sex
        {
            get { return this.sex; }
            set { this.sex = value; }
        }

        public System.DateTime BirthDate
        {
            get { return this.birthDate; }
            set { this.birthDate = value; }
        }
        
        public System.DateTime EntryDate
        {
            get { return this.entryDate; }
            set { this.entryDate = value; }
        }
 
        public string InsuranceNumber
        {
            get { return this.insuranceNumber; }
            set { this.insuranceNumber = value; }
        }

        public System.DateTime LastMediaDate
        {
            get { return this.lastMediaDate; }
            set { this.lastMediaDate = value; }
        }

        public string Birthplace
        {
            get { return this.birthplace; }
            set { this.birthplace = value; }
        }

        public UserInfo AttendingDoctor
        {
            get { return this.attendingDoctor; }
            set { this.attendingDoctor = value; }
        }

        public string MediaListUrl
        {
            get { return this.mediaListUrl; }
            set { this.mediaListUrl = value; }
        }        
    }

    /// <summary>
    /// Name pair used for PatientInfo.AttendingDoctor.
    /// </summary>
    public class UserInfo
    {
        private string firstName;
        private string lastName;

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }
    }

    /// <summary>
    /// The explicit empty constructor behaves like the implicit one, leaving both lists null and
    /// the id as Guid.Empty.
    /// </summary>
    public class MediaInfo
    {
        private System.Guid id;
        /// <summary>
        /// A long kept exactly as supplied; nothing in this class derives it from the other fields.
        /// </summary>
        private long containerHash;
        private string name;
        private System.DateTime creationTimeStamp;
        private DescriptorInfo descriptor;
        private bool isXRay;
        /// <summary>
        /// Separate from the regions inside each FindingInfo; the two lists are not linked or
        /// merged.
        /// </summary>
        private List<string> anatomicRegions;
        private List<FindingInfo> findings;
        private string previewImageUrl;

        public MediaInfo()
        {

        }

        public System.Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public long ContainerHash
        {
            get { return this.containerHash; }
            set { this.containerHash = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public System.DateTime CreationTimeStamp
        {
            get { return this.creationTimeStamp; }
            set { this.creationTimeStamp = value; }
        }

        public DescriptorInfo Descriptor
        {
            get { return this.descriptor; }
            set { this.descriptor = value; }
        }

        public bool IsXRay
        {
            get { return this.isXRay; }
            set { this.isXRay = value; }
        }

        public List<string> AnatomicRegions
        {
            get { return this.anatomicRegions; }
            set { this.anatomicRegions = value; }
        }

        public List<FindingInfo> Findings
        {
            get { return this.findings; }
            set { this.findings = value; }
        }

        public string PreviewImageUrl
        {
            get { return this.previewImageUrl; }
            set { this.previewImageUrl = value; }
        }        
    }

    /// <summary>
    /// One finding attached to a MediaInfo through its Findings list, with its own regions and
    /// timestamp.
    /// </summary>
    public class FindingInfo
    {
        private string title;
        private string description;
        private List<string> anatomicRegions;
        private System.DateTime creationTimeStamp;

        public FindingInfo()
        {

        }

        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public List<string> AnatomicRegions
        {
            get { return this.anatomicRegions; }
            set { this.anatomicRegions = value; }
        }

        public System.DateTime CreationTimeStamp
        {
            get { return this.creationTimeStamp; }
            set { this.creationTimeStamp = value; }
        }
    }

    /// <summary>
    /// Pair of strings referenced from MediaInfo.Descriptor; both stay null until set.
    /// </summary>
    public class DescriptorInfo
    {
        private string logicalName;
        private string classicTakeType;

        public DescriptorInfo()
        {

        }

        public string LogicalName
        {
            get { return this.logicalName; }
            set { this.logicalName = value; }
        }

        public string ClassicTakeType
        {
            get { return this.classicTakeType; }
            set { this.classicTakeType = value; }
        }
    }
}
