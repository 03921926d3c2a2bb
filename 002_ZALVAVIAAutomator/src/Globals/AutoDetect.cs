/*
 * Works out the submission format of a directory tree and returns it as a pipe-separated string.
 * The eCTD route comes first: GetRegional finds a regional XML, LoadDefinitions reads the backbone
 * definitions from the configuration, and FindBackbones keeps each definition whose identifying
 * XPath matches that file. The first match becomes "format_ectd|region|version", and US 3.3 may
 * get a "|cber" suffix. If any step fails, the exception is swallowed and the method falls back to
 * marker files and folders for NeeS, vNeeS and WA, and finally to "?".
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator.Models;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Class for automatic detection of the present new submission format
    /// and the validation-relevant parts of it (Backbone, etc.)
    /// </summary>
    public static class AutoDetect
    {
        /// <summary>
        /// Lazy defers creating the logger until the first message is actually logged.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(AutoDetect)));
        private static ILog Logger => LoggerLazy.Value;
       
        /// <summary>
        /// This method returns a string that describes the submission format of the transmitted source.
        /// </summary>
        /// <param name="path">The path to the submission directory root</param>
        /// <param name="configPath">The path to the configuration directory</param>
        /// <returns>Returns the detected submission format</returns>
        public static string GetSubmissionFormat(string path, string configPath = null)
        {
            // Null when neither search in GetRegional found anything, which skips straight to the
            // file-marker checks.
            string regional = GetRegional(path);

            if (regional != null)
            {
                // Any failure in this block is swallowed and detection continues with the NeeS
                // checks below. That covers a missing Definitions.xml, an unreadable regional
                // file, an empty found list (found[0] throws) and an id without an underscore
                // (index 1 throws).
                try
                {
                    Dictionary<string, BackboneDefinition> backbonesDefined = LoadDefinitions(configPath);
                    List<IdentifiedBackbone> found = new List<IdentifiedBackbone>();

                    // FindBackbones appends every matching definition in dictionary enumeration
                    // order, but only the first one found is used below.
                    FindBackbones(XmlHelper.LoadXmlFile(regional, DtdProcessing.Ignore), regional, backbonesDefined, ref found);

                    // An id such as "us_3.3" splits into "us" and "3.3", giving
                    // "format_ectd|us|3.3". Any pieces after a second underscore are dropped.
                    string res = "format_ectd|" + found[0].Id.Split('_')[0] + "|" + found[0].Id.Split('_')[1];

                    //Check whether we have to further check the eCTD3 submission for FDA Center
                    if (res.Contains("format_ectd|us|3.3"))
                    {
                        // If reading the header fails, res is still returned, just without the
                        // cber suffix.
                        try
                        {
                            // FileShare.ReadWrite lets the file be read even while another handle
                            // has it open for writing.
                            using (FileStream fsconfig = new FileStream(regional, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (StreamReader mysr = new StreamReader(fsconfig))
                                {
                                    char[] charsStream = new char[200];
                                    // A single Read of at most 200 characters is done, so
                                    // "center:cber" is only seen if it falls within that prefix.
                                    string header = new string(charsStream, 0, mysr.Read(charsStream, 0, 200));

                                    if (header.Contains("center:cber"))
                                    {
                                        res = res + "|cber";
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    return res;
                }
                catch
                {
                }
            }

            // The NeeS fallback uses the ctd-toc.pdf marker at the root; the backslash separators
            // assume Windows paths. Region tags are appended in the order AU, EU, GC, ZA, BA and
            // can accumulate. For example, with both m1\au and m1\eu present the result is
            // "format_nees|AU|EU".
            if (File.Exists(path + "\\ctd-toc.pdf"))
            {
                var nees = "format_nees";
                if (Directory.Exists(Path.Combine(path, "m1\\au")))
                {
                    nees = nees + "|AU";
                    // Detect -----  3.1 subtype
                    if (Directory.Exists(Path.Combine(path, "m1\\au\\100-correspondence\\1001-cover"))
                        && Directory.GetFiles(Path.Combine(path, "m1\\au\\100-correspondence\\1001-cover"), "envelope*.xml").Length > 0)
                    {
                        // The 3.1 subtype is only added after AU and needs at least one
                        // envelope*.xml in the cover folder, giving "format_nees|AU|3.1".
                        nees = nees + "|3.1";
                    }
                }
                if (Directory.Exists(Path.Combine(path, "m1\\eu")))
                {
                    nees = nees + "|EU";
                }
                if (Directory.Exists(Path.Combine(path, "m1\\gc")))
                {
                    nees = nees + "|GC";
                }
                if (Directory.Exists(Path.Combine(path, "m1\\za")))
                {
                    nees = nees + "|ZA";
                }
                // The else-if chain adds "|BA" at most once: it stops at the first of the six
                // administrative folders that exists.
                if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\111-courtregistryentry")))
                {
                    nees = nees + "|BA";
                }
                else if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\112-ministrydecission")))
                {
                    nees = nees + "|BA";
                }
                else if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\113-representationagreement")))
                {
                    nees = nees + "|BA";
                }
                else if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\114-insurancepolicy")))
                {
                    nees = nees + "|BA";
                }
                else if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\115-taxesandpayments")))
                {
                    nees = nees + "|BA";
                }
                else if (Directory.Exists(Path.Combine(path, "m1\\11-administrative\\116-responsiblepersons")))
                {
                    nees = nees + "|BA";
                }
                return nees;
            }
            // Only reached when there is no ctd-toc.pdf, so a tree holding both PDFs is reported
            // as NeeS.
            if (File.Exists(path + "\\gtoc.pdf"))
            {
                return "format_vnees";
            }
            // envelope.xml
            if (File.Exists(Path.Combine(path, "m1\\wa\\envelope.xml")))
            {
                return "format_nees|wa";
            }

            // "?" means none of the eCTD, NeeS, vNeeS or WA markers matched.
            return "?";
        }
        
        /// <summary>
        /// First searches m1 recursively for XML files whose names contain "regional". If m1 is
        /// missing (the exception is ignored) or nothing matches, it searches the whole tree for
        /// submissionunit.xml. The first path in Directory.GetFiles order is returned, or null.
        /// </summary>
        private static string GetRegional(string path)
        {
            string[] paths = null;
            try
            {
                paths = Directory.GetFiles(Path.Combine(path, "m1"), "*regional*.xml", SearchOption.AllDirectories);
            }
            catch { /* ignore */ }

            try
            {
                if (paths == null || paths.Length == 0)
                    paths = Directory.GetFiles(path, "submissionunit.xml", SearchOption.AllDirectories);
            }
            catch { /* ignore */ }

            // paths stays null only when both searches threw.
            return (paths == null) ? null : paths.FirstOrDefault();
        }

        /// <summary>
        /// Loads the backbone definitions specified in the Definition.xml
        /// </summary>
        /// <returns>Dictionary of backbone definitions</returns>
        private static Dictionary<string, BackboneDefinition> LoadDefinitions(string configPath = null)
        {
            // With no configPath, Config.ConfigPath is used, so the file read is
            // <config>\DTD\Definitions.xml. Load throws if the file is missing, and
            // GetSubmissionFormat catches that.
            var definitionPath = Path.Combine(Path.Combine(configPath ?? Config.ConfigPath, "DTD"), "Definitions.xml");

            var xDefinitions = new XmlDocument();
            xDefinitions.Load(definitionPath);

            return LoadDefinitions(xDefinitions);
        }
        public static Dictionary<string, BackboneDefinition> LoadDefinitions(XmlDocument xDefinitions)
        {
            var res = new Dictionary<string, BackboneDefinition>();

            foreach (XmlNode xVersion in xDefinitions.SelectNodes("//definitions/version"))
            {
                if (!res.ContainsKey(xVersion.SelectSingleNode("@id").InnerText.ToLower()))
                {
                    // Create a backbone definition
                    BackboneDefinition o = new BackboneDefinition();

                    // Get XPath infos
                    o.ContentXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_contentelements"), "");
                    // Each XPath setting falls back to the default shown when its element is
                    // absent; for example, without xpath_checksum the checksum is read from the
                    // @checksum attribute.
                    o.ChecksumXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_checksum"), "@checksum");
                    o.ChecksumTypeXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_checksum_type"), "@checksum-type");
                    o.HREFXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_href"), "@xlink:href");
                    o.OperationXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_operation"), "@operation");
                    o.ModifiedFileXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_modified_file"), "@modified-file");
                    o.LeafXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_leaf"), "//xxx:leaf");

                    o.DefinitionFiles = new Dictionary<string, DefinitionFile>();
                    o.NameSpaces = new Dictionary<string, string>();
                    foreach (XmlNode xFile in xVersion.SelectNodes("definition/file"))
                    {
                        // Add definition files with checksums
                        var f = new DefinitionFile(
                            xFile.SelectSingleNode("@path").InnerText,
                            xFile.SelectSingleNode("@checksum").InnerText,
                            XmlHelper.ValueFromNode<bool>(xFile.SelectSingleNode("@validation"), false)
                            );
                        // Dictionary.Add throws if two files in one version share the same @type.
                        o.DefinitionFiles.Add(xFile.SelectSingleNode("@type").InnerText, f);
                        
                        if (XmlHelper.ValueFromNode<bool>(xFile.SelectSingleNode("@validation"), false))
                        {
                            // When several files are marked validation="true", the last one
                            // becomes DTDorSchemaFile.
                            o.DTDorSchemaFile = xFile.SelectSingleNode("@path").InnerText;
                        }
                    }

                    // Two namespace entries with the same @tag in one version make Add throw.
                    foreach (XmlNode xFile in xVersion.SelectNodes("namespace"))
                    {
                        // Add namespaces
                        o.NameSpaces.Add(xFile.SelectSingleNode("@tag").InnerText, xFile.InnerText);
                    }
                    o.Description = I18N.L10N(XmlHelper.ValueFromNode(xVersion.SelectSingleNode("@description"), ""));
                    o.Id = xVersion.SelectSingleNode("@id").InnerText.ToLower();
                    o.IdentXPath = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("xpath_identify"), "");
                    o.IndexFiles = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("indexfiles"), "");
                    o.NamingFile = "";
                    o.NamingFile = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("@naming_file"), "");
                    // Strict naming is on only when @naming_mode equals "strict" ignoring case; a
                    // missing attribute gives false.
                    o.IsStrictNaming = (XmlHelper.ValueFromNode(xVersion.SelectSingleNode("@naming_mode"), "").Equals("strict", StringComparison.InvariantCultureIgnoreCase));
                    o.Version = xVersion.SelectSingleNode("@versionno").InnerText;
                    o.SchemaLocation = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("schema_location"), "");
                    o.SchemaNamespace = XmlHelper.ValueFromNode(xVersion.SelectSingleNode("schema_namespace"), "");

                    // Id is lowercased the same way as the ContainsKey check above, so the
                    // duplicate test and the key agree.
                    res.Add(o.Id, o);
                }
            }

            return res;
        }

        /// <summary>
        /// Find out the backbones present in a regional xml.
        /// </summary>
        /// <param name="xDoc">The XML document to search</param>
        /// <param name="regional">The regional document location</param>
        /// <param name="backbonesDefined">Dictionary of defined backbones</param>
        /// <param name="backbonesFound">OutputInstance List of Backbones found</param>
        public static void FindBackbones(XmlDocument xDoc, string regional, Dictionary<string, BackboneDefinition> backbonesDefined, ref List<IdentifiedBackbone> backbonesFound)
        {
            // Errors are logged and not rethrown, so backbones added before a failure stay in
            // backbonesFound.
            try
            {
                // Setting up the namespace manager
                XmlNamespaceManager xmlnamespacemanager = new XmlNamespaceManager(xDoc.NameTable);
                XmlHelper.SetNamespaces(xmlnamespacemanager, xDoc);

                foreach (BackboneDefinition bDef in backbonesDefined.Values)
                {
                    // Add namespaces defined for the backbone
                    foreach (KeyValuePair<string, string> p in bDef.NameSpaces)
                    {
                        // One namespace manager is shared across all definitions, so the first
                        // mapping registered for a prefix wins. Later definitions cannot rebind a
                        // prefix that the document setup or an earlier definition already added.
                        if (!xmlnamespacemanager.HasNamespace(p.Key))
                        {
                            xmlnamespacemanager.AddNamespace(p.Key, p.Value);
                        }
                    }

                    // A definition with an empty identifying XPath can never be reported as found.
                    if (!string.IsNullOrEmpty(bDef.IdentXPath))
                    {
                        // A definition counts as present as soon as its XPath selects any node.
                        if (xDoc.SelectSingleNode(bDef.IdentXPath, xmlnamespacemanager) != null)
                        {
                            var bFound = new IdentifiedBackbone(bDef.Id.ToLower(), regional, "");
                            backbonesFound.Add(bFound);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Error(h => h("Could not load Xml file {0}", regional), x);

                try
                {
                    // FDA network issue?
                    if (xDoc.DocumentElement.Attributes["dtd-version"].Value.StartsWith("3.") && xDoc.DocumentElement.LocalName.Contains("fda-regional"))
                    {
                        Logger.Error(h => h("Internet connection required!", regional));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
