using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// Builds a small application folder under a temp folder and runs a profile on one of its
    /// sequences.
    /// </summary>
    public static class TestApp
    {
        /// <summary>
        /// Writes the files (relative path with '/', content) into a new application folder.
        /// </summary>
        public static string Create(params string[] pathsAndContents)
        {
            var app = NewTempFolder("app");
            for (int i = 0; i + 1 < pathsAndContents.Length; i += 2)
            {
                var file = Path.Combine(app, pathsAndContents[i].Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, pathsAndContents[i + 1]);
            }
            return app;
        }

        public static FindingsReport Run(EngineContainer engine)
        {
            engine.RunProfile();
            return (FindingsReport)engine.RuntimeData.Reporting;
        }

        /// <summary>
        /// What the backbone identification leaves in r_backbones_found: the backbones (by the
        /// profile's definitions) of the given files of the sequence under check.
        /// </summary>
        public static void IdentifyBackbones(EngineContainer engine, string sequencePath, params string[] files)
        {
            var found = new List<IdentifiedBackbone>();
            foreach (var file in files.Select(f => Path.Combine(sequencePath, f.Replace('/', Path.DirectorySeparatorChar))))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                AutoDetect.FindBackbones(doc, file, engine.ProfileData.BackboneDefinitions, ref found);
            }
            engine.RuntimeData.Set("r_backbones_found", found);
        }
    }
}
