/*
 * Checks how the engine handles PDFs it cannot load properly, both inside a pdfium loop over
 * several files and when a rule names one file directly. Each test writes its inputs into a fresh
 * temp folder, runs a profile, and compares the findings per rule id and the variables saved. A
 * file that fails to load is reported once as corrupted or invalid: under INIT in a loop, under
 * the rule otherwise. Checks that then run on that file save nothing useful for it.
 */
using System.IO;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.PdfProfile;
using static Enterprise.Tests.PdfiumProfile;

namespace Enterprise.Tests
{
    public class PdfiumLifecycleTests
    {
        [Fact]
        public void LoopLoadsEachPdfCountsPagesAndReportsFileThatIsNotPdf()
        {
            var folder = NewTempFolder("pdfium");
            var a = TestPdf.Write(folder, "a.pdf", 2);
            var b = TestPdf.Write(folder, "b.pdf", 3);
            var notPdf = Path.Combine(folder, "notes.pdf");
            File.WriteAllText(notPdf, "meeting notes, not a PDF");

            var engine = RunPdfium(new[] { a, notPdf, b },
                PdfRule("R1", "{D6677F21-6FEE-4C99-8DD6-60FCA39EB05F}", "save_result_to", "r_pages_[mod_param:#index]"));

            // The unreadable file is reported under INIT rather than R1, and the loop still goes
            // on to b afterwards.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + notPdf }, engine.Findings("INIT"));
            // The total sums only files that loaded: 2 + 3 = 5, with nothing added for the text
            // file.
            Assert.Equal(5.0, engine.RuntimeData.Get<double>("r_pdf_total_pages"));
            // Index 1 is the text file, so its page variable is never set and reads as null.
            Assert.Equal(new[] { "2", null, "3" }, new[] { engine.Var("r_pages_0"), engine.Var("r_pages_1"), engine.Var("r_pages_2") });
        }

        [Fact]
        public void FileLoadedWithoutLoopIsCheckedForTextAfterTheTrailer()
        {
            var appended = TestPdf.Write(NewTempFolder("pdfium"), "appended.pdf");
            File.AppendAllText(appended, new string('x', 1100));

            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{05D85C5A-DDC6-4D0A-BA5B-0226A79B8471}", "pdf", appended, "ignore_file_list", "", "save_trailer_error_to", "r_trailer")));
            engine.RunProfile();

            // The 1100 bytes of x after the trailer make an otherwise valid file count as
            // corrupted.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + appended }, engine.Findings("R1"));
            // The trailer error variable holds the reason the file was flagged.
            Assert.Equal("Missing %%EOF", engine.Var("r_trailer"));
        }

        [Fact]
        public void FileThatIsNotPdfLoadedWithoutLoopFailsNoCheckAndStaysReportedWhenIgnoredOnesAreShown()
        {
            var notPdf = Path.Combine(NewTempFolder("pdfium"), "notes.pdf");
            File.WriteAllText(notPdf, "meeting notes, not a PDF");

            var engine = StartWithProfile(Profile(
                EngineTestHost.Rule("R1", "{32A09AE6-EA33-4CD7-8331-1BA20D2445DD}", "pdf", notPdf, "ignore_file_list", "", "check_mode", "no_print", "save_result_to", "r_protection") +
                EngineTestHost.Rule("R2", "{05D85C5A-DDC6-4D0A-BA5B-0226A79B8471}", "pdf", notPdf, "ignore_file_list", "") +
                EngineTestHost.Rule("R3", "{05D85C5A-DDC6-4D0A-BA5B-0226A79B8471}", "pdf", notPdf, "ignore_file_list", "", "show_ignored", "true")));
            engine.RunProfile();

            // The protection check gets no file it can open, so it neither reports nor saves a
            // result.
            Assert.Empty(engine.Findings("R1"));
            Assert.Equal("", engine.Var("r_protection"));
            var corrupted = new[] { "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | " + notPdf };
            Assert.Equal(corrupted, engine.Findings("R2"));
            // Asking to show ignored files does not report the corrupted file twice: R3 gives the
            // same single finding as R2.
            Assert.Equal(corrupted, engine.Findings("R3"));
        }
    }
}
