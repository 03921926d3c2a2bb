/*
 * Runs a profile with two rules that call automator modules. One module file is written before the
 * run and returns a text parameter JSON-escaped. The other names a file that is never written, so
 * its error goes to a variable and into the report.
 */
using System.IO;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ModulesTests
    {
        private const string InvokeModule = "{7FE5C1FD-C590-4048-BBF2-B03C4F169A83}";
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        [Fact]
        public void ModuleFromAutomatorModulesRunsWithInAndOutParameters()
        {
            var engine = Run(
                Rule("R1", InvokeModule, "#automator_module", "escape.xml", "p_mi_text", "a\"b", "p_mo_escaped", "r_result", "save_success_to", "r_module_ok") +
                Rule("R2", InvokeModule, "#automator_module", "missing.xml", "save_error_to", "r_module_error", "report_error", "true"),
                e =>
                {
                    // The folder comes from the profile file's location, so it can only be built
                    // inside the before callback, after the profile exists and before it runs.
                    var modules = Path.Combine(Path.GetDirectoryName(e.ProfileData.FullName), "AutomatorModules");
                    Directory.CreateDirectory(modules);
                    File.WriteAllText(Path.Combine(modules, "escape.xml"),
                        "<profile><group guid=\"M0\" id=\"1\" name=\"Header\" enabled=\"true\"/>" +
                        "<group guid=\"M1\" id=\"2\" name=\"Module\" enabled=\"true\">" +
                        Rule("M2", EscapeJson, "json_string", "{{p_mi_text}}", "save_value_to_variable", "p_mo_escaped") +
                        "</group></profile>");
                });

            // The input a"b comes back as a\"b. M2 escapes p_mi_text into p_mo_escaped, and R1
            // maps p_mo_escaped onto r_result.
            Assert.Equal("a\\\"b", engine.Var("r_result"));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_module_ok"));
            Assert.NotEmpty(engine.Var("r_module_error"));
            // report_error set to true makes R2 add exactly one finding, besides the text stored
            // in r_module_error.
            Assert.Single(engine.Report().Findings("R2"));
        }
    }
}
