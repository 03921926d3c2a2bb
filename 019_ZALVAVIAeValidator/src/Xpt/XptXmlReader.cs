/*
 * Reads an XML form of an XPT document and raises the same callback stages as XptReader: document
 * metadata, member metadata, namestrs, each observation, and end of member. The root is
 * XptDocument, holding a Metadata element and Member elements. Each Member has a Name attribute
 * and contains Metadata, NameStrs and Observations. Child elements are read in fixed order by
 * name, so a missing or reordered element throws an XmlException. When a member-level or
 * observation handler returns false, the reader skips to the closing root tag, so the current
 * member is still returned and no later members are read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator.Xpt
{
	public class XptXmlReader
	{
		private readonly Func<XptDocument, bool> _documentMetadataReadHandler;
		private readonly Func<XptMember, bool> _memberMetaDataReadHandler;
		private readonly Func<XptMember, bool> _nameStrReadHandler;
		private readonly Func<XptMember, XptObservation, bool> _observationHandler;
		private readonly Func<XptDocument, XptMember, bool> _endOfMemberHandler;

		public XptXmlReader(Func<XptDocument, bool> documentMetadataReadHandler = null,
							Func<XptMember, bool> memberMetaDataReadHandler = null,
							Func<XptMember, bool> nameStrReadHandler = null,
							Func<XptMember, XptObservation, bool> observationHandler = null,
							Func<XptDocument, XptMember, bool> endOfMemberHandler = null)
		{
			_documentMetadataReadHandler = documentMetadataReadHandler;
			_memberMetaDataReadHandler = memberMetaDataReadHandler;
			_nameStrReadHandler = nameStrReadHandler;
			// Without a handler, observations are collected in member.Observations; with one,
			// keeping them is up to the handler.
			_observationHandler = observationHandler ?? StoreObservationInMember;
			_endOfMemberHandler = endOfMemberHandler;
		}

		private bool StoreObservationInMember(XptMember member, XptObservation observation)
		{
			member.Observations.Add(observation);
			return true;
		}

		public XptDocument Read(Stream inputStream)
		{
			var document = new XptDocument();

			// IgnoreWhitespace lets the Name checks in ReadMember, ReadNameStrs and
			// ReadObservations see the next element rather than whitespace text nodes.
			using (var reader = XmlReader.Create(inputStream, new XmlReaderSettings() {IgnoreWhitespace = true}))
			{
				reader.MoveToContent();
				reader.ReadStartElement("XptDocument");
				this.ReadDocumentMetadata(reader, document);

				if (this._documentMetadataReadHandler != null && !this._documentMetadataReadHandler(document))
				{
					return document;
				}

				// The loop ends when the current node is no longer a Member, normally at the
				// closing XptDocument tag.
				var member = ReadMember(reader);
				while (member != null)
				{
					document.Members.Add(member);
					// The end-of-member handler runs even for a member whose reading was stopped
					// early.
					if (this._endOfMemberHandler != null && !this._endOfMemberHandler(document, member))
					{
						return document;
					}

					member = ReadMember(reader);
				}

				// Consumes the closing XptDocument tag; the SkipToEndOfDocument paths leave the
				// reader on it as well.
				reader.ReadEndElement();
			}

			return document;
		}

		private void ReadDocumentMetadata(XmlReader reader, XptDocument document)
		{
			reader.ReadStartElement("Metadata");
			document.SasVersion = reader.ReadElementContentAsString("SasVersion", string.Empty);
			document.OperatingSystem = reader.ReadElementContentAsString("OperatingSystem", string.Empty);
			document.CreationDate = ReadDateTimeFromElement(reader, "CreationDate");
			document.ModificationDate = ReadDateTimeFromElement(reader, "ModificationDate");
			reader.ReadEndElement();
		}

		private XptMember ReadMember(XmlReader reader)
		{
			// Any node other than a Member, including the root's end tag, ends the member list.
			if (reader.Name != "Member")
			{
				return null;
			}

			var member = new XptMember();
			// The Name attribute is required. MoveToElement then returns from the attribute to the
			// element node so ReadStartElement can consume the start tag.
			if (!reader.MoveToAttribute("Name") || !reader.ReadAttributeValue())
			{
				throw new Exception(I18N.L10N("i18n_txt_rpt_ectd_xml_reader_member_without_name_error"));
			}
			member.DataSetName = reader.Value;
			reader.MoveToElement();
			reader.ReadStartElement("Member");
			this.ReadMemberMetadata(reader, member);

			// Returning early moves the reader to the closing XptDocument tag, so a following
			// ReadMember call returns null.
			if (this._memberMetaDataReadHandler != null && !this._memberMetaDataReadHandler(member))
			{
				SkipToEndOfDocument(reader);
				return member;
			}

			this.ReadNameStrs(reader, member);

			if (this._nameStrReadHandler != null && !this._nameStrReadHandler(member))
			{
				SkipToEndOfDocument(reader);
				return member;
			}

			this.ReadObservations(reader, member);
			// Depth is 0 only when an observation handler stopped reading and the reader already
			// sits on the closing root tag; then there is no Member end tag to consume.
			if (reader.Depth > 0)
			{
				reader.ReadEndElement();
			}
			return member;
		}

		private static void SkipToEndOfDocument(XmlReader reader)
		{
			// Skip moves past the current node and its subtree. Repeating it while depth is above
			// 0 walks over remaining siblings and out through closing tags until the root end tag
			// or the end of input.
			while (reader.Depth > 0 && !reader.EOF)
			{
				reader.Skip();
			}
		}

		private void ReadMemberMetadata(XmlReader reader, XptMember member)
		{
			reader.ReadStartElement("Metadata");
            // Member metadata must appear in this order, which differs from the document metadata
            // order. IsDataSetCreated text is converted by Misc.BoolFromString.
            member.IsDataSetCreated = Misc.BoolFromString(reader.ReadElementContentAsString("IsDataSetCreated", string.Empty));
            member.DataSetLabel = reader.ReadElementContentAsString("DataSetLabel", string.Empty);
			member.DataSetType = reader.ReadElementContentAsString("DataSetType", string.Empty);
			member.SasVersion = reader.ReadElementContentAsString("SasVersion", string.Empty);
			member.OperatingSystem = reader.ReadElementContentAsString("OperatingSystem", string.Empty);
			member.CreationDate = ReadDateTimeFromElement(reader, "CreationDate");
			member.ModificationDate = ReadDateTimeFromElement(reader, "ModificationDate");
			reader.ReadEndElement();
		}

		private void ReadNameStrs(XmlReader reader, XptMember member)
		{
			reader.MoveToContent();
			// IsEmptyElement must be captured before ReadStartElement, because an empty NameStrs
			// element is fully consumed by it and has no end tag to read afterwards.
			var isEmptyNameStrs = reader.IsEmptyElement;
			reader.ReadStartElement("NameStrs");
			if (isEmptyNameStrs)
			{
				return;
			}
			while (reader.Name == "NameStr")
			{
				reader.ReadStartElement("NameStr");
				
				// Integer fields are read as int and cast to short, which by default keeps only
				// the low 16 bits; for example, 70000 becomes 4464.
				var nameStr = new XptNameStr
				{
                    Type = ReadNameStrTypeFromElement(reader, "Type"),
                    HashOfName = (short) reader.ReadElementContentAsInt("HashOfName", string.Empty),
                    Length = (short) reader.ReadElementContentAsInt("Length", string.Empty),
                    Index = (short) reader.ReadElementContentAsInt("Index", string.Empty),
                    Name = reader.ReadElementContentAsString("Name", string.Empty),
                    Label = reader.ReadElementContentAsString("Label", string.Empty),
                    Format = reader.ReadElementContentAsString("Format", string.Empty),
                    FormatFieldLength = (short) reader.ReadElementContentAsInt("FormatFieldLength", string.Empty),
                    FormatNumberOfDecimals = (short) reader.ReadElementContentAsInt("FormatNumberOfDecimals", string.Empty),
                    FormatJustification = ReadJustificationFromElement(reader, "FormatJustification"),
                    InputFormat = reader.ReadElementContentAsString("InputFormat", string.Empty),
                    InputFormatLength = (short) reader.ReadElementContentAsInt("InputFormatLength", string.Empty),
                    InputFormatDecimals = (short) reader.ReadElementContentAsInt("InputFormatDecimals", string.Empty),
                    Position = reader.ReadElementContentAsInt("Position", string.Empty),
				};

				// Namestrs are kept in document order, and ReadObservations relies on that order
				// to match the child elements of each observation.
				member.NameStrs.Add(nameStr);
				reader.ReadEndElement();
			}
			reader.ReadEndElement();
		}

		private void ReadObservations(XmlReader reader, XptMember member)
		{
			reader.MoveToContent();
			var isEmptyObservations = reader.IsEmptyElement;
			reader.ReadStartElement("Observations");
			if (isEmptyObservations)
			{
				return;
			}
			while (reader.Name == "Observation")
			{
				reader.ReadStartElement("Observation");
				var observation = new XptObservation();
				foreach (var nameStr in member.NameStrs)
				{
					// Each observation must list one child per namestr, named after it and in
					// namestr order. Char values are kept as read; all others are parsed with
					// Double.Parse under the current culture.
					var value = reader.ReadElementContentAsString(nameStr.Name, string.Empty);
					if (nameStr.Type == XptNameStrType.Char)
					{
						observation.Values[nameStr] = value;
					}
					else
					{
						observation.Values[nameStr] = Double.Parse(value);
					}
				}

				if (this._observationHandler != null && !this._observationHandler(member, observation))
				{
					// Stopping early skips the rest of the document. Later reads then find no further
					// members.
					SkipToEndOfDocument(reader);
					return;
				}
				reader.ReadEndElement();
			}
			reader.ReadEndElement();
		}

		private static DateTime ReadDateTimeFromElement(XmlReader reader, string elementName)
		{
			// Parsed with the invariant culture in the exact pattern dd-MM-yy HH:mm:ss; any other
			// text throws FormatException.
			return DateTime.ParseExact(reader.ReadElementContentAsString(elementName, string.Empty), "dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private static XptNameStrType ReadNameStrTypeFromElement(XmlReader reader, string elementName)
		{
			var string_XptNameStr_Type = reader.ReadElementContentAsString(elementName, string.Empty);
			XptNameStrType parsedType;
			// Enum.TryParse accepts case-sensitive member names and numeric strings; a numeric
			// string yields that value even if no member has it.
			if (!Enum.TryParse(string_XptNameStr_Type, out parsedType))
			{
                throw new Exception(string.Format(I18N.L10N("i18n_txt_rpt_ectd_xml_reader_invalid_namestr_type_error"), string_XptNameStr_Type));
			}
			return parsedType;
		}

		private static XptJustification ReadJustificationFromElement(XmlReader reader, string elementName)
		{
			var string_XptNameStr_Justification = reader.ReadElementContentAsString(elementName, string.Empty);
			XptJustification parsedJustification;
			// Follows the same rules as the namestr type: unparsable text throws with a localized
			// message that includes the value.
			if (!Enum.TryParse(string_XptNameStr_Justification, out parsedJustification))
			{
                throw new Exception(string.Format(I18N.L10N("i18n_txt_rpt_ectd_xml_reader_invalid_format_justification_error"), string_XptNameStr_Justification));
			}
			return parsedJustification;
		}
	}
}
