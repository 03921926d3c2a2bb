/*
 * One key-value pair. Both sides are typed as object, so neither is bound to a fixed type.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class DictionaryItemDto
	{
		public object Key { get; set; }

		public object Value { get; set; }
	}
}
