/*
 * One replace reference of a context of use, linked by ContextOfUseId.
 */
namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	public class ContextOfUseReplace
	{
		public long ContextOfUseId { get; set; }

		public long Id { get; set; }

		public string ReplaceIdRoot { get; set; }

		public string ReplaceIdExtension { get; set; }
	}

}
