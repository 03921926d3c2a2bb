namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Names shared by extensions and the engine.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// MEF contract name of exported extension methods (same as Def.META_METHOD_EXPORT).
        /// </summary>
        public const string METHODEXPORT = Def.META_METHOD_EXPORT;
    }
}
