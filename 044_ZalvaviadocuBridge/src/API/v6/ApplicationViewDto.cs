/*
 * Carries an application view's id, description and whether it is the default.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class ApplicationViewDto
	{
		public string Id { get; set; }

		public string Description { get; set; }

		public bool IsDefault { get; set; }
	}
}
