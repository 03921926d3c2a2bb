/*
 * Carries one test outcome: its severity, number of findings, and flags for composite, skipped and
 * visible status.
 */
namespace eValidatorWorkstation
{
    public class Result
    {
        public int Severity;
        public int FindingsCount;
        public bool IsComposite;
        public bool IsSkipped; // Distinguish skipped test
        public bool IsVisible;
        public bool IsHiddenFromResults;

        public Result(int severity, int findingsCount, bool isComposite, bool skipped, bool visible)
        {
            Severity = severity;
            FindingsCount = findingsCount;
            IsComposite = isComposite;
            IsSkipped = skipped;
            IsVisible = visible;
            // A new result always starts not hidden; the constructor takes no argument for it.
            IsHiddenFromResults = false;
        }
	}


}
