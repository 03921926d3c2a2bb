/*
 * Lists two submission regions: US, with underlying value 0, and JP, with 1.
 */
namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    public enum SubmissionRegion
    {
        US,
        JP
    }
}
