/*
 * Holds the string codes for six repository action kinds and two arrays of them: All lists every
 * code, and Current leaves out the two historic variants.
 */
namespace Zalvavia.SubmissionRepository.API.Client.v3
{
	public static class ActionTypes
	{
		public const string Scan = "SCAN";

		public const string Validation = "VALIDATE";

        public const string HistoricValidation = "VALIDATE_HIST";

		public const string Import = "IMPORT";

		public const string Send = "SEND";

        public const string HistoricSend = "SEND_HIST";

		/// <summary>
		/// Codes appear in declaration order, so each historic code comes right after its plain
		/// counterpart.
		/// </summary>
		public static readonly string[] All = new []{ Scan, Validation, HistoricValidation, Import, Send, HistoricSend };

		public static readonly string[] Current = new [] { Scan, Validation, Import, Send };
	}
}
