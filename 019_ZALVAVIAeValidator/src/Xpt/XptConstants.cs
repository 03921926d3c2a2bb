namespace ZALVAVIA.eValidator.Xpt {
    /// <summary>
    /// The header records are compared character for character, so changing any of these strings
    /// stops matching files from being recognized.
    /// </summary>
    public static class XptConstants {
        /// <summary>
        /// The header to be expected as the first line of the library header
        /// </summary>
        public const string LibraryHeader = "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000";

        /// <summary>
        /// The header to be expected as the first line of the member header.
        /// It ends after 75 characters; when writing, <see cref="MemberHeaderWriteSuffix"/> is appended
        /// </summary>
        public const string MemberHeader = "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000";
        /// <summary>
        /// Appended after the 75 characters of MemberHeader to make the full header line when
        /// writing.
        /// </summary>
        public const string MemberHeaderWriteSuffix = "140";

        /// <summary>
        /// The header to be expected as the first line of the descriptor header
        /// </summary>
        public const string DscrptrHeader = "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000";

        /// <summary>
        /// The header to expect for the NAMESTR records. It must be worked with only the first 54 characters because NUMBER is indefinite
        /// </summary>
        public const string NamestrHeader = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000";
        /// <summary>
        /// The format of the header written before the <see cref="XptNameStr"/> records
        /// </summary>
        public const string NameStrHeaderFormat = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000{0}00000000000000000000";

        /// <summary>
        /// The header to expect for the OBS records
        /// </summary>
        public const string ObsHeader = "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000";

        /// <summary>
        /// The string at position 25 - 31 in the MemberHeader extension that signals the dataset is created
        /// </summary>
        public const string SasDataSetIsCreated = "SASDATA";

        /// <summary>
        /// The default line width of a written line
        /// </summary>
        public const int LineWidth = 80;

        /// <summary>
        /// These names become XML element names, and the XML reader expects the same ones, so
        /// renaming them breaks round trips of existing files.
        /// </summary>
        public const string XmlTagDocument = "XptDocument";

        public const string XmlTagDocumentMetadata = "Metadata";
        public const string XmlTagDocumentMetadataSasVersion = "SasVersion";
        public const string XmlTagDocumentMetadataOperatingSystem = "OperatingSystem";
        public const string XmlTagDocumentMetadataCreationDate = "CreationDate";
        public const string XmlTagDocumentMetadataModificationDate = "ModificationDate";

        public const string XmlTagMember = "Member";
        public const string XmlTagMemberName = "Name";

        /// <summary>
        /// Same name as the document metadata tag; the two are told apart only by their parent
        /// element.
        /// </summary>
        public const string XmlTagMemberMetadata = "Metadata";
        public const string XmlTagMemberMetadataIsDataSetCreated = "IsDataSetCreated";
        public const string XmlTagMemberMetadataDataSetLabel = "DataSetLabel";
        public const string XmlTagMemberMetadataDataSetType = "DataSetType";
        public const string XmlTagMemberMetadataSasVersion = "SasVersion";
        public const string XmlTagMemberMetadataOperatingSystem = "OperatingSystem";
        public const string XmlTagMemberMetadataCreationDate = "CreationDate";
        public const string XmlTagMemberMetadataModificationDate = "ModificationDate";

        public const string XmlTagNameStrs = "NameStrs";
        public const string XmlTagNameStr = "NameStr";
        public const string XmlTagNameStrType = "Type";
        public const string XmlTagNameStrHashOfName = "HashOfName";
        public const string XmlTagNameStrLength = "Length";
        public const string XmlTagNameStrIndex = "Index";
        public const string XmlTagNameStrName = "Name";
        public const string XmlTagNameStrLabel = "Label";
        public const string XmlTagNameStrFormat = "Format";
        public const string XmlTagNameStrFormatFieldLength = "FormatFieldLength";
        public const string XmlTagNameStrFormatNumberOfDecimals = "FormatNumberOfDecimals";
        public const string XmlTagNameStrFormatJustification = "FormatJustification";
        public const string XmlTagNameStrInputFormat = "InputFormat";
        public const string XmlTagNameStrInputFormatLength = "InputFormatLength";
        public const string XmlTagNameStrInputFormatDecimals = "InputFormatDecimals";
        public const string XmlTagNameStrPosition = "Position";

        public const string XmlTagObservations = "Observations";
        public const string XmlTagObservation = "Observation";



        /// <summary>
        /// Two-digit year, so the century is inferred when the text is parsed back.
        /// </summary>
        public const string XmlDateFormat = "dd-MM-yy HH:mm:ss";
        /// <summary>
        /// Uses month abbreviations, so parsing depends on culture; for example 27DEC21:14:05:00.
        /// </summary>
        public const string NativeDateFormat = "ddMMMyy:HH:mm:ss";
    }
}
