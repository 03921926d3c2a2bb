namespace WorkflowEngine.API.Contracts
{
    /// <summary>
    /// Represents a severity level for issues, errors, warnings, etc.
    /// </summary>
    public class Severity
    {
        public int Level { get; set; }         // Numeric level (higher = more severe)
        public string I18N { get; set; }       // Localization key (e.g. "log.severity.high")
        public string Name { get; set; }       // Display name (e.g. "HIGH")
        public string Color { get; set; }      // Optional display color (e.g. "Red", "Yellow")

        public int Counter { get; set; }

        public Severity() { }

        /// <summary>
        /// Copy constructor; a null source throws NullReferenceException. All members are ints or
        /// immutable strings, so later changes to either instance never affect the other.
        /// </summary>
        public Severity(Severity s)
        {
            Level = s.Level;
            I18N = s.I18N;
            Name = s.Name;
            Color = s.Color;
            // Counter is copied as well, so the copy starts from the source's current count, not
            // zero.
            Counter = s.Counter;
        }
    }
}
