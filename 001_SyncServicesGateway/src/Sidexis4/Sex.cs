namespace SyncServicesGateway.Sidexis4
{
    /// <summary>
    /// Sex of a patient as received from the web interface.
    /// </summary>
    public enum Sex
    {
        Unknown,
        Male,
        Female
    }
}
