/*
 * Produces the 80-byte-record layout that XptReader parses, from an XML document read by
 * XptXmlReader. ConvertFromXml registers the private handlers as callbacks, so output is written
 * in reading order. That order is: the library header when document metadata arrives; all member
 * headers and namestr records once a member's namestrs are known; one packed row per observation;
 * and padding at the end of each member. Record alignment is computed from the target stream's
 * Length, so the stream must report its length and start empty. Dispose disposes the target
 * stream.
 */
using System;
using System.IO;
using System.Text;
using ZALVAVIA.eValidator.Xpt.Exceptions;

namespace ZALVAVIA.eValidator.Xpt
{
	public class XptWriter : IDisposable
	{
		/// <summary>
		/// ASCII space, used to fill fixed-width text fields and to pad records.
		/// </summary>
		private const byte PlaceholderByte = 0x20;

		private readonly Stream _targetStream;

		public XptWriter(Stream targetStream)
		{
			this._targetStream = targetStream;
		}

		public void ConvertFromXml(Stream inputStream)
		{
			// No member metadata handler is passed, because the member records are written
			// together with the namestrs in NameStrReadHandler.
			var xmlReader = new XptXmlReader(DocumentMetadataReadHandler,
				null,
				NameStrReadHandler,
				ObservationHandler,
				EndOfMemberHandler);
			xmlReader.Read(inputStream);
		}

		private bool DocumentMetadataReadHandler(XptDocument document)
		{
			// write library header
			this.WriteString("HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000");
			// The 78-character header is padded to 80. The 8-byte fields SAS, SAS, SASLIB, version
			// and operating system, plus 24 blanks, fill 64 bytes, matching the offsets 24 and 32
			// from which the reader takes version and system.
			this.PadTo80Bytes();
			this.WriteString("SAS", 8);
			this.WriteString("SAS", 8);
			this.WriteString("SASLIB", 8);
			this.WriteString(document.SasVersion, 8, "SasVersion");
			this.WriteString(document.OperatingSystem, 8, "OperatingSystem");
			this.WriteString(string.Empty, 24);
			this.WriteDate(document.CreationDate);
			// The modification date is written as a blank-padded 80-byte field, forming the third
			// library record.
			this.WriteDate(document.ModificationDate, 80);

			return true;
		}

		private bool NameStrReadHandler(XptMember member)
		{
			// member
			this.WriteString("HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000");
			// Appended to the fixed member header, this gives 78 characters. The reader takes the
			// last four characters after trimming, 0140, as a namestr width of 140, which is the
			// size of each record written below.
			this.WriteString("140");
			this.PadTo80Bytes();

			// descriptor
			this.WriteString("HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000");
			this.PadTo80Bytes();
			this.WriteString("SAS", 8);
			// Name, version, system, label and type throw StringToLongException when longer than
			// their fields; shorter values are blank-padded.
			this.WriteString(member.DataSetName, 8, "DataSetName");
			this.WriteString(member.IsDataSetCreated ? "SASDATA" : string.Empty, 8);
			this.WriteString(member.SasVersion, 8, "SasVersion");
			this.WriteString(member.OperatingSystem, 8, "OperatingSystem");
			this.WriteString(string.Empty, 24);
			this.WriteDate(member.CreationDate);
			this.WriteDate(member.ModificationDate);
			this.WriteString(string.Empty, 16);
			this.WriteString(member.DataSetLabel, 40, "DataSetLabel");
			this.WriteString(member.DataSetType, 8, "DataSetType");

			// namestr
			this.WriteString(string.Format("HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000{0}00000000000000000000", member.NameStrs.Count.ToString("D4")));
			this.PadTo80Bytes();

			// write namestrs
			foreach (var nameStr in member.NameStrs)
			{
				// Each record is 140 bytes: 88 bytes of fields at the offsets XptNameStr decodes,
				// with NULs at 70 and 71, followed by 52 NUL bytes.
				WriteShort((short) nameStr.Type);
                WriteShort(nameStr.HashOfName);
                WriteShort(nameStr.Length);
                WriteShort(nameStr.Index);
                this.WriteString(nameStr.Name, 8, "Name");
				this.WriteString(nameStr.Label, 40, "Label");
                this.WriteString(nameStr.Format, 8, "Format");
                WriteShort(nameStr.FormatFieldLength);
                WriteShort(nameStr.FormatNumberOfDecimals);
                WriteShort((short) nameStr.FormatJustification);
                this.RepeatCharacter('\0', 2);
                this.WriteString(nameStr.InputFormat, 8, "InputFormat");
                WriteShort(nameStr.InputFormatLength);
                WriteShort(nameStr.InputFormatDecimals);
                WriteInt(nameStr.Position);
				this.RepeatCharacter('\0', 52);
			}

			this.PadTo80Bytes();

			// observation
			this.WriteString("HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000");
			this.PadTo80Bytes();

			return true;
		}

