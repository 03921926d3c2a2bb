/*
 * Converts an XPT stream into XML by letting XptReader parse it and writing XML from the reader's
 * callbacks. ConvertToXml opens the XptDocument root element. The reader then calls back for
 * document metadata, for each member's metadata, for its NameStr columns, for each observation and
 * for the end of each member. The Member and Observations elements stay open between callbacks, so
 * the order of calls matters. Every text value passes through WriteElementString, which replaces
 * characters that are illegal in XML and records in shared state that the output now differs from
 * the input.
 */
using System;
using System.IO;
using System.Xml;
using Common.Logging;

namespace ZALVAVIA.eValidator.Xpt {
    public class XptXmlWriter : IDisposable {
        /// <summary>
        /// Created on first use, so logging is touched only when a replacement has to be reported.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<XptXmlWriter>);

        private static ILog Logger => LoggerLazy.Value;

        private readonly XmlWriter _writer;
        private readonly string _invalidCharacterReplacement;
        private readonly bool _onlyMetaData;

        /// <summary>
        /// Indicates whether WriteElement has changed anything about the content
        /// </summary>
        private bool _hasAnythingChanged;

        /// <summary>
        /// The XmlWriter is created with default settings, so disposing this object closes the XML
        /// writer but leaves targetStream open for the caller.
        /// </summary>
        public XptXmlWriter(Stream targetStream, string invalidCharacterReplacement, bool onlyMetaData) {
            _writer = XmlWriter.Create(targetStream);
            _invalidCharacterReplacement = invalidCharacterReplacement;
            _onlyMetaData = onlyMetaData;
        }

        /// <summary>
        /// Converts the .xpt stream into an equivalent xml
        /// </summary>
        /// <param name="sourceStream"></param>
        public bool ConvertToXml(Stream sourceStream) {
            _hasAnythingChanged = false;

            _writer.WriteStartDocument();
            _writer.WriteStartElement(XptConstants.XmlTagDocument);


            // The five methods below are handed over as callbacks, and their bool results go back
            // to the reader.
            XptReader reader = new XptReader(
                WriteDocumentMetaData,
                WriteMemberMetaData,
                WriteNameStrs,
                WriteObservation,
                WriteEndOfMember,
                true
            );
            reader.ReadDocument(sourceStream);

            // WriteEndDocument closes every element still open, including the XptDocument root
            // opened above.
            _writer.WriteEndDocument();

            return _hasAnythingChanged;
        }

        /// <summary>
        /// Writes a Metadata element under the root; dates use XmlDateFormat, which gives a
        /// two-digit day, month and year followed by 24-hour hours, minutes and seconds.
        /// </summary>
        private bool WriteDocumentMetaData(XptDocument document) {
            _writer.WriteStartElement(XptConstants.XmlTagDocumentMetadata);

            WriteElementString(XptConstants.XmlTagDocumentMetadataSasVersion, document.SasVersion);
            WriteElementString(XptConstants.XmlTagDocumentMetadataOperatingSystem, document.OperatingSystem);
            WriteElementString(
                XptConstants.XmlTagDocumentMetadataCreationDate,
                document.CreationDate.ToString(XptConstants.XmlDateFormat)
            );
            WriteElementString(
                XptConstants.XmlTagDocumentMetadataModificationDate,
                document.ModificationDate.ToString(XptConstants.XmlDateFormat)
            );

            _writer.WriteEndElement();

            return true;
        }

        private bool WriteMemberMetaData(XptMember xptMember) {
            // The Member element stays open after this method returns, and WriteEndOfMember closes
            // it.
            _writer.WriteStartElement(XptConstants.XmlTagMember);
            _writer.WriteAttributeString("Name", xptMember.DataSetName);

            _writer.WriteStartElement(XptConstants.XmlTagMemberMetadata);
            WriteElementString(
                XptConstants.XmlTagMemberMetadataIsDataSetCreated,
                xptMember.IsDataSetCreated.ToString()
            );
            WriteElementString(XptConstants.XmlTagMemberMetadataDataSetLabel, xptMember.DataSetLabel);
            WriteElementString(XptConstants.XmlTagMemberMetadataDataSetType, xptMember.DataSetType);
            WriteElementString(XptConstants.XmlTagMemberMetadataSasVersion, xptMember.SasVersion);
            WriteElementString(XptConstants.XmlTagMemberMetadataOperatingSystem, xptMember.OperatingSystem);
            WriteElementString(
                XptConstants.XmlTagMemberMetadataCreationDate,
                xptMember.CreationDate.ToString(XptConstants.XmlDateFormat)
            );
            WriteElementString(
                XptConstants.XmlTagMemberMetadataModificationDate,
                xptMember.ModificationDate.ToString(XptConstants.XmlDateFormat)
            );
            _writer.WriteEndElement();

            return true;
        }

