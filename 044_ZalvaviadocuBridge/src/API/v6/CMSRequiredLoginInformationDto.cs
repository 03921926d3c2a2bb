/*
 * Holds login fields for a CMS (username, password and domain) along with an id and a descriptor.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class CMSRequiredLoginInformationDto
	{
		public string Id { get; set; }

		public string Descriptor { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string Domain { get; set; }
	}
}
