namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	/// <summary>
	/// Document stored under a submission unit; GetDocument prefers entries that are not updates.
	/// </summary>
	public class Document
	{
		public long SubmissionUnitIdFk { get; set; }

		public long Id { get; set; }

		/// <summary>
		/// eCTD v4.0: document.id/@root
		/// </summary>
		public string IdRoot { get; set; }

		public bool IsTitleUpdate { get; set; }

		public bool IsTextUpdate { get; set; }

		/// <summary>
		/// True when either the title or the text is marked as updated.
		/// </summary>
		public bool IsUpdate => IsTitleUpdate || IsTextUpdate;

		/// <summary>
		/// eCTD v4.0: document.title
		/// </summary>
		public string DocumentTitle { get; set; }

		/// <summary>
		/// eCTD v4.0: document.text.language
		/// </summary>
		public string DocumentTextLanguage { get; set; }

		/// <summary>
		/// eCTD v4.0: document.text.reference.value
		/// </summary>
		public string DocumentTextReferenceValue { get; set; }

		/// <summary>
		/// eCTD v4.0: document.text.description.value
		/// </summary>
		public string DocumentTextDescriptionValue { get; set; }
	}
}
