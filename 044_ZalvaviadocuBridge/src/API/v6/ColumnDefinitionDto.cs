/*
 * Describes one column by key, title and value type, with flags for key-value pairs, multiple
 * values and sorting by value.
 */
using System;

namespace Zalvavia.docuBridge.API.v6
{
	public class ColumnDefinitionDto
	{
		public string Key { get; set; }

		public string Title { get; set; }

		public AttributeValueTypeDto ValueType { get; set; }

		public bool IsKeyValuePair { get; set; }

		public bool IsMultiValue { get; set; }

		public bool SortByValue { get; set; }
	}
}
