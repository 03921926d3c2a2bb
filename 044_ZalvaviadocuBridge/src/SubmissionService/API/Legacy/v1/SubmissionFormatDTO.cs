/*
 * Describes a submission format with namespace, codebase, version, the publishing formats it
 * offers and backbone file information. Each publishing format may list regional variants, which
 * are themselves publishing formats and so can nest further, plus specific code types. Every
 * collection property copies the assigned sequence into a private array on set and returns an
 * empty array when nothing was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class SubmissionFormatDTO
    {
        public string Namespace { get; set; }

        public string Codebase { get; set; }

        public string Version { get; set; }

        public bool IsBase { get; set; }

        public string Type { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Setting null stores null, which reads back as an empty sequence, and a lazy query is run
        /// once at assignment.
        /// </summary>
        public IEnumerable<SubmissionPublishingFormatDTO> PublishingFormats
        {
            get
            {
                return _publishingFormats ?? Array.Empty<SubmissionPublishingFormatDTO>();
            }
            set
            {
                _publishingFormats = value?.ToArray();
            }
        }
        private SubmissionPublishingFormatDTO[] _publishingFormats;

        public BackboneInformationDTO BackboneInformation { get; set; }
    }

    public class SubmissionPublishingFormatDTO
    {
        public string Description { get; set; }
        public string Type { get; set; }

        public bool IsLicensed { get; set; }

        public string Default_Appname { get; set; }

        public bool CanValidate { get; set; }

        public bool AllowTestPublishing { get; set; }
        public bool AllowPreflightPublishing { get; set; }
        public bool AllowIncrementalPublishing { get; set; }


        public IEnumerable<SubmissionPublishingRegionalFormatDTO> Regionals
        {
            get
            {
                return _regionals ?? Array.Empty<SubmissionPublishingRegionalFormatDTO>();
            }
            set
            {
                _regionals = value?.ToArray();
            }
        }
        private SubmissionPublishingRegionalFormatDTO[] _regionals;

        public IEnumerable<SpecificPublishingTypeDTO> Specific
        {
            get
            {
                return _specifics ?? Array.Empty<SpecificPublishingTypeDTO>();
            }
            set
            {
                _specifics = value?.ToArray();
            }
        }
        private SpecificPublishingTypeDTO[] _specifics;
    }

    /// <summary>
    /// Locates the backbone by its file name, index folder path and leaf XPath.
    /// </summary>
    public class BackboneInformationDTO
    {
        public string FileName { get; set; }
        public string IndexFolderPath { get; set; }
        public string LeafXPath { get; set; }
    }

    /// <summary>
    /// Inherits all publishing-format members, including Regionals, and adds its own Codebase and
    /// RegionalCode.
    /// </summary>
    public class SubmissionPublishingRegionalFormatDTO : SubmissionPublishingFormatDTO
    {

        public string Codebase { get; set; }

        public string RegionalCode { get; set; }
    }

    /// <summary>
    /// Names a specific publishing type by code namespace, code and type.
    /// </summary>
    public class SpecificPublishingTypeDTO
    {
        public string CodeNameSpace { get; set; }

        public string Code { get; set; }
        public string Type { get; set; }

    }
}
