/*
 * Names a grouping and holds all of its keys in a single string.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class GroupingDescriptionDto
	{
		public string Name { get; set; }

		public string Keys { get; set; }
	}
}
