/*
 * Maps options types to XML source descriptions and builds an option object on request. Register
 * resolves the type name straight away. Get finds the source, handles a missing file by returning
 * defaults or throwing, and loads the XML. It then checks the XML against the schema when the
 * schema file exists. Last, it passes the root element to the type's static Parse(XElement)
 * through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Zalvavia.Configuration
{
    public interface IConfigContainer
    {
        void Register(XmlConfigSource source);

        /// <summary>
        /// Reads the options of type T from the file registered for it.
        /// </summary>
        T Get<T>();
    }

    /// <summary>
    /// Reads registered option files from a config file system each time they are asked for, so changed
    /// files are seen on the next Get.
    /// </summary>
    public class ConfigContainer : IConfigContainer
    {
        private readonly LocalConfigFileSystem _fileSystem;
        private readonly ConcurrentDictionary<Type, XmlConfigSource> _sources = new ConcurrentDictionary<Type, XmlConfigSource>();

        public ConfigContainer(LocalConfigFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public void Register(XmlConfigSource source)
        {
            // Passing true makes a type name that cannot be resolved throw here rather than later
            // in Get. Registering the same type again replaces its earlier source.
            var type = Type.GetType(source.QualifiedTypeName, true);
            _sources[type] = source;
        }

        public T Get<T>()
        {
            // The lookup uses the exact type T, so base and derived types do not match.
            if (!_sources.TryGetValue(typeof(T), out var source))
            {
                throw new InvalidOperationException($"No configuration source registered for '{typeof(T).FullName}'.");
            }

            // Exists is false for a null or empty file name, so a source without one takes the
            // missing-file path.
            if (!_fileSystem.Exists(source.SourceFileName))
            {
                if (source.FileNotFoundAction == FileNotFoundAction.UseDefaults)
                {
                    // This needs a public parameterless constructor on T. The defaults are
                    // whatever that constructor sets.
                    return Activator.CreateInstance<T>();
                }

                // The empty-string fallback keeps Path.Combine from getting a null file name.
                throw new FileNotFoundException($"Configuration file for '{typeof(T).Name}' not found.", _fileSystem.GetFullPath(source.SourceFileName ?? string.Empty));
            }

            XDocument document = _fileSystem.Load(source.SourceFileName);
            // A schema file that is unset or missing skips validation. With a null handler,
            // Validate throws at the first schema error.
            if (_fileSystem.Exists(source.SchemaFileName))
            {
                var schemas = new XmlSchemaSet();
                schemas.Add(null, _fileSystem.GetFullPath(source.SchemaFileName));
                document.Validate(schemas, null);
            }

            // Parse must be public and static and take exactly one XElement. If Parse throws,
            // Invoke wraps the error in a TargetInvocationException.
            MethodInfo parse = typeof(T).GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(XElement) }, null)
                               ?? throw new InvalidOperationException($"'{typeof(T).FullName}' has no static Parse(XElement) method.");
            return (T)parse.Invoke(null, new object[] { document.Root });
        }
    }
}
