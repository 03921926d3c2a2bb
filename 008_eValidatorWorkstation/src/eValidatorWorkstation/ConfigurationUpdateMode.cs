namespace eValidatorWorkstation
{
    /// <summary>
    /// When configuration package updates are offered (setting configuration_update_mode):
    /// checked at start (Auto), only when the user asks (Manual), or never (Disabled, software
    /// updates only).
    /// </summary>
    public enum ConfigurationUpdateMode
    {
        Auto,
        Manual,
        Disabled
    }
}
