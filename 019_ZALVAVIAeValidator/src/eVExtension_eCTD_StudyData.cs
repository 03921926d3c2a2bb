/*
 * Exposes four workflow actions on transport files: reading values from one, converting one to XML
 * or CSV, building one from XML, and checking that one can be read end to end. Initialize must run
 * first, because each action uses the Extension built there to read parameters, report errors and
 * set workflow variables. Each action resolves its parameters, does its file work inside a try
 * block, reports failures through HandleError and sets the success variable only on its normal
 * path.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.Xpt;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace ZALVAVIA.eValidator
{
    public class eVExtension_eCTD_StudyData
    {
        #region Export / Import

        /// <summary>
        /// These fields are filled by MEF composition through Import, and Initialize passes the
        /// profile and runtime data on to Extension.
        /// </summary>
        [Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;

        #endregion Export / Import

        #region Variables

        /// <summary>
        /// Global for accessing action parameters and global variabels
        /// </summary>
        private Extension Extension;

        /// <summary>
        /// The category and subject are shared by each exported action's attribute.
        /// </summary>
        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "Study Data";

        #endregion

        #region Parameter 

        /// <summary>
        /// Parameter names looked up in the action parameters, from which the attributes'
        /// Parameters lists are also built.
        /// </summary>
        public const string P_XPT_FILE = "xpt_file";
        public const string P_XML_FILE = "xml_file";
        public const string P_SEARCH_COLUMN_NAME = "search_column_name";
        public const string P_SEARCH_COLUMN_VALUE = "search_column_value";
        public const string P_SEARCH_MEMBER_NAME = "search_member_name";
        public const string P_VALUE_COLUMN = "value_column";
        public const string P_REPORT_ERROR = "report_error";
        public const string P_SAVE_SUCCESS_TO = "save_success_to";
        public const string P_SAVE_ERROR_TO = "save_error_to";
        public const string P_SAVE_VALUE_TO = "save_value_to";
        public const string P_CONCAT_CHAR = "concat_char";
        public const string P_OUTPUT_FORMAT = "output_format";
        public const string P_OUTPUT_FILE = "output_file";
        public const string P_CSV_SEPARATOR = "csv_separator";
        public const string P_ONLY_META_DATA = "only_meta_data";
        public const string P_XML_INVALID_CHARACTER_REPLACEMENT = "xml_invalid_character_replacement";
        public const string P_REPLACE_INVALID_XML_CHARACTERS = "replace_invalid_xml_characters";
        public const string P_SAVE_ANYTHING_CHANGED_TO = "save_anything_changed_to";

        #endregion

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "",
            LicKey = "eCTD")]
        public void Initialize(string context = null)
        {
            // Each action method uses Extension, so this must be called before any of them.
            Extension = new Extension(_profileData, _runtimeData);
        }

        #region Methods
        /// <summary>
        /// Collects the value column of every row whose search column equals the search value, then
        /// joins the results with concat_char into save_value_to. search_member_name limits the
        /// search to one member, or "*" searches all of them.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2422623B-6CE4-4745-983C-0747659C3D79}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Get Value from XPT file",
            Parameters = P_XPT_FILE + "," + P_SEARCH_COLUMN_NAME +
                         "," + P_SEARCH_COLUMN_VALUE + "," + P_VALUE_COLUMN +
                         "," + P_REPORT_ERROR + "," + P_SAVE_ERROR_TO + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_VALUE_TO +
                         "," + P_CONCAT_CHAR +
                         "," + P_XML_INVALID_CHARACTER_REPLACEMENT + "," + P_REPLACE_INVALID_XML_CHARACTERS + "," +
                         P_SAVE_ANYTHING_CHANGED_TO +
                         "," + P_SEARCH_MEMBER_NAME,
            LicKey = "eCTD")]
        public void XptGetValue(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {
            // Picks which implementation of the activity supplies the parameters, and the same
            // index is passed to every HandleError call.
            var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            // The ActionParameters of that implementation, together with modParams, are the source
            // for every parameter below.
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;

            var xptFile =
                Extension.GetParamResolved(P_XPT_FILE, actionParams, modParams, false, string.Empty);
            var searchMemberName =
                Extension.GetParamResolved(P_SEARCH_MEMBER_NAME, actionParams, modParams, false, string.Empty);
            var searchColumnName =
                Extension.GetParamResolved(P_SEARCH_COLUMN_NAME, actionParams, modParams, false, string.Empty);
            var searchColumnValue =
                Extension.GetParamResolved(P_SEARCH_COLUMN_VALUE, actionParams, modParams, false, string.Empty);
            var valueColumn =
                Extension.GetParamResolved(P_VALUE_COLUMN, actionParams, modParams, false, string.Empty);
            // report_error is read with GetParam rather than GetParamResolved and defaults to
            // false.
            var reportError = Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false").BoolFromString();
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, string.Empty);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, string.Empty);
            var saveValueTo = Extension.GetParamResolved(P_SAVE_VALUE_TO, actionParams, modParams, false, string.Empty);
            var saveAnythingChangedTO =
                Extension.GetParamResolved(P_SAVE_ANYTHING_CHANGED_TO, actionParams, modParams, false, string.Empty);
            var concatChar = Extension.GetParamResolved(P_CONCAT_CHAR, actionParams, modParams, false, "|");
            var replaceInvalidXmlCharacters = Extension
                .GetParamResolved(P_REPLACE_INVALID_XML_CHARACTERS, actionParams, modParams, false, "false")
                .BoolFromString();
            var invalidXmlCharacterReplacement = Extension.GetParamResolved(P_XML_INVALID_CHARACTER_REPLACEMENT,
                actionParams, modParams, false, string.Empty);

            // The "|" default covers a missing parameter, and this check also covers one that
            // resolves to an empty string.
            if (string.IsNullOrEmpty(concatChar))
                concatChar = "|";

            // Reset to false up front so the variable holds a defined value even when the action
            // stops on an error.
            if (!string.IsNullOrEmpty(saveAnythingChangedTO))
                Extension.SetVariable(saveAnythingChangedTO, false);

            // The job gathers matches and error state, and reports its own errors with the same
            // HandleError settings.
            var job = new XptGetValueJob(searchMemberName, searchColumnName, searchColumnValue, valueColumn, activity,
                implementationIndex,
                saveSuccessTo, saveErrorTo, reportError, Extension);

            try
            {
                // File.OpenRead throws for a missing path, and the catch below reports that like
                // any other read error.
                using (var fileStream = File.OpenRead(xptFile))
                {
                    // The job's methods serve as the callbacks: NameStrRead for each member's
                    // variable list, CheckObservation for each row and MemberRead for each member.
                    var reader = new XptReader(fileAlignedCharColumns: true,
                        nameStrReadFunction: job.NameStrRead,
                        observationCheckFunction: job.CheckObservation,
                        memberReadFunction: job.MemberRead
                    );
                    reader.ReadDocument(fileStream);
                }
            }
            catch (Exception exception)
            {
                // Read failures are reported, but values found before the failure are still stored
                // below; the action stops here only when none were found.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_file_not_readable", xptFile), exception);

                if (!job.FoundValues.Any())
                    return;
            }

            // The job has already reported its error through HandleError, so nothing more is
            // reported here.
            if (job.ErrorOccured)
                return;

            if (!job.FoundValues.Any())
            {
                // Reading succeeded but no row matched, and that is reported as an error too.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_search_column_value_not_found", searchColumnValue,
                        searchColumnName));
                return;
            }

            // The flag is true only if replacing XML-invalid characters altered at least one
            // value, so with replacement off it stays false.
            var (valueString, anythingChanged) =
                job.GetFoundValuesString(concatChar, replaceInvalidXmlCharacters, invalidXmlCharacterReplacement);

            // Variables are set only for names that are not blank, and the value string joins
            // every match with concatChar.
            if (!string.IsNullOrWhiteSpace(saveAnythingChangedTO)) Extension.SetVariable(saveAnythingChangedTO, anythingChanged);
            if (!string.IsNullOrWhiteSpace(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
            if (!string.IsNullOrWhiteSpace(saveValueTo)) Extension.SetVariable(saveValueTo, valueString);
        }

        /// <summary>
        /// Converts a transport file to XML or CSV at output_file, passing only_meta_data plus the
        /// CSV separator or the XML replacement string to the chosen writer.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5D62F405-5011-4C85-A522-9FE15BCBC82E}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Convert XPT file",
            Parameters = P_XPT_FILE + "," + P_OUTPUT_FORMAT + "," +
                         P_OUTPUT_FILE + "," + P_REPORT_ERROR + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," +
                         P_CSV_SEPARATOR + "," + P_ONLY_META_DATA + "," + P_XML_INVALID_CHARACTER_REPLACEMENT +"," + P_SAVE_ANYTHING_CHANGED_TO,
            LicKey = "eCTD")]
        public void XptConvert(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {
            var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            var xptFile =
                Extension.GetParamResolved(P_XPT_FILE, actionParams, modParams);
            // The output format defaults to xml, and only xml and csv are accepted below.
            var outputFormat =
                Extension.GetParamResolved(P_OUTPUT_FORMAT, actionParams, modParams, false, "xml");
            var outputFile =
                Extension.GetParamResolved(P_OUTPUT_FILE, actionParams, modParams, false, string.Empty);
            // The separator defaults to a comma, and an empty one also becomes a comma inside
            // ConvertToCsv.
            var csvSeparator =
                Extension.GetParamResolved(P_CSV_SEPARATOR, actionParams, modParams, false, ",");
            var onlyMetaData = Extension.GetParamResolved(P_ONLY_META_DATA, actionParams, modParams, false, "false").BoolFromString();
            var xmlInvalidCharacterReplacement = Extension.GetParamResolved(P_XML_INVALID_CHARACTER_REPLACEMENT,
                actionParams, modParams, false, string.Empty);
            var reportError = Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false").BoolFromString();
            // save_success_to and save_error_to are read with GetParamResolved without a default,
            // unlike in XptGetValue.
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams);
            var saveAnythingChangedTO = Extension.GetParamResolved(P_SAVE_ANYTHING_CHANGED_TO, actionParams, modParams, false, string.Empty);

            // The format is only lower-cased, not trimmed, so "CSV" passes but " csv" is rejected.
            var outputFormatTrimmed = outputFormat.ToLower();
            if (outputFormatTrimmed != "xml" &&
                outputFormatTrimmed != "csv")
            {
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_convert_invalid_output_format", outputFormat));
                return;
            }

            try
            {
                // Reset before conversion so the flag stays false unless the XML writer reports a
                // change.
                if (!string.IsNullOrEmpty(saveAnythingChangedTO))
                    Extension.SetVariable(saveAnythingChangedTO, false);

                // FileMode.Create replaces an existing output file, and both streams close when
                // the block ends, even on an exception.
                using (var oldFileStream = File.OpenRead(xptFile))
                using (var newFileStream = File.Open(outputFile, FileMode.Create))
                {
                    if ("xml".Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase))
                    {
                        using (var xmlWriter = new XptXmlWriter(newFileStream, xmlInvalidCharacterReplacement, onlyMetaData))
                        {
                            // A true result from ConvertToXml sets the changed flag, and the CSV
                            // path never changes it.
                            if(xmlWriter.ConvertToXml(oldFileStream))
                                Extension.SetVariable(saveAnythingChangedTO, true);
                        }
                    }
                    else if ("csv".Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase))
                        XptCsvWriter.ConvertToCsv(oldFileStream, newFileStream, csvSeparator, onlyMetaData);
                }
            }
            catch (Exception e)
            {
                // Any failure while opening files or converting is reported once, and success is
                // then left unset.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_can_not_convert", xptFile), e);
                return;
            }

            if (!string.IsNullOrWhiteSpace(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
        }

        /// <summary>
        /// Builds a transport file at output_file from an XML file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A9394B76-E933-4F82-A662-81003A94380C}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Create XPT file",
            Parameters = P_XML_FILE + "," + P_OUTPUT_FILE + "," + P_REPORT_ERROR + "," +
                         P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO,
            LicKey = "eCTD")]
        public void CreateXpt(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {
            var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            var xmlFile =
                Extension.GetParamResolved(P_XML_FILE, actionParams, modParams);
            var outputFile =
                Extension.GetParamResolved(P_OUTPUT_FILE, actionParams, modParams, false, string.Empty);
            var reportError = Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false").BoolFromString();
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams);

            try
            {
                // The XptWriter is disposed first, then the output and input streams, in the
                // reverse order of the using statements.
                using (var oldFileStream = File.OpenRead(xmlFile))
                using (var newFileStream = File.Open(outputFile, FileMode.Create))
                using (var writer = new XptWriter(newFileStream))
                {
                    // The XML input stream is handed to the writer, which writes to the output
                    // stream.
                    writer.ConvertFromXml(oldFileStream);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a missing XML file, is reported, and success
                // is left unset.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_create_error", xmlFile), e);
                return;
            }

            if (!string.IsNullOrWhiteSpace(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
        }

        /// <summary>
        /// Checks that a transport file can be read end to end, passing only_meta_data to the
        /// reader through its third callback.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{43E0A5CF-5CCC-40F4-B7BA-D81B32035C37}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Validate XPT file",
            Parameters = P_XPT_FILE + "," + P_REPORT_ERROR + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_ONLY_META_DATA,
            LicKey = "eCTD")]
        public void XptValidate(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {
            var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implementationIndex].ActionParameters;
            var xptFile =
                Extension.GetParamResolved(P_XPT_FILE, actionParams, modParams);
            bool onlyMetaData =
                Extension.GetParamResolved(P_ONLY_META_DATA, actionParams, modParams, false, "false").BoolFromString();
            var reportError = Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false").BoolFromString();
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams);

            try
            {
                using (var fileStream = File.OpenRead(xptFile))
                {
                    // Validation is just a full read: every callback returns true except the
                    // third, which returns false when only meta-data is wanted.
                    // fileAlignedCharColumns is false here, unlike in the other actions.
                    var reader = new XptReader(document => true,
                        member => true, member => !onlyMetaData,
                        (member, observation) => true, fileAlignedCharColumns: false);
                    reader.ReadDocument(fileStream);
                }
            }
            catch (Exception exception)
            {
                // Any read failure counts as the file being unreadable, and it is reported with
                // success left unset.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_file_not_readable", xptFile), exception);
                return;
            }

            // Success is set only when the whole read completed without an exception.
            if (!string.IsNullOrWhiteSpace(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
        }

        #endregion Methods
    }
}
