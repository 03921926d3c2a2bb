/*
 * Loops over the elements an XPath selects in an XML file and checks that each pass gives the
 * element's name to the loop body, which appends it to a list.
 */
using System.IO;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class XmlLoopTests
    {
        [Fact]
        public void LoopOverTheNodesAnXPathSelectsInAFileGivesEachNodeTo063()
        {
            var file = Path.Combine(NewTempFolder("xml-nodes"), "Index.xml");
            // The DOCTYPE names a DTD the test never writes, so the loop only succeeds if reading
            // the file does not need it.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><!DOCTYPE ectd SYSTEM \"missing.dtd\"><ectd><m1><leaf/></m1><m2><node-extension/></m2></ectd>");
            var loop =
                "<loop guid=\"L1\" id=\"1.1\" name=\"Nodes\" foreach=\"[xpath]/ectd/*/*[file]" + file + "\" initrule=\"N1\">" +
                Rule("N1", "{3CA88E6D-75DA-4154-B68D-F01A759F76F7}", "save_result_to_variable", "r_element").Replace("<rule ", "<rule loopinit=\"true\" ") +
                Rule("N2", "{F17195AD-44F0-4B71-B1F9-4ED579C79877}", "variable", "r_all", "value", "{{r_all}}{{r_element}};", "regex", "") +
                "</loop>";

            var engine = Run(loop, e => e.RuntimeData.Set("r_all", ""));

            Assert.Equal("leaf;node-extension;", engine.Var("r_all"));
        }
    }
}
