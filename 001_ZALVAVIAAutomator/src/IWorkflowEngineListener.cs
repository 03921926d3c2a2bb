using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Main public interface of the engine.
    /// </summary>
	[ServiceKnownType(typeof(Int32))]
    [ServiceKnownType(typeof(Int64))]
    [ServiceKnownType(typeof(Double))]
    [ServiceKnownType(typeof(Boolean))]
    [ServiceKnownType(typeof(String))]
	[ServiceContract]
    public interface IWorkflowEngineListener
    {
        /// <summary>
        /// Sends a signal for any reason, eg.
        /// </summary>
        /// <param name="signal">As a signal is used string. Available signals are: signal = GA for Get Activity, signal = GN for Get Name.</param>
        /// <returns>Objects as a string. Gets as a string XML serialized object, which is then deserialized after reading proces files, then is used as XML.</returns>
        [OperationContract]
        string SendSignal(string signal);

        /// <summary>
        /// Returns boolean value whether the engine is running, i.e. doing something now.
        /// </summary>
        /// <returns>Returns false even when the engine is doing nothing.</returns>
        [OperationContract]
        bool IsReadyForAdam();

        /// <summary>
        /// Like a hitting a break key.
        /// Sets 'Abort' flag in Workflow Runtime Data.
        /// </summary>
        [OperationContract]
        void Abort(bool keepReports);

        /// <summary>
        /// Gets a single value from the centralized shared Workflow Runtime Data
        /// </summary>
        /// <param name="key">Any key, which can be used in regular expressions.</param>
        /// <param name="defaultValue">Optional in case the key has not been found in the store.</param>
        /// <returns>It's value as an object. If the variable has not been existed, it returns defaultValue. </returns>
        [OperationContract]
        object Get(string key, object defaultValue = null);

        /// <summary>
        /// Sets a value to the centralized shared Workflow Runtime Data
        /// </summary>
        /// <param name="key">Any key, which can be used in regular expressions.</param>
        /// <param name="value">Value to be stored with the specified key.</param>
        [OperationContract]
        void Set(string key, object value);

        /// <summary>
        /// Set Actions params from LWS.
        /// </summary>
        /// <param name="ruleGUID">GUID of matchup activity to be set.</param>
        /// <param name="paramIndex">Selected action index (index of the action is needed with commands having multiple implementations / actions).</param>
        /// <param name="paramName">Name of the param to be changed.</param>
        /// <param name="value">Value to be set for the desired param.</param>
        /// <param name="isAdvancedMode">new parameter, specifying whether this is an editable parameter</param>
        [OperationContract]
        void SetActionParam(string ruleGUID, Int32 paramIndex, string paramName, Object value, bool isAdvancedMode);

        /// <summary>
        /// Reset runtime data and extensions without need to reload the profile. Visible for LWS and python needs.
        /// </summary>
        /// <param name="isResetExtensions">Indicates whether Extensions should be reset / reinitialized.</param>
        /// <param name="isResetProfileVariables">Indicates whether Profile Variables should be reset to profile values.</param>
        /// <param name="isResetRuntimeVariables">Indicates whether Runtime Variables should be reset.</param>
        /// <param name="isInitEngine">Indicates whether the Engine has been already once initialized.</param>
        [OperationContract]
        void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false);

        /// <summary>
        /// Run matchup from the start.
        /// </summary>
        [OperationContract]
        void RunAll();

        /// <summary>
        /// Run just single activity with the specified GUID.
        /// </summary>
        /// <param name="itemGUID">GUID of the item to be run.</param>
        [OperationContract]
        void RunItem(string itemGUID);

        /// <summary>
        /// Run any module (any group, complex of items and activities) with given file.
        /// </summary>
        /// <param name="moduleFile">Short or full name of the file of a module.</param>
        [OperationContract]
        void RunModule(string moduleFile, bool isLoopContext);

        /// <summary>
        /// Resumes a profile with a dialog specified in the param as a first in the profile.
        /// </summary>
        /// <param name="itemGUID">GUID of the item to be resumed.</param>
        [OperationContract]
        void RunFromItem(string itemGUID);

        /// <summary>
        /// Resumes the Engine at the specified point with the specified data.
        /// </summary>
        /// <param name="itemGUID">GUID of the item to be resumed.</param>
        /// <param name="valuesToSet">Data with which is the  </param>
        [OperationContract]
        void Resume(string itemGUID, Dictionary<string, object> valuesToSet);

        /// <summary>
        /// Returns status of the engine as a string (running, ready, dialog, completed, aborted).
        /// </summary>
        [OperationContract]
        string GetEngineStatus();

        /// <summary>
        /// Wrapper for loading a profile
        /// </summary>
        [OperationContract]
        void LoadProfile(string profile, string culture);

        /// <summary>
        /// Sets up the application folder structure for the matchup
        /// </summary>
        /// <param name="pathOrDescription">Abs or rel path (of Storage) or just the description of the job.</param>
        /// <param name="sequence">Name of the sequence handler (created using python script)</param>
        /// <param name="reportPath">Path where to have the report stored. default path = configuration staticFiles, default path for none = storage folder.</param>
        /// <param name="reportFormat">Format for the report to be saved: DEFAULT = summary.xml, XML = summary_full.xml, REPORT = report.xml, SUMMARY = summary.xml, HTML|JSON = report.</param>
        [OperationContract]
        void SetupApplication(string pathOrDescription, string sequence, string reportPath, string reportFormat);

        /// <summary>
        /// Creates report and packs the content to snapshot.lrzs file.
        /// </summary>
        /// <param name="isAbort">Forces just the report snapshot to be updated, even if the data is more than 50kb, the older data has been smaller.</param>
        [OperationContract]
        string CreateReportSnapshot(bool isAbort = false);

        /// <summary>
        /// Returns results of engine run.
        /// </summary>
        /// <param name="returnSummaryReport">If true, summary report is returned. Custom codes can omit report creation.</param>
        [OperationContract]
        string GetResults(bool returnSummaryReport = true);

        /// <summary>
        /// Severity results for the group with this GUID.
        /// </summary>
        [OperationContract]
        List<Severity> GetGroupResults(string guid);

        /// <summary>
        /// Results of the single activity with this GUID.
        /// </summary>
        [OperationContract]
        ActivityResults GetActivityResults(string guid);

        /// <summary>
        /// Returns XML report of required type.  If the report does not exist, empty string returns.
        /// </summary>
        /// <param name="reportName">Name of a report to be returned if extension with those capabilities is installed.</param>
        [OperationContract]
        string GetXmlReport(string reportName); 

        /// <summary>
        /// Sets logging levels for log4net
        /// If no param specified, than info or error logger is used.
        /// </summary>
        /// <param name="logFile">file name + optional absolute/relative path</param>
        /// <param name="isEnabled">true or false custom state</param>
        /// <param name="isDebug">if True, we switch to Debug logging Level</param>
		[OperationContract]
        void ConfigureLogging(string logFile = null, bool? isEnabled = null, bool? isDebug = null, string logLevel = null);

        /// <summary>
        /// Logs desired text with given log levels
        /// </summary>
        /// <param name="text">message showed in log</param>
        /// <param name="isError">whether log should be Info (false) or Error (true)</param>
        [OperationContract]
        void Log(string text, bool isError = false);

        /// <summary>
        /// Loads and merges XML resource(s) for the run-time
        /// </summary>
        /// <param name="resName">Resource XML file in the same folder, e.g. "scripts.xml" which replaces the default resource</param>
        /// <param name="culture">Culture of the UI - will be set only if valid culture (EN, CS, etc.) is provided</param>
        /// <param name="resxPath">Path of the resx folder where custom resources are located</param>
        /// <param name="logErrors">Errors will be added to log if flag is set to true, application will throw an exception otherwise</param>
        /// <param name="scope">Specific section in res file (e.g. named scripts) - will merge the xml file with res object with only the desired section. Leave empty (default/null) for loading the entire resource content.</param>
		[OperationContract]
        void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null);

        /// <summary>
        /// Loads and merges XML resource(s) for the run-time in bool version for test purposes in RemotingApi
        /// </summary>
        /// <param name="resName">Resource XML file in the same folder, e.g. "scripts.xml" which replaces the default resource</param>
        /// <param name="culture">Culture of the UI - will be set only if valid culture (EN, CS, etc.) is provided</param>
        /// <param name="resxPath">Path of the resx folder where custom resources are located</param>
        /// <param name="logErrors">Errors will be added to log if flag is set to true, application will throw an exception otherwise</param>
        /// <param name="scope">Specific section in res file (e.g. named scripts) - will merge the xml file with res object with only the desired section. Leave empty (default/null) for loading the entire resource content.</param>
        [OperationContract]
        bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null);

        /// <summary>
        /// Purges resources and clears run-time Dictionary
        /// </summary>
        /// <param name="culture">Culture of the UI - will be set only if valid culture (EN, CS, etc.) is provided</param>
        /// <param name="resName">Name of the resource file (to have the option to purge just one) - KeyValuePair with namefile, e.g. labels.xml</param>
        /// <param name="scope">Specific section in res file (e.g. named scripts)</param>
        [OperationContract]
        void PurgeResources(string culture, string resName, string scope = null);

        /// <summary>
        /// Purges resources in bool version for test purposes in RemotingApi
        /// </summary>
        /// <param name="culture">Culture of the UI - will be set only if valid culture (EN, CS, etc.) is provided</param>
        /// <param name="resName">Name of the resource file (to have the option to purge just one) - KeyValuePair with namefile, e.g. labels.xml</param>
        /// <param name="scope">Specific section in res file (e.g. named scripts)</param>
        [OperationContract]
        bool PurgeResourcesBool(string culture, string resName, string scope = null);

        /// <summary>
        /// Gets rule / matchup action details for IQ Path with passed GUID.
        /// </summary>
        /// <param name="guid">GUID of a matchup activity.</param>
        /// <param name="returnFullDetails">If not specify or true is passed, full details allowing to fix issue are returned.</param>
        /// <returns>XML document with details about severity and special description of findings containing FindingRu, FindingEn, RecommendationRu, RecommendationEn nodes per a result.</returns>
        [OperationContract]
        string GetActivityResultDetails(string guid, bool returnFullDetails);
        
        /// <summary>
        /// Gets Path & XLSX/HTML Report configuration as a string (XML serialized dto).
        /// </summary>
        /// <returns>Returns a string with returns information about path and XLSX/HTML report options.</returns>
        [OperationContract]
        string GetResultDetails();
    }
}
