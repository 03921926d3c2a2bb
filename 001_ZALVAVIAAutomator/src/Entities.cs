using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace ZALVAVIA.Automator
{
    #region ActionParam

    /// <summary>
    /// Defines any runtime action parameter
    /// </summary>
    [Serializable]
    public class ActionParam
    {
        public string Name { get; set; }
        public string Help { get; set; }
        public string MethodMetaId { get; set; }
        public bool IsUserEditEnabled { get; set; }
        public object Value { get; set; }
        public string RegEx { get; set; }
        public string ParamType { get; set; }

        /// <summary>
        /// MemberwiseClone copies fields only, so the clone shares the same Value object as the
        /// original; a mutable Value changed through one is seen through both.
        /// </summary>
        public ActionParam Clone()
        {
            return (ActionParam)this.MemberwiseClone();
        }
    }

    #endregion

    #region Severity

    /// <summary>
    /// Entity used to summarize some results
    /// </summary>
    public class Severity
    {
        public int Level { get; set; }
        public string I18N { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Counter { get; set; }

        public Severity() { }

        /// <summary>
        /// Copies every field, Counter included, so the copy starts with the source's current count
        /// rather than zero.
        /// </summary>
        public Severity(Severity s)
        {
            this.Level = s.Level;
            this.I18N = s.I18N;
            this.Name = s.Name;
            this.Color = s.Color;
            this.Counter = s.Counter;
        }
    }
    #endregion

    #region ActivityResult

    /// <summary>
    /// Entity for activity results.
    /// </summary>
    public class ActivityResults
    {
        public int FindingsCounter { get; set; }
        /// <summary>
        /// Keyed by an int index, while WorkflowAction.ActionParameters is keyed by parameter name.
        /// </summary>
        public Dictionary<int, WorkflowAction> ParametersUsed { get; set; }

        public XmlDocument ActivityReport { get; set; }
    }
    #endregion

    #region WorkflowAction

    /// <summary>
    /// Describes the action itself to be run in a NON-block activity. Could describe an outgoing transition of a block action.
    /// </summary>
    [Serializable]
    public class WorkflowAction
    {
        /// <summary>
        /// Identifier or MetaId of the action
        /// </summary>
        public string MetaId { get; set; }

        /// <summary>
        /// Concrete processing condition to used in this workflow
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// I18N resource key for help of the processing condition
        /// </summary>
        public string ConditionHelp { get; set; }

        /// <summary>
        /// A reportable action may return an error message following a template. String resource key of this template, e.g. CheckFormat
        /// </summary>
        public string ReportSubjectI18N { get; set; }

        /// <summary>
        /// Instance of runtime parameters of the implementation. The key is the hebel parameter name (magic word!)
        /// </summary>
        public Dictionary<string, ActionParam> ActionParameters { get; set; }

        /// <summary>
        /// I18N resource key for the help of the performed action
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// Unique identifier in this workflow instance across rules. All sub-flowitems use the same as their container
        /// </summary>
        public string InternalId { get; set; }

        /// <summary>
        /// Reference to the rule defining this action
        /// </summary>
        public string RuleGUID { get; set; }

        /// <summary>
        /// I18N resource key for the help of the running condition  of the action
        /// </summary>
        public string ImplHelp { get; set; }

        /// <summary>
        /// Provides information where this item is used in a graphical context
        /// </summary>
        public bool IsExitPoint { get; set; }

        /// <summary>
        /// Combination of rule and internal ID
        /// </summary>
        public string PreviousImpl { get; set; }

        /// <summary>
        /// Combination of rule and internal ID
        /// </summary>
        public string NextImpl { get; set; }

        /// <summary>
        /// Runtime boolean flag
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Item dimensions used in the visual RuleBuilder
        /// </summary>
        public RectangleF Size { get; set; }

        /// <summary>
        /// Item dimensions used in the visual RuleBuilder
        /// </summary>
        public RectangleF SizeCondition { get; set; }

        /// <summary>
        /// Exit condition to pause workflow execution at this item
        /// </summary>
        public bool IsBreakPoint { get; set; }

        /// <summary>
        /// Indicates if the action shall be executed
        /// </summary>
        public bool IsEnabled { get; set; }

        #region constructor
        /// <summary>
        /// Constructor of a workflow action or sub-item
        /// </summary>
        /// <param name="ruleGUID">Reference to the rule</param>
        /// <param name="metaId">action ID</param>
        /// <param name="reportSubjectI18N">Help template</param>
        /// <param name="ps">Runtime parameters</param>
        /// <param name="help">Help resource key</param>
        /// <param name="condition">Condition ID; defines the type of implementation</param>
        /// <param name="implHelp">Help resource key</param>
        /// <param name="conditionHelp">Condition resource key</param>
        /// <param name="isBreakPoint">Exit</param>
        public WorkflowAction(string ruleGUID,
            string metaId,
            string reportSubjectI18N,
            Dictionary<string, ActionParam> ps,
            string help,
            string condition,
            string implHelp,
            string conditionHelp,
            bool isBreakPoint = false)
        {
            // ps is stored by reference, not copied, so the caller and this action share one
            // dictionary.
            this.RuleGUID = ruleGUID;
            this.MetaId = metaId;
            this.ActionParameters = ps;
            this.ReportSubjectI18N = reportSubjectI18N;
            this.Help = help;
            this.Condition = condition;
            this.ConditionHelp = conditionHelp;
            this.ImplHelp = implHelp;

            // default
            this.InternalId = Guid.NewGuid().ToString();
            this.IsExitPoint = false;
            this.PreviousImpl = "";
            this.NextImpl = "";
            this.IsCompleted = false;
            // A width and height of -1 mark a size not yet laid out; the copy constructor keeps
            // whatever width and height the template has.
            this.Size = new RectangleF(0.0f, 0.0f, -1.0f, -1.0f);
            this.SizeCondition = new RectangleF(0.0f, 0.0f, -1.0f, -1.0f);
            this.IsBreakPoint = isBreakPoint;
        }

        /// <summary>
        /// Constructor of a concrete workflow action or sub-item
        /// </summary>
        /// <param name="impl">Template action object for substitution</param>
        public WorkflowAction(WorkflowAction impl)
        {
            // adopt properties
            this.RuleGUID = impl.RuleGUID;
            this.MetaId = impl.MetaId;
            this.ReportSubjectI18N = impl.ReportSubjectI18N;
            this.Condition = impl.Condition;
            this.ConditionHelp = impl.ConditionHelp;
            // A new dictionary is built below so that editing a parameter on this copy leaves the
            // template untouched.
            this.ActionParameters = new Dictionary<string, ActionParam>();
            this.Help = impl.Help;
            this.ImplHelp = impl.ImplHelp;
            this.InternalId = impl.InternalId;
            this.IsExitPoint = impl.IsExitPoint;
            this.PreviousImpl = impl.PreviousImpl;
            this.NextImpl = impl.NextImpl;
            // Runtime state is not carried over: a copy always starts as not completed, whatever
            // the template's state.
            this.IsCompleted = false;
            // Only width and height are kept; the position is reset to the origin.
            this.Size = new RectangleF(0.0f, 0.0f, impl.Size.Width, impl.Size.Height);
            this.SizeCondition = new RectangleF(0.0f, 0.0f, impl.SizeCondition.Width, impl.SizeCondition.Height);
            this.IsBreakPoint = impl.IsBreakPoint;
            this.IsEnabled = impl.IsEnabled;
            // Throws if impl.ActionParameters is null, and if any entry value is null.
            foreach (KeyValuePair<string, ActionParam> entry in impl.ActionParameters)
            {
                // Name and MethodMetaId are not copied, so they are null on the copy. Value is
                // shared by reference, not deep-copied.
                var ap = new ActionParam
                {
                    IsUserEditEnabled = entry.Value.IsUserEditEnabled,
                    Help = entry.Value.Help,
                    Value = entry.Value.Value,
                    RegEx = entry.Value.RegEx,
                    ParamType = entry.Value.ParamType
                };
                this.ActionParameters.Add(entry.Key, ap);
            }
        }
        #endregion
    }
    #endregion

    #region ProfileSetting

    /// <summary>
    /// ProfileSetting is a key  to change a configuration setting at a specific license level
    /// </summary>
    public class ProfileSetting
    {
        /// <summary>
        /// The license level using the setting
        /// </summary>
        public LicenseLevel LicenseLevel { get; set; }

        /// <summary>
        /// Type of the setting (NCName of HTML input types)
        /// </summary>
        public string SettingType { get; set; }

        /// <summary>
        /// Regular expression for checking user input
        /// </summary>
        public string SettingRegEx { get; set; }

        /// <summary>
        /// Help string
        /// </summary>
        public string SettingHelp { get; set; }

        /// <summary>
        /// The internal value can be string (default) or a type with l10n impact
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Constructor with all settings
        /// </summary>
        /// <param name="level">License level</param>
        /// <param name="value">Initial value</param>
        /// <param name="type">Setting type</param>
        /// <param name="regex">Validation pattern</param>
        /// <param name="help">Resource key</param>
        public ProfileSetting(LicenseLevel level, object value, string type, string regex, string help)
        {
            this.LicenseLevel = level;
            this.Value = value;
            // A null or empty pattern becomes ".*", so any input passes; a null or empty type
            // becomes "text". The minified constructor below uses the same defaults.
            this.SettingRegEx = string.IsNullOrEmpty(regex) ? ".*" : regex;
            this.SettingType = string.IsNullOrEmpty(type) ? "text" : type;
            this.SettingHelp = help;
        }

        /// <summary>
        /// Minified constructor
        /// </summary>
        /// <param name="level">License level</param>
        /// <param name="value">Initial value</param>
        public ProfileSetting(LicenseLevel level, object value)
        {
            this.LicenseLevel = level;
            this.Value = value;
            this.SettingType = "text";
            this.SettingRegEx = ".*";
            // Help is an empty string here, while the full constructor stores help exactly as
            // passed, null included.
            this.SettingHelp = "";
        }

        /// <summary>
        /// Clone shallow copy constructor
        /// </summary>
        /// <param name="sett">instance to clone</param>
        public ProfileSetting(ProfileSetting sett)
        {
            this.LicenseLevel = sett.LicenseLevel;
            // Value is shared by reference, not copied.
            this.Value = sett.Value;
            this.SettingType = sett.SettingType;
            this.SettingRegEx = sett.SettingRegEx;
            this.SettingHelp = sett.SettingHelp;
        }
    }
    #endregion

    #region DefinitionFile

    /// <summary>
    /// Defines XML file including XSD or DTD
    /// </summary>
    public class DefinitionFile
    {
        // definition file including path
        public string File { get; set; }

        // checksum
        public string Checksum { get; set; }

        // use for digest validation
        public bool UseForValidation { get; set; }

        public DefinitionFile(string file, string checksum, bool useForValidation)
        {
            this.File = file;
            this.Checksum = checksum;
            this.UseForValidation = useForValidation;
        }

        /// <summary>
        /// DefinitionFile holds only strings and a bool, so a field copy already makes the two
        /// objects independent.
        /// </summary>
        public DefinitionFile(DefinitionFile df)
        {
            this.File = df.File;
            this.Checksum = df.Checksum;
            this.UseForValidation = df.UseForValidation;
        }
    }
    #endregion

    #region BackboneDefinition

    /// <summary>
    /// Def of backbone recognition
    /// </summary>
    public class BackboneDefinition
    {
        // unique ID of backbone definition
        public string Id { get; set; }

        // description string
        public string Description { get; set; }

        // version string
        public string Version { get; set; }

        // patterns for finding candidates
        public string IndexFiles { get; set; }

        // xpath of xsl match-rules (optional)
        public string ContentXPath { get; set; }

        // xpath to get possible imports
        public string HREFXPath { get; set; }

        // xpath to get checksum of object data tree from manifest
        public string ChecksumXPath { get; set; }

        // xpath to get checksum type from manifest
        public string ChecksumTypeXPath { get; set; }

        // xpath to get software events
        public string OperationXPath { get; set; }

        // xpath to get modified file from XML software event element
        public string ModifiedFileXPath { get; set; }

        // xpath to find a leaf file
        public string LeafXPath { get; set; }

        // xpath to find the identifier of a dossier
        public string IdentXPath { get; set; }

        // path and name of defintion file for file name validation
        public string NamingFile { get; set; }

        // check file names or ignore them
        public bool IsStrictNaming { get; set; }

        // content pattern for digest validation
        public bool IsAllowed { get; set; }

        // path and name of schema file for content-pattern checks
        public string SchemaLocation { get; set; }

        // namespace to use the schema for content-pattern checks
        public string SchemaNamespace { get; set; }

        // collection of all namespaces for this def
        public Dictionary<string, string> NameSpaces { get; set; }

        // collection of all schemas and DTDs for digest validation
        public Dictionary<string, DefinitionFile> DefinitionFiles { get; set; }

        // complete XML string for Digest validation
        public string DTDorSchemaFile { get; set; }

        /// <summary>
        /// Clone shallow copy constructor
        /// </summary>
        /// <param name="bd">An instances which info to copy</param>
        public BackboneDefinition(BackboneDefinition bd)
        {
            this.Id = bd.Id;
            this.Description = bd.Description;
            this.Version = bd.Version;
            this.IndexFiles = bd.IndexFiles;
            this.ContentXPath = bd.ContentXPath;
            this.HREFXPath = bd.HREFXPath;
            this.ChecksumXPath = bd.ChecksumXPath;
            this.ChecksumTypeXPath = bd.ChecksumTypeXPath;
            this.OperationXPath = bd.OperationXPath;
            this.ModifiedFileXPath = bd.ModifiedFileXPath;
            this.LeafXPath = bd.LeafXPath;
            this.IdentXPath = bd.IdentXPath;
            this.NamingFile = bd.NamingFile;
            this.IsStrictNaming = bd.IsStrictNaming;
            this.IsAllowed = bd.IsAllowed;
            this.SchemaLocation = bd.SchemaLocation;
            this.SchemaNamespace = bd.SchemaNamespace;
            // Scalar fields are copied as they are; the two dictionaries below are rebuilt so the
            // copy can be edited apart from the source.
            this.DTDorSchemaFile = bd.DTDorSchemaFile;
            this.NameSpaces = new Dictionary<string, string>();
            // Throws if bd.NameSpaces or bd.DefinitionFiles is null, as the parameterless
            // constructor leaves them.
            foreach (KeyValuePair<string, string> entry in bd.NameSpaces)
            {
                this.NameSpaces.Add(entry.Key, entry.Value);
            }
            this.DefinitionFiles = new Dictionary<string, DefinitionFile>();
            foreach (KeyValuePair<string, DefinitionFile> entry in bd.DefinitionFiles)
            {
                // Each DefinitionFile is copied as well, so changes to a file entry do not reach
                // the source definition.
                this.DefinitionFiles.Add(entry.Key, new DefinitionFile(entry.Value));
            }
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public BackboneDefinition() { }
    }
    #endregion

    #region IdentifiedBackbone

    /// <summary>
    /// Identified backbone result to return after recognition
    /// </summary>
    [Serializable]
    public class IdentifiedBackbone
    {
        // backbone ID
        public string Id { get; set; }

        // new file name if necessary (typically new name)
        public string FileName { get; set; }

        // internal unique ID of leaf file
        public string Sequence { get; set; }

        // empty constructor
        public IdentifiedBackbone()
        {
            // Empty strings stand for "not identified" here instead of null.
            this.Id = "";
            this.FileName = "";
            this.Sequence = "";
        }

        // constructor with all params
        public IdentifiedBackbone(string id, string file, string sequence)
        {
            this.Id = id;
            this.FileName = file;
            this.Sequence = sequence;
        }
    }
    #endregion

}
