using System.IO;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.PdfProfile;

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

            var engine = Run(new[] { a, notPdf, b },
                PdfRule("R1", "{E6098ECF-B120-4618-80F0-21766D6E8C12}", "save_result_to", "r_pages"));

            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + notPdf }, engine.Findings("INIT"));
            Assert.Equal(5.0, engine.RuntimeData.Get<double>("r_pdf_total_pages"));
            Assert.Equal("3", engine.Var("r_pages"));
        }
    }
}
