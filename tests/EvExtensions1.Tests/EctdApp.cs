using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ZALVAVIA.Automator;

namespace Enterprise.Tests
{
    /// <summary>
    /// A leaf of an index.xml: its section path below the document element ("/"-separated
    /// element names), ID, href, operation, optional modified-file and the file's text (no file
    /// is written for null). Checksum overrides the MD5 of the written file.
    /// </summary>
    public class Leaf
    {
        public string Section, Id, Href, Operation = "new", ModifiedFile, Content = "content", Checksum;

        public Leaf(string section, string id, string href)
        {
            Section = section;
            Id = id;
            Href = href;
        }
    }

    /// <summary>
    /// A small eCTD application under a temp folder: sequence folders with index.xml (ICH 3.2
    /// layout), index-md5.txt, the AU regional XML as the m1 leaf and the leaves' files.
    /// </summary>
    public class EctdApp
    {
        public const string Ectd = "http://www.ich.org/ectd";
        public const string Xlink = "http://www.w3c.org/1999/xlink";

        public readonly string Root = EngineTestHost.NewTempFolder("app");

        /// <summary>
        /// The AU regional XML of a sequence: envelope with sequence numbers and one coded element.
        /// </summary>
        public static string AuRegional(string seq, string related, string date = "2024-01-31") =>
            "<tga_ectd><au-envelope><sequence-number>" + seq + "</sequence-number><related-sequence-number>" + related +
            "</related-sequence-number><submission-type code=\"pi\" code-version=\"1\"><data use=\"date\">" + date +
            "</data></submission-type></au-envelope></tga_ectd>";

        public const string M1 = "m1-administrative-information-and-prescribing-information";
        public const string M22 = "m2-common-technical-document-summaries/m2-2-introduction";
        public const string M23 = "m2-common-technical-document-summaries/m2-3-quality-overall-summary";
        public const string M25 = "m2-common-technical-document-summaries/m2-5-clinical-overview";
        public const string M4211 = "m4-nonclinical-study-reports/m4-2-study-reports/m4-2-1-pharmacology/m4-2-1-1-primary-pharmacodynamics";
        public const string M5311 = "m5-clinical-study-reports/m5-3-clinical-study-reports-and-related-information/m5-3-1-reports-of-biopharmaceutical-studies/m5-3-1-1-bioavailability-study-reports";

        /// <summary>A path in a sequence as a profile writes it: {{r_app_path}}\seq\file.</summary>
        public static string InSeq(string seq, string file = "index.xml") => "{{r_app_path}}\\" + seq + (file.Length > 0 ? "\\" + file.Replace('/', '\\') : "");

        /// <summary>Runs a profile of the given rules on sequence seq of this application.</summary>
        public EngineContainer Run(string seq, string rules)
        {
            var engine = EngineTestHost.StartWithProfile(EngineTestHost.Profile(rules, "eCTD"), Root, seq);
            engine.RunProfile();
            return engine;
        }

        public static FindingsReport Report(EngineContainer engine) => (FindingsReport)engine.RuntimeData.Reporting;

        public string Path(string seq, string href = "") => System.IO.Path.Combine(Root, seq, href);

        public string Write(string seq, string href, string content)
        {
            var file = Path(seq, href);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return Md5(file);
        }

        public static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(File.ReadAllBytes(file)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Writes sequence seq: index.xml with the m1 leaf and the given leaves, their files and
        /// index-md5.txt. Returns the path of index.xml.
        /// </summary>
        public string Sequence(string seq, string regional, params Leaf[] leaves)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("ectd", "ectd", Ectd));
            ((XmlElement)root).SetAttribute("xmlns:xlink", Xlink);
            ((XmlElement)root).SetAttribute("dtd-version", "3.2");
            var m1 = new Leaf(M1, "m1-" + seq, "m1/au/au-regional.xml") { Content = regional };
            foreach (var leaf in new List<Leaf> { m1 }.Concat(leaves))
            {
                XmlNode parent = root;
                foreach (var name in leaf.Section.Split('/'))
                {
                    var child = parent.SelectSingleNode(name);
                    if (child == null)
                    {
                        child = parent.AppendChild(doc.CreateElement(name));
                        if (name == "node-extension")
                            child.AppendChild(doc.CreateElement("title")).InnerText = "extension";
                    }
                    parent = child;
                }
                var e = (XmlElement)parent.AppendChild(doc.CreateElement("leaf"));
                e.SetAttribute("ID", leaf.Id);
                e.SetAttribute("operation", leaf.Operation);
                if (leaf.ModifiedFile != null)
                    e.SetAttribute("modified-file", leaf.ModifiedFile);
                var checksum = leaf.Content == null ? "" : Write(seq, leaf.Href, leaf.Content);
                if (leaf.Operation != "delete")
                    e.SetAttributeNode(doc.CreateAttribute("xlink", "href", Xlink)).Value = leaf.Href;
                e.SetAttribute("checksum", leaf.Checksum ?? checksum);
                e.SetAttribute("checksum-type", "md5");
                e.AppendChild(doc.CreateElement("title")).InnerText = leaf.Id;
            }
            var index = Path(seq, "index.xml");
            Directory.CreateDirectory(Path(seq));
            doc.Save(index);
            File.WriteAllText(Path(seq, "index-md5.txt"), Md5(index));
            return index;
        }
    }
}
