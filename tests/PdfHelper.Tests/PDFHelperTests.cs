/*
 * Renders a one-page XSL-FO document to PDF through PDFHelper.CreatePDF with a minimal FOP
 * configuration, then checks the result with PdfPig: the file starts with the PDF header, has one
 * page and carries the block's text. Each run works in its own temp folder, which is removed
 * afterwards.
 */
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xunit;
using ZALVAVIA.Automator.PDF;

namespace PDF.Tests
{
    public class PDFHelperTests
    {
        [Fact]
        public void CreatePDFRendersXslFo()
        {
            // GetRandomFileName gives a new folder name for each run, so files left by another run
            // are never read as this run's output.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                var config = Path.Combine(dir, "fop.xconf");
                var fo = Path.Combine(dir, "test.fo");
                var pdf = Path.Combine(dir, "test.pdf");
                File.WriteAllText(config, "<fop version=\"1.0\"/>");
                File.WriteAllText(fo, "<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\"><fo:layout-master-set>" +
                    "<fo:simple-page-master master-name=\"p\" page-height=\"29.7cm\" page-width=\"21cm\"><fo:region-body margin=\"2cm\"/></fo:simple-page-master>" +
                    "</fo:layout-master-set><fo:page-sequence master-reference=\"p\"><fo:flow flow-name=\"xsl-region-body\">" +
                    "<fo:block>Submission report</fo:block></fo:flow></fo:page-sequence></fo:root>");

                new PDFHelper().CreatePDF(config, fo, pdf);

                // Every PDF file begins with the bytes "%PDF", so this checks the header before
                // PdfPig opens the file.
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 4));
                using (var doc = PdfDocument.Open(pdf))
                {
                    Assert.Equal(1, doc.NumberOfPages);
                    Assert.Contains("Submission report", string.Join(" ", doc.GetPages().Select(p => p.Text)));
                }
            }
            finally
            {
                // The recursive delete removes the config, the .fo and the PDF together, and it
                // runs even when an assertion above throws.
                Directory.Delete(dir, true);
            }
        }
    }
}
