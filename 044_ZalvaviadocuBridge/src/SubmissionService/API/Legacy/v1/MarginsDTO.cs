/*
 * Four integer margins: left, top, right and bottom.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class MarginsDTO
	{
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
	}
}
