/*
 * Escapes a string for embedding in JSON as a workflow action, then stores the result in a
 * workflow variable. The composition host fills the imported fields, and `Initialize` builds the
 * shared `Extension` helper from the profile and runtime data. `EscapeJsonString` then uses that
 * helper to read its two parameters and write the result, so it relies on `Initialize` having run
 * first. `ParseJson` does the escaping itself, with plain character replacement.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Text.RegularExpressions;

namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_JsonGeneric
    {
        [Import] private CompositionContainer _myCC;
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;

        /// <summary>
        /// Null until `Initialize` assigns it, so calling `EscapeJsonString` before `Initialize`
        /// fails on the first use.
        /// </summary>
        Extension Extension;

        private const string CATEGORY = "JSON";
        private const string SUBJECT = "General";


        private const string P_JSON_STRING = "json_string";
        private const string P_SAVE_RESULT_TO_VARIABLE = "save_value_to_variable";

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_JsonGeneric>);

        private static ILog Logger => LoggerLazy.Value;


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            Extension = new Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}", Category = CATEGORY, Subject = SUBJECT, Check = "Escape JSON String", Parameters = P_JSON_STRING + ",save_value_to_variable", LicKey = "XML")]
        public void EscapeJsonString(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The returned index picks which of the activity's implementations supplies the
            // `ActionParameters` read below.
            var actionParamIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamIndex].ActionParameters;

            string json_string = Extension.GetParamResolved(P_JSON_STRING, actionParams, modParams, false);
            string save_value_to_variable = Extension.GetParamResolved(P_SAVE_RESULT_TO_VARIABLE, actionParams, modParams, false);

            string jsonResult = ParseJson(json_string);
            Extension.SetVariable(save_value_to_variable, jsonResult);
        }

        private string ParseJson(string jsonString)
        {
            // Backslashes are doubled before anything else so that the backslashes inserted by the
            // later replacements are not doubled again; for example, a"b becomes a\"b rather than
            // a\\"b.
            var stringResult = jsonString.Replace("\\", @"\\");

            var textEscapeMap = new Dictionary<String, String> {
                { "\r", "\\r" },
                { "\n", "\\n" },
                { "\b", "\\b" },
                { "\f", "\\f" },
                { "\t", "\\t" },
                { "\"", "\\\"" }
            };

            // Each key is passed to `Regex.Replace` as a pattern. These single characters have no
            // regex meaning, so each matches itself. The replacements contain no $, so they are
            // inserted as written; for example, a line break in x(newline)y becomes a backslash
            // followed by n.
            foreach (var kv in textEscapeMap)
            {
                stringResult = Regex.Replace(stringResult, kv.Key, kv.Value);
            }

            return stringResult;
        }
    }
}