        private bool WriteNameStrs(XptMember xptMember) {
            // Writes one NameStr element for each column, with every property as a child element;
            // numbers and enums are written as their ToString text.
            _writer.WriteStartElement(XptConstants.XmlTagNameStrs);

            foreach (XptNameStr xptNameStr in xptMember.NameStrs) {
                _writer.WriteStartElement(XptConstants.XmlTagNameStr);

                WriteElementString(XptConstants.XmlTagNameStrType, xptNameStr.Type.ToString());
                WriteElementString(XptConstants.XmlTagNameStrHashOfName, xptNameStr.HashOfName.ToString());
                WriteElementString(XptConstants.XmlTagNameStrLength, xptNameStr.Length.ToString());
                WriteElementString(XptConstants.XmlTagNameStrIndex, xptNameStr.Index.ToString());
                WriteElementString(XptConstants.XmlTagNameStrName, xptNameStr.Name);
                WriteElementString(XptConstants.XmlTagNameStrLabel, xptNameStr.Label);
                WriteElementString(XptConstants.XmlTagNameStrFormat, xptNameStr.Format);
                WriteElementString(XptConstants.XmlTagNameStrFormatFieldLength, xptNameStr.FormatFieldLength.ToString());
                WriteElementString(
                    XptConstants.XmlTagNameStrFormatNumberOfDecimals,
                    xptNameStr.FormatNumberOfDecimals.ToString()
                );
                WriteElementString(
                    XptConstants.XmlTagNameStrFormatJustification,
                    xptNameStr.FormatJustification.ToString()
                );
                WriteElementString(XptConstants.XmlTagNameStrInputFormat, xptNameStr.InputFormat);
                WriteElementString(
                    XptConstants.XmlTagNameStrInputFormatLength,
                    xptNameStr.InputFormatLength.ToString()
                );
                WriteElementString(
                    XptConstants.XmlTagNameStrInputFormatDecimals,
                    xptNameStr.InputFormatDecimals.ToString()
                );
                WriteElementString(XptConstants.XmlTagNameStrPosition, xptNameStr.Position.ToString());

                _writer.WriteEndElement();
            }

            _writer.WriteEndElement();

            // Observations is opened here and left open so that WriteObservation can add to it,
            // and WriteEndOfMember closes it.
            _writer.WriteStartElement(XptConstants.XmlTagObservations);

            // Returns false when only metadata was requested, and that value goes back to
            // XptReader.
            return !_onlyMetaData;
        }

        /// <summary>
        /// Writes one Observation element with a child for each column, named after the column's
        /// Name and holding the value looked up by its NameStr object, in NameStrs order.
        /// </summary>
        private bool WriteObservation(XptMember xptMember, XptObservation xptObservation) {
            _writer.WriteStartElement(XptConstants.XmlTagObservation);
            foreach (XptNameStr xptNameStr in xptMember.NameStrs) {
                // Only the value goes through character replacement; the element name is written
                // unchanged.
                WriteElementString(xptNameStr.Name, xptObservation.Values[xptNameStr].ToString());
            }

            _writer.WriteEndElement();

            return true;
        }

        /// <summary>
        /// Closes Observations and then Member, the two elements left open by WriteNameStrs and
        /// WriteMemberMetaData, so both must already have run for this member.
        /// </summary>
        private bool WriteEndOfMember(XptDocument document, XptMember member) {
            _writer.WriteEndElement(); // End observations tag
            _writer.WriteEndElement(); // End member tag

            return true;
        }


        /// <summary>
        /// If replacement changed a value, the flag is set and a warning logs both the old and the
        /// new text.
        /// </summary>
        private void WriteElementString(string localName, string value) {
            string saveValue = value.ReplaceInvalidCharacters(_invalidCharacterReplacement);
            if (saveValue != value) {
                _hasAnythingChanged = true;
                Logger.Warn(handler => {
                    handler("Replaced characters illegal in XML which changed \"{0}\" to \"{1}\".", value, saveValue);
                });
            }
            _writer.WriteElementString(localName, saveValue);
        }


        public void Dispose() {
            _writer?.Dispose();
        }
    }
}
