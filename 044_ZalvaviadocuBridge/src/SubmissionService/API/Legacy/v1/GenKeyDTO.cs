/*
 * Pairs an id with its generation number, Gen.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class GenKeyDTO
    {
        public string Id { get; set; }
        public int Gen { get; set; }
    }
}
