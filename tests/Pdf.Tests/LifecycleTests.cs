using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void LoopLoadsEachPdfCountsPagesAndReportsFileThatIsNotPdf()
        {
            ZDebug.On();
            var folder = NewTempFolder("pdf");
            var a = TestPdf.Write(folder, "a.pdf", 2);
            var b = TestPdf.Write(folder, "b.pdf", 3);
            var notPdf = Path.Combine(folder, "notes.pdf");
            File.WriteAllText(notPdf, "meeting notes, not a PDF");

            var engine = StartWithProfile(PdfProfile.Loop(a + "|" + notPdf + "|" + b,
                PdfProfile.Rule("R1", PdfProfile.GetPageCount, "save_result_to", "r_pages", "save_success_to", "r_ok")));
            engine.RunProfile();

            var report = (FindingsReport)engine.RuntimeData.Reporting;
            Assert.Equal(new[] { notPdf }, report.Findings("INIT").Select(f => f.Data.Last()));
            Assert.Equal(5.0, engine.RuntimeData.Get<double>("r_pdf_total_pages"));
            Assert.Equal("3", engine.RuntimeData.Get<string>("r_pages"));
        }
    }
}
