namespace ZALVAVIA.eValidator.Xpt {
    /// <summary>
    /// The justification, indicating how the data in a column should be aligned
    /// </summary>
    public enum XptJustification {
        /// <summary>
        /// The numeric values are written and read as they stand, so they must not be renumbered.
        /// </summary>
        Left = 0,
        Right = 1
    }
}
