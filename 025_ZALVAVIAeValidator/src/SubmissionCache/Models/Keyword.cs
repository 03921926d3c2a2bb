/*
 * Keyword data of a submission unit, linked by SubmissionUnitIdFk.
 */
namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	public class Keyword
	{
		public long SubmissionUnitIdFk { get; set; }

		public long Id { get; set; }

		public string Code { get; set; }

		public string CodeSystem { get; set; }

		public string ValueCode { get; set; }

		public string ValueCodeSystem { get; set; }

		/// <summary>
		/// Joins the two parts with a pipe: ValueCode "A" and ValueCodeSystem "S" give "A|S". Type
		/// does the same with Code and CodeSystem.
		/// </summary>
		public string Identifier
		{
			get => ValueCode + "|" + ValueCodeSystem;
		}

		public string Type
		{
			get => Code + "|" + CodeSystem;
		}

		public string ValueDisplayNameValue { get; set; }

		public string StatusCode { get; set; }

		public bool IsUpdate { get; set; }
	}
}
