/*
 * Checks, as an exported workflow rule, that a sequence's m2\23-qos folder holds only qos*.pdf
 * files once such a file is present. The composition container fills the imported profile and
 * runtime data, and Initialize wraps them in an Extension. The check reads the sequence path
 * through that Extension, scans the folder and reports any other file names as one finding.
 * Initialize must run first, since Extension stays null until then.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ActionParameters = System.Collections.Generic.Dictionary<string, ZALVAVIA.Automator.ActionParam>;

namespace ZALVAVIA.eValidator {
    /// <summary>
    /// eVExtension
    /// </summary>
    public class eVExtension_eCTD_EU {
        [Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;

        [Import]
        private ZALVAVIA.Automator.IProfileData _profileData;

        [Import]
        private ZALVAVIA.Automator.IWorkflowRuntimeData _runtimeData;

        [Import]
        private ZALVAVIA.Automator.ILicenseData _licenseData;

        private ZALVAVIA.Automator.Globals.Extension Extension;

        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "EU";
        private const string P_XML_FILE = "xml_file";
        private const string P_BACKBONE_KEY = "backbone_key";

        /// <summary>
        /// Initializes the extension
        /// </summary>
        /// <param name="context">context (name of business process)</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "EU_eCTD")]
        public void Initialize(string context = null) {
            Extension = new Extension(_profileData, _runtimeData);
        }

        /// <summary>
        /// M2/23-qos granularity validation rule
        /// </summary>
        /// <param name="rule">rule</param>
        /// <param name="modParams">modParams</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{68DA3C26-9C33-4A54-89BC-24D7B98BAA9F}", Category = CATEGORY, Subject = SUBJECT, Check = "M2/23-qos granularity", Parameters = "", LicKey = "EU_eCTD")]
        public void Check_m2_23qos(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
            // Picks which of the rule's implementations applies to these parameters; the same
            // index is passed back with the finding.
            int index = Extension.GetActionParamsIndex(rule, modParams);
            ActionParameters actionParameters = rule.Implementations[index].ActionParameters;
            string seqpath = Extension.GetVariable<string>("r_sequence_path_backslash");
            // With no such folder there is nothing to check, so the rule passes without a finding.
            if (!Directory.Exists(Path.Combine(seqpath, @"m2\23-qos\"))) {
                return;
            }
            // The rule applies only when at least one qos*.pdf exists and something else sits
            // beside it; a lone qos file, or a folder with no qos file, yields no finding.
            if (Directory.GetFiles(Path.Combine(seqpath, @"m2\23-qos\"), @"qos*.pdf").Length != 0
                    && Directory.GetFiles(Path.Combine(seqpath, @"m2\23-qos\")).Length > 1) {
                var di = new DirectoryInfo(Path.Combine(seqpath, @"m2\23-qos\"));
                var msg = "";
                foreach (var fi in di.GetFiles()) {
                    // For qos.pdf, qos-annex.pdf and notes.doc, only notes.doc is collected.
                    if (!(fi.Name.StartsWith(@"qos") && fi.Name.EndsWith(@".pdf"))) { // exception for qos*.pdf
                        // Names are joined with "; " so several files read as one list.
                        if (!string.IsNullOrEmpty(msg)) {
                            msg += "; ";
                        }
                        msg += fi.Name;
                    }
                }
                if (!string.IsNullOrEmpty(msg)) {
                    // The joined list is passed as the single argument alongside the illegal-files
                    // text key.
                    Extension.Finding(rule, index, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_CUSTOM_ILLEGAL_FILES), false, new string[] { msg });
                }
            }

            return;
        }
    }
}
