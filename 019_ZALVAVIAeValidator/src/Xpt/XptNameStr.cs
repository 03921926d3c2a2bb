/*
 * Holds the description of one variable of a member: its type, storage length, name, label,
 * display and input formats, and the byte position of its value within each observation row. The
 * byte constructor decodes one fixed-width descriptor record, and XptReader builds one instance
 * per variable that way. XptXmlReader fills the same properties from XML, and XptWriter encodes
 * them back in the same layout.
 */
using System;
using System.Text;

namespace ZALVAVIA.eValidator.Xpt
{
	public class XptNameStr
	{
		public XptNameStrType Type { get; set; }
		public short HashOfName { get; set; }
		public short Length { get; set; }
		public short Index { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Format { get; set; }
        public short FormatFieldLength { get; set; }
        public short FormatNumberOfDecimals { get; set; }
        public XptJustification FormatJustification { get; set; }
        public string InputFormat { get; set; }
        public short InputFormatLength { get; set; }
        public short InputFormatDecimals { get; set; }
        public int Position { get; set; }

		public XptNameStr()
		{
		}

		/// <summary>
		/// Reads fixed offsets from the start of the array: four shorts at 0 to 7, Name (8 bytes)
		/// at 8, Label (40) at 16, Format (8) at 56, three shorts at 64 to 69, InputFormat (8) at
		/// 72, two shorts at 80 to 83 and an int at 84. Bytes 70 and 71 and anything from 88 on are
		/// not read. Text fields lose trailing blanks.
		/// </summary>
		public XptNameStr(Byte[] bytes)
		{
            Type = (XptNameStrType)XptDataConverter.ConvertToShort(bytes, 0);
            HashOfName = XptDataConverter.ConvertToShort(bytes, 2);
            Length = XptDataConverter.ConvertToShort(bytes, 4);
            Index = XptDataConverter.ConvertToShort(bytes, 6);
            Name = Encoding.ASCII.GetString(bytes, 8, 8).TrimEnd();
            Label = Encoding.ASCII.GetString(bytes, 16, 40).TrimEnd();
            Format = Encoding.ASCII.GetString(bytes, 56, 8).TrimEnd();
            FormatFieldLength = XptDataConverter.ConvertToShort(bytes, 64);
            FormatNumberOfDecimals = XptDataConverter.ConvertToShort(bytes, 66);
            FormatJustification = (XptJustification)XptDataConverter.ConvertToShort(bytes, 68);
            InputFormat = Encoding.ASCII.GetString(bytes, 72, 8).TrimEnd();
            InputFormatLength = XptDataConverter.ConvertToShort(bytes, 80);
            InputFormatDecimals = XptDataConverter.ConvertToShort(bytes, 82);
            Position = XptDataConverter.ConvertToInt(bytes, 84);
        }

		public override string ToString()
		{
			return string.Format("Type: {0}, HashOfName: {1}, Length: {2}, Index: {3}, Name: {4}, Label: {5}, Format: {6}, FormatFieldLength: {7}, FormatNumberOfDecimals: {8}, FormatJustification: {9}, InputFormat: {10}, InputFormatLength: {11}, InputFormatDecimals: {12}, Position: {13}", Type, HashOfName, Length, Index, Name, Label, Format, FormatFieldLength, FormatNumberOfDecimals, FormatJustification, InputFormat, InputFormatLength, InputFormatDecimals, Position);
		}
	}
}
