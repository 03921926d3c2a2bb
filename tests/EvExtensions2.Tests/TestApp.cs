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

        /// <summary>
        /// Backbone definitions a profile carries (//resx/definitions): the eCTD 3.2 index (DTD
        /// at the config root), the ICH study tagging file and the eCTD 4.0 submission unit (XSD
        /// in config/DTD).
        /// </summary>
        public const string Definitions =
            "<resx><definitions>" +
            "<version id=\"ich_3.2\" versionno=\"3.2\" description=\"eCTD 3.2 index\"><namespace tag=\"ectd\">http://www.ich.org/ectd</namespace>" +
            "<xpath_identify>/ectd:ectd</xpath_identify><definition><file type=\"dtd\" path=\"ich-ectd-3-2.dtd\" checksum=\"\" validation=\"true\"/></definition></version>" +
            "<version id=\"stf_2.2\" versionno=\"2.2\" description=\"ICH study tagging file 2.2\"><namespace tag=\"ectd\">http://www.ich.org/ectd</namespace>" +
            "<xpath_identify>/ectd:study</xpath_identify></version>" +
            "<version id=\"ich_4.0\" versionno=\"4.0\" description=\"eCTD 4.0 submission unit\"><namespace tag=\"hl7\">urn:hl7-org:v3</namespace>" +
            "<xpath_identify>/hl7:submissionUnit</xpath_identify><schema_namespace>urn:hl7-org:v3</schema_namespace>" +
            "<definition><file type=\"xsd\" path=\"ich-ectd-4-0.xsd\" checksum=\"\" validation=\"true\"/></definition></version>" +
            "</definitions></resx>";

        /// <summary>
        /// An eCTD profile with the rules and the backbone definitions.
        /// </summary>
        public static string EctdProfile(string body) => Profile(body, "eCTD").Replace("</profile>", Definitions + "</profile>");

        /// <summary>
        /// An eCTD 3.2 index.xml holding the given leaves in module 5.
        /// </summary>
        public static string Index(string leaves) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ectd:ectd xmlns:ectd=\"http://www.ich.org/ectd\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\" dtd-version=\"3.2\">" +
            "<m5-clinical-study-reports><m5-3-clinical-study-reports>" + leaves + "</m5-3-clinical-study-reports></m5-clinical-study-reports></ectd:ectd>";

        /// <summary>
        /// A leaf: ID, operation, href, title and further attributes (name="value" text).
        /// </summary>
        public static string Leaf(string id, string operation, string href, string title, string more = "") =>
            "<leaf ID=\"" + id + "\" operation=\"" + operation + "\" xlink:href=\"" + href + "\" " + more + "><title>" + title + "</title></leaf>";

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
