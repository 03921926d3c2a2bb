/*
 * Copies a docuBridge submission import into the DTO used by the submission service: flags, path
 * and child application and sequence pass through unchanged. Attribute presets are added only for
 * an import that is not grouped under a child application. Each preset is converted by the
 * attribute mapping in AssemblerCore.
 */
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace ZALVAVIA.Automator.DocuBridge222
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides static methods to convert docuBridgeConnector representations to DTOs.
    /// </summary>
    public static class Assembler
    {
        /// <summary>
        /// Converts a submission import to its respective dto.
        /// </summary>
        public static ImportSubmissionDTO ToDTO(this docuBridge.ImportSubmission import)
        {
            // When GroupedChildApp holds any non-blank text, AttributePresets is null. Otherwise a
            // null preset collection becomes an empty list, and each attribute's values are copied
            // into a new list.
            return new ImportSubmissionDTO
            {
                AttributePresets = string.IsNullOrWhiteSpace(import.GroupedChildApp)
                    ? new List<AttributeDTO>(import.AttributePresets?.Select(a => a.ToDTO()) ?? Enumerable.Empty<AttributeDTO>())
                    : null,
                IncludeBookmarks = import.IncludeBookmarks,
                IncludeHyperlinks = import.IncludeHyperlinks,
                Path = import.Path,
                SetAsCurrentVersion = import.SetAsCurrentVersion,
                AsChildApplication = import.GroupedChildApp,
                AsChildSequence = import.GroupedChildSeq
            };
        }
    }
}