		private bool ObservationHandler(XptMember member, XptObservation observation)
		{
			foreach (var key in member.NameStrs)
			{
				switch (key.Type)
				{
					case XptNameStrType.Numeric:
						// Numeric values are always written as the 8 bytes from ConvertFromDouble;
						// char values are blank-padded to key.Length and throw if longer. Values
						// are looked up per namestr in namestr order, so a missing key throws
						// KeyNotFoundException.
						_targetStream.Write(XptDataConverter.ConvertFromDouble((double) observation.Values[key]), 0, 8);
						break;
					case XptNameStrType.Char:
						WriteString(observation.Values[key].ToString(), key.Length, "XptObservation => " + key.Name);
						break;
				}
			}

			return true;
		}

		private bool EndOfMemberHandler(XptDocument arg1, XptMember arg2)
		{
			// write PLACEHOLDER till end of chunk
			this.PadTo80Bytes();
			return true;
		}

		private void WriteInt(int value)
		{
			var bytes = XptDataConverter.ConvertFromInt(value);
			_targetStream.Write(bytes, 0, bytes.Length);
		}

		private void WriteString(string stringToWrite)
		{
			var bytes = Encoding.ASCII.GetBytes(stringToWrite);
			this._targetStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Write a defined number of bytes. If the text is longer, an exception is thrown.
		/// If shorter, the rest will be filled with PlaceholderBytes.
		/// </summary>
		/// <param name="stringToWrite">The string to write.</param>
		/// <param name="byteCount">The count of bytes to write.</param>
		/// <param name="fieldName">the name of the field, that should be written (only for debugging purpose)</param>
		private void WriteString(string stringToWrite, long byteCount, string fieldName = null)
		{
			// Encoding.ASCII yields one byte per character, so the check counts characters; a null
			// string throws from GetBytes.
			var bytes = Encoding.ASCII.GetBytes(stringToWrite);
			if (bytes.Length > byteCount)
			{
				if (fieldName != null)
				{
					throw new StringToLongException(stringToWrite, byteCount, fieldName);
				}
				else
				{
					throw new StringToLongException(stringToWrite, byteCount);
				}
			}
			for (int i = 0; i < byteCount; i++)
			{
				if (i < bytes.Length)
				{
					_targetStream.WriteByte(bytes[i]);
				}
				else
				{
					_targetStream.WriteByte(PlaceholderByte);
				}
			}
		}

		private void RepeatCharacter(char character, int count)
		{
			var bytes = (byte)character;
			for (int i = 0; i < count; i++)
			{
				_targetStream.WriteByte(bytes);
			}
		}

		private void WriteDate(DateTime date, int? byteCount = null)
		{
			// Without byteCount the date is written at whatever length ConvertFromDateTime
			// returns, and the reader expects 16 bytes at these positions.
			var string_date = XptDataConverter.ConvertFromDateTime(date);
			if (byteCount != null)
			{
				this.WriteString(string_date, byteCount.Value);
			}
			else
			{
				this.WriteString(string_date);
			}
			
		}

		private void PadTo80Bytes()
		{
			// Example: at length 175, 175 % 80 = 15, so 65 blanks are written; at a multiple of 80
			// nothing is written.
			var lengthOffset = this._targetStream.Length % 80;
			if (lengthOffset == 0)
			{
				return;
			}
			this.WriteString(string.Empty, 80 - lengthOffset);
		}

		private void WriteShort(short value)
		{
			var bytes = XptDataConverter.ConvertFromShort(value);
			_targetStream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			// The writer owns the target stream; disposing the writer disposes it.
			this._targetStream?.Dispose();
		}
	}
}
