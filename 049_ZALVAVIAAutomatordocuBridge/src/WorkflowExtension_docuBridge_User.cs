/*
 * Implements the attribute actions: writing one or more attribute values on objects, reading an
 * attribute (optionally translated through a dictionary) and exporting a whole dictionary as XML.
 * Each action resolves its parameters, resets the error and success variables, connects and stores
 * the connection in DoB. The private helpers at the end then query DoB. SetAttribute calls the
 * private GetAttribute to verify what it wrote, and GetAttribute calls the private GetDictionary
 * to translate stored keys into display values. Every failure goes through SetError with an
 * attribute-specific i18n subject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// SetAttribute
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>SetAttribute(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{741D5E0F-48B3-4437-BBDC-0C607E90986C}", Category = CATEGORY, Subject = "Attributes", Check = "Set Attribute", Parameters = P_COMMON_PARAMS +
                         ",attribute_key" +
                         ",attribute_values" +
                         ",dvo_id" +
                         ",verify_attribute" +
                         ",is_delete" +
                         ",concat_string", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void SetAttribute(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the matching implementation; its ActionParameters are also scanned below for
            // extra attribute pairs.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            string attributeKeys = Extension.GetParamResolved("attribute_key", actionParams, modParams, false, "");
            string attributeValuess = Extension.GetParamResolved("attribute_values", actionParams, modParams, false, "");
            string dvoIds = Extension.GetParamResolved("dvo_id", actionParams, modParams, false, "");
            bool verify = Misc.BoolFromString(Extension.GetParamResolved("verify_attribute", actionParams, modParams, false, "false"));
            bool isDeletionMode = Misc.BoolFromString(Extension.GetParamResolved("is_delete", actionParams, modParams, false, "false"));

            string concatString = Extension.GetParamResolved("concat_string", actionParams, modParams, false, "");
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            // The error variables are cleared and success is set to False before any validation,
            // so an early throw still leaves a defined False.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // "|" is the default separator between several values in one attribute_values string.
            if (string.IsNullOrEmpty(concatString)) concatString = "|";

            // xResult collects one child element per failure. A per-attribute failure adds
            // <attribute key="...">, and a failure outside the loop adds <general>. At the end its
            // child count decides whether the error variable is turned into an XML reference.
            var xResult = new XmlDocument();
            xResult.AppendChild(xResult.Child("errors", ""));
            try
            {
                // Both the attribute key and the object id are required; either one missing throws
                // an i18n key that SetError also stores as the error code.
                if (string.IsNullOrEmpty(attributeKeys))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_attribute_key");
                }
                if (string.IsNullOrEmpty(dvoIds))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_dvoid");
                }
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // DoB has to be assigned before the loop, because the verification helper
                // GetAttribute reads it.
                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Both dictionaries use the same keys, the action parameter key of each attribute,
                // so values[kvp.Key] finds the value string for each attribute. SortedDictionary
                // processes the pairs in sorted key order, not in parameter order.
                var attributes = new SortedDictionary<string, string>();
                var values = new SortedDictionary<string, string>();
                // The main pair is stored under the literal key "attribute_key". Its value string
                // may be empty, which with the default separator becomes a single empty value.
                attributes.Add("attribute_key", attributeKeys);
                values.Add("attribute_key", attributeValuess);

                foreach (var param in actionParams)
                {
                    // Extra attributes come from prefixed keys that end in "attribute_key", e.g.
                    // "2_attribute_key". The value is taken from "2_attribute_values" or, if that
                    // key is absent, from "2_attribute_value". A prefixed key with neither partner
                    // is ignored, and a duplicate key would make Add throw into the outer catch.
                    if (param.Key.EndsWith("attribute_key") && !param.Key.Equals("attribute_key"))
                    {
                        if (actionParams.ContainsKey(param.Key.Replace("attribute_key", "attribute_values")))
                        {
                            attributes.Add(param.Key, Extension.GetParamResolved(param.Key, actionParams, modParams, false, ""));
                            values.Add(param.Key, Extension.GetParamResolved(param.Key.Replace("attribute_key", "attribute_values"), actionParams, modParams, false, ""));
                        }
                        else if (actionParams.ContainsKey(param.Key.Replace("attribute_key", "attribute_value")))
                        {
                            attributes.Add(param.Key, Extension.GetParamResolved(param.Key, actionParams, modParams, false, ""));
                            values.Add(param.Key, Extension.GetParamResolved(param.Key.Replace("attribute_key", "attribute_value"), actionParams, modParams, false, ""));
                        }
                    }
                }

                // Set to true before the loop; any failing attribute sets it back to false and
                // later attributes do not restore it.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

                // Each attribute has its own try, so one failure is recorded and the remaining
                // attributes are still written. kvp.Value is the resolved attribute name, and
                // kvp.Key is the parameter key used to find its values.
                foreach (var kvp in attributes)
                {
                    try
                    {
                        // empty attribute key - ignore
                        if (string.IsNullOrEmpty(kvp.Value)) continue;
                        // In deletion mode a null value list is sent; otherwise the value string
                        // is split on concatString, keeping empty parts. Example: "a||b" with "|"
                        // gives ["a", "", "b"]. All attributes go to the same dvoIds string.
                        DoB.SetAttribute(
                            dvoIds,
                            kvp.Value,
                            isDeletionMode ? null : values[kvp.Key].Split(new[] { concatString }, StringSplitOptions.None));
                        // Verification reads the attribute back, joined with the same separator,
                        // and compares it exactly with the raw value string. Example: "a|b" passes
                        // only if the server returns a and b in that order. A null read-back
                        // counts as a failure, and so does any difference.
                        if (verify)
                        {
                            bool success = false;
                            string reloadValue = GetAttribute(dvoIds, kvp.Value, concatString, false, null);
                            if (reloadValue != null)
                            {
                                if (reloadValue.Equals(values[kvp.Key])) success = true;
                            }
                            if (success)
                            {
                                // True is written again only while no failure has been recorded,
                                // so an earlier failed attribute keeps the flag False.
                                if (!string.IsNullOrEmpty(saveSuccessTo) && xResult.DocumentElement.ChildNodes.Count == 0) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                            }
                            else
                            {
                                throw new Exception("i18n_txt_rpt_docubridge_error_verifying_attribute_value");
                            }
                        }
                    }
                    catch (Exception f)
                    {
                        // The failing attribute's name and the exception message are recorded,
                        // then reported through SetError. Each failure overwrites the error
                        // variable, so it holds the last failure until the final block below.
                        xResult.DocumentElement.AppendChild(xResult.Child("attribute", f.Message, xResult.Attr("key", kvp.Value)));
                        SetError(activity, implementationIndex, f, "i18n_txt_rpt_docubridge_error_setting_attribute", reportError, saveErrorTo, saveErrorCodeTo);
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
                    }
                }
            }
            catch (Exception e)
            {
                // Validation, connection and pair-building errors land here as one <general>
                // entry.
                xResult.DocumentElement.AppendChild(xResult.Child("general", e.Message));
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_setting_attribute", reportError, saveErrorTo, saveErrorCodeTo);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            }

            // When any failure was recorded, the error variable is changed to point to a second
            // variable, its own name plus "_", which holds the whole error document. Example:
            // save_error_to "err" gives "err" = "err_" and "err_" = "<errors>...</errors>". This
            // replaces the last message that SetError stored.
            if (xResult.DocumentElement.ChildNodes.Count > 0)
            {
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, saveErrorTo + "_");
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo + "_", xResult.OuterXml);
            }
        }

        /// <summary>
        /// GetAttribute
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetAttribute(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{959F053F-EB62-4A8F-81AB-993F4CC3D05F}", Category = CATEGORY, Subject = "Attributes", Check = "Get Attribute", Parameters = P_COMMON_PARAMS
                         + ",attribute_key"
                         + ",dvo_id"
                         + ",save_value_to"
                         + ",concat_string"
                         + ",resolve_dictionary_keys"
                         + ",resolve_with_dictionary", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetAttribute(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose parameters are used as defaults for resolution.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            string attributeKey = Extension.GetParamResolved("attribute_key", actionParams, modParams, false, "");
            // save_value_to is trimmed like the other variable names; the read value is stored
            // there unchanged.
            string saveValueTo = Extension.GetParamResolved("save_value_to", actionParams, modParams, false, "").Trim();
            string dvoId = Extension.GetParamResolved("dvo_id", actionParams, modParams, false, "");
            string concatString = Extension.GetParamResolved("concat_string", actionParams, modParams, false, "");
            bool resolveDictKeys = Misc.BoolFromString(Extension.GetParamResolved("resolve_dictionary_keys", actionParams, modParams, false, "false"));
            string resolveWithDict = Extension.GetParamResolved("resolve_with_dictionary", actionParams, modParams, false, "");
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            // The error variables are cleared and success is set to False, so only a read that
            // returns a value sets True.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // "|" is the default separator when an attribute has several values.
            if (string.IsNullOrEmpty(concatString)) concatString = "|";

            try
            {
                // Only the attribute key is required. dvo_id is passed on unchecked, and an empty
                // id is left for the server to reject.
                if (string.IsNullOrEmpty(attributeKey))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_attribute_key");
                }
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // A null result means no value list was found and no dictionary translation was
                // requested. The value variable then stays untouched and success stays False,
                // without an error being recorded.
                string value = GetAttribute(dvoId, attributeKey, concatString, resolveDictKeys, resolveWithDict);
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, value);
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception e)
            {
                // Connection and lookup failures, including a value with no dictionary match, are
                // reported here.
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_attribute", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetDictionary
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetDictionary(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{96DA2A8B-2518-41F0-8DFD-B9ED28A661F8}", Category = CATEGORY, Subject = "Attributes", Check = "Get Dictionary", Parameters = P_COMMON_PARAMS
                         + ",attribute_key"
                         + ",save_result_to_variable"
                         + ",save_result_to_file", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetDictionary(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose parameters feed the dictionary export.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // Here attribute_key names the dictionary to fetch, not an attribute of an object.
            string attributeKey = Extension.GetParamResolved("attribute_key", actionParams, modParams, false, "");
            string saveValueTo = Extension.GetParamResolved("save_result_to_variable", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            // The error variables are cleared and success is set to False before the fetch.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // The helper wraps the server result in a new list.
                var result = GetDictionary(attributeKey);
                if (result != null)
                {
                    // Each entry becomes <item key="Key">Value</item> under <items>, converting
                    // both sides with ToString.
                    XmlDocument xResult = new XmlDocument();
                    xResult.AppendChild(xResult.Child("items", ""));
                    foreach (var item in result)
                    {
                        XmlNode xItem = xResult.DocumentElement.AppendChild(xResult.Child("item", item.Value.ToString()));
                        xItem.Attributes.Append(xResult.Attr("key", item.Key.ToString()));
                    }
                    // The file is written before the variables, so a failed save throws before the
                    // result variables or success are set.
                    if (!string.IsNullOrEmpty(saveResultToFile))
                    {
                        xResult.Save(saveResultToFile);
                    }
                    if (!string.IsNullOrEmpty(saveValueTo))
                    {
                        // The named variable receives the name of a second variable that holds the
                        // XML. Example: "dict" gives "dict" = "dict_" and "dict_" =
                        // "<items>...</items>".
                        Extension.SetVariable(saveValueTo, saveValueTo + "_");
                        Extension.SetVariable(saveValueTo + "_", xResult.OuterXml);
                    }
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_dictionary", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        #region helpers

        // use in SetAttribute verification, too
        private string GetAttribute(string dvoId, string attributeKey, string concat, bool resolveDictKeys, string resolveThroughDict)
        {
            // Fetches the one object, takes its value list for attributeKey and joins it with
            // concat. If Get yields several objects, the last one's values win; if it yields none,
            // attributeValue stays null. With resolveDictKeys, each stored value is used as a
            // dictionary key and replaced by that entry's Value. Example: values [1, 2],
            // dictionary {1: "Draft", 2: "Final"} and "|" give "Draft|Final".
            IEnumerable<object> attributeValue = null;
            var objList = DoB.Get(new string[] { dvoId });
            foreach (var obj in objList)
            {
                attributeValue = obj.AttributeValueOf(attributeKey);
            }
            if (resolveDictKeys)
            {
                List<DictionaryItem> attributeDictionary = null;
                // The dictionary is the one named by resolveThroughDict, or the one named like the
                // attribute itself if that parameter is empty.
                if (string.IsNullOrEmpty(resolveThroughDict))
                {
                    attributeDictionary = GetDictionary(attributeKey);
                }
                else
                {
                    attributeDictionary = GetDictionary(resolveThroughDict);
                }
                var keys = new List<string>();
                // An empty or null dictionary gives an empty string, not null. A value with no
                // matching key makes First throw InvalidOperationException, which reaches the
                // calling action's catch.
                if (attributeDictionary != null && attributeDictionary.Count > 0)
                {
                    foreach (var value in attributeValue)
                    {
                        keys.Add(attributeDictionary.First(k => k.Key.ToString().Equals(value.ToString())).Value.ToString());
                    }
                }
                return string.Join(concat, keys);
            }
            else
            {
                // Without translation, null is passed through so callers can tell "no value list"
                // apart from an empty join.
                return attributeValue == null ? null : string.Join(concat, attributeValue);
            }
        }

        /// <summary>
        /// Returns every application matching the name and throws the "no application match" key
        /// when none match, so callers never receive an empty array.
        /// </summary>
        private Document[] GetDocumentDtoForApplication(string app)
        {
            Document[] cms = DoB.GetRelatedApplications(app).ToArray();
            if (cms.Length == 0)
            {
                throw new Exception("i18n_txt_rpt_docubridge_no_application_match");
            }
            return cms;
        }

        /// <summary>
        /// Returns every folder matching the application and sequence; an empty result throws the
        /// "no submission match" key.
        /// </summary>
        private Folder[] GetFolderDtoForSubmission(string app, string seq)
        {
            Folder[] cms = DoB.GetRelatedSequences(app, seq).ToArray();
            if (cms.Length == 0)
            {
                throw new Exception("i18n_txt_rpt_docubridge_no_submission_match");
            }
            return cms;
        }

        /// <summary>
        /// Copies the dictionary entries into a list so callers can enumerate and search them more
        /// than once.
        /// </summary>
        private List<DictionaryItem> GetDictionary(string key)
        {
            return new List<DictionaryItem>(DoB.GetDictionary(key));
        }

        #endregion helpers
    }
}
