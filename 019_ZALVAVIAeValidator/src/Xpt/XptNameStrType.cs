namespace ZALVAVIA.eValidator.Xpt {
    /// <summary>
    /// Type of a given column, numeric (1) or character (2)
    /// </summary>
    public enum XptNameStrType {
        /// <summary>
        /// Values 1 and 2 follow the type codes in the file, so they must not be renumbered.
        /// </summary>
        Numeric = 1,
        Char = 2
    }
}
