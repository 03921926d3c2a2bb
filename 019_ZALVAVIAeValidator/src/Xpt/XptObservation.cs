using System;
using System.Collections.Generic;
using System.Text;

namespace ZALVAVIA.eValidator.Xpt
{
	/// <summary>
	/// One row of a member, with each value keyed by its variable descriptor.
	/// </summary>
	public class XptObservation
	{
		public Dictionary<XptNameStr, Object> Values = new Dictionary<XptNameStr, Object>();

		public XptObservation() {}

		/// <summary>
		/// Numeric fields become doubles and Char fields become strings. Embedded NULs are removed
		/// from strings and trailing blanks are trimmed, unless fileAlignedCharColumns keeps the
		/// padding to the column width. Any other type throws.
		/// </summary>
		public XptObservation(Byte[] bytes, List<XptNameStr> nameStrs, bool fileAlignedCharColumns = false)
		{
			foreach (var nameStr in nameStrs)
			{
				switch (nameStr.Type)
				{
					case XptNameStrType.Numeric:
                        // Position and Length index into the concatenated row bytes, so every
                        // descriptor's range must lie inside the array.
                        Values.Add(nameStr, XptDataConverter.ConvertToDouble(bytes, nameStr.Position, nameStr.Length));
						break;
					case XptNameStrType.Char:
						var value = Encoding.ASCII.GetString(bytes, nameStr.Position, nameStr.Length).Replace("\0", string.Empty);
						Values.Add(nameStr, fileAlignedCharColumns ? value : value.TrimEnd());
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public override String ToString()
		{
			var builder = new StringBuilder();
			builder.Append("XptObservation: {");
			foreach (var kvp in Values)
			{
				builder.Append(kvp.Key.Name).Append(": ").Append(kvp.Value).Append(",");
			}
			builder.Append("}");
			return builder.ToString();
		}
	}
}
