namespace PMSConnector
{
    /// <summary>
    /// Exit codes of the process, as MainForm.ERROR_CODE numbers them.
    /// </summary>
    enum ExitCodes
    {
        // another instance is running (MainForm.ERROR_CODE.E_PROCESS_ALREADY_RUNNING)
        DoubleInstance = 2
    }
}
