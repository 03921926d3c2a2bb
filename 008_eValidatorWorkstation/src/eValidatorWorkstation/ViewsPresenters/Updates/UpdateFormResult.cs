namespace eValidatorWorkstation.ViewsPresenters.Updates
{
    /// <summary>
    /// What the updates dialog leaves the main window to do after it closes.
    /// </summary>
    public enum UpdateFormResult
    {
        None,
        /// <summary>
        /// The software update installer was started; the program ends so it can be replaced.
        /// </summary>
        CloseProgram,
        ExecuteConfigurationUpdate
    }
}
