namespace Zalvavia.Configuration
{
    /// <summary>
    /// What to do when a registered configuration file does not exist.
    /// </summary>
    public enum FileNotFoundAction
    {
        ThrowException,

        /// <summary>
        /// Hand out a new options object with its default values.
        /// </summary>
        UseDefaults
    }

    /// <summary>
    /// Describes one XML configuration file and the options type parsed from it. The type must have a
    /// public static Parse(XElement) method taking the file's root element.
    /// </summary>
    public class XmlConfigSource
    {
        public string QualifiedTypeName { get; set; }

        /// <summary>
        /// Relative to the config file system's root.
        /// </summary>
        public string SourceFileName { get; set; }

        /// <summary>
        /// Relative to the config file system's root; the file is validated against it when the schema exists.
        /// </summary>
        public string SchemaFileName { get; set; }

        public FileNotFoundAction FileNotFoundAction { get; set; }

        /// <summary>
        /// The file may be stored encrypted by the installation; plain files are read as they are.
        /// </summary>
        public bool IsEncrypted { get; set; }
    }
}
