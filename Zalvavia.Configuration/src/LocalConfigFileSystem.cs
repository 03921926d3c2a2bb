using System.IO;
using System.Xml.Linq;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Configuration files in a local folder, addressed by paths relative to it.
    /// </summary>
    public class LocalConfigFileSystem
    {
        public LocalConfigFileSystem(string rootPath)
        {
            RootPath = rootPath;
        }

        public string RootPath { get; }

        public string GetFullPath(string relativePath) => Path.Combine(RootPath, relativePath);

        public bool Exists(string relativePath) => !string.IsNullOrEmpty(relativePath) && File.Exists(GetFullPath(relativePath));

        public XDocument Load(string relativePath) => XDocument.Load(GetFullPath(relativePath));
    }
}
