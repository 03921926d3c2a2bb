namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Values shared by the workflow extensions.
    /// </summary>
    public static class WFGlobals
    {
        /// <summary>
        /// Licence key of the general (format independent) extensions.
        /// </summary>
        public const string LIC_KEY_GENERAL = "General";
    }
}
