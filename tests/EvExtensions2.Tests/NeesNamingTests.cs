/*
 * Checks a NeeS folder against a naming definition file and against a list of allowed extensions,
 * asserting which relative paths each rule reports.
 */
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class NeesNamingTests
    {
        [Fact]
        public void NamingAndExtensionChecksReportFilesOutsideTheNamingFile()
        {
            // cover.doc fails the extension list, and it, intro_1.pdf and m6/extra.pdf fall
            // outside the naming file, while the toc files and cover.pdf pass.
            var app = TestApp.Create(
                "0000/ctd-toc.pdf", "%PDF",
                "0000/m1/m1-toc.pdf", "%PDF",
                "0000/m1/eu/cover.pdf", "%PDF",
                "0000/m1/eu/cover.doc", "doc",
                "0000/m2/m2-toc.pdf", "%PDF",
                "0000/m2/22-intro/intro_1.pdf", "%PDF",
                "0000/m6/extra.pdf", "%PDF");
            var profile = Profile(
                Rule("R1", "{BD31DCF2-93D0-4E62-BF62-181DC89DDCB3}", "folder", "", "modules", "", "check_mode", "files_recursively",
                    "naming_file", "nees-naming.xml", "is_strict_naming", "false") +
                Rule("R2", "{B1E6344D-33D2-4759-ADDF-6CC9F281CFF5}", "folder", "", "extensions", ".pdf"), "NeeS");

            var report = TestApp.Run(StartWithProfile(profile, app, "0000"));

            // Data is the path relative to the sequence folder with backslashes, sorted so the
            // comparison does not depend on report order.
            Assert.Equal(new[] { "m1\\eu\\cover.doc", "m2\\22-intro\\intro_1.pdf", "m6\\extra.pdf" },
                report.Findings("R1").Select(f => f.Data.Single()).OrderBy(x => x));
            // Only cover.doc lacks the .pdf extension.
            Assert.EndsWith("cover.doc", report.Findings("R2").Single().Data.Single());
        }

        [Fact]
        public void StrictNamingAcceptsFoldersOfAnyDepthWherePathSaysSo()
        {
            var app = TestApp.Create(
                "0000/m1/m1-toc.pdf", "%PDF",
                "0000/m1/eu/10-cover/cover.pdf", "%PDF");
            // The naming file lives outside the application folder so it is not itself checked.
            var namingFile = System.IO.Path.Combine(NewTempFolder("naming"), "naming.xml");
            // cover.pdf sits two folders below m1 and can match only through the item with path
            // m1/?a/, whose file pattern allows lowercase letters, digits and hyphens; with strict
            // naming on, an empty result shows that both files matched.
            System.IO.File.WriteAllText(namingFile, "<naming home=\"\"><item path=\"m1/\" file=\"^m1-toc\\.pdf$\"/><item path=\"m1/?a/\" file=\"^[a-z0-9-]+\\.pdf$\"/></naming>");
            var profile = Profile(
                Rule("R1", "{BD31DCF2-93D0-4E62-BF62-181DC89DDCB3}", "folder", "", "modules", "", "check_mode", "files_recursively",
                    "naming_file", namingFile, "is_strict_naming", "true"), "NeeS");

            var report = TestApp.Run(StartWithProfile(profile, app, "0000"));

            Assert.Empty(report.Findings("R1"));
        }
    }
}
