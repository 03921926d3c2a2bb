/*
 * Runs PDF loop profiles over test files and checks findings and page counts. The first test loops
 * over a 2-page and a 3-page PDF with a text file named .pdf between them. The second writes an
 * AES-256 PDF with only an owner password and runs the same profile twice, the second time with
 * r_pdf_use_pdfium_fallback set.
 */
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
            var folder = NewTempFolder("pdf");
            var a = TestPdf.Write(folder, "a.pdf", 2);
            var b = TestPdf.Write(folder, "b.pdf", 3);
            var notPdf = Path.Combine(folder, "notes.pdf");
            // The file has a .pdf name but its content is plain text.
            File.WriteAllText(notPdf, "meeting notes, not a PDF");

            var engine = Run(new[] { a, notPdf, b },
                PdfRule("R1", "{E6098ECF-B120-4618-80F0-21766D6E8C12}", "save_result_to", "r_pages"),
                PdfRule("R2", "{BE786795-5DC5-4F95-BD28-A17C8ACB44EC}"));

            // The unreadable file is reported under INIT with its path, and the loop still goes on
            // to b.pdf.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + notPdf }, engine.Findings("INIT"));
            // The total is 2 + 3 = 5 pages; the text file adds nothing.
            Assert.Equal(5.0, engine.RuntimeData.Get<double>("r_pdf_total_pages"));
            // r_pages holds the count from the last file loaded, b.pdf with its 3 pages.
            Assert.Equal("3", engine.Var("r_pages"));
            Assert.Empty(engine.Findings("R2"));
        }

        [Fact]
        public void FileTheLibraryCannotReadGoesToPdfiumWhenFallbackIsOn()
        {
            var folder = NewTempFolder("pdf");
            // AES-256 (V5) with only an owner password: PdfPig, under Zalvavia.YAPP, cannot read it
            var aes = TestPdf.Write(folder, "aes256.pdf", 3, doc =>
            {
                doc.SecuritySettings.OwnerPassword = "owner";
                doc.SecurityHandler.SetEncryptionToV5();
            });
            // This inserts the save_docs_with_yapp_errors_to parameter right after the loop's meta
            // id. It depends on Loop writing that exact meta text, or the Replace changes nothing.
            var profile = Loop(aes, PdfRule("R1", "{E6098ECF-B120-4618-80F0-21766D6E8C12}", "save_result_to", "r_pages"))
                .Replace("<meta name=\"id\">" + InitializeLoop + "</meta>", "<meta name=\"id\">" + InitializeLoop + "</meta><param name=\"save_docs_with_yapp_errors_to\">r_yapp_errors</param>");

            var without = StartWithProfile(profile);
            without.RunProfile();
            // Both engines run the same profile; only this one sets the fallback variable before
            // its run.
            var with = StartWithProfile(profile);
            with.RuntimeData.Set("r_pdf_use_pdfium_fallback", true);
            with.RunProfile();

            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + aes }, without.Findings("INIT"));
            Assert.Empty(with.Findings("INIT"));
            // The file still appears in the error list even though the fallback read it, and each
            // entry is followed by "|".
            Assert.Equal(aes + "|", with.Var("r_yapp_errors"));
            // Reading through the fallback gives the PDF's 3 pages.
            Assert.Equal("3", with.Var("r_pages"));
        }
    }
}
