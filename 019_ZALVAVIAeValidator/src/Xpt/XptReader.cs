/*
 * Parses a stream laid out in 80-byte records into an XptDocument. The stream holds a library
 * header, then for each member a member header, a descriptor header, variable descriptors, an
 * observation header and packed observation rows. ReadDocument drives the sequence and ReadMember
 * handles one member. Each handler passed to the constructor is called at a fixed stage and can
 * stop reading by returning false, and the partly read document is then returned. Stops raised
 * inside ReadMember or ReadObservations come back through the _continueReading flag, which
 * ReadDocument checks after each member. One buffer is reused for every 80-byte record, and
 * padding and member boundaries are handled with Seek, so the stream must be seekable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator.Xpt
{
	public class XptReader
	{
		/// <summary>
		/// Width of every header record and of the blocks in which observation data is read;
		/// section boundaries fall on multiples of it.
		/// </summary>
		private const int CHUNK_SIZE = 80;

		private readonly Func<XptDocument, bool> _documentMetadataReadHandler;
		private readonly Func<XptMember, bool> _metaDataReadHandler;
		private readonly Func<XptMember, bool> _nameStrReadHandler;
		private readonly Func<XptDocument, XptMember, bool> _endOfMemberHandler;
		/// <summary>
		/// When false, rows are still located and tested for emptiness, but the observation handler
		/// receives null instead of a decoded XptObservation.
		/// </summary>
		private readonly bool _createObservationObjects;
		private readonly bool _fileAlignedCharColumns;
		private readonly Func<XptMember, XptObservation, bool> _observationHandler;

		/// <summary>
		/// Cleared when a member-level or observation handler asks to stop; set again at the start
		/// of each ReadDocument call, so one reader instance can read several streams.
		/// </summary>
		private bool _continueReading = true;

		public XptReader(Func<XptDocument, bool> documentMetadataReadHandler = null, 
                         Func<XptMember, bool> metaDataReadHandler = null,
                         Func<XptMember, bool> nameStrReadFunction = null,
						 Func<XptMember, XptObservation, bool> observationCheckFunction = null,
						 Func<XptDocument, XptMember, bool> memberReadFunction = null,
						 bool createObservationObjects = true,
						 bool fileAlignedCharColumns = false)
		{
			_documentMetadataReadHandler = documentMetadataReadHandler;
			_metaDataReadHandler = metaDataReadHandler;
			_nameStrReadHandler = nameStrReadFunction;
			// Without an observation handler, rows are appended to member.Observations; a custom
			// handler replaces this, so rows are kept only if that handler keeps them.
			_observationHandler = observationCheckFunction ?? StoreObservationInDocument;
			_endOfMemberHandler = memberReadFunction;
			_createObservationObjects = createObservationObjects;
			// Char values keep the blank padding of their column width in the file.
			_fileAlignedCharColumns = fileAlignedCharColumns;
		}

		public XptDocument ReadDocument(Stream stream)
		{
			this._continueReading = true;
			var document = new XptDocument();
			const int bytesToRead = CHUNK_SIZE;
			var buffer = new byte[bytesToRead];

			ReadLibraryHeader(stream, document, buffer, bytesToRead);

			if (this._documentMetadataReadHandler != null && !this._documentMetadataReadHandler(document))
			{
				return document;
			}

			// ReadMember returns null only when the stream yields no bytes where a member header
			// should start, which ends the loop normally.
			var member = this.ReadMember(stream, buffer, bytesToRead);
			while (member != null)
			{
				// The member is added even when its reading was stopped early, so the last member
				// may lack namestrs or observations.
				document.Members.Add(member);
				if (this._endOfMemberHandler != null && !this._endOfMemberHandler(document, member))
				{
					return document;
				}
				if(!this._continueReading)
				{
					return document;
				}

				member = this.ReadMember(stream, buffer, bytesToRead);
			}

			return document;
		}

		private void ReadLibraryHeader(Stream stream, XptDocument document, byte[] buffer, int bytesToRead)
		{
            string errorMessage = I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_library_header_error");
			// Consumes three records: the fixed library header; one with version and operating
			// system at offsets 24 and 32 and the creation date in its last 16 bytes; and one
			// starting with the modification date. A short read or a wrong first record throws
			// IOException with a localized message.
			var bytesRead = stream.Read(buffer, 0, bytesToRead);
			var header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			if (bytesRead != bytesToRead || !header.StartsWith("HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000"))
			{
				throw new IOException(errorMessage);
			}

			bytesRead = stream.Read(buffer, 0, bytesToRead);
			if (bytesRead != bytesToRead)
			{
				throw new IOException(errorMessage);
			}
			header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			document.SasVersion = XptDataConverter.RemoveNullCharacters(header.Substring(24, 8)).TrimEnd();
			document.OperatingSystem = XptDataConverter.RemoveNullCharacters(header.Substring(32, 8)).TrimEnd();
			document.CreationDate = XptDataConverter.ConvertToDateTime(header.Substring(64, 16));

			bytesRead = stream.Read(buffer, 0, bytesToRead);
			if (bytesRead != bytesToRead)
			{
				throw new IOException(errorMessage);
			}
			header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			document.ModificationDate = XptDataConverter.ConvertToDateTime(header.Substring(0, 16));
		}

		private XptMember ReadMember(Stream stream, byte[] buffer, int bytesToRead)
		{
			var member = new XptMember();
			var nameStrLength = ReadMemberHeader(stream, member, buffer, bytesToRead);
			if (nameStrLength == -1)
			{
				// no member header -> end of reading
				return null;
			}
			ReadDscrptrHeader(stream, member, buffer, bytesToRead);
			
			// A stop here leaves the stream after the descriptor records; ReadDocument then
			// returns without reading further.
			if (this._metaDataReadHandler != null && !this._metaDataReadHandler(member))
			{
				this._continueReading = false;
				return member;
			}

			ReadNameStrings(stream, member, buffer, bytesToRead, nameStrLength);

			if (this._nameStrReadHandler != null && !this._nameStrReadHandler(member))
			{
				this._continueReading = false;
				return member;
			}

			// Observations can only be read after the namestrs, because each row's width is the
			// sum of their lengths.
			ReadObsHeader(stream, buffer, bytesToRead);
			ReadObservations(stream, buffer, member);
			return member;
		}

		private int ReadMemberHeader(Stream stream, XptMember member, byte[] buffer, int bytesToRead)
		{
            string errorMessage = I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_member_header_error");
			var bytesRead = stream.Read(buffer, 0, bytesToRead);
			// Zero bytes here means end of stream and is reported as -1 rather than an error; a
			// partial record still throws.
			if (bytesRead <= 0)
			{
				return -1;
			}
			var header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			if (bytesRead != bytesToRead || !header.StartsWith("HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000"))
			{
				throw new IOException(errorMessage);
			}
			try
			{
				// Worked example: XptWriter appends 140 to the 75-character fixed prefix and
				// blank-pads to 80. Trimming leaves text ending in 0140, and the last four
				// characters parse to 140. A non-numeric tail surfaces as IOException wrapping the
				// parse error.
				var lengthOffsetTrimmed = header.TrimEnd();
				// last 4 digits show the width reserved for the namestr
				return int.Parse(lengthOffsetTrimmed.Substring(lengthOffsetTrimmed.Length - 4, 4));
			}
			catch (Exception ex)
			{
				throw new IOException(errorMessage, ex);
			}
		}

		private void ReadDscrptrHeader(Stream stream, XptMember member, byte[] buffer, int bytesToRead)
		{
            string errorMessage = I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_descriptor_header_error");
			// Reads three records. The first is the fixed descriptor header. The second holds the
			// data set name at offset 8, the SASDATA marker at 16, version, operating system and
			// creation date. The third holds the modification date, the 40-byte label at 32 and
			// the 8-byte type at 72.
			var bytesRead = stream.Read(buffer, 0, bytesToRead);
			var header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			if (bytesRead != bytesToRead || !header.StartsWith("HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000"))
			{
				throw new IOException(errorMessage);
			}

			bytesRead = stream.Read(buffer, 0, bytesToRead);
			if (bytesRead != bytesToRead)
			{
				throw new IOException(errorMessage);
			}
			header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			member.DataSetName = header.Substring(8, 8).TrimEnd();
			// Only the exact text SASDATA, after trimming, marks the data set as created.
			member.IsDataSetCreated = header.Substring(16, 8).TrimEnd().Equals("SASDATA");
			member.SasVersion = XptDataConverter.RemoveNullCharacters(header.Substring(24, 8)).TrimEnd();
			member.OperatingSystem = XptDataConverter.RemoveNullCharacters(header.Substring(32, 8)).TrimEnd();
			member.CreationDate = XptDataConverter.ConvertToDateTime(header.Substring(64, 16));

			bytesRead = stream.Read(buffer, 0, bytesToRead);
			if (bytesRead != bytesToRead)
			{
				throw new IOException(errorMessage);
			}
			header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			member.ModificationDate = XptDataConverter.ConvertToDateTime(header.Substring(0, 16));
			member.DataSetLabel = header.Substring(32, 40).TrimEnd();
			member.DataSetType = header.Substring(72, 8).TrimEnd();
		}

		private void ReadNameStrings(Stream stream, XptMember member, byte[] buffer, int bytesToRead, int nameStrLength)
		{
            string errorMessage = I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_error");
			// first header
			var bytesRead = stream.Read(buffer, 0, bytesToRead);
			var header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			if (bytesRead != bytesToRead || !header.StartsWith("HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000"))
			{
				throw new IOException(errorMessage);
			}

			// read an int with length 4 beginning at offset 54
			var numberOfVariables = int.Parse(header.Substring(54, 4));

			var nameStrs = new List<XptNameStr>(numberOfVariables);
			// One buffer, sized by the width from the member header, is reused for every
			// descriptor. The XptNameStr constructor extracts strings and numbers from it, so
			// reuse does not alter earlier entries.
			var namestrBuffer = new byte[nameStrLength];
			// With zero variables nothing is read here, and the padding calculation below yields
			// 80, so nothing is skipped either.
			for (int i = 0; i < numberOfVariables; i++)
			{
				bytesRead = stream.Read(namestrBuffer, 0, nameStrLength);
				if (bytesRead != nameStrLength)
				{
                    throw new IOException(I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_incomplete_error"));
				}
				var individualArray = namestrBuffer;
				var nameStr = new XptNameStr(individualArray);
				nameStrs.Add(nameStr);
			}

			// if not all HEADERs have 80 characters left:
			var paddingByteBoundary = (CHUNK_SIZE - ((nameStrLength * numberOfVariables) % CHUNK_SIZE));
			if (paddingByteBoundary < CHUNK_SIZE) // if already at boundary, there was no padding
			{
				stream.Seek(paddingByteBoundary, SeekOrigin.Current);
			}

			member.NameStrs = nameStrs;
		}

		private void ReadObsHeader(Stream stream, byte[] buffer, int bytesToRead)
		{
            string errorMessage = I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_read_observation_header_error");
			var bytesRead = stream.Read(buffer, 0, bytesToRead);
			var header = Encoding.ASCII.GetString(buffer, 0, bytesRead);
			if (bytesRead != bytesToRead || !header.StartsWith("HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000"))
			{
				throw new IOException(errorMessage);
			}
		}

		private void ReadObservations(Stream stream, byte[] buffer, XptMember member)
		{
			// total length of one observation:
			var nameStrLengthTotal = member.NameStrs.Aggregate(0, (i, nameStr) => (i + nameStr.Length));
			var namestrBuffer = new byte[nameStrLengthTotal];
			var namestrPosition = 0;

			var bytesRead = stream.Read(buffer, 0, buffer.Length);
			// Reading continues while full 80-byte blocks arrive; a shorter read, including end of
			// stream, ends this member.
			while (bytesRead == buffer.Length)
			{
				// A member header belongs to the next member, so the stream is moved back 80 bytes
				// for ReadMemberHeader to read it again.
				if (IsNewMemberHeader(buffer))
				{
					stream.Seek(-1 * buffer.Length, SeekOrigin.Current);
					return;
				}

				// read each character of MEMBER buffer
				var memberBufferPosition = 0;
				// With a zero row width the block is ignored, which keeps the copy loop from
				// spinning forever.
				while (memberBufferPosition < buffer.Length && nameStrLengthTotal > 0)
				{
					while (memberBufferPosition < buffer.Length && namestrPosition < nameStrLengthTotal)
					{
						namestrBuffer[namestrPosition] = buffer[memberBufferPosition];
						namestrPosition++;
						memberBufferPosition++;
					}

					// A zero row length never reaches this point; the enclosing loop skips such
					// records.
					if (namestrPosition == nameStrLengthTotal)
					{
						// reset for next cycle
						namestrPosition = 0;
						// Rows made only of blanks are skipped. This passes over the blank padding
						// at the end of the last block, and also drops any genuine row whose bytes
						// are all blanks.
						if (!IsObservationEmpty(namestrBuffer))
						{
							XptObservation observation = null;
							if (this._createObservationObjects)
							{
								observation = new XptObservation(namestrBuffer, member.NameStrs, _fileAlignedCharColumns);
							}
							// A false return stops this member and, through _continueReading, the
							// whole document.
							if (!this._observationHandler(member, observation))
							{
								this._continueReading = false;
								return;
							}
						}
					}
				}
				bytesRead = stream.Read(buffer, 0, buffer.Length);
			}

			// && binds tighter than ||, so a nonzero partial read that leaves the stream off an
			// 80-byte boundary throws, while a clean end with zero bytes read passes.
			if (bytesRead > 0 && stream.Position % 80 != 0 || bytesRead > CHUNK_SIZE)
			{
                throw new Exception(string.Format(I18N.L10N("i18n_txt_rpt_ectd_xpt_reader_byte_offset_error"), bytesRead, stream.Position, nameStrLengthTotal, CHUNK_SIZE));
			}
		}

		/// <summary>
		/// Compares the ASCII text of the whole buffer, so it matches only when the buffer begins
		/// with the member header record.
		/// </summary>
		public static bool IsNewMemberHeader(byte[] buffer)
		{
			return Encoding.ASCII.GetString(buffer).StartsWith("HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000");
		}

		private static bool IsObservationEmpty(IEnumerable<byte> bytes)
		{
			// 0x20 is the ASCII space used as padding.
			return bytes.All(b => b == 0x20);
		}

		private bool StoreObservationInDocument(XptMember member, XptObservation observation)
		{
			// Adds the observation, which is null when _createObservationObjects is false, and
			// returns true so reading continues.
			member.Observations.Add(observation);
			return true;
		}
	}
}
