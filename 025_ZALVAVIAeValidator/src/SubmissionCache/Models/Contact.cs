namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	/// <summary>
	/// Contact record stored under a submission unit through SubmissionUnitIdFk.
	/// </summary>
	public class Contact
	{
		public long SubmissionUnitIdFk { get; set; }

		public long Id { get; set; }

		public string IdRoot { get; set; }

		/// <summary>
		/// eCTD v4.0: regulatoryActivityProtocolContact.code
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// eCTD v4.0: regulatoryActivityProtocolContact.statusCode
		/// </summary>
		public string StatusCode { get; set; }

		/// <summary>
		/// All the regulatoryActivityProtocolContact.regulatoryActivityContactPerson information serialized to xml
		/// </summary>
		public string ContactPersonXml { get; set; }
	}
}
