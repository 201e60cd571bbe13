/*
 * Carries one patient's current identifying values (name, first name, birth date, external card
 * id) together with their replacement values, plus a new sex and a new permanent dentist.
 * SLIDAFile.InsertUToken writes the old values followed by the new ones into a 'U' record. It
 * measures every one of these strings except ExternalCardId without a null check, so they must all
 * be set; a null ExternalCardId is written as empty.
 */
namespace SyncServicesGateway.Data
{
    public class SlidaUpdateDto
    {
        private string name;
        private string firstName;
        private string dateOfBirth;
        private string externalCardId;
        private string newName;
        private string newFirstName;
        private string newDateOfBirth;
        private string newExternalCardId;
        private string newSex;
        private string newPermanentDentist;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }
        
        public string DateOfBirth
        {
            get { return this.dateOfBirth; }
            set { this.dateOfBirth = value; }
        }
        
        public string ExternalCardId
        {
            get { return this.externalCardId; }
            set { this.externalCardId = value; }
        }

        public string NewName
        {
            get { return this.newName; }
            set { this.newName = value; }
        }

        public string NewFirstName
        {
            get { return this.newFirstName; }
            set { this.newFirstName = value; }
        }

        public string NewDateOfBirth
        {
            get { return this.newDateOfBirth; }
            set { this.newDateOfBirth = value; }
        }

        public string NewExternalCardId
        {
            get { return this.newExternalCardId; }
            set { this.newExternalCardId = value; }
        }

        public string NewSex
        {
            get { return this.newSex; }
            set { this.newSex = value; }
        }

        public string NewPermanentDentist
        {
            get { return this.newPermanentDentist; }
            set { this.newPermanentDentist = value; }
        }

        /// <summary>
        /// Builds a one-line text form: the four old values, an arrow, then the four new values.
        /// NewSex and NewPermanentDentist are left out. Null properties concatenate as empty text,
        /// so setting only Name and NewName gives 'A,,, -&gt; B,,,'.
        /// </summary>
        public string Dump()
        {
            return Name
                + "," + FirstName
                + "," + DateOfBirth
                + "," + ExternalCardId
                + " -> "
                + NewName
                + "," + NewFirstName
                + "," + NewDateOfBirth
                + "," + NewExternalCardId;
        }
    }
}
