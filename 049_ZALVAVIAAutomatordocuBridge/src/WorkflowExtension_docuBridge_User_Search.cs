/*
 * Runs searches and resolves ids. Search sends XML criteria, given as text or as a file, to
 * DoB.Search and flattens the hits into document/version/object triplets, which are saved either
 * as XML or as plain text. GetDvoForSequence and GetDvoForApplication look up folder or document
 * ids through helpers that throw when nothing matches, and join several ids with "|".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// Search
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>Search(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{4142AA54-CF17-4D86-B334-30D52832F2F8}", Category = CATEGORY, Subject = "Search", Check = "Execute Search", Parameters = P_COMMON_PARAMS
                         + ",search_criteria_text"
                         + ",search_criteria_file"
                         + ",save_result_to_variable"
                         + ",save_result_to_variable_concat"
                         + ",save_result_to_file"
                         + ",save_result_as_xml"
                         + ",save_result_count_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void Search(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            string saveValueTo = Extension.GetParamResolved("save_result_to_variable", actionParams, modParams, false, "").Trim();
            // Separator for the plain-text variable output; it defaults to "," and is not trimmed.
            string saveValueToConcat = Extension.GetParamResolved("save_result_to_variable_concat", actionParams, modParams, false, "");
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            string searchCriteriaText = Extension.GetParamResolved("search_criteria_text", actionParams, modParams, false, "");
            string searchCriteriaFile = Extension.GetParamResolved("search_criteria_file", actionParams, modParams, false, "");
            // Decides between the XML output and the plain triplet output below.
            bool saveResultAsXml = Misc.BoolFromString(Extension.GetParamResolved("save_result_as_xml", actionParams, modParams, false, "false"));
            string saveResultCountTo = Extension.GetParamResolved("save_result_count_to", actionParams, modParams, false, "").Trim();

            if (string.IsNullOrEmpty(saveValueToConcat)) saveValueToConcat = ",";

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // Declared outside the try so the count is written even after a failure, as 0 or as
            // the number of hits counted up to that point.
            int resultCount = 0;

            #region business logic

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                var xCriteria = new XmlDocument();
                // if we have a txt provided, load that onto the xml
                if (!string.IsNullOrEmpty(searchCriteriaText))
                {
                    // Text criteria take precedence; the file is read only when no text is given,
                    // and missing both is an error.
                    xCriteria.LoadXml(searchCriteriaText);
                    //there is a file provided, load that one.
                }
                else if (!string.IsNullOrEmpty(searchCriteriaFile))
                {
                    xCriteria.Load(searchCriteriaFile);
                }
                else
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_search_criteria");
                }

                XmlDocument xResult = new XmlDocument();
                xResult.AppendChild(xResult.Child("items", ""));

                List<string> triplets = new List<string>();

                var cms = DoB.Search(xCriteria.OuterXml, null);
                // Each hit is a document with versions, and each version has info objects. One
                // triplet "document/version/object" and one <item document version object> element
                // are produced per object. Example: document A, version V1, objects O1 and O2 give
                // "A/V1/O1" and "A/V1/O2".
                foreach (var app in cms)
                {
                    foreach (var seq in app.Versions)
                    {
                        foreach (var inSeq in seq.InfoObjects)
                        {
                            triplets.Add(app.Id + "/" + seq.Id + "/" + inSeq.Id);
                            XmlNode xItem = xResult.DocumentElement.AppendChild(xResult.Child("item", ""));
                            xItem.Attributes.Append(xResult.Attr("document", app.Id));
                            xItem.Attributes.Append(xResult.Attr("version", seq.Id));
                            xItem.Attributes.Append(xResult.Attr("object", inSeq.Id));
                            resultCount++;
                        }
                    }
                }

                // XML mode writes the file and the two-variable pair. Plain mode appends triplets
                // as lines to the file, keeping existing content, and stores them joined with the
                // separator.
                if (saveResultAsXml)
                {
                    if (!string.IsNullOrEmpty(saveResultToFile))
                    {
                        xResult.Save(saveResultToFile);
                    }
                    if (!string.IsNullOrEmpty(saveValueTo))
                    {
                        Extension.SetVariable(saveValueTo, saveValueTo + "_");
                        Extension.SetVariable(saveValueTo + "_", xResult.OuterXml);
                    }
                } else
                {
                    if (!string.IsNullOrEmpty(saveResultToFile)) File.AppendAllLines(saveResultToFile, triplets);
                    if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, string.Join(saveValueToConcat, triplets));
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_search", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic

            // Written after the try whatever the outcome.
            if (!string.IsNullOrEmpty(saveResultCountTo)) Extension.SetVariable(saveResultCountTo, resultCount.ToString());
        }


        /// <summary>
        /// GetDvoForSequence
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetDvoForSequence(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C5665257-37CD-445F-9B60-9D0BF7CF6CEC}", Category = CATEGORY, Subject = "Search", Check = "Get Folder Id for Application Sequence", Parameters = P_COMMON_PARAMS
                         + ",application"
                         + ",sequence"
                         + ",save_folder_id_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetDvoForSequence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            
            // mandatory parameters
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            
            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // local parameters
            string application = Extension.GetParamResolved("application", actionParams, modParams, false, "");
            string sequence = Extension.GetParamResolved("sequence", actionParams, modParams, false, "");
            string saveFolderIdTo = Extension.GetParamResolved("save_folder_id_to", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // application and sequence are passed untrimmed; no match throws the "no
                // submission match" key.
                var cms = GetFolderDtoForSubmission(application, sequence);

                if (cms != null)
                {
                    // only one can be found
                    string id = "";
                    // Ids are joined with "|", e.g. folders F1 and F2 give "F1|F2"; a single match
                    // gives its id alone.
                    foreach (var submissionWrapper in cms) id += (string.IsNullOrEmpty(id) ? "" : "|") + submissionWrapper.Id;
                    if (!string.IsNullOrEmpty(saveFolderIdTo)) Extension.SetVariable(saveFolderIdTo, id);

                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_dvo", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetDvoForApplication
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetDvoForApplication(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7CFC72D3-4200-4953-A501-AE449F31517F}", Category = CATEGORY, Subject = "Search", Check = "Get Document Id for Application", Parameters = P_COMMON_PARAMS
                         + ",application"
                         + ",save_document_id_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetDvoForApplication(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            // mandatory parameters
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // local parameters
            string application = Extension.GetParamResolved("application", actionParams, modParams, false, "");
            // Despite the variable's name, this holds the document id target from
            // save_document_id_to.
            string saveFolderIdTo = Extension.GetParamResolved("save_document_id_to", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));
                
                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // No matching application throws the "no application match" key.
                var cms = GetDocumentDtoForApplication(application);

                if (cms != null)
                {
                    // multiple matches are returned separated by "|"
                    string id = "";
                    foreach (var submissionWrapper in cms) id += (string.IsNullOrEmpty(id) ? "" : "|") + submissionWrapper.Id;
                    if (!string.IsNullOrEmpty(saveFolderIdTo)) Extension.SetVariable(saveFolderIdTo, id);

                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_dvo", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

    }
}
