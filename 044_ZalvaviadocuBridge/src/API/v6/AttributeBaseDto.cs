using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.API.v6
{
	public class AttributeBaseDto
	{
		// The generic T[] needs to be converted to an object[] because of a System.Runtime.InvalidCastException that occurs
		// in Swashbuckle when using the generated swagger.json to generate clients for javascript or csharp
		private object[] _value;

		public string Key { get; set; }

		public IEnumerable<object> Value
		{
			get
			{
				// Never returns null, because a missing value reads as an empty array.
				return _value ?? Array.Empty<object>();
			}
			set
			{
				// Copies the incoming sequence into a new array, so later changes to the caller's
				// collection do not show here.
				_value = value != null ? value.ToArray() : null;
			}
		}
	}
}
