using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Request to write a log entry in the Automator engine.
    /// </summary>
    public class LogRequest
    {
        /// <summary>
        /// The text to log.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Defines if the log entry is an error or not (default false).
        /// </summary>
        public bool IsError { get; set; }
    }

    /// <summary>
    /// Request to set a runtime variable in the Automator engine.
    /// </summary>
    public class SetRequest
    {
        /// <summary>
        /// Key of the runtime variable to set (dot notation supported to target nested properties in arrays or objects, ex: "answers.0.field").
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Value to set for the runtime variable.
        /// Allow actual value (ex: "John", 10...) or dynamic references to runtime or profile variables (ex: "${accountNumber}", "${profile.ID}", "${index}"...).
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Request to set an action parameter value in the Automator engine.
    /// </summary>
    public class SetActionParamRequest
    {
        /// <summary>
        /// Unique identifier (GUID) of the action rule in the workflow.
        /// </summary>
        public string RuleGuid { get; set; }

        /// <summary>
        /// Index of the parameter to set in the action's parameter array.
        /// </summary>
        public int ParamIndex { get; set; } 

        /// <summary>
        /// Name of the parameter to set.
        /// </summary>
        public string ParamName { get; set; }

        /// <summary>
        /// Value to set for the parameter.
        /// Allow actual value (ex: "John", 10...) or dynamic references to runtime or profile variables (ex: "${accountNumber}", "${profile.ID}", "${index}"...).
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Default to false, true allow to be in advance mode as this action is using parameters in advanced mode.
        /// </summary>
        public bool IsAdvancedMode { get; set; }
    }

    /// <summary>
    /// Request to reset the Automator engine to its initial state.
    /// </summary>
    public class ResetRequest
    {
        /// <summary>
        /// If true, unload all extensions and clear any cached extension state.
        /// </summary>
        public bool IsResetExtensions { get; set; }

        /// <summary>
        /// If true, reset all persistent profile variables.
        /// </summary>
        public bool IsResetProfileVariables { get; set; }

        /// <summary>
        /// If true, discard runtime variables.
        /// </summary>
        public bool IsResetRuntimeVariables { get; set; }

        /// <summary>
        /// If true, re-initialize the engine.
        /// </summary>
        public bool IsInitEngine { get; set; }
    }

    /// <summary>
    /// Request to resume execution of a paused workflow or rule and optionally set values in the paused context.
    /// </summary>
    public class ResumeRequest
    {
        /// <summary>
        /// Unique identifier (GUID) of the workflow item to resume execution from.
        /// </summary>
        public string ItemGuid { get; set; }

        /// <summary>
        /// Variables to apply in the automation context before resuming the engine.
        /// Supports nested properties via dot notation key names (ex: "answers.0.field").
        /// </summary>
        public Dictionary<string, object> ValuesToSet { get; set; }
    }

    /// <summary>
    /// Request to retrieve a specific setting value from the Automator engine settings.
    /// </summary>
    public class GetSettingRequest
    {
        /// <summary>
        /// Key of the setting to retrieve.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Default value to return if the specified setting is not found.
        /// </summary>
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// Request to load a custom resource file (.resx) in the Automator engine.
    /// </summary>
    public class LoadCustomResourcesRequest
    {
        /// <summary>
        /// Name of the resource file without extension (e.g. "ZALVAVIA.Automator" for a resource file named "ZALVAVIA.Automator.en-US.resx").
        /// </summary>
        public string ResName { get; set; }

        /// <summary>
        /// Culture code to load (e.g. "fr-FR" or "en-US").
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Path of the resx file or of the embedded resource.
        /// </summary>
        public string ResxPath { get; set; }

        /// <summary>
        /// Target scope where the resource should be valid.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Log errors during the loading of resources (default true).
        /// </summary>
        public bool LogErrors { get; set; } = true;
    }

    /// <summary>
    /// Request to purge loaded resources.
    /// </summary>
    public class PurgeResourcesRequest
    {
        /// <summary>
        /// Culture code to purge (e.g. "fr-FR" or "en-US").
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Resource name to purge (i.e. a root namespace).
        /// </summary>
        public string ResName { get; set; }

        /// <summary>
        /// Scope for which to unload the resource.
        /// </summary>
        public string Scope { get; set; }
    }


    /// <summary>
    /// Request to configure ZALVAVIA library logging.
    /// </summary>
    public class ConfigureLoggingRequest
    {
        /// <summary>
        /// Full path to the log file.
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// Optional value to indicate whether logging is enabled.
        /// </summary>
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Optional value to indicate whether debug logging is enabled.
        /// </summary>
        public bool? IsDebug { get; set; }

        /// <summary>
        /// Optional normalized log level name (INFO, DEBUG, WARN, ERROR, etc.).
        /// </summary>
        public string LogLevel { get; set; }
    }

    /// <summary>
    /// Request to set up and launch an application using the specified parameters.
    /// </summary>
    public class SetupApplicationRequest
    {
        ///<summary>
        ///Path to the JSON document or name of the extension to execute.
        ///</summary>
        public string PathOrDescription { get; set; }

        /// <summary>
        /// JSON array of element to process in the application.
        /// </summary>
        public string Sequence { get; set; }

        /// <summary>
        /// Output path for report file.
        /// </summary>
        public string ReportPath { get; set; }

        /// <summary>
        /// Report format for the output report file.
        /// </summary>
        public string ReportFormat { get; set; }
    }
}
