/*
 * Checks the table-of-contents PDFs in a submission folder and reports problems through the shared
 * Extension helper. Composition fills the imported profile and runtime data, and Initialize must
 * then build Extension from them, because both check methods call it. Each check takes its folder
 * from the path parameter of the active implementation, or from the r_sequence_path_backslash
 * variable when that parameter is empty. It then inspects the file system and calls
 * Extension.Finding once per problem.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static ZALVAVIA.eValidator.LocalDef;

namespace ZALVAVIA.eValidator
{

    public class eVExtension_NeeS
    {

        [Import]
        private CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// This field stays null until Initialize runs, so calling a check before Initialize throws
        /// NullReferenceException.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        private const string CATEGORY = "NeeS";
        private const string SUBJECT = "Tables of Contents";

        private const string P_PATH = "path";

        /// <summary>
        /// Initialize is exported twice with an empty Id, once under NeeS and once under VNeeS, so
        /// the same setup serves both groups of checks.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport
         (Id = "",
         Category = CATEGORY,
         Subject = SUBJECT,
         Check = "",
         Parameters = "",
         LicKey = "NeeS")]
        [WorkflowExtensionExport(Id = "", Category = "VNeeS", Subject = SUBJECT, Check = "", Parameters = "", LicKey = "NeeS")]
        public void Initialize(string context = null)
        {
            Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
        }

        // NeeS criterion 1.4
        [Export("MethodExport")]
        [WorkflowExtensionExport
         (Id = "{5B4E9859-7220-483B-A2F5-D849E7C4EF01}",
         Category = CATEGORY,
         Subject = SUBJECT,
         Check = "Module TOC existence (crit. #1.4)",
         Parameters = P_PATH,
         LicKey = "NeeS")]
        public void Check_NeeS_Criterion_1_4(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {

            // This is the index of the implementation whose parameters apply to this run. The same
            // index goes into every Finding call so that results attach to that implementation.
            int activeImplementation = Extension.GetActionParamsIndex(rule, modParams);
            var actionParameters = rule.Implementations[activeImplementation].ActionParameters;
            string xpath = Extension.GetParamResolved(P_PATH, actionParameters, modParams, false);

            // An empty or unresolved path parameter falls back to the sequence folder stored in
            // the runtime variables.
            if (string.IsNullOrEmpty(xpath))
            {
                xpath = Extension.GetVariable<string>("r_sequence_path_backslash");
            }

            // Each probe joins the folder with a fixed backslash subpath, so seq plus
            // m2\m2-toc.pdf gives seq\m2\m2-toc.pdf.
            bool m1_toc_exists = System.IO.File.Exists(Path.Combine(xpath, "m1\\m1-toc.pdf"));
            bool m2_toc_exists = System.IO.File.Exists(Path.Combine(xpath, "m2\\m2-toc.pdf"));
            bool m3_toc_exists = System.IO.File.Exists(Path.Combine(xpath, "m3\\m3-toc.pdf"));
            bool m4_toc_exists = System.IO.File.Exists(Path.Combine(xpath, "m4\\m4-toc.pdf"));
            bool m5_toc_exists = System.IO.File.Exists(Path.Combine(xpath, "m5\\m5-toc.pdf"));

            // The single | evaluates all five probes. When no module TOC exists at all, this check
            // reports nothing.
            if (m1_toc_exists | m2_toc_exists | m3_toc_exists | m4_toc_exists | m5_toc_exists)
            {
                // A module is flagged only when its folder exists but its TOC does not. For
                // example, with m1 and m3 TOCs present, an m2 folder without a TOC and no m4 or m5
                // folder, the check yields one finding, for m2.
                if (!m1_toc_exists && Directory.Exists(Path.Combine(xpath, "m1")))
                {
                    Extension.Finding(rule, activeImplementation, I18N.AddWrapper(I18N_TXT_RPT_MISSING_TOCS),
                        false, new string[] { I18N.AddWrapper(I18N_TXT_RPT_MISSING_M1_TOC) });
                }
                if (!m2_toc_exists && Directory.Exists(Path.Combine(xpath, "m2")))
                {
                    Extension.Finding(rule, activeImplementation, I18N.AddWrapper(I18N_TXT_RPT_MISSING_TOCS),
                        false, new string[] { I18N.AddWrapper(I18N_TXT_RPT_MISSING_M2_TOC) });
                }
                if (!m3_toc_exists && Directory.Exists(Path.Combine(xpath, "m3")))
                {
                    Extension.Finding(rule, activeImplementation, I18N.AddWrapper(I18N_TXT_RPT_MISSING_TOCS),
                        false, new string[] { I18N.AddWrapper(I18N_TXT_RPT_MISSING_M3_TOC) });
                }
                if (!m4_toc_exists && Directory.Exists(Path.Combine(xpath, "m4")))
                {
                    Extension.Finding(rule, activeImplementation, I18N.AddWrapper(I18N_TXT_RPT_MISSING_TOCS),
                        false, new string[] { I18N.AddWrapper(I18N_TXT_RPT_MISSING_M4_TOC) });
                }
                if (!m5_toc_exists && Directory.Exists(Path.Combine(xpath, "m5")))
                {
                    Extension.Finding(rule, activeImplementation, I18N.AddWrapper(I18N_TXT_RPT_MISSING_TOCS),
                        false, new string[] { I18N.AddWrapper(I18N_TXT_RPT_MISSING_M5_TOC) });
                }
            }

        }


        // VNeeS 008 & 009
        [Export("MethodExport")]
        [WorkflowExtensionExport
         (Id = "{199F0B24-407C-4B77-BE93-98BCE54707AB}",
         Category = "VNeeS",
         Subject = SUBJECT,
         Check = "Module TOC existence",
         Parameters = P_PATH,
         LicKey = "NeeS")]
        public void Check_VNeeS_008_009(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {

            int activeImplementation = Extension.GetActionParamsIndex(rule, modParams);
            var actionParameters = rule.Implementations[activeImplementation].ActionParameters;
            string xpath = Extension.GetParamResolved(P_PATH, actionParameters, modParams, false);

            if (string.IsNullOrEmpty(xpath))
            {
                xpath = Extension.GetVariable<string>("r_sequence_path_backslash");
            }

            // The search covers the whole tree below xpath for names ending in -toc.pdf.
            // Directory.GetFiles throws if the folder does not exist.
            foreach (string filePath in Directory.GetFiles(xpath, "*-toc.pdf", SearchOption.AllDirectories))
            {
                // Both parts are lowercased and forward slashes become backslashes, so the suffix
                // and regex tests ignore case and separator style.
                string fileName = Path.GetFileName(filePath).ToLower();
                string directory = Path.GetDirectoryName(filePath).ToLower().Replace('/', '\\');
                // Because && binds tighter than ||, each line is one prefix rule. A pN TOC must
                // sit in a folder named exactly pN. An m2 or m3 TOC may sit in any folder whose
                // last segment starts with m2 or m3, so x\m2-a\m2-toc.pdf passes while
                // x\m3\m2-toc.pdf is flagged. TOCs with any other prefix are never flagged.
                if (
                        fileName.StartsWith("p1-") && !directory.EndsWith("\\p1")
                        || fileName.StartsWith("p2-") && !directory.EndsWith("\\p2")
                        || fileName.StartsWith("p3-") && !directory.EndsWith("\\p3")
                        || fileName.StartsWith("p4-") && !directory.EndsWith("\\p4")
                        || fileName.StartsWith("p5-") && !directory.EndsWith("\\p5")
                        || fileName.StartsWith("p6-") && !directory.EndsWith("\\p6")
                        || fileName.StartsWith("m2-") && !Regex.IsMatch(directory, @"\\m2[^\\]*$")
                        || fileName.StartsWith("m3-") && !Regex.IsMatch(directory, @"\\m3[^\\]*$")
                    )
                {
                    // The title here is a literal rather than a wrapped I18N key, and the detail
                    // text includes the full file path.
                    Extension.Finding(rule, activeImplementation, "?",
                        false, new string[] { "Incorrect folder location for TOC: " + filePath });
                }
            }


        }


    }



}
