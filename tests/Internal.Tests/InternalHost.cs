using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

// The engine keeps static state (configuration, composition): one profile run at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs a profile through the engine, with the report made by the reporting extension (059),
    /// and reads what its rules left.
    /// </summary>
    public static class InternalHost
    {
        public const string SetValue = "{F17195AD-44F0-4B71-B1F9-4ED579C79877}";

        /// <summary>
        /// A profile of the given groups, with three severities and its own resources (data name,
        /// value pairs).
        /// </summary>
        public static string ReportProfile(string groups, params string[] resources)
        {
            var resx = "";
            for (int i = 0; i + 1 < resources.Length; i += 2)
                resx += "<data name=\"" + resources[i] + "\"><value>" + resources[i + 1] + "</value></data>";
            return "<profile name=\"Test\" format=\"None\" version=\"1.0\" is_protected=\"false\">" +
                   "<resx><root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader><resheader name=\"version\"><value>2.0</value></resheader>" +
                   "<resheader name=\"reader\"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>" +
                   "<resheader name=\"writer\"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>" +
                   resx + "</root></resx><settings/>" +
                   "<severities default_color=\"#00AA00\"><severity level=\"1\" name=\"Info\" reportcolor=\"#0000FF\"/>" +
                   "<severity level=\"2\" name=\"Warning\" reportcolor=\"#FFAA00\"/><severity level=\"3\" name=\"Error\" reportcolor=\"#FF0000\"/></severities>" +
                   groups + "</profile>";
        }

        public static string Group(string guid, string id, string body) =>
            "<group guid=\"" + guid + "\" id=\"" + id + "\" name=\"" + guid + "\" enabled=\"true\">" + body + "</group>";

        public static EngineContainer Run(string profileXml, System.Action<EngineContainer> before = null)
        {
            var engine = StartWithProfile(profileXml);
            before?.Invoke(engine);
            engine.RunProfile();
            return engine;
        }

        public static string Var(this EngineContainer engine, string name) =>
            System.Convert.ToString(name.StartsWith("p_") ? engine.ProfileData.Get<object>(name, null) : engine.RuntimeData.Get<object>(name, null), System.Globalization.CultureInfo.InvariantCulture);

        public static XmlDocument ReportXml(this EngineContainer engine) => (XmlDocument)engine.RuntimeData.Reporting.GetReport("");

        /// <summary>
        /// The rule's findings in the report, each as "subject: text".
        /// </summary>
        public static List<string> Findings(this EngineContainer engine, string ruleId) =>
            engine.ReportXml().SelectNodes("//check[id='" + ruleId + "']/findings/subject/finding").Cast<XmlNode>()
                .Select(f => f.ParentNode.SelectSingleNode("details").InnerText + ": " + f.InnerText).ToList();
    }
}
