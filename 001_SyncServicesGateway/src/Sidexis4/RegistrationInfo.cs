/*
 * Holds a single registration number string, null until set; the empty constructor adds nothing
 * beyond the default.
 */
namespace SyncServicesGateway.Sidexis4
{
    public class RegistrationInfo
    {
        private string registrationNumber;

        public RegistrationInfo()
        {
        }

        public string RegistrationNumber
        {
            get { return this.registrationNumber; }
            set { this.registrationNumber = value; }
        }
    }
}
